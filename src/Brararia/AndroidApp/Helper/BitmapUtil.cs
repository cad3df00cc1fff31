using System.IO;
using Android.Graphics;

namespace Brararia.AndroidApp.Helper
{
    /// <summary>
    /// Scaling and encoding of bitmaps.
    /// </summary>
    public static class BitmapUtil
    {
        /// <summary>
        /// Scales to the width keeping the aspect ratio; a bitmap of that width comes back as is.
        /// </summary>
        public static Bitmap ScaleBitmapByWidth(Bitmap bitmap, int width)
        {
            if (bitmap == null || bitmap.Width == width || bitmap.Width == 0)
                return bitmap;

            return Bitmap.CreateScaledBitmap(bitmap, width, (int)((long)bitmap.Height * width / bitmap.Width), true);
        }

        public static byte[] ToJpegByteArray(Bitmap bitmap, int quality) => Compress(bitmap, Bitmap.CompressFormat.Jpeg, quality);

        public static byte[] ToPngByteArray(Bitmap bitmap) => Compress(bitmap, Bitmap.CompressFormat.Png, 100);

        static byte[] Compress(Bitmap bitmap, Bitmap.CompressFormat format, int quality)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Compress(format, quality, stream);
                return stream.ToArray();
            }
        }
    }
}
