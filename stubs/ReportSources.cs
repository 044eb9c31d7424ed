// Stand-in for the report engine's report sources: where a report's text comes from.
namespace Telerik.Reporting
{
    public abstract class ReportSource
    {
    }

    public class UriReportSource : ReportSource
    {
        public string Uri
        {
            get;
            set;
        }
    }

    public class TypeReportSource : ReportSource
    {
        public string TypeName
        {
            get;
            set;
        }
    }
}
