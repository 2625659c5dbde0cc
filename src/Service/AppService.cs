/*
 * Creates each service once and passes this object to every one, so services reach each other
 * through its properties.
 */
namespace SelleRix.Service
{
    public class AppService
    {
        public AppService()
        {
            // Services are created in this order, so properties set later are still null while an
            // earlier service's constructor runs.
            PersonService = new PersonService(this);
            ShiftService = new ShiftService(this);
            ShiftPlanService = new ShiftPlanService(this);
            FilterService = new FilterService(this);
            TimesheetService = new TimesheetService(this);
        }

        public PersonService PersonService { get; }
        public ShiftService ShiftService { get; }
        public ShiftPlanService ShiftPlanService { get; }
        public FilterService FilterService { get; }
        public TimesheetService TimesheetService { get; }
    }
}
