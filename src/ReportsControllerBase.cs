/*
 * Exposes the report engine over HTTP. A client registers, creates a report instance from a report
 * string and parameters, asks for a document in a format, polls its info and pages, then fetches
 * the document and its resources and deletes what it created. Every engine call goes through an
 * engine built lazily and held per controller instance, created from ReportServiceConfiguration
 * or, when that is unset, from the overridable CreateReportResolver and CreateStorage hooks.
 * Status codes are set on the response before each result is returned, and thrown exceptions
 * become error responses through ReportsExceptionFilter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Telerik.Reporting.Cache.Interfaces;
using Telerik.Reporting.Processing;
using Telerik.Reporting.Services.Engine;

namespace Telerik.Reporting.Services.AspNetCore
{
    [Route("api/[controller]")]
    [ReportsExceptionFilter]
    public abstract class ReportsControllerBase : Controller
    {
        private IReportEngine engine;

        /// <summary>
        /// Shared by every instance and built once in the static constructor.
        /// </summary>
        private static JsonSerializerSettings jsonSerializerSettings;

        [HttpPut("clients/{clientID}/instances/{instanceID}/documents/{documentID}/actions/{actionID}")]
        public virtual void ExecuteInteractiveAction(string clientID, string instanceID, string documentID, string actionID)
        {
            // No body is returned; the response carries only status 200.
            this.Engine.ExecuteIntaractiveAction(clientID, instanceID, documentID, actionID);

            SetResponseStatusCode(HttpStatusCode.OK);
        }

        [HttpPost("clients")]
        public virtual IActionResult RegisterClient()
        {
            // The engine issues the ID, and every later route takes it as clientID.
            var clientID = this.Engine.RegisterClient();

            return CreateJsonResponse(HttpStatusCode.OK, new
            {
                clientID
            });
        }

        [HttpDelete("clients/{clientID}")]
        public virtual void UnregisterClient(string clientID)
        {
            this.Engine.UnregisterClient(clientID);

            SetResponseStatusCode(HttpStatusCode.NoContent);
        }

        public IReportServiceConfiguration ReportServiceConfiguration
        {
            get;
            set;
        }

        private IReportEngine Engine
        {
            get
            {
                // Built on first use, after ReportServiceConfiguration may have been set on this
                // instance; later calls on the same instance reuse it.
                if (this.engine == null)
                {
                    this.CallObsoleteConfigurationMembers();

                    this.ReportServiceConfiguration.Validate();
                    this.engine = ReportEngineFactory.CreateReportEngine(ReportServiceConfiguration);
                }

                return this.engine;
            }
        }

        private void CallObsoleteConfigurationMembers()
        {
            // Runs only when no configuration was set, and assigns one only if at least one hook
            // returned a resolver or storage.
            if (this.ReportServiceConfiguration == null)
            {
                ReportServiceConfiguration configuration = new ReportServiceConfiguration();
                configuration.ReportResolver = this.CreateReportResolver();
                configuration.Storage = this.CreateStorage();

                if (configuration.ReportResolver != null || configuration.Storage != null)
                {
                    this.ReportServiceConfiguration = configuration;
                }
            }
        }

        /// <summary>
        /// Joins PathBase and Path and cuts at the first "/clients/". For PathBase "/app" and Path
        /// "/api/reports/clients/1/instances/2/documents" it returns "/app/api/reports". A path
        /// without that segment comes back whole.
        /// </summary>
        protected virtual string GetBasePath()
        {
            var request = this.Request;
            string path = AppendPath(request.Path, AppendPath(request.PathBase, string.Empty));

            int idx = path.IndexOf("/clients/");
            if (idx > -1)
            {
                return path.Substring(0, idx);
            }

            return path;
        }

        /// <summary>
        /// Hook used only when ReportServiceConfiguration is not set; returning null supplies no
        /// resolver.
        /// </summary>
        protected virtual IReportResolver CreateReportResolver()
        {
            return null;
        }

        protected virtual ICache CreateCache()
        {
            return null;
        }

        /// <summary>
        /// Wraps the cache from CreateCache in storage; a null cache gives null storage.
        /// </summary>
        protected virtual IStorage CreateStorage()
        {
            ICache cache = this.CreateCache();
            if (cache == null)
            {
                return null;
            }

            return StorageFactory.CreateStorage(cache);
        }

        [HttpPost("clients/{clientID}/instances/{instanceID}/documents")]
        public virtual IActionResult CreateDocument(string clientID, string instanceID, [FromBody]CreateDocumentArgs args)
        {
            // Converts JSON tokens to plain values; a missing DeviceInfo gives an empty
            // dictionary.
            Dictionary<string, object> deviceInfo = ServiceHelper.ConvertFromJson(args.DeviceInfo);

            // EnsureValue only adds keys that are missing, so a culture or base path sent by the
            // client wins over the server's.
            deviceInfo.EnsureValue("CurrentCulture", CultureInfo.CurrentCulture.Name);
            deviceInfo.EnsureValue("CurrentUICulture", CultureInfo.CurrentUICulture.Name);

            deviceInfo.EnsureValue("BasePath", this.GetBasePath());

            // The reply is always 202 Accepted with the new documentID; readiness is read later
            // through the info route.
            string documentID =  this.Engine.CreateDocument(
                                                clientID,
                                                instanceID,
                                                args.Format,
                                                deviceInfo,
                                                args.UseCache,
                                                args.BaseDocumentID,
                                                args.ActionID,
                                                ThreadContext.Current);

            return CreateJsonResponse(HttpStatusCode.Accepted, new
            {
                documentID
            });
        }

        [HttpDelete("clients/{clientID}/instances/{instanceID}/documents/{documentID}")]
        public virtual void DeleteDocument(string clientID, string instanceID, string documentID)
        {
            this.Engine.DeleteDocument(clientID, instanceID, documentID);

            SetResponseStatusCode(HttpStatusCode.NoContent);
        }

        [HttpGet("clients/{clientID}/instances/{instanceID}/documents/{documentID}/info")]
        public virtual IActionResult GetDocumentInfo(string clientID, string instanceID, string documentID)
        {
            DocumentInfo info = this.Engine.GetDocumentInfo(clientID, instanceID, documentID);

            // Returns 200 when the document is ready and 202 while it is not, with the same body
            // shape either way.
            return CreateJsonResponse(info.DocumentReady ? HttpStatusCode.OK : HttpStatusCode.Accepted,
            new
            {
                documentReady = info.DocumentReady,
                pageCount = info.PageCount,
                documentMapAvailable = info.DocumentMapAvailable,
                bookmarkNodes = info.BookmarkNodes,
                documentMapNodes = info.DocumentMapNodes
            });
        }

        [HttpGet("clients/{clientID}/instances/{instanceID}/documents/{documentID}")]
        [AllowAnonymous]
        public virtual IActionResult GetDocument(string clientID, string instanceID, string documentID)
        {
            DocumentData document = this.Engine.GetDocument(clientID, instanceID, documentID);

            // Only an exact, case-insensitive "inline" in the response-content-disposition query
            // serves the bytes without a file name. Anything else, including no value, sends an
            // attachment named from the document; for example, "Invoice" and "pdf" give
            // "Invoice.pdf".
            if (string.Equals(this.Request.Query["response-content-disposition"].FirstOrDefault(), "inline", StringComparison.InvariantCultureIgnoreCase))
            {
                return this.File(document.Bytes, document.MimeType);
            }

            return this.File(document.Bytes, document.MimeType, string.Format("{0}.{1}", document.DocumentName, document.Extension));
        }

        [HttpGet("formats")]
        public virtual JsonResult GetDocumentFormats()
        {
            // Returns the engine's rendering extensions, serialized with the shared camelCase
            // settings.
            return CreateJsonResponse(HttpStatusCode.OK, this.Engine.ListRenderingExtensions());
        }

        [HttpPost("clients/{clientID}/instances")]
        public virtual IActionResult CreateInstance(string clientID, [FromBody]ClientReportSource reportSource)
        {
            // A null or empty report is refused with 400 before the engine is touched.
            string report = reportSource.Report;
            if (string.IsNullOrEmpty(report))
            {
                return CreateResponse(HttpStatusCode.BadRequest, "Missing report name");
            }

            var instanceID = this.Engine.CreateReportInstance(clientID, report, ServiceHelper.ConvertFromJson(reportSource.ParameterValues));

            // 201 Created carries the instance ID in the body only; no Location header is set.
            return CreateJsonResponse(HttpStatusCode.Created, new
            {
                instanceID
            });
        }

        [HttpDelete("clients/{clientID}/instances/{instanceID}")]
        public virtual void DeleteInstance(string clientID, string instanceID)
        {
            this.Engine.DeleteReportInstance(clientID, instanceID);

            SetResponseStatusCode(HttpStatusCode.NoContent);
        }

        [HttpPost("clients/{clientID}/parameters")]
        public virtual IActionResult GetParameters(string clientID, [FromBody]ClientReportSource reportSource)
        {
            string report = reportSource.Report;
            if (string.IsNullOrEmpty(report))
            {
                return CreateResponse(HttpStatusCode.BadRequest, "Missing report name");
            }

            // Creates nothing. It returns, with 200, the engine's parameter list for the report
            // and the given values.
            List<Parameter> parameters = this.Engine.GetParameters(clientID, report, ServiceHelper.ConvertFromJson(reportSource.ParameterValues));
            return CreateJsonResponse(HttpStatusCode.OK, parameters);
        }

        [HttpGet("clients/{clientID}/instances/{instanceID}/documents/{documentID}/pages/{pageNumber}")]
        public virtual IActionResult GetPage(string clientID, string instanceID, string documentID, int pageNumber)
        {
            PageData page = this.Engine.GetPage(clientID, instanceID, documentID, pageNumber);

            string content = null;
            string styles = null;
            string actions = null;

            // Page bytes are decoded only when the page is ready. Otherwise content, styles and
            // actions stay null and the reply is 202.
            if (page.PageReady)
            {
                Encoding encoding = new UTF8Encoding(false);

                content = encoding.GetString(page.PageContent);

                // A ready page may lack styles or actions, which are then sent as null; content is
                // decoded without a check.
                if (page.PageStyles != null)
                {
                    styles = encoding.GetString(page.PageStyles);
                }

                if (page.PageActions != null)
                {
                    actions = encoding.GetString(page.PageActions);
                }
            }

            // Null fields are still written, because the shared settings include nulls.
            return CreateJsonResponse(page.PageReady ? HttpStatusCode.OK : HttpStatusCode.Accepted,
            new
            {
                pageReady = page.PageReady,
                pageNumber = page.PageNumber,
                content = content,
                styles = styles,
                actionInfos = actions
            });
        }

        [HttpGet("clients/{clientID}/instances/{instanceID}/documents/{documentID}/resources/{resourceID}")]
        [AllowAnonymous]
        public virtual void GetResource(string clientID, string instanceID, string documentID, string resourceID)
        {
            ResourceData resource = this.Engine.GetResource(clientID, instanceID, documentID, resourceID);

            byte[] data = resource.Bytes;
            // The body is written with the synchronous Stream.Write, which servers such as Kestrel
            // reject unless synchronous IO is enabled for this request.
            this.HttpContext.Features.Get<IHttpBodyControlFeature>().AllowSynchronousIO = true;
            this.Response.Body.Write(data, 0, data.Length);
        }

        [HttpGet]
        [AllowAnonymous]
        [HttpGet("resources/{folder}/{resourceName}")]
        public virtual IActionResult GetResource(string folder, string resourceName)
        {
            string mimeType = string.Empty;
            // Resources embedded in this assembly are tried first, then the engine's own
            // resources, which also supply the MIME type.
            var stream = ResourceManager.Instance.GetResourceStream(folder, resourceName, out mimeType);
            if (stream == null)
            {
                stream = ResourcesEngine.GetResource(folder, resourceName);
                if (stream != null)
                {
                    mimeType = ResourcesEngine.GetMimeType(resourceName);
                }
            }

            if (stream == null)
            {
                // Neither source had the resource, so the reply is 404.
                return this.NotFound();
            }

            var fileStreamResult = new FileStreamResult(stream, mimeType);

            // 86400 seconds lets clients cache the resource for one day.
            this.Response.Headers.Add("Cache-Control", new StringValues("max-age=" + 86400.ToString()));

            return fileStreamResult;
        }

        /// <summary>
        /// Sets the status on the response and returns a JsonResult with no status of its own, so
        /// that status is the one sent.
        /// </summary>
        public JsonResult CreateJsonResponse(HttpStatusCode statusCode, object result)
        {
            SetResponseStatusCode(statusCode);

            return new JsonResult(result, jsonSerializerSettings);
        }

        /// <summary>
        /// A plain ObjectResult, so the value goes through the app's normal output formatters
        /// instead of the shared JSON settings.
        /// </summary>
        private ObjectResult CreateResponse(HttpStatusCode statusCode, object value)
        {
            SetResponseStatusCode(statusCode);

            return new ObjectResult(value);
        }

        private static JsonSerializerSettings CreateJsonSerializerSettings()
        {
            // CamelCase names match the client's keys, nulls are kept, and DateTime kinds are
            // treated as unspecified.
            return new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                NullValueHandling = NullValueHandling.Include,
                DateTimeZoneHandling = DateTimeZoneHandling.Unspecified
            };
        }

        /// <summary>
        /// Appends path to basePath only when it has a value, so an empty PathBase adds nothing.
        /// </summary>
        private static string AppendPath(PathString path, string basePath)
        {
            if (path.HasValue)
            {
                basePath += path.Value;
            }

            return basePath;
        }

        private void SetResponseStatusCode(HttpStatusCode statusCode)
        {
            this.Response.StatusCode = (int)statusCode;
        }

        /// <summary>
        /// Runs once before the type is first used and fills the shared serializer settings.
        /// </summary>
        static ReportsControllerBase()
        {
            jsonSerializerSettings = CreateJsonSerializerSettings();
        }
    }

    internal static class DictionaryUtils
    {
        /// <summary>
        /// Sets the key only when it is absent; an existing entry, even one with a null value, is
        /// kept.
        /// </summary>
        public static void EnsureValue(this Dictionary<string, object> dictionary, string key, object value)
        {
            if (!dictionary.ContainsKey(key))
            {
                dictionary[key] = value;
            }
        }
    }
}
