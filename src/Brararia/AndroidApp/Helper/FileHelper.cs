using System;
using System.IO;
using Android.Content;
using Android.Webkit;

namespace Brararia.AndroidApp.Helper
{
    /// <summary>
    /// Files handed to other apps: names, MIME types and temp copies in the folder the app's file
    /// provider shares ("sharedfiles").
    /// </summary>
    public static class FileHelper
    {
        public class FileInformation
        {
            public string MimeType { get; set; }

            /// <summary>
            /// The file's name, with the default extension when it has none.
            /// </summary>
            public string TempFileName { get; set; }
        }

        public static FileInformation GetFileInformation(string filePath, string defaultExtension)
        {
            var extension = Path.GetExtension(filePath).TrimStart('.');
            var fileName = Path.GetFileName(filePath);
            if (string.IsNullOrEmpty(extension))
            {
                extension = defaultExtension;
                fileName += "." + defaultExtension;
            }

            return new FileInformation
            {
                MimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension.ToLowerInvariant()) ?? "*/*",
                TempFileName = fileName
            };
        }

        /// <summary>
        /// Writes the content under the given name into the shared folder.
        /// </summary>
        public static Java.IO.File CreateTempFile(byte[] content, string fileName, Context context)
        {
            var folder = new Java.IO.File(context.FilesDir, "sharedfiles");
            folder.Mkdirs();
            var file = new Java.IO.File(folder, fileName);
            File.WriteAllBytes(file.AbsolutePath, content);
            return file;
        }

        public static string GetCollisionResistentFileName()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
