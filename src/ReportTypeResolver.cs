/*
 * Treats the report string as a type name and, if Type.GetType finds it, returns a type-based
 * report source holding the assembly-qualified name.
 */
using System;
using Telerik.Reporting;

namespace Telerik.Reporting.Services.AspNetCore
{
    public class ReportTypeResolver : ReportResolverBase
    {
        public ReportTypeResolver()
        {
        }

        protected override ReportSource ResolveReport(string report)
        {
            try
            {
                Type type = Type.GetType(report);
                if (null != type)
                {
                    return new TypeReportSource
                    {
                        TypeName = type.AssemblyQualifiedName
                    };
                }
            }
            catch
            {
            }

            // Any lookup failure is swallowed, so the base class falls through to its fallback.
            return null;
        }
    }
}
