/*
 * Decodes an asset twice: a first pass reads only the size, and a second pass decodes at the
 * largest power-of-two reduction that stays at least as large as the requested size.
 */
using System.IO;
using Android.Content.Res;
using Android.Graphics;

namespace Brararia.AndroidApp.Helper
{
    /// <summary>
    /// Decodes an asset picture at a reduced size (power-of-two sampling) that is still at least the
    /// requested size.
    /// </summary>
    public static class LoadSampledBitmapUtil
    {
        public static Bitmap DecodeSampledBitmap(AssetManager assets, string path, int requestedWidth, int requestedHeight)
        {
            // The whole asset is copied into memory so the same bytes can be decoded twice.
            byte[] bytes;
            using (var asset = assets.Open(path))
            using (var memory = new MemoryStream())
            {
                asset.CopyTo(memory);
                bytes = memory.ToArray();
            }

            var options = new BitmapFactory.Options { InJustDecodeBounds = true };
            BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length, options);

            var sampleSize = 1;
            // The sample size doubles while halving once more still meets both requested sides.
            // For a 1000x800 asset asked at 200x200: 500/400 passes, then 250/200 passes, then
            // 125/100 fails, so the sample size is 4 and the bitmap comes out at 250x200.
            while (options.OutWidth / (sampleSize * 2) >= requestedWidth && options.OutHeight / (sampleSize * 2) >= requestedHeight)
                sampleSize *= 2;

            options.InJustDecodeBounds = false;
            options.InSampleSize = sampleSize;
            return BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length, options);
        }
    }
}
