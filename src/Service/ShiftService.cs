/*
 * Keeps the editable list of shifts, loaded from file when the service is built, and keeps the
 * link between shifts and persons in step on both sides. Adding and editing turn picked times into
 * hour:minute strings and a whole-hour duration. The person methods update the shift first and
 * then, where needed, the person through PersonService.
 */
using Avalonia.Media;
using SelleRix.FileIO;
using SelleRix.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SelleRix.Service
{
    public class ShiftService
    {
        private readonly AppService _appService;
        ObservableCollection<Shift> _shifts = new();
        public ShiftService(AppService appService)
        {
            _appService = appService;
            LoadShiftsFromFile();
        }
        private void LoadShiftsFromFile()
        {

            var fileShifts = LoadDataFromFile.LoadShifts();

            foreach (var shift in fileShifts)
            {
                _shifts.Add(shift);
            }
        }
     
        /// <summary>
        /// Returns the live collection, so ShiftPlanService sees every later addition and removal.
        /// </summary>
        internal ObservableCollection<Shift> GetShiftList() => _shifts;
        public Shift AddShift(string day, DateTime startTime, DateTime endTime, int shiftNumber, int maxPersonCount, int minPersonCount)
        {
            // Hour and minute are not padded, so 9:05 becomes "9:5". The duration keeps only the
            // hours component of the span, so 8:00 to 12:30 gives 4.
            string startString = startTime.Hour.ToString() + ":" + startTime.Minute.ToString();
            string endString = endTime.Hour.ToString() + ":" + endTime.Minute.ToString();
            TimeSpan duration = endTime - startTime;

            var newShift = new Shift(day, startString, endString, duration.Hours, shiftNumber, maxPersonCount,minPersonCount);
            _shifts.Add(newShift);
            return newShift;
        }
        public void EditShift(Shift shift, string day, DateTime? startTime, DateTime? endTime, int shiftNumber, int maxPersonCount, int minPersonCount)
        {
            if (day != null)
                shift.Day = day;
            // Times, slot number and person limits change only when both times are given. The day
            // can change on its own without them.
            if (startTime != null && endTime != null)
            {
                string startString = startTime.Value.Hour.ToString() + ":" + startTime.Value.Minute.ToString();
                string endString = endTime.Value.Hour.ToString() + ":" + endTime.Value.Minute.ToString();
                TimeSpan duration = endTime.Value - startTime.Value;

                shift.StartTime = startString;
                shift.EndTime = endString;
                shift.Duration = duration.Hours;
                shift.ShiftInDay = shiftNumber;
                shift.MaxPersonCount = maxPersonCount;
                shift.MinPersonCount = minPersonCount;
            }
        }
        public void RemoveShift(Shift shift)
        {
            // Each assigned person loses the shift before the shift leaves the list.
            foreach (var person in shift.Persons)
                person.RemoveShift(shift);
            _shifts.Remove(shift);
        }
        public void SetPersonsForShift(Shift shift, IEnumerable<Person> persons)
        {
            // Old persons lose the shift before its person list is cleared. The new persons are
            // then linked on both sides through AddPersonsToShift.
            foreach (var oldPerson in shift.Persons)
                oldPerson.RemoveShift(shift);

            shift.ClearPersons();

            AddPersonsToShift(shift, persons);
        }
        public void AddPersonToShift(Shift shift, Person person)
        {
            shift.AddPerson(person);
            // The Contains check keeps the shift from being added twice to the person's list.
            if (!person.Shifts.Contains(shift))
                _appService.PersonService.AddShiftToPerson(person, shift);
        }
        public void AddPersonsToShift(Shift shift, IEnumerable<Person> persons)
        {
            foreach (var person in persons)
                AddPersonToShift(shift, person);
        }
        public void RemovePersonFromShift(Shift shift, Person person)
        {
            shift.RemovePerson(person);
            if (person.Shifts.Contains(shift))
                _appService.PersonService.RemoveShiftFromPerson(person, shift);
        }
        public void RemovePersonsFromShift(Shift shift, IEnumerable<Person> persons)
        {
            foreach (var person in persons)
                RemovePersonFromShift(shift, person);
        }
        public void RemovePerson(Person person)
        {
            // Only the shift side is updated here; each person's own Shifts list is left unchanged
            // by this method.
            foreach (var shift in _shifts)
                shift.RemovePerson(person);
        }
    }
}
