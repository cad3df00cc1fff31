using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using LannoVex.Extensions;

namespace Brararia.AndroidApp.Helper
{
    /// <summary>
    /// Zips a folder of the app (with progress and cancel) or a list of files, into a given path.
    /// </summary>
    public class AndroidZipper : LocalAppDataZipper
    {
        readonly Action<string> _progress;

        /// <summary>
        /// progress receives "Zip: file name" for each packed file; it may be null.
        /// </summary>
        public AndroidZipper(Action<string> progress)
        {
            _progress = progress ?? (_ => { });
            _processingText = "Zip: {0}";
        }

        /// <summary>
        /// Packs every file under sourceFolder (older .zip files left out) into zipFilePath; a
        /// failed archive is deleted.
        /// </summary>
        public LocalAppDataZipperReturnValues ZipFileAtPath(string sourceFolder, string zipFilePath)
        {
            try
            {
                using (var zipStream = new ZipOutputStream(File.Create(zipFilePath)))
                {
                    zipStream.SetLevel(5);
                    ZipFolder(sourceFolder, sourceFolder, zipStream, _progress);
                    zipStream.Finish();
                }

                return new LocalAppDataZipperReturnValues { Success = true, CreatedFileName = zipFilePath, CreatedFilePathName = zipFilePath };
            }
            catch (Exception e)
            {
                DeleteZipFile(zipFilePath);
                return new LocalAppDataZipperReturnValues { Success = false, ExceptionMessage = e.Message };
            }
        }

        /// <summary>
        /// Packs the given (text) files into zipFilePath, replacing an older archive there.
        /// </summary>
        public void ZipFilePathArray(string zipFilePath, string[] files)
        {
            var createdZip = new SimpleFileZipper().CreateSimpleZipFileFromFiles(files, ".zip");
            File.Move(createdZip, zipFilePath, true);
        }
    }
}
