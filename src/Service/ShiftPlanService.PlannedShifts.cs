/*
 * Expands one shift into planned shifts, one for each candidate group of one, two or three
 * persons. Each planned shift is a new Shift that copies the original's day, times, duration,
 * number in the day and person limits, and holds only that group.
 */
using SelleRix.Model;
using System.Collections.Generic;

namespace SelleRix.Service
{
    public partial class ShiftPlanService
    {
        /// <summary>
        /// Each group becomes its own copy of the shift holding only that group's persons; the
        /// persons' own shift lists are left as they are.
        /// </summary>
        private static List<Shift> GeneratePlannedShifts(List<Person> persons, Shift shift)
        {
            // An empty group list gives an empty result; groups keep their order, so result i
            // belongs to group i.
            var plannedShifts = new List<Shift>();
            foreach (var person in persons)
                plannedShifts.Add(CreatePlannedShift(shift, person));
            return plannedShifts;
        }

        private static List<Shift> GeneratePlannedShifts(List<(Person, Person)> persons, Shift shift)
        {
            var plannedShifts = new List<Shift>();
            foreach (var (person1, person2) in persons)
                plannedShifts.Add(CreatePlannedShift(shift, person1, person2));
            return plannedShifts;
        }

        private static List<Shift> GeneratePlannedShifts(List<(Person, Person, Person)> persons, Shift shift)
        {
            var plannedShifts = new List<Shift>();
            foreach (var (person1, person2, person3) in persons)
                plannedShifts.Add(CreatePlannedShift(shift, person1, person2, person3));
            return plannedShifts;
        }

        /// <summary>
        /// The params array lets all three overloads share this copy routine; AddPerson is called
        /// once per member in tuple order, so the pair (Anna, Ben) adds Anna, then Ben.
        /// </summary>
        private static Shift CreatePlannedShift(Shift shift, params Person[] persons)
        {
            var plannedShift = new Shift(shift.Day, shift.StartTime, shift.EndTime, shift.Duration, shift.ShiftInDay,
                shift.MaxPersonCount, shift.MinPersonCount);
            foreach (var person in persons)
                plannedShift.AddPerson(person);
            return plannedShift;
        }
    }
}
