// Stand-in for the Android platform (Android.Graphics: Bitmap, BitmapFactory), written from the app's calls; hands on to SkiaSharp.
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
        public enum CompressFormat { Jpeg, Png, Webp }

        public sealed class Config
        {
            Config() { }
            public static Config Argb8888 { get; } = new Config();
        }

        internal SKBitmap Skia { get; private set; }

        internal Bitmap(SKBitmap skia) { Skia = skia; }

        public int Width => Skia.Width;
        public int Height => Skia.Height;
        public bool IsRecycled => Skia == null;

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0)
                throw new ArgumentException("width and height must be > 0");
            var skia = new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Premul);
            skia.Erase(SKColors.Transparent);
            return new Bitmap(skia);
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            if (dstWidth <= 0 || dstHeight <= 0)
                throw new ArgumentException("width and height must be > 0");
            var info = new SKImageInfo(dstWidth, dstHeight, SKColorType.Rgba8888, SKAlphaType.Premul);
            return new Bitmap(src.Skia.Resize(info, filter ? new SKSamplingOptions(SKFilterMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest)));
        }

        public void EraseColor(int color) => Skia.Erase(new SKColor((uint)color));

        public int GetPixel(int x, int y) => (int)(uint)Skia.GetPixel(x, y);

        public void Recycle()
        {
            Skia?.Dispose();
            Skia = null;
        }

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
        public class Options : Java.Lang.Object
        {
            /// <summary>Only the size is read (into OutWidth/OutHeight); no bitmap is returned.</summary>
            public bool InJustDecodeBounds { get; set; }
            /// <summary>Decode at 1/InSampleSize of the size (rounded down to a power of two).</summary>
            public int InSampleSize { get; set; } = 1;
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        /// <summary>Null when the bytes are no image that can be decoded, as on Android.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeByteArray(data, offset, length, null);

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            var bytes = new ReadOnlySpan<byte>(data, offset, length);
            if (opts != null)
            {
                using var stream = new MemoryStream(data, offset, length);
                using var codec = SKCodec.Create(stream);
                opts.OutWidth = codec?.Info.Width ?? -1;
                opts.OutHeight = codec?.Info.Height ?? -1;
                if (opts.InJustDecodeBounds || codec == null)
                    return null;
            }
            var skia = SKBitmap.Decode(bytes);
            if (skia == null)
                return null;
            int sample = 1;
            while (opts != null && sample * 2 <= opts.InSampleSize) sample *= 2;
            if (sample > 1)
            {
                var info = new SKImageInfo(Math.Max(1, skia.Width / sample), Math.Max(1, skia.Height / sample), SKColorType.Rgba8888, SKAlphaType.Premul);
                var scaled = skia.Resize(info, new SKSamplingOptions(SKFilterMode.Linear));
                skia.Dispose();
                skia = scaled;
            }
            if (opts != null)
            {
                opts.OutWidth = skia.Width;
                opts.OutHeight = skia.Height;
            }
            return new Bitmap(skia);
        }

        public static Bitmap DecodeFile(string pathName)
        {
            if (!File.Exists(pathName))
                return null;
            var skia = SKBitmap.Decode(pathName);
            return skia == null ? null : new Bitmap(skia);
        }
    }
}
