/*
 * Request body that names a report and its parameter values. The controller refuses an empty
 * report and converts the values to plain objects before use.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Telerik.Reporting.Services.AspNetCore
{
    public class ClientReportSource
    {
        [JsonProperty("report")]
        public string Report
        {
            get;
            set;
        }

        [JsonProperty("parameterValues")]
        public Dictionary<string, object> ParameterValues
        {
            get;
            set;
        }
    }
}
