/*
 * Describes one renderable icon by name, pixel size, color and category, replacing a null color
 * with black at construction. GetId joins all of these, plus the original name and the color's
 * fallback flag, into one key, so the id reflects each of these values.
 */
using System.Drawing;
using EldeNo.ComplexDataTypes;

namespace EldeNo.ImportedCode
{
    public class Icon
    {

        public string IconName { get; }
        public int SizePx { get;  }
        
        public BrarariaColor Color { get; private set; }
        public string Category { get; }
        /// <summary>
        /// Only derived classes can set this; a plain Icon leaves it null, which GetId renders as
        /// empty.
        /// </summary>
        public string OriginalIconName { get; protected set; }
        
        public Icon(string iconName, int sizePx, BrarariaColor color, string category)
        {
            IconName = iconName;
            SizePx = sizePx;
            Color = color;
            Category = category;
            if (Color == null)
            {
                Color = BrarariaColor.ConstBlack;
            }
        }

        public void OverrideIconColor(BrarariaColor brarariaColor)
        {
            Color = brarariaColor;
        }

        /// <summary>
        /// For example: category, name, size, ARGB hex and original name joined by hyphens, with
        /// IsFallback appended directly after the original name.
        /// </summary>
        public string GetId()
        {
            return Category + "-" + IconName + "-" + SizePx + "-" + Color.ArgbHex + "-" + OriginalIconName + Color.IsFallback;
        }
    }
}
