/*
 * Hands the configuration registered in Program to the base controller, which answers the
 * api/reports routes.
 */
using Telerik.Reporting.Services.AspNetCore;
using Telerik.Reporting.Services.Engine;

namespace Example.Controllers
{
    public class ReportsController : ReportsControllerBase
    {
        public ReportsController(IReportServiceConfiguration configuration)
        {
            this.ReportServiceConfiguration = configuration;
        }
    }
}
