/*
 * Searches for weekly shift plans built from the shifts in ShiftService. For each shift, every
 * group of one to three of its persons is passed to a GeneratePlannedShifts overload, and the
 * shifts it returns fill _plannedShifts. Those shifts are grouped by day and by slot within the
 * day. Every mix of one day tuple per weekday is then kept as a ShiftPlan if it gives each person
 * exactly their hours. StartCalculation must run the steps in this order, because each step fills
 * a field the next one reads. _allShiftPlans keeps a copy of the result, from which _shiftPlans
 * can be rebuilt or trimmed.
 */
using SelleRix.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SelleRix.Service
{
    public partial class ShiftPlanService
    {
        /// <summary>
        /// Counter behind GetNextID. InitLists never resets it, so ids keep rising across
        /// calculations.
        /// </summary>
        int _id = 0;
        private readonly AppService _appService;
        /// <summary>
        /// Guards _shiftPlans while the parallel loops in CalculateShiftPlans add to it, because
        /// ObservableCollection does not support concurrent writers.
        /// </summary>
        private readonly object _shiftPlansLock = new();
        /// <summary>
        /// Holds the full result of the last StartCalculation, kept apart from _shiftPlans so that
        /// ResetShiftPlanList can refill the visible list from it.
        /// </summary>
        List<ShiftPlan> _allShiftPlans;
        ObservableCollection<ShiftPlan> _shiftPlans;
        List<Shift> _plannedShifts;
        List<string> _days;
        public ShiftPlanService(AppService appService)
        {
            _appService = appService;
            _allShiftPlans = new List<ShiftPlan>();
            _shiftPlans = new ObservableCollection<ShiftPlan>();
            InitLists();
        }
        /// <summary>
        /// Clears the two plan lists in place, so a collection already handed out by GetShiftPlans
        /// is emptied as well. _plannedShifts and _days get fresh lists instead.
        /// </summary>
        private void InitLists()
        {
            _allShiftPlans.Clear();
            _shiftPlans.Clear();
            _plannedShifts = new List<Shift>();
            _days = new List<string>();
        }
        /// <summary>
        /// Returns the current value and then increments it, so the first call yields 0 and the
        /// next yields 1.
        /// </summary>
        public int GetNextID() => _id++;
        public void StartCalculation(CancellationToken token)
        {
            InitLists();
            GeneratePlannedShifts();
            CalculateShiftPlans(token);
            // The collection expression builds a new list holding the same ShiftPlan objects.
            // Later removals from _shiftPlans therefore leave it intact. After a cancelled run it
            // holds only the plans found before the stop.
            _allShiftPlans = [.. _shiftPlans];
        }
        public ObservableCollection<ShiftPlan> GetShiftPlans()
        {
            return _shiftPlans;
        }
        public List<ShiftPlan> GetAllShiftPlans() => _allShiftPlans;

        public void ResetShiftPlanList()
        {
            // Replaces the field with a new collection instead of refilling the old one. Code that
            // took the earlier collection from GetShiftPlans keeps the old contents and must call
            // GetShiftPlans again to see the rebuilt list.
            ObservableCollection<ShiftPlan> shiftsPlanList = new ObservableCollection<ShiftPlan>();

            foreach (var shiftPlan in _allShiftPlans)
            {
                shiftsPlanList.Add(shiftPlan);
            }
            _shiftPlans = shiftsPlanList;
        }
        public void RestartShiftPlanList()
        {
            // ToList takes a snapshot, because removing from _shiftPlans while enumerating it
            // would throw. Each plan in _shiftPlans is dropped from both lists, so only plans
            // absent from _shiftPlans stay in _allShiftPlans.
            foreach (var shiftPlan in _shiftPlans.ToList())
            {
                _shiftPlans.Remove(shiftPlan);
                _allShiftPlans.Remove(shiftPlan);
            }
        }

        private void GeneratePlannedShifts()
        {
            InitDaysList();
            foreach (var shift in _appService.ShiftService.GetShiftList())
            {
                // Person counts outside 1 to 3 match no branch and add nothing. If MinPersonCount
                // is above MaxPersonCount, the loop does not run at all.
                for (int amountOfPersons = shift.MinPersonCount; amountOfPersons <= shift.MaxPersonCount; amountOfPersons++)
                {
                    if (amountOfPersons == 1)
                    {
                        var soloPersons = new List<Person>();
                        for (int i = 0; i < shift.Persons.Count; i++)
                        {
                            soloPersons.Add(shift.Persons[i]);
                        }
                        _plannedShifts.AddRange(GeneratePlannedShifts(soloPersons, shift));
                    }
                    else if (amountOfPersons == 2)
                    {
                        var duoPersons = new List<(Person, Person)>();
                        for (int i = 0; i < shift.Persons.Count; i++)
                        {
                            // Starting j after i lists each unordered pair once. For example, four
                            // persons give six pairs and, in the branch below, four trios.
                            for (int j = i + 1; j < shift.Persons.Count; j++)
                            {
                                duoPersons.Add((shift.Persons[i], shift.Persons[j]));
                            }
                        }
                        _plannedShifts.AddRange(GeneratePlannedShifts(duoPersons, shift));
                    }
                    else if (amountOfPersons == 3)
                    {
                        var trioPersons = new List<(Person, Person, Person)>();
                        for (int i = 0; i < shift.Persons.Count; i++)
                        {
                            for (int j = i + 1; j < shift.Persons.Count; j++)
                            {
                                for (int k = j + 1; k < shift.Persons.Count; k++)
                                {
                                    trioPersons.Add((shift.Persons[i], shift.Persons[j], shift.Persons[k]));
                                }
                            }
                        }
                        _plannedShifts.AddRange(GeneratePlannedShifts(trioPersons, shift));
                    }
                }
            }
        }

        /// <summary>
        /// _days starts with the five weekdays in order, which decides the nesting level and the
        /// position each day gets; any other day of the shift list follows them.
        /// </summary>
        private void InitDaysList()
        {
            _days.AddRange(["Monday", "Tuesday", "Wednesday", "Thursday", "Friday"]);
            foreach (var shift in _appService.ShiftService.GetShiftList())
            {
                if (!_days.Contains(shift.Day))
                {
                    _days.Add(shift.Day);
                }
            }
        }

        private void CalculateShiftPlans(CancellationToken token)
        {
            ParallelOptions parallelOptions = new ParallelOptions
            {
                CancellationToken = token,
            };

            var shiftsByDay = SplitShiftsByDay();//a map for every date and its shifts
            var plannedShiftsByDayAndTime = GenerateDayShifts(shiftsByDay);//a map for every date and a list of every combination of up to 3 shifts

            // When the token is cancelled, Parallel.ForEach throws OperationCanceledException.
            // Each nesting level swallows it, so StartCalculation returns normally and keeps
            // whatever plans were added before the stop. The order of plans in _shiftPlans depends
            // on thread timing.
            try
            {
                // The five nested loops take the five weekdays at the start of _days in turn, so
                // any later day is never planned. Every mix of one tuple per day is checked, e.g.
                // 10 tuples per day give 100,000 checks.
                Parallel.ForEach(plannedShiftsByDayAndTime[_days[0]], parallelOptions, monday =>
                {
                    try
                    {
                        Parallel.ForEach(plannedShiftsByDayAndTime[_days[1]], parallelOptions, tuesday =>
                        {
                            try
                            {
                                Parallel.ForEach(plannedShiftsByDayAndTime[_days[2]], parallelOptions, wednesday =>
                                {
                                    try
                                    {
                                        Parallel.ForEach(plannedShiftsByDayAndTime[_days[3]], parallelOptions, thursday =>
                                        {
                                            try
                                            {
                                                Parallel.ForEach(plannedShiftsByDayAndTime[_days[4]], parallelOptions, (friday, state) =>
                                                 {
                                                     // One tuple per weekday, in the order of _days,
                                                     // forms a candidate week for CheckShift.
                                                     var fullPlan = new List<(Shift, Shift, Shift)>
                                                     {
                                                            monday,
                                                            tuesday,
                                                            wednesday,
                                                            thursday,
                                                            friday,
                                                     };

                                                     if (CheckShift(fullPlan))
                                                     {
                                                         var shiftPlan = new ShiftPlan(_appService, fullPlan);
                                                         // Only the add is locked. Building the candidate and
                                                         // running CheckShift happen outside the lock, so the
                                                         // threads mostly run in parallel.
                                                         lock (_shiftPlansLock)
                                                         {
                                                             _shiftPlans.Add(shiftPlan);
                                                         }
                                                    }

                                                 });
                                            }
                                            catch (OperationCanceledException)
                                            {

                                            }
                                        });
                                    }
                                    catch (OperationCanceledException)
                                    {

                                    }
                                });
                            }
                            catch (OperationCanceledException)
                            {

                            }
                        });
                    }
                    catch (OperationCanceledException)
                    {

                    }
                });
            }
            catch (OperationCanceledException)
            {

            }

        }

        /// <summary>
        /// Accepts a week only when every person listed by PersonService ends with exactly
        /// person.Hours. A person's total is compared with the limit after each addition, so an
        /// overrun returns false at once. The final loop then rejects anyone below their hours. For
        /// example, with Hours 8, shifts of 4 and 4 pass, 4 alone fails at the end, and 4 and 6
        /// fails on reaching 10. A listed person with Hours above 0 and no shift in the week also
        /// makes it fail.
        /// </summary>
        private bool CheckShift(List<(Shift, Shift, Shift)> shiftPlan)
        {
            // Totals are keyed by person, so people sharing a first name keep their own totals.
            // Anyone in a shift but missing from GetPersonList makes the lookup throw.
            var personHours = new Dictionary<Person, int>();
            foreach (var person in _appService.PersonService.GetPersonList())
            {
                personHours[person] = 0;
            }
            foreach (var plannedShift in shiftPlan)
            {
                // Null slots come from days without shifts or from a missing later slot, and they
                // add no hours.
                if (plannedShift.Item1 != null)
                {
                    foreach (var person in plannedShift.Item1.Persons)
                    {
                        personHours[person] += plannedShift.Item1.Duration;
                        if (person.Hours < personHours[person])
                        {
                            return false;
                        }
                    }
                }
                if (plannedShift.Item2 != null)
                {
                    foreach (var person in plannedShift.Item2.Persons)
                    {
                        personHours[person] += plannedShift.Item2.Duration;
                        if (person.Hours < personHours[person])
                        {
                            return false;
                        }
                    }
                }
                if (plannedShift.Item3 != null)
                {
                    foreach (var person in plannedShift.Item3.Persons)
                    {
                        personHours[person] += plannedShift.Item3.Duration;
                        if (person.Hours < personHours[person])
                        {
                            return false;
                        }
                    }
                }
            }

            foreach (var person in _appService.PersonService.GetPersonList())
            {
                if (person.Hours > personHours[person])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Groups _plannedShifts by Day and keeps their order within each day. A day with no
        /// planned shift gets no key here; GenerateDayShifts walks _days to give such days their
        /// list.
        /// </summary>
        private Dictionary<string, List<Shift>> SplitShiftsByDay()
        {
            var shiftsByDay = new Dictionary<string, List<Shift>>();
            foreach (var shift in _plannedShifts)
            {
                if (!shiftsByDay.ContainsKey(shift.Day))
                {
                    shiftsByDay.Add(shift.Day, new List<Shift>());
                }
                shiftsByDay[shift.Day].Add(shift);
            }
            return shiftsByDay;
        }
        /// <summary>
        /// Every day in _days gets a list up front, so the lookups in CalculateShiftPlans always
        /// find the key. A day without any shift gets one empty tuple; an empty list yields no
        /// plans at all.
        /// </summary>
        private Dictionary<string, List<(Shift, Shift, Shift)>> GenerateDayShifts(Dictionary<string, List<Shift>> plannedShiftsByDay)
        {
            var shiftsByDayAndTime = new Dictionary<string, List<(Shift, Shift, Shift)>>();
            foreach (var day in _days)
            {
                shiftsByDayAndTime.Add(day, new List<(Shift, Shift, Shift)>());
                // Tests the raw shift list, not the planned shifts. A day whose shifts produced no
                // planned shift therefore keeps an empty list instead of the placeholder.
                if (!_appService.ShiftService.GetShiftList().Any(shift => shift.Day == day))
                    shiftsByDayAndTime[day].Add((null, null, null));
            }

            foreach (var day in plannedShiftsByDay.Keys)
            {
                var shifts = plannedShiftsByDay[day];
                var shift1s = new List<Shift>();
                var shift2s = new List<Shift>();
                var shift3s = new List<Shift>();

                // ShiftInDay picks the slot. A shift with any other value than 1, 2 or 3 is left
                // out of every tuple.
                foreach (var shift in shifts)
                {
                    if (shift.ShiftInDay == 1)
                    {
                        shift1s.Add(shift);
                    }
                    else if (shift.ShiftInDay == 2)
                    {
                        shift2s.Add(shift);
                    }
                    else if (shift.ShiftInDay == 3)
                    {
                        shift3s.Add(shift);
                    }
                }

                // Builds one tuple per combination of slots. With 2 first-slot shifts, 3
                // second-slot shifts and no third, the day gets 6 tuples of the form (s1, s2,
                // null). If slot 2 is empty, slot 3 is ignored and each first-slot shift stands
                // alone. With no slot-1 shift, nothing is added for that day.
                for (int i = 0; i < shift1s.Count; i++)
                {
                    if (shift2s.Count == 0)
                    {
                        shiftsByDayAndTime[day].Add((shift1s[i], null, null));
                    }
                    for (int j = 0; j < shift2s.Count; j++)
                    {
                        if (shift3s.Count == 0)
                        {
                            shiftsByDayAndTime[day].Add((shift1s[i], shift2s[j], null));
                        }
                        for (int k = 0; k < shift3s.Count; k++)
                        {
                            shiftsByDayAndTime[day].Add((shift1s[i], shift2s[j], shift3s[k]));
                        }
                    }
                }
            }
            return shiftsByDayAndTime;
        }
    }
}
