/*
 * Plain data holder pairing a filter string with the shift plans it affects.
 */
namespace SelleRix.Model
{
    public class Filter(string filterString, List<ShiftPlan> affectedShiftPlans)
    {
        public List<ShiftPlan> AffectedShiftPlans { get; set; } = affectedShiftPlans;
        public string FilterString { get; set; } = filterString;
    }
}
