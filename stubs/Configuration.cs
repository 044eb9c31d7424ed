// Stand-in for the report engine's service configuration, resolver and thread context contracts,
// error helper and viewer-file lookup.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Microsoft.AspNetCore.StaticFiles;
using Telerik.Reporting.Cache.Interfaces;

namespace Telerik.Reporting.Services.Engine
{
    public interface IReportResolver
    {
        ReportSource Resolve(string report);
    }

    public interface IThreadContext
    {
        void Apply();
    }

    public interface IReportServiceConfiguration
    {
        IReportResolver ReportResolver
        {
            get;
        }

        IStorage Storage
        {
            get;
        }

        void Validate();
    }

    public class ReportServiceConfiguration : IReportServiceConfiguration
    {
        public IReportResolver ReportResolver
        {
            get;
            set;
        }

        public IStorage Storage
        {
            get;
            set;
        }

        public void Validate()
        {
            if (this.ReportResolver == null || this.Storage == null)
            {
                throw new InvalidOperationException("The report service configuration needs a ReportResolver and a Storage.");
            }
        }
    }

    public static class ErrorHelper
    {
        public static (string Message, HttpStatusCode StatusCode) GetErrorInfo(Exception e)
        {
            return (e.Message, e is KeyNotFoundException ? HttpStatusCode.NotFound : HttpStatusCode.InternalServerError);
        }

        public static object CreateHttpError(string message, Exception e)
        {
            return new
            {
                message,
                exceptionType = e.GetType().FullName,
                exceptionMessage = e.Message
            };
        }
    }

    public static class ResourcesEngine
    {
        private static readonly FileExtensionContentTypeProvider contentTypes = new FileExtensionContentTypeProvider();

        public static Stream GetResource(string folder, string name)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "Resources", folder, name);
            return File.Exists(path) ? File.OpenRead(path) : null;
        }

        public static string GetMimeType(string name)
        {
            string mimeType;
            return contentTypes.TryGetContentType(name, out mimeType) ? mimeType : "application/octet-stream";
        }
    }
}
