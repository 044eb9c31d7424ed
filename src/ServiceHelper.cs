using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Telerik.Reporting.Services.AspNetCore
{
    internal class ServiceHelper
    {
        public ServiceHelper()
        {
        }
    }
}
