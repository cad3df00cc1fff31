// Stand-in for the Android platform (Android.Graphics), written from the app's calls; hands on to SkiaSharp.
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap
    {
        public enum CompressFormat { Jpeg, Png, Webp }

        internal SKBitmap Skia { get; }

        internal Bitmap(SKBitmap skia) { Skia = skia; }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var skFormat = format == CompressFormat.Png ? SKEncodedImageFormat.Png : format == CompressFormat.Webp ? SKEncodedImageFormat.Webp : SKEncodedImageFormat.Jpeg;
            using var image = SKImage.FromBitmap(Skia);
            using var data = image.Encode(skFormat, quality);
            if (data == null)
                return false;
            data.SaveTo(stream);
            return true;
        }
    }

    public static class BitmapFactory
    {
        /// <summary>Null when the bytes are no image that can be decoded, as on Android.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var skia = SKBitmap.Decode(new ReadOnlySpan<byte>(data, offset, length));
            return skia == null ? null : new Bitmap(skia);
        }
    }
}
