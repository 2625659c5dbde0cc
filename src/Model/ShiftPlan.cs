/*
 * Holds a plan as a list of shift triples, copied into an ObservableCollection so listeners are
 * notified when entries are added or removed, and renders the plan as one line of text.
 */
using System.Collections.ObjectModel;
using SelleRix.Service;

namespace SelleRix.Model;



public class ShiftPlan
{
    private readonly AppService _appService;
    private readonly ObservableCollection<(Shift, Shift, Shift)> _shifts;

    public ShiftPlan(AppService appService, List<(Shift, Shift, Shift)> shifts)
    { 
        _appService = appService;
        _shifts = new ObservableCollection<(Shift, Shift, Shift)>();
        foreach (var shift in shifts)
        {
            _shifts.Add(shift);
        }
    }

    /// <summary>
    /// Returns the live collection, so callers' edits change this plan directly.
    /// </summary>
    public ObservableCollection<(Shift, Shift, Shift)> Shifts
    {
        get { return _shifts; }
    }
    
    
    public override string ToString()
    {
        
        // Builds "shift (person, person); " for each non-null shift. The inner Remove drops the
        // last ", " after the names, and the final Remove drops the trailing "; ". So one shift S
        // with persons A and B gives "S (A, B)".
        string result = string.Empty;
        
        foreach (var tuple in _shifts)
        {
            if (tuple.Item1 != null)
            {
                result += tuple.Item1?.ToString() + " (";
                foreach (Person person in tuple.Item1.Persons)
                {
                    result += person + ", ";
                }
                result = result.Remove(result.Length-2);
                result += "); ";
            }
            if (tuple.Item2 != null)
            {
                result += tuple.Item2?.ToString() + " (";
                foreach (Person person in tuple.Item2.Persons)
                {
                    result += person + ", ";
                }
                result = result.Remove(result.Length-2);
                result += "); ";
            }
            if (tuple.Item3 != null)
            {
                result += tuple.Item3?.ToString() + " (";
                foreach (Person person in tuple.Item3.Persons)
                {
                    result += person + ", ";
                }
                result = result.Remove(result.Length-2);
                result += "); ";
            }
        }

        if (result != string.Empty)
        {
            result = result.Remove(result.Length-2);
        }

        return result;
    }
}
