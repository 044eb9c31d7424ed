/*
 * Base for a chain of report resolvers. Each tries its own ResolveReport and, on null, hands the
 * same string to one optional fallback, so resolvers can be linked through AddFallbackResolver.
 * When no link resolves the string, the chain throws InvalidOperationException naming the report.
 */
using System;
using Telerik.Reporting;
using Telerik.Reporting.Services.Engine;

namespace Telerik.Reporting.Services.AspNetCore
{
    public abstract class ReportResolverBase : IReportResolver
    {
        private static readonly string errorFormat = "A report can't be created from {0}";

        private IReportResolver fallbackResolver;

        protected abstract ReportSource ResolveReport(string report);

        protected ReportResolverBase()
        {
        }

        /// <summary>
        /// Each resolver takes only one fallback, and a second call throws. It returns this so
        /// setup can be chained, and a longer chain is built by giving the fallback a fallback of
        /// its own.
        /// </summary>
        public ReportResolverBase AddFallbackResolver(IReportResolver fallbackResolver)
        {
            if (this.fallbackResolver != null)
            {
                throw new Exception("fallbackResolver already specified.");
            }

            this.fallbackResolver = fallbackResolver;

            return this;
        }

        ReportSource IReportResolver.Resolve(string report)
        {
            return Resolve(report);
        }
        
        private ReportSource Resolve(string report)
        {
            ReportSource reportSource = ResolveReport(report);
            if (reportSource != null)
            {
                return reportSource;
            }

            if (fallbackResolver != null)
            {
                return fallbackResolver.Resolve(report);
            }

            throw ResolveError(report);
        }

        private static Exception ResolveError(string report)
        {
            return new InvalidOperationException(string.Format(errorFormat, report));
        }
    }
}
