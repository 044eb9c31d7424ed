/*
 * Resolves a report string to a file-based report source when the string ends in a known report
 * extension and maps to an existing file. Otherwise it returns null, so the base class tries its
 * fallback or throws.
 */
using System.IO;
using System.Linq;
using Telerik.Reporting;

namespace Telerik.Reporting.Services.AspNetCore
{
    public class ReportFileResolver : ReportResolverBase
    {
        private readonly string repositoryDirectory;

        public ReportFileResolver(string repositoryDirectory)
        {
            this.repositoryDirectory = repositoryDirectory;
        }

        protected override ReportSource ResolveReport(string report)
        {
            if (IsValidReportPath(report))
            {
                var path = MapPath(report);
                if (File.Exists(path))
                {
                    return new UriReportSource
                    {
                        Uri = path
                    };
                }
            }

            return null;
        }

        private bool IsValidReportPath(string path)
        {
            return validExtensions.Any((ext) => path.EndsWith(ext, System.StringComparison.OrdinalIgnoreCase));
        }

        private string MapPath(string path)
        {
            if (!string.IsNullOrEmpty(repositoryDirectory))
            {
                // The trailing separator keeps a sibling folder that shares the prefix, such as
                // "/data/Reports2" against "/data/Reports/", from passing. For repository
                // "Reports", "../x.trdx" resolves outside it and gives null, which File.Exists
                // treats as missing.
                string folder = Path.TrimEndingDirectorySeparator(Path.GetFullPath(repositoryDirectory)) + Path.DirectorySeparatorChar;
                string mappedPath = Path.Combine(repositoryDirectory, path);

                return Path.GetFullPath(mappedPath).StartsWith(folder, System.StringComparison.Ordinal) ? mappedPath : null;
            }

            // With no repository configured, the report string is used as the path unchanged.
            return path;
        }

        private static readonly string[] validExtensions = new string[] { ".trdx", ".trdp", ".trbp" };
    }
}
