/*
 * Converts between strings, byte arrays and files using raw Deflate compression, with text always
 * encoded and decoded as UTF-8. Each compress method writes through a DeflateStream that leaves
 * its MemoryStream open, and reads the bytes out only after that DeflateStream is disposed. Each
 * decompress method reads a Deflate buffer back into a string, a byte array or a file. The three
 * Cust stream subclasses call Flush before their base Dispose runs.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace LannoVex.Helper
{
    public static class ByteArrayHelper
    {
        public static byte[] CompressStringToByteArray(this String val)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(val);
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // leaveOpen is true so memoryStream stays usable after this block. Disposing the
                // DeflateStream writes its final compressed block, so ToArray must come after the
                // inner using ends or the output would be cut short.
                using (var stream = new DeflateStream(memoryStream, CompressionMode.Compress, true))
                {
                    stream.Write(buffer, 0, buffer.Length);
                }

                // ToArray copies the whole written buffer whatever the current Position is.
                return memoryStream.ToArray();
            }
        }
        public static byte[] CompressByteArrayToByteArray(this byte[] val)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (var stream = new DeflateStream(memoryStream, CompressionMode.Compress, true))
                {
                    stream.Write(val, 0, val.Length);
                }

                return memoryStream.ToArray();
            }
        }
        /// <summary>
        /// Expects raw Deflate data with no header, as the compress methods produce, and decodes it
        /// as UTF-8, so CompressStringToByteArray followed by this gives back the original string.
        /// </summary>
        public static String DecompressByteArrayToString(this byte[] val)
        {
            using (var stream = new MemoryStream(val))
            {
                using (var stream2 = new DeflateStream(stream, CompressionMode.Decompress))
                {
                    using (var streamReader = new StreamReader(stream2, Encoding.UTF8))
                    {
                        String returnValue = streamReader.ReadToEnd();
                        return returnValue;
                    }
                }
            }
        }
        public static byte[] DecompressByteArrayToByteArray(byte[] val)
        {
            using (var stream = new CustMemoryStream(val))
            {
                using (var stream2 = new CustDeflateStream(stream, CompressionMode.Decompress))
                {
                    using (var memoryStream = new CustMemoryStream())
                    {
                        // CopyTo keeps reading until the Deflate data ends, so the output buffer
                        // grows to the full decompressed size.
                        stream2.CopyTo(memoryStream);
                        byte[] returnValue = memoryStream.ToArray();
                        return returnValue;
                    }
                }
            }
        }

        public static void WriteByteArrayToFile(ref byte[] val, string filePath)
        {
            // FileMode.Create replaces an existing file at filePath or creates a new one.
            using (CustFileStream fs = new CustFileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                fs.Write(val, 0, val.Length);
            }
        }

        public static byte[] ReadFileToByteArray(string filePath)
        {
            byte[] buff = null;
            // The array is sized to the file length and filled by a single Read call. The (int)
            // cast means the file length must fit in an int.
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                buff = new byte[fs.Length];
                fs.Read(buff, 0, (int)fs.Length);
            }
            return buff;
        }

        public static void DecompressByteArrayToFile(this byte[] val, string filePath)
        {
            using (var stream = new CustMemoryStream(val))
            {
                // File.Create truncates an existing file, so a failed decompression can leave a
                // partial file behind.
                using (var outputStream = File.Create(filePath))
                {
                    using (var stream2 = new DeflateStream(stream, CompressionMode.Decompress))
                    {
                        stream2.CopyTo(outputStream);
                    }
                }
            }
        }
    }

    /// <summary>
    /// MemoryStream subclass whose Dispose calls Flush before the base Dispose.
    /// </summary>
    class CustMemoryStream : MemoryStream
    {
        public CustMemoryStream()
        {

        }

        public CustMemoryStream(byte[] buffer) : base(buffer)
        {

        }

        protected override void Dispose(bool disposing)
        {
            this.Flush();
            base.Dispose(true);
        }
    }

    class CustDeflateStream : DeflateStream
    {
        public CustDeflateStream(Stream compressedStream, CompressionMode mode) : base(compressedStream, mode)
        {

        }

        protected override void Dispose(bool disposing)
        {
            // Flush runs before base disposal, so any data the stream still holds is pushed out
            // while the stream can still write.
            this.Flush();
            base.Dispose(true);
        }
    }

    class CustFileStream : FileStream
    {
        public CustFileStream(String path, FileMode mode, FileAccess access) : base(path, mode, access)
        {

        }
        protected override void Dispose(bool disposing)
        {
            // Flush writes any buffered bytes to disk before the handle is released by the base
            // Dispose.
            this.Flush();
            base.Dispose(true);
        }
    }
}
