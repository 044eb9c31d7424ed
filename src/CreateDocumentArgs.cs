/*
 * JSON body for creating a document. Each property is bound from its camelCase key and passed as
 * is to the engine's CreateDocument call, except DeviceInfo, which is converted to plain values
 * and given culture and base path defaults.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Telerik.Reporting.Services.AspNetCore
{
    public class CreateDocumentArgs
    {
        [JsonProperty("format")]
        public string Format
        {
            get;
            set;
        }

        [JsonProperty("deviceInfo")]
        public Dictionary<string, object> DeviceInfo
        {
            get;
            set;
        }

        [JsonProperty("useCache")]
        public bool UseCache
        {
            get;
            set;
        }

        [JsonProperty("baseDocumentID")]
        public string BaseDocumentID
        {
            get;
            set;
        }

        [JsonProperty("actionID")]
        public string ActionID
        {
            get;
            set;
        }
    }
}
