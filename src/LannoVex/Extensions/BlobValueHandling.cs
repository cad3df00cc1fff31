/*
 * Stores binary values for the data layer either inline with a trailing marker or, when larger
 * than 500 bytes, as a randomly named .blob file in the private folder, keeping only the file name
 * plus a different marker. SetBlobValue encodes and GetBlobValue decodes by checking which marker
 * ends the array, so the two must be used as a pair. While _isActivated is false, both return
 * their input untouched. WriteBlobValueAsFile and ReadBlobValueFromFile write and read such a file
 * directly, without any marker.
 */
using System;
using System.Linq;
using System.Text;
using LannoVex.FileManager;
using LannoVex.Helper;

namespace LannoVex.Extensions
{
    public class BlobValueHandling
    {
        /// <summary>
        /// While false, SetBlobValue and GetBlobValue pass every value through unchanged.
        /// </summary>
        private static bool _isActivated = false;

        /// <summary>
        /// Each access re-encodes the marker into a new array. The markers are ASCII, so their byte
        /// length equals their character count: 15 here and 18 for the content marker.
        /// </summary>
        private static byte[] FileBasedIdentifier => Encoding.UTF8.GetBytes("$$$FileBased$$$");
        private static byte[] ContentBasedIdentifier => Encoding.UTF8.GetBytes("$$$ContentBased$$$");

        internal static string WriteBlobValueAsFile(string tableId, ref byte[] byteArrayValue)
        {
            // Two GUIDs in "N" format give 64 hex characters, so the name is 69 characters with
            // the ".blob" extension.
            string filename = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N") + ".blob";
            ByteArrayHelper.WriteByteArrayToFile(ref byteArrayValue,
                FileManagement.BuildPathAndFileExtensionInPrivateFolder(filename));
            return filename;
        }

        public static byte[] ReadBlobValueFromFile(string fileName)
        {
            return ByteArrayHelper.ReadFileToByteArray(FileManagement.BuildPathAndFileExtensionInPrivateFolder(fileName));
        }

        internal static byte[] SetBlobValue(byte[] byteArrayValue)
        {
            if (!_isActivated)
            {
                return byteArrayValue;
            }
            if (byteArrayValue == null)
                return null;
            if (byteArrayValue.Length == 0)
                return byteArrayValue;
            // A 501-byte value goes to a file. A 500-byte value stays inline.
            if (byteArrayValue.Length > 500)
            {
                string filename = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N") + ".blob";
                ByteArrayHelper.WriteByteArrayToFile(ref byteArrayValue,
                    FileManagement.BuildPathAndFileExtensionInPrivateFolder(filename));
                var filenameBytes = Encoding.UTF8.GetBytes(filename);
                var lenFilename = filenameBytes.Length;
                // Appends the file marker after the name bytes. For example, 69 name bytes plus 15
                // marker bytes give 84 bytes.
                Array.Resize(ref filenameBytes, lenFilename + FileBasedIdentifier.Length);
                FileBasedIdentifier.CopyTo(filenameBytes, lenFilename);
                return filenameBytes;
            }
            else
            {
                var len = byteArrayValue.Length;
                // Array.Resize allocates a new array and rebinds only the local parameter, so the
                // caller's array is not lengthened. For example, 10 bytes become 10 + 18 = 28.
                Array.Resize(ref byteArrayValue, len + ContentBasedIdentifier.Length);
                ContentBasedIdentifier.CopyTo(byteArrayValue, len);
                return byteArrayValue;
            }
        }

        internal static byte[] GetBlobValue(byte[] byteArrayValue)
        {
            if (!_isActivated)
            {
                return byteArrayValue;
            }
            if (byteArrayValue == null)
                return byteArrayValue;
            if (byteArrayValue.Length == 0)
                return byteArrayValue;
            // The file marker is tested first. A value ending in neither marker, such as one
            // stored before activation, is returned as it is.
            if (Enumerable.SequenceEqual(byteArrayValue.Skip(byteArrayValue.Length - FileBasedIdentifier.Length).ToArray(), FileBasedIdentifier))
            {
                // read the filename
                var filenameAsBytes = byteArrayValue.Take(byteArrayValue.Length - FileBasedIdentifier.Length).ToArray();
                var filename = Encoding.UTF8.GetString(filenameAsBytes);
                return ByteArrayHelper.ReadFileToByteArray(FileManagement.BuildPathAndFileExtensionInPrivateFolder(filename));
            }
            else if (Enumerable.SequenceEqual(byteArrayValue.Skip(byteArrayValue.Length - ContentBasedIdentifier.Length).ToArray(), ContentBasedIdentifier))
            {
                // Drops the trailing 18 marker bytes, so 28 bytes become the original 10.
                Array.Resize(ref byteArrayValue, byteArrayValue.Length - ContentBasedIdentifier.Length);
                return byteArrayValue;
            }
            return byteArrayValue;
        }

    }
}
