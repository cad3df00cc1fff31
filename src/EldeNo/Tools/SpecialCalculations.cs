using System;
using LannoVex.UI;

namespace EldeNo.Tools
{
    public class SpecialCalculations
    {
        /// <summary>
        /// Fits the image into the box keeping its aspect ratio. If the box is wider than the
        /// image, the height is matched, otherwise the width. Example: image 200x100 in box 100x100
        /// gives factor 2 and result 100x50. Any exception, for example a zero height in the
        /// decimal division, gives 1x1.
        /// </summary>
        public static BrarariaSize CalcBodyImageScale(BrarariaSize imageSize, BrarariaSize boxSize)
        {
            BrarariaSize result;

            try
            {
                var checkFactor = decimal.Divide(Convert.ToDecimal(imageSize.Width), Convert.ToDecimal(imageSize.Height));

                if (decimal.Divide(Convert.ToDecimal(boxSize.Width), Convert.ToDecimal(boxSize.Height)) <= checkFactor)
                {
                    var resultFactor = imageSize.Width / boxSize.Width;

                    result = new BrarariaSize(imageSize.Width / resultFactor, imageSize.Height / resultFactor);
                }
                else
                {
                    var resultFactor = imageSize.Height / boxSize.Height;

                    result = new BrarariaSize(imageSize.Width / resultFactor, imageSize.Height / resultFactor);
                }
            }
            catch (Exception e)
            {
                DebugUtil.LogError($"SpecialCalculations->CalcBodyImageScale, exception:{e.Message}, stack:{e.StackTrace}");
                result = new BrarariaSize(1, 1);
            }

            return result;
        }


        /// <summary>
        /// Like Windows CImage::ScaleImage
        /// The result Size is always scaled, the relation from width and height is not changed
        /// 
        /// </summary>
        public static BrarariaSize WindowsScaleImageRect(BrarariaSize dest, BrarariaSize src)
        {
            BrarariaSize result = new BrarariaSize(0, 0);

            double srcFactor = src.Width / src.Height;
            double destFactor = dest.Width / dest.Height;

            if (srcFactor > destFactor)
            {
                result.Width = dest.Width;
                result.Height = (dest.Width / srcFactor);

                double resFactor = dest.Height / result.Height;
                result.Width = dest.Width * resFactor;
                result.Height = dest.Height;
            }
            else
            {
                result.Height = dest.Height;
                result.Width = dest.Height * srcFactor;

                double resFacor = dest.Width / result.Width;
                result.Width = dest.Width;
                result.Height = dest.Height * resFacor;
            }


            return result;
        }
    }



    public class BrarariaSize
    {
        public double Width { get; set; }
        public double Height { get; set; }


        public BrarariaSize(double width, double height)
        {
            Width = width;
            Height = height;
        }
    }
}
