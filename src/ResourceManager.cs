/*
 * Looks up files embedded in this assembly under its Resources folder and pairs each with a MIME
 * type from a small, case-insensitive extension table.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Telerik.Reporting.Services.AspNetCore
{
    class ResourceManager
    {
        public static ResourceManager Instance = new ResourceManager(typeof(ResourceManager));

        private static readonly IDictionary<string, string> extensionToMimeTypeMap = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
        {
            { ".html" , "text/html" },
            { ".css" , "text/css" },
            { ".js", "text/javascript" },
            { ".eot", "application/vnd.ms-fontobject" },
            { ".ttf", "application/font-ttf" },
            { ".woff", "application/font-woff" }
        };

        private readonly Assembly assembly;

        private ResourceManager(System.Type type)
        {
            this.assembly = type.Assembly;
        }

        public Stream GetResourceStream(string folder, string resourceName, out string mimeType)
        {
            mimeType = string.Empty;

            if (!string.IsNullOrEmpty(folder))
            {
                // Folder and name are joined with dots, as in manifest resource names: folder "js"
                // and "viewer.js" become "<assembly name>.Resources.js.viewer.js".
                resourceName = folder + "." + resourceName;
            }

            resourceName = this.assembly.GetName().Name + ".Resources." + resourceName;

            var stream = this.assembly.GetManifestResourceStream(resourceName);
            if (stream != null)
            {
                // The MIME type is looked up only when the stream exists; a missing resource
                // returns null with an empty type.
                mimeType = ResolveMimeType(Path.GetExtension(resourceName));
            }

            return stream;
        }

        private static string ResolveMimeType(string extension)
        {
            string mimeType = string.Empty;
            // TryGetValue overwrites the initial empty string, so an unknown extension yields null
            // rather than an empty string.
            extensionToMimeTypeMap.TryGetValue(extension, out mimeType);

            return mimeType;
        }
    }
}
