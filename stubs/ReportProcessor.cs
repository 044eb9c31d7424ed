// Stand-in for the report engine's processing: reads a report's text, finds its parameters and renders it.
// In the text {Name} marks the parameter Name, {image:file} a picture file beside the report, and \f a new page.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Telerik.Reporting.Processing
{
    public static class ReportProcessor
    {
        public static readonly Dictionary<string, (string MimeType, string Extension)> Formats = new Dictionary<string, (string MimeType, string Extension)>
        {
            { "HTML", ("text/html", "html") },
            { "TXT", ("text/plain", "txt") }
        };

        private static readonly Regex marker = new Regex(@"\{image:(?<image>[^{}]+)\}|\{(?<name>\w+)\}|[^{]+|\{");

        public static string GetName(ReportSource source)
        {
            var uriSource = source as UriReportSource;
            return uriSource != null ? Path.GetFileNameWithoutExtension(uriSource.Uri) : Type.GetType(((TypeReportSource)source).TypeName).Name;
        }

        public static List<string> GetParameterNames(ReportSource source)
        {
            return marker.Matches(GetText(source))
                .Where(match => match.Groups["name"].Success)
                .Select(match => match.Groups["name"].Value)
                .Distinct()
                .ToList();
        }

        public static string Render(ReportSource source, string format, Dictionary<string, object> values, CultureInfo culture, string resourcePath, IDictionary<string, byte[]> resources)
        {
            bool html = format == "HTML";
            var uriSource = source as UriReportSource;
            string directory = uriSource != null ? Path.GetDirectoryName(uriSource.Uri) : string.Empty;

            return marker.Replace(GetText(source), match =>
            {
                Group image = match.Groups["image"];
                Group name = match.Groups["name"];
                if (image.Success && html)
                {
                    resources[image.Value] = File.ReadAllBytes(Path.Combine(directory, image.Value));
                    return string.Format("<img src=\"{0}/{1}\">", resourcePath, image.Value);
                }

                string text = image.Success ? image.Value : name.Success ? FormatValue(values.GetValueOrDefault(name.Value), culture) : match.Value;
                return html ? WebUtility.HtmlEncode(text) : text;
            });
        }

        private static string GetText(ReportSource source)
        {
            var uriSource = source as UriReportSource;
            return uriSource != null ? File.ReadAllText(uriSource.Uri) : Activator.CreateInstance(Type.GetType(((TypeReportSource)source).TypeName)).ToString();
        }

        private static string FormatValue(object value, CultureInfo culture)
        {
            var items = value as object[];
            return items != null ? string.Join(", ", items.Select(item => Convert.ToString(item, culture))) : Convert.ToString(value, culture);
        }
    }
}
