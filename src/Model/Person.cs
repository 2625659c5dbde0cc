/*
 * Observable person model for UI binding: each setter stores its field and raises PropertyChanged,
 * and shift-list changes also raise a change for the derived ShiftsString text. XML serialization
 * keeps only name, surname, hours and timesheet source. Shifts, timesheets and the derived text
 * are excluded, so they must be rebuilt after loading. Timesheets are filled from outside and
 * looked up by month name.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;

namespace SelleRix.Model;

[Serializable]
public class Person : INotifyPropertyChanged
{
    private string _firstName;
    private string _surname;
    private int _hours;
    private string _timeSheetSource;
    private ObservableCollection<Shift> _shifts;
    [XmlIgnore] private List<Timesheet> _timesheets;

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// XmlSerializer needs this parameterless constructor; it starts both collections empty so
    /// AddShift and Timesheets.Add work on a fresh or deserialized object.
    /// </summary>
    public Person()
    {
        _shifts = [];
        _timesheets = [];
    }

    public Person(string firstName, string surname, int hours, string timeSheetSource)
    {
        _firstName = firstName;
        _surname = surname;
        _hours = hours;
        _timeSheetSource = timeSheetSource;

        _shifts = [];
        _timesheets = [];
    }

    public string FirstName
    {
        get => _firstName;
        set
        {
            _firstName = value;
            OnPropertyChanged(nameof(FirstName));
        }
    }

    public string Surname
    {
        get => _surname;
        set
        {
            _surname = value;
            OnPropertyChanged(nameof(Surname));
        }
    }

    public int Hours
    {
        get => _hours;
        set
        {
            _hours = value;
            OnPropertyChanged(nameof(Hours));
        }
    }

    public string TimeSheetSource
    {
        get => _timeSheetSource;
        set
        {
            _timeSheetSource = value;
            OnPropertyChanged(nameof(TimeSheetSource));
        }
    }

    /// <summary>
    /// Concatenates each shift as its day, a space, its shift-in-day number and "; ", e.g. day
    /// Monday with number 2 gives "Monday 2; "; no shifts give an empty string.
    /// </summary>
    [XmlIgnore]
    public string ShiftsString
    {
        get
        {
            var result = "";
            foreach (var shift in _shifts)
            {
                result += shift.Day + " " + shift.ShiftInDay + "; ";
            }

            return result;
        }
    }

    [XmlIgnore]
    public List<Timesheet> Timesheets
    {
        get => _timesheets;
        set => _timesheets = value;
    }
    
    [XmlIgnore]
    public ObservableCollection<Shift> Shifts => _shifts;

    /// <summary>
    /// Mutate shifts through these methods so bindings on ShiftsString refresh; changes made
    /// directly on Shifts only raise the collection's own events.
    /// </summary>
    public void AddShift(Shift shift)
    {
        _shifts.Add(shift);
        OnPropertyChanged(nameof(ShiftsString));
    }

    public void RemoveShift(Shift shift)
    {
        _shifts.Remove(shift);
        OnPropertyChanged(nameof(ShiftsString));
    }

    public void ClearShifts()
    {
        _shifts.Clear();
        OnPropertyChanged(nameof(ShiftsString));
    }

    public override string ToString()
    {
        return _firstName;
    }

    /// <summary>
    /// Linear search with an exact, case-sensitive match on Month; it returns the first match, so a
    /// later timesheet for the same month is never returned, and null when none matches.
    /// </summary>
    public Timesheet? GetTimeSheetByMonth(string month)
    {
        foreach (var timesheet in _timesheets)
        {
            if (timesheet.Month == month) return timesheet;
        }
        return null;
    }
}
