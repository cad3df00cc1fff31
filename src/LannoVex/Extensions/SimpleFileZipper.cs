/*
 * Two zip helpers. CompressSingleFile writes one file into a SharpZipLib archive at a given path,
 * creating the target directory if needed. CreateSimpleZipFileFromFiles writes the listed files as
 * text entries into a new System.IO.Compression archive in the temp folder and returns its full
 * path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace LannoVex.Extensions
{
    public class SimpleFileZipper
    {
        public static void CompressSingleFile(string inputPath, string outputPath)
        {
            var creatingFileInfo = new FileInfo(outputPath);
            var sourceFileinfo = new FileInfo(inputPath);
            // Creates the missing target directory so File.Create does not fail.
            if (!Directory.Exists(creatingFileInfo.Directory.FullName))
            {
                //if the directory doesnt exist create it.
                Directory.CreateDirectory(creatingFileInfo.Directory.FullName);
            }

            using (var zipFileStream = File.Create(outputPath))
            using (var zipStream = new ZipOutputStream(zipFileStream))
            {
                // Level 3 favors speed over size.
                zipStream.SetLevel(3);

                // The entry holds only the file name, stamped with the current UTC time rather
                // than the file's own time.
                var newEntry = new ZipEntry(sourceFileinfo.Name)
                {
                    DateTime = DateTime.UtcNow
                };

                zipStream.PutNextEntry(newEntry);
                var buffer = new byte[4096];
                using (var streamReader = File.OpenRead(inputPath))
                {
                    StreamUtils.Copy(streamReader, zipStream, buffer);
                }
                zipStream.CloseEntry();

                // With IsStreamOwner true, Close also closes the file stream, which the outer
                // using then disposes again.
                zipStream.IsStreamOwner = true; // False stops the Close also Closing the underlying stream.
                zipStream.Close();
            }
        }

        public string CreateSimpleZipFileFromFiles(IEnumerable<string> fileList, string zipFileExtension)
        {
            // The extension is supplied by the caller, for example ".zip"; the name is a
            // 32-character GUID.
            var zipFileName = $"{Guid.NewGuid():N}{zipFileExtension}";
            var zipFileNameWithPath = Path.Combine(Path.GetTempPath(), zipFileName);
            using (var fileStream = new FileStream(zipFileNameWithPath, FileMode.OpenOrCreate))
            {
                using (var archive = new System.IO.Compression.ZipArchive(fileStream, System.IO.Compression.ZipArchiveMode.Create))
                {
                    foreach (var filepath in fileList)
                    {
                        var fileInfo1 = new FileInfo(filepath);
                        // Entries are named by file name only, so folder structure is not kept.
                        var logEntry = archive.CreateEntry(fileInfo1.Name, System.IO.Compression.CompressionLevel.Optimal);
                        using (StreamWriter writer = new StreamWriter(logEntry.Open()))
                        {
                            // Content is read as text and rewritten through a StreamWriter in
                            // UTF-8 rather than copied byte for byte.
                            writer.Write(File.ReadAllText(filepath));
                        }
                    }
                }
            }
            return zipFileNameWithPath;
        }
    }
}
