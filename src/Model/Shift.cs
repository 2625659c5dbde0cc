/*
 * Observable shift model built the same way as Person: every setter raises PropertyChanged,
 * StartTime and EndTime also raise it for the derived Time text, and person-list changes raise it
 * for PersonsString. XML serialization keeps day, start and end time, duration, shift-in-day
 * number and the person-count limits. The assigned persons and both derived strings are excluded.
 * ToString gives the day plus the formatted time range.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;

namespace SelleRix.Model;

[Serializable]
public class Shift : INotifyPropertyChanged
{
    private string _day;
    private string _startTime;
    private string _endTime;
    private int _duration;
    private int _shiftInDay;
    private int _maxPersonCount;
    private int _minPersonCount;
    private ObservableCollection<Person> _persons;

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// XmlSerializer requires this constructor; it creates the empty person list, and the string
    /// fields stay null until set.
    /// </summary>
    public Shift()
    {
        _persons = [];
    }

    public Shift(string day, string startTime, string endTime, int duration, int shiftInDay,
        int maxPersonCount, int minPersonCount)
    {
        _day = day;
        _startTime = startTime;
        _endTime = endTime;
        _duration = duration;
        _shiftInDay = shiftInDay;
        _maxPersonCount = maxPersonCount;
        _minPersonCount = minPersonCount;

        _persons = [];
    }

    public string Day
    {
        get => _day;
        set
        {
            _day = value;
            OnPropertyChanged(nameof(Day));
        }
    }

    /// <summary>
    /// Splits both times on ':' and pads hours and minutes to two digits, e.g. start "9:5" and end
    /// "17:30" give "09:05 - 17:30"; both times must be set and contain a colon, because index 1 of
    /// each split is read.
    /// </summary>
    [XmlIgnore]
    public string Time
    {
        get
        {
            var startTimeSplited = _startTime.Split(':');
            var endTimeSplited = _endTime.Split(':');

            return startTimeSplited[0].PadLeft(2, '0') + ":" + startTimeSplited[1].PadLeft(2, '0') + " - " +
                   endTimeSplited[0].PadLeft(2, '0') + ":" + endTimeSplited[1].PadLeft(2, '0');
        }
    }

    public string StartTime
    {
        get => _startTime;
        set
        {
            _startTime = value;
            OnPropertyChanged(nameof(StartTime));
            OnPropertyChanged(nameof(Time));
        }
    }

    public string EndTime
    {
        get => _endTime;
        set
        {
            _endTime = value;
            OnPropertyChanged(nameof(EndTime));
            OnPropertyChanged(nameof(Time));
        }
    }

    public int Duration
    {
        get => _duration;
        set
        {
            _duration = value;
            OnPropertyChanged(nameof(Duration));
        }
    }

    public int ShiftInDay
    {
        get => _shiftInDay;
        set
        {
            _shiftInDay = value;
            OnPropertyChanged(nameof(ShiftInDay));
        }
    }

    public int MaxPersonCount
    {
        get => _maxPersonCount;
        set
        {
            _maxPersonCount = value;
            OnPropertyChanged(nameof(MaxPersonCount));
        }
    }

    public int MinPersonCount
    {
        get => _minPersonCount;
        set
        {
            _minPersonCount = value;
            OnPropertyChanged(nameof(MinPersonCount));
        }
    }

    /// <summary>
    /// Joins each assigned person's first name followed by "; ", so two persons give two ";
    /// "-terminated names and an empty list gives an empty string.
    /// </summary>
    [XmlIgnore]
    public string PersonsString
    {
        get
        {
            var result = "";
            foreach (var person in _persons)
            {
                result += person.FirstName + "; ";
            }

            return result;
        }
    }

    [XmlIgnore]
    public ObservableCollection<Person> Persons => _persons;

    /// <summary>
    /// Use these methods rather than Persons directly so bindings on PersonsString are told to
    /// refresh; the collection raises its own change events either way.
    /// </summary>
    public void AddPerson(Person person)
    {
        _persons.Add(person);
        OnPropertyChanged(nameof(PersonsString));
    }

    public void RemovePerson(Person person)
    {
        _persons.Remove(person);
        OnPropertyChanged(nameof(PersonsString));
    }

    public void ClearPersons()
    {
        _persons.Clear();
        OnPropertyChanged(nameof(PersonsString));
    }

    public override string ToString()
    {
        return Day + " " + Time;
    }
}
