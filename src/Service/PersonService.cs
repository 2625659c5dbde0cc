/*
 * Keeps the list of persons, loaded from file when the service is built, and sorts each person
 * into one of three lists by timesheet source. Adding and editing go through AddToTimeSheetList,
 * and deleting clears every list, so a person sits in at most one of the three. Shift links are
 * kept on both sides: the person's own shift list is changed here, and the shift side is changed
 * only when it does not already match.
 */
using SelleRix.FileIO;
using SelleRix.Model;
using SelleRix.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SelleRix.Service
{
    public class PersonService
    {
        private readonly AppService _appService;
        private readonly ObservableCollection<Person> _persons;
        private readonly List<Person> _randomTimeSheets, _googleTimeSheets, _randomGoogleTimeSheets;

        public PersonService(AppService appService)
        {
            _appService = appService;
            _persons = new();
            _randomTimeSheets = new();
            _googleTimeSheets = new();
            _randomGoogleTimeSheets = new();
            LoadPersonsFromFile();
        }

        private void LoadPersonsFromFile()
        {
            foreach (Person person in LoadDataFromFile.LoadPersons())
            {
                _persons.Add(person);
                AddToTimeSheetList(person);
            }
        }

        public ObservableCollection<Person> GetPersonList() => _persons;
        public List<Person> GetRandomTimeSheetList() => _randomTimeSheets;
        public List<Person> GetGoogleTimeSheetList() => _googleTimeSheets;
        public List<Person> GetRandomGoogleTimeSheetList() => _randomGoogleTimeSheets;

        /// <summary>
        /// int.Parse throws on text that is not a whole number in int range, before the person is
        /// added anywhere.
        /// </summary>
        public Person AddNewPerson(string firstName, string surname, string hours, string timeSheetSource)
        {
            Person person = new(firstName, surname, int.Parse(hours), timeSheetSource);
            _persons.Add(person);
            AddToTimeSheetList(person);
            return person;
        }

        /// <summary>
        /// A null argument leaves that field as it was. The person is then re-sorted, and a source
        /// matching none of the three constants leaves them in whichever list held them before.
        /// </summary>
        public void EditPerson(Person person, string firstName, string surname, int? hours, string timeSheetSource)
        {
            if (firstName is not null)
                person.FirstName = firstName;
            if (surname is not null)
                person.Surname = surname;
            if (hours.HasValue)
                person.Hours = hours.Value;
            if (timeSheetSource is not null)
                person.TimeSheetSource = timeSheetSource;
            AddToTimeSheetList(person);
        }

        private void AddToTimeSheetList(Person person)
        {
            if (person.TimeSheetSource == Constants.TimeSheetSourceRandom)
            {
                if (!_randomTimeSheets.Contains(person))
                    _randomTimeSheets.Add(person);
                _googleTimeSheets.Remove(person);
                _randomGoogleTimeSheets.Remove(person);
            }
            else if (person.TimeSheetSource == Constants.TimeSheetSourceGoogle)
            {
                _randomTimeSheets.Remove(person);
                if (!_googleTimeSheets.Contains(person))
                    _googleTimeSheets.Add(person);
                _randomGoogleTimeSheets.Remove(person);
            }
            else if(person.TimeSheetSource == Constants.TimeSheetSourceRandomGoogle)
            {
                _randomTimeSheets.Remove(person);
                _googleTimeSheets.Remove(person);
                if (!_randomGoogleTimeSheets.Contains(person))
                    _randomGoogleTimeSheets.Add(person);
            }
        }
            

        /// <summary>
        /// The person is taken off their shifts first, then out of all four lists; Remove ignores
        /// lists that do not hold them.
        /// </summary>
        public void DeletePerson(Person person)
        {
            _appService.ShiftService.RemovePerson(person);
            _persons.Remove(person);
            _randomTimeSheets.Remove(person);
            _googleTimeSheets.Remove(person);
            _randomGoogleTimeSheets.Remove(person);
        }

        public void SetShiftsForPerson(Person person, IEnumerable<Shift> shifts)
        {
            // Each old shift drops the person before the person's list is cleared, since
            // afterwards the old shifts could no longer be found.
            foreach (Shift shift in person.Shifts)
                shift.RemovePerson(person);
            person.ClearShifts();
            AddShiftsToPerson(person, shifts);
        }

        public void AddShiftToPerson(Person person, Shift shift)
        {
            person.AddShift(shift);
            // For a shift that already lists the person, only the person's side changes.
            if (!shift.Persons.Contains(person))
                _appService.ShiftService.AddPersonToShift(shift, person);
        }

        public void AddShiftsToPerson(Person person, IEnumerable<Shift> shifts)
        {
            foreach (Shift shift in shifts)
                AddShiftToPerson(person, shift);
        }

        public void RemoveShiftFromPerson(Person person, Shift shift)
        {
            person.RemoveShift(shift);
            if (shift.Persons.Contains(person))
                _appService.ShiftService.RemovePersonFromShift(shift, person);
        }

        public void RemoveShiftsFromPerson(Person person, IEnumerable<Shift> shifts)
        {
            foreach (Shift shift in shifts)
                RemoveShiftFromPerson(person, shift);
        }

        /// <summary>
        /// Only the timesheet entries are cleared; membership in the source lists stays.
        /// </summary>
        public void ClearTimeSheets()
        {
            foreach (Person person in _persons)
                person.Timesheets.Clear();
        }
    }
}
