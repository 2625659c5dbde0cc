/*
 * Holds one month's entries, each a start time, an end time and a flag; the constructor copies the
 * given entries into its own list.
 */
namespace SelleRix.Model;

public class Timesheet
{
    public Timesheet(string month, List<(DateTime, DateTime, bool)> value)
    {
        Month = month;
        _value.AddRange(value);
    }

    private List<(DateTime, DateTime, bool)> _value = new();
    public List<(DateTime, DateTime, bool)> Value
    {
        get => _value;
        set => _value = value;
    }
    
    public string Month { get; }
}
