// Stand-in for the report engine: clients, report instances and documents kept in the configuration's storage,
// documents rendered at once by ReportProcessor. The engine itself holds no state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Telerik.Reporting.Cache.Interfaces;
using Telerik.Reporting.Processing;

namespace Telerik.Reporting.Services.Engine
{
    public interface IReportEngine
    {
        string RegisterClient();

        void UnregisterClient(string clientID);

        List<Parameter> GetParameters(string clientID, string report, Dictionary<string, object> parameterValues);

        string CreateReportInstance(string clientID, string report, Dictionary<string, object> parameterValues);

        void DeleteReportInstance(string clientID, string instanceID);

        IEnumerable<object> ListRenderingExtensions();

        string CreateDocument(string clientID, string instanceID, string format, Dictionary<string, object> deviceInfo, bool useCache, string baseDocumentID, string actionID, IThreadContext threadContext);

        DocumentInfo GetDocumentInfo(string clientID, string instanceID, string documentID);

        PageData GetPage(string clientID, string instanceID, string documentID, int pageNumber);

        ResourceData GetResource(string clientID, string instanceID, string documentID, string resourceID);

        DocumentData GetDocument(string clientID, string instanceID, string documentID);

        void ExecuteIntaractiveAction(string clientID, string instanceID, string documentID, string actionID);

        void DeleteDocument(string clientID, string instanceID, string documentID);
    }

    public static class ReportEngineFactory
    {
        public static IReportEngine CreateReportEngine(IReportServiceConfiguration configuration)
        {
            return new ReportEngine(configuration.ReportResolver, configuration.Storage);
        }
    }

    public class Parameter
    {
        public string Name
        {
            get;
            set;
        }

        public object Value
        {
            get;
            set;
        }
    }

    public class DocumentInfo
    {
        public bool DocumentReady
        {
            get;
            set;
        }

        public int PageCount
        {
            get;
            set;
        }

        public bool DocumentMapAvailable
        {
            get;
            set;
        }

        public object BookmarkNodes
        {
            get;
            set;
        }

        public object DocumentMapNodes
        {
            get;
            set;
        }
    }

    public class PageData
    {
        public bool PageReady
        {
            get;
            set;
        }

        public int PageNumber
        {
            get;
            set;
        }

        public byte[] PageContent
        {
            get;
            set;
        }

        public byte[] PageStyles
        {
            get;
            set;
        }

        public byte[] PageActions
        {
            get;
            set;
        }
    }

    public class ResourceData
    {
        public byte[] Bytes
        {
            get;
            set;
        }
    }

    public class DocumentData
    {
        public byte[] Bytes
        {
            get;
            set;
        }

        public string MimeType
        {
            get;
            set;
        }

        public string DocumentName
        {
            get;
            set;
        }

        public string Extension
        {
            get;
            set;
        }
    }

    internal class ReportEngine : IReportEngine
    {
        private readonly IReportResolver resolver;

        private readonly IStorage storage;

        public ReportEngine(IReportResolver resolver, IStorage storage)
        {
            this.resolver = resolver;
            this.storage = storage;
        }

        public string RegisterClient()
        {
            string clientID = NewID();
            this.storage.SetValue(clientID, clientID);
            return clientID;
        }

        public void UnregisterClient(string clientID)
        {
            this.storage.RemoveValue(clientID);
        }

        public List<Parameter> GetParameters(string clientID, string report, Dictionary<string, object> parameterValues)
        {
            this.Find(clientID);
            return ReportProcessor.GetParameterNames(this.resolver.Resolve(report))
                .Select(name => new Parameter { Name = name, Value = parameterValues.GetValueOrDefault(name) })
                .ToList();
        }

        public string CreateReportInstance(string clientID, string report, Dictionary<string, object> parameterValues)
        {
            this.Find(clientID);
            string instanceID = NewID();
            this.storage.SetValue(Key(clientID, instanceID), new ReportInstance { Source = this.resolver.Resolve(report), Values = parameterValues });
            return instanceID;
        }

        public void DeleteReportInstance(string clientID, string instanceID)
        {
            this.Find(clientID, instanceID);
            this.storage.RemoveValue(Key(clientID, instanceID));
        }

        public IEnumerable<object> ListRenderingExtensions()
        {
            // Lists only the HTML and TXT entries of ReportProcessor.Formats in this stub; the
            // real engine also offers formats such as PDF.
            return ReportProcessor.Formats.Select(format => new { Name = format.Key, format.Value.MimeType, format.Value.Extension }).ToList();
        }

        public string CreateDocument(string clientID, string instanceID, string format, Dictionary<string, object> deviceInfo, bool useCache, string baseDocumentID, string actionID, IThreadContext threadContext)
        {
            var instance = (ReportInstance)this.Find(clientID, instanceID);
            if (!ReportProcessor.Formats.ContainsKey(format))
            {
                throw new ArgumentException("Unknown format: " + format);
            }

            if (!string.IsNullOrEmpty(actionID) && !((ReportDocument)this.Find(clientID, instanceID, baseDocumentID)).Actions.Contains(actionID))
            {
                throw new KeyNotFoundException("Unknown action: " + actionID);
            }

            threadContext.Apply();

            string documentID = NewID();
            string resourcePath = string.Format("{0}/clients/{1}/instances/{2}/documents/{3}/resources", deviceInfo["BasePath"], clientID, instanceID, documentID);
            var document = new ReportDocument { Format = format, Name = ReportProcessor.GetName(instance.Source) };
            var culture = CultureInfo.GetCultureInfo((string)deviceInfo["CurrentCulture"]);
            document.Text = ReportProcessor.Render(instance.Source, format, instance.Values, culture, resourcePath, document.Resources);
            this.storage.SetValue(Key(clientID, instanceID, documentID), document);
            return documentID;
        }

        public DocumentInfo GetDocumentInfo(string clientID, string instanceID, string documentID)
        {
            var document = (ReportDocument)this.Find(clientID, instanceID, documentID);
            // Always ready in this stub because CreateDocument renders before returning; the real
            // engine renders in the background and can report a document as not ready yet.
            return new DocumentInfo { DocumentReady = true, PageCount = document.Pages.Length };
        }

        public PageData GetPage(string clientID, string instanceID, string documentID, int pageNumber)
        {
            var document = (ReportDocument)this.Find(clientID, instanceID, documentID);
            if (pageNumber < 1 || pageNumber > document.Pages.Length)
            {
                throw new KeyNotFoundException("Unknown page: " + pageNumber);
            }

            return new PageData { PageReady = true, PageNumber = pageNumber, PageContent = Encoding.UTF8.GetBytes(document.Pages[pageNumber - 1]) };
        }

        public ResourceData GetResource(string clientID, string instanceID, string documentID, string resourceID)
        {
            var document = (ReportDocument)this.Find(clientID, instanceID, documentID);
            byte[] bytes;
            if (!document.Resources.TryGetValue(resourceID, out bytes))
            {
                throw new KeyNotFoundException("Unknown resource: " + resourceID);
            }

            return new ResourceData { Bytes = bytes };
        }

        public DocumentData GetDocument(string clientID, string instanceID, string documentID)
        {
            var document = (ReportDocument)this.Find(clientID, instanceID, documentID);
            var format = ReportProcessor.Formats[document.Format];
            return new DocumentData { Bytes = Encoding.UTF8.GetBytes(document.Text), MimeType = format.MimeType, DocumentName = document.Name, Extension = format.Extension };
        }

        public void ExecuteIntaractiveAction(string clientID, string instanceID, string documentID, string actionID)
        {
            var document = (ReportDocument)this.Find(clientID, instanceID, documentID);
            document.Actions.Add(actionID);
            this.storage.SetValue(Key(clientID, instanceID, documentID), document);
        }

        public void DeleteDocument(string clientID, string instanceID, string documentID)
        {
            this.Find(clientID, instanceID, documentID);
            this.storage.RemoveValue(Key(clientID, instanceID, documentID));
        }

        private object Find(params string[] ids)
        {
            object value = null;
            for (int count = 1; count <= ids.Length; count++)
            {
                value = this.storage.GetValue(Key(ids.Take(count).ToArray()));
                if (value == null)
                {
                    throw new KeyNotFoundException("Unknown ID: " + ids[count - 1]);
                }
            }

            return value;
        }

        private static string Key(params string[] ids)
        {
            return string.Join("/", ids);
        }

        private static string NewID()
        {
            return Guid.NewGuid().ToString("N");
        }

        private class ReportInstance
        {
            public ReportSource Source
            {
                get;
                set;
            }

            public Dictionary<string, object> Values
            {
                get;
                set;
            }
        }

        private class ReportDocument
        {
            public string Format
            {
                get;
                set;
            }

            public string Name
            {
                get;
                set;
            }

            public string Text
            {
                get;
                set;
            }

            public string[] Pages
            {
                get
                {
                    return this.Text.Split('\f');
                }
            }

            public Dictionary<string, byte[]> Resources
            {
                get;
                set;
            } = new Dictionary<string, byte[]>();

            public HashSet<string> Actions
            {
                get;
                set;
            } = new HashSet<string>();
        }
    }
}
