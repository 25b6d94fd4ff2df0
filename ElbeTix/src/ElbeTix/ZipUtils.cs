/*
 * Extracts a ZIP archive into a directory that must already exist, optionally deleting that
 * directory's files first. The archive comes either from an embedded resource or from a file next
 * to the executing assembly. Both entry points open the stream and pass it to UnzipStream.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;

namespace ElbeTix
{
    static class ZipUtils
    {
        /// <summary>
        /// The resource name is "ElbeTix." plus name; a missing resource gives a null stream, which
        /// UnzipStream reports.
        /// </summary>
        public static void UnzipEmbeddedZIP(string name, string path, bool cleanPath = true)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ElbeTix." + name))
            {
                UnzipStream(name, path, cleanPath, stream);
            }
        }

        public static void UnzipZIPFile(string name, string path, bool cleanPath = true)
        {
            //Get Application Path
            string appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The name is resolved against the assembly's own directory, not the working
            // directory; a missing file throws from FileStream before UnzipStream runs.
            using (FileStream fs = new FileStream(Path.Combine(appPath, name), FileMode.Open, FileAccess.Read))
            {
                UnzipStream(name, path, cleanPath, fs);
            }
        }

        private static void UnzipStream(string name, string path, bool cleanPath, Stream stream)
        {
            // Both checks run before any deletion, so a missing resource or a missing target
            // directory leaves the directory's files untouched.
            if (stream == null) throw new Exception(Properties.Resources.str_Application1 + name + Properties.Resources.str_not_found);
            if (!Directory.Exists(path)) throw new Exception(Properties.Resources.str_Application1 + name + Properties.Resources.str_can_not_be_extracted_to_unexisting + path);

            // Clean the path
            if (cleanPath)
                Directory.CreateDirectory(path).EnumerateFiles().ToList().ForEach(f => f.Delete());

            // Unzip the file to path
            using (ZipArchive archive = new ZipArchive(stream))
                archive.ExtractToDirectory(path);
        }
    }
}
