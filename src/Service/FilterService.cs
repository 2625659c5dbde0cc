/*
 * Removes shift plans that break a rule for the chosen persons, and logs each removal so it can be
 * undone. SetParameters stores the persons and numbers the Filter methods read, so it comes first.
 * Each Filter method checks every plan from GetAllShiftPlans against every person in parallel. It
 * hands the matches to RemoveFromList, which logs a Filter in Filters and takes the plans out of
 * the collection from GetShiftPlans. UndoFilter puts plans back unless another logged filter also
 * removed them.
 */
using SelleRix.Model;
using SelleRix.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace SelleRix.Service
{
    public class FilterService
    {
        private readonly AppService _appService;
        /// <summary>
        /// SetParameters turns null into an empty list; with no persons a filter removes nothing
        /// but still logs an empty Filter.
        /// </summary>
        private IEnumerable<Person> _persons = new List<Person>();
        private IEnumerable<Person> _personsParameter = new List<Person>();
        private int _hours;
        private int _shift1;
        private int _shift2;
        private int _maxDays;
        /// <summary>
        /// Each Filter holds its label and the plans it removed.
        /// </summary>
        public ObservableCollection<Filter> Filters;

        public FilterService(AppService appService)
        {
            _appService = appService;
            Filters = new ObservableCollection<Filter>();
        }

        /// <summary>
        /// Values persist until the next call, so a filter run without a fresh call reuses the
        /// previous ones.
        /// </summary>
        public void SetParameters(IEnumerable<Person> persons, IEnumerable<Person> personsParameter,
            int hours = 0, int shift1 = 0, int shift2 = 0, int maxDays = 0)
        {
            _persons = persons ?? new List<Person>();
            _personsParameter = personsParameter ?? new List<Person>();
            _hours = hours;
            _shift1 = shift1;
            _shift2 = shift2;
            _maxDays = maxDays;
        }

        public void FilterMinHoursInRow()
        {
            // ToList takes one snapshot that all workers read; nothing is removed until the loop
            // has ended.
            List<ShiftPlan> shiftPlans = _appService.ShiftPlanService.GetAllShiftPlans().ToList();
            ConcurrentBag<ShiftPlan> removeItems = new();
            // Each worker collects matches in its own list and merges them into the bag once. A
            // plan that breaks the rule for several persons is collected once per person, and
            // RemoveFromList records it once.
            Parallel.ForEach(_persons, () => new List<ShiftPlan>(), (person, _, localList) =>
            {
                foreach (ShiftPlan shiftPlan in shiftPlans)
                    if (CheckMinHoursInRow(person, shiftPlan, _hours))
                        localList.Add(shiftPlan);
                return localList;
            }, localList =>
            {
                foreach (ShiftPlan shiftPlan in localList)
                    removeItems.Add(shiftPlan);
            });
            // The label names the persons and the bound, and is stored in the new Filter.
            RemoveFromList($"{ViewUtil.GetEnumerableAsString(_persons)} with min {_hours} in row", removeItems.ToList());
        }

        /// <summary>
        /// Sums the Duration of every slot the person fills over all days and returns true when the
        /// total is at or below hours. For example, two 8-hour shifts with hours 16 give 16 &lt;=
        /// 16, so the plan is removed.
        /// </summary>
        private static bool CheckMinHoursInRow(Person person, ShiftPlan shiftPlan, int hours)
        {
            int minHours = 0;
            foreach ((Shift, Shift, Shift) shifts in shiftPlan.Shifts)
            {
                if (shifts.Item1 is not null && shifts.Item1.Persons.Contains(person))
                    minHours += shifts.Item1.Duration;
                if (shifts.Item2 is not null && shifts.Item2.Persons.Contains(person))
                    minHours += shifts.Item2.Duration;
                if (shifts.Item3 is not null && shifts.Item3.Persons.Contains(person))
                    minHours += shifts.Item3.Duration;
            }
            return minHours <= hours;
        }

        public void FilterIfShiftThenShift()
        {
            List<ShiftPlan> shiftPlans = _appService.ShiftPlanService.GetAllShiftPlans().ToList();
            ConcurrentBag<ShiftPlan> removeItems = new();
            Parallel.ForEach(_persons, () => new List<ShiftPlan>(), (person, _, localList) =>
            {
                // The stored numbers are 1-based and the slots 0-based, so shift 1 means Item1; a
                // stored 0 becomes -1 and picks no slot.
                foreach (ShiftPlan shiftPlan in shiftPlans)
                    if (CheckIfShiftThenShift(person, shiftPlan, _shift1 - 1, _shift2 - 1))
                        localList.Add(shiftPlan);
                return localList;
            }, localList =>
            {
                foreach (ShiftPlan shiftPlan in localList)
                    removeItems.Add(shiftPlan);
            });
            RemoveFromList($"{ViewUtil.GetEnumerableAsString(_persons)} if shift {_shift1} then shift {_shift2}", removeItems.ToList());
        }

        /// <summary>
        /// True when, on any day, the person works the first slot but not the second; a day with
        /// either slot empty, or a slot not picked, is skipped.
        /// </summary>
        private static bool CheckIfShiftThenShift(Person person, ShiftPlan shiftPlan, int inputShift1, int inputShift2)
        {
            foreach ((Shift, Shift, Shift) shifts in shiftPlan.Shifts)
            {
                // ElementAtOrDefault gives null for an index outside 0 to 2, for example 3 from a
                // stored 4.
                List<object> shiftsList = new() { shifts.Item1, shifts.Item2, shifts.Item3 };
                if (shiftsList.ElementAtOrDefault(inputShift1) is Shift shift1)
                    if (shiftsList.ElementAtOrDefault(inputShift2) is Shift shift2)
                        if (shift1.Persons.Contains(person) && !shift2.Persons.Contains(person))
                            return true;
            }
            return false;
        }

        public void FilterMaxDays()
        {
            List<ShiftPlan> shiftPlans = _appService.ShiftPlanService.GetAllShiftPlans().ToList();
            ConcurrentBag<ShiftPlan> removeItems = new();
            Parallel.ForEach(_persons, () => new List<ShiftPlan>(), (person, _, localList) =>
            {
                foreach (ShiftPlan shiftPlan in shiftPlans)
                    if (CheckIfHoursThenMaxDays(person, shiftPlan, _hours, _maxDays))
                        localList.Add(shiftPlan);
                return localList;
            }, localList =>
            {
                foreach (ShiftPlan shiftPlan in localList)
                    removeItems.Add(shiftPlan);
            });
            RemoveFromList($"{ViewUtil.GetEnumerableAsString(_persons)} with {_maxDays} max days", removeItems.ToList());
        }

        /// <summary>
        /// Counts the days on which the person fills any slot, so two slots on one day count once,
        /// and returns true when the count exceeds maxDays. With maxDays 5, six working days remove
        /// the plan; with the default 0, any working day does.
        /// </summary>
        private static bool CheckIfHoursThenMaxDays(Person person, ShiftPlan shiftPlan, int hours, int maxDays)
        {
            int days = 0;
            foreach ((Shift, Shift, Shift) shifts in shiftPlan.Shifts)
                if ((shifts.Item1 is not null && shifts.Item1.Persons.Contains(person))
                    || (shifts.Item2 is not null && shifts.Item2.Persons.Contains(person))
                    || (shifts.Item3 is not null && shifts.Item3.Persons.Contains(person)))
                    days++;
            return days > maxDays;
        }

        public void FilterPersonWithPersons()
        {
            List<ShiftPlan> shiftPlans = _appService.ShiftPlanService.GetAllShiftPlans().ToList();
            ConcurrentBag<ShiftPlan> removeItems = new();
            Parallel.ForEach(_persons, () => new List<ShiftPlan>(), (person, _, localList) =>
            {
                foreach (ShiftPlan shiftPlan in shiftPlans)
                    if (CheckPersonWithPersons(person, shiftPlan, _personsParameter))
                        localList.Add(shiftPlan);
                return localList;
            }, localList =>
            {
                foreach (ShiftPlan shiftPlan in localList)
                    removeItems.Add(shiftPlan);
            });
            RemoveFromList($"{ViewUtil.GetEnumerableAsString(_persons)} with {ViewUtil.GetEnumerableAsString(_personsParameter)}", removeItems.ToList());
        }

        /// <summary>
        /// Each slot position has a flag that can only fall from true to false. A day on which that
        /// slot is empty, lacks the person, or holds anyone from personsParameter clears it. The
        /// plan matches if any flag survives, such as a person on Item2 every day and never beside
        /// the listed persons. An empty personsParameter reduces this to working one slot every
        /// day, and a plan with no days matches.
        /// </summary>
        private static bool CheckPersonWithPersons(Person person, ShiftPlan shiftPlan, IEnumerable<Person> personsParameter)
        {
            bool b1 = true, b2 = true, b3 = true;
            foreach ((Shift, Shift, Shift) shifts in shiftPlan.Shifts)
            {
                if (shifts.Item1 is not null && shifts.Item1.Persons.Contains(person))
                    foreach (Person personParameter in personsParameter)
                        b1 = b1 && !shifts.Item1.Persons.Contains(personParameter);
                else
                    b1 = false;
                if (shifts.Item2 is not null && shifts.Item2.Persons.Contains(person))
                    foreach (Person personParameter in personsParameter)
                        b2 = b2 && !shifts.Item2.Persons.Contains(personParameter);
                else
                    b2 = false;
                if (shifts.Item3 is not null && shifts.Item3.Persons.Contains(person))
                    foreach (Person personParameter in personsParameter)
                        b3 = b3 && !shifts.Item3.Persons.Contains(personParameter);
                else
                    b3 = false;
            }
            return b1 || b2 || b3;
        }

        public void FilterPersonWithoutPersons()
        {
            List<ShiftPlan> shiftPlans = _appService.ShiftPlanService.GetAllShiftPlans().ToList();
            ConcurrentBag<ShiftPlan> removeItems = new();
            Parallel.ForEach(_persons, () => new List<ShiftPlan>(), (person, _, localList) =>
            {
                foreach (ShiftPlan shiftPlan in shiftPlans)
                    if (CheckPersonWithoutPersons(person, shiftPlan, _personsParameter))
                        localList.Add(shiftPlan);
                return localList;
            }, localList =>
            {
                foreach (ShiftPlan shiftPlan in localList)
                    removeItems.Add(shiftPlan);
            });
            RemoveFromList($"{ViewUtil.GetEnumerableAsString(_persons)} without {ViewUtil.GetEnumerableAsString(_personsParameter)}", removeItems.ToList());
        }

        /// <summary>
        /// Returns true on the first day where the person shares a slot with anyone from
        /// personsParameter; an empty personsParameter never matches.
        /// </summary>
        private static bool CheckPersonWithoutPersons(Person person, ShiftPlan shiftPlan, IEnumerable<Person> personsParameter)
        {
            foreach ((Shift, Shift, Shift) shifts in shiftPlan.Shifts)
            {
                if (shifts.Item1 is not null && shifts.Item1.Persons.Contains(person))
                    foreach (Person personParameter in personsParameter)
                        if (shifts.Item1.Persons.Contains(personParameter))
                            return true;
                if (shifts.Item2 is not null && shifts.Item2.Persons.Contains(person))
                    foreach (Person personParameter in personsParameter)
                        if (shifts.Item2.Persons.Contains(personParameter))
                            return true;
                if (shifts.Item3 is not null && shifts.Item3.Persons.Contains(person))
                    foreach (Person personParameter in personsParameter)
                        if (shifts.Item3.Persons.Contains(personParameter))
                            return true;
            }
            return false;
        }

        /// <summary>
        /// A plan is restored only if no other filter in Filters also lists it, compared by
        /// reference.
        /// </summary>
        public void UndoFilter(Filter inputFilter)
        {
            List<ShiftPlan> removeShiftPlans = new();
            // This is the filter's own list, not a copy, so the removals below also change
            // inputFilter.AffectedShiftPlans.
            List<ShiftPlan> affectedShiftPlans = inputFilter.AffectedShiftPlans;
            foreach (ShiftPlan shiftPlan in inputFilter.AffectedShiftPlans)
            {
                bool doBreak = false;
                foreach (Filter filter in Filters)
                {
                    if (filter != inputFilter)
                        foreach (ShiftPlan removeShiftPlan in filter.AffectedShiftPlans)
                            if (ReferenceEquals(shiftPlan, removeShiftPlan))
                            {
                                removeShiftPlans.Add(shiftPlan);
                                // Stops at the first other filter that holds the plan, so the plan
                                // is listed once.
                                doBreak = true;
                                break;
                            }
                    if (doBreak is true)
                        break;
                }
            }
            // Removal waits until after the loop because changing this list while enumerating it
            // would throw InvalidOperationException.
            foreach (ShiftPlan shiftPlan in removeShiftPlans)
                affectedShiftPlans.Remove(shiftPlan);
            foreach (ShiftPlan shiftPlan in affectedShiftPlans)
                _appService.ShiftPlanService.GetShiftPlans().Add(shiftPlan);
            Filters.Remove(inputFilter);
        }

        /// <summary>
        /// The Filter logs the de-duplicated list before the plans leave the working collection. If
        /// two filters log the same plan, undoing either one alone keeps it out.
        /// </summary>
        private void RemoveFromList(string sender, List<ShiftPlan> removeItems)
        {
            removeItems = removeItems.Distinct().ToList();
            Filters.Add(new(sender, removeItems));
            foreach (ShiftPlan shiftPlan in removeItems)
                _appService.ShiftPlanService.GetShiftPlans().Remove(shiftPlan);
        }

        /// <summary>
        /// Only swaps in a new empty log; removed plans stay out, and code holding the old
        /// collection keeps seeing its entries.
        /// </summary>
        public ObservableCollection<Filter> ResetAllFilters() => Filters = new();
    }
}
