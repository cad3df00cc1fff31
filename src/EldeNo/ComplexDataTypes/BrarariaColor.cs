using System;
using EldeNo.Tools;
using System.Globalization;

namespace EldeNo.ComplexDataTypes
{
	/// <summary>
	/// Stores Color in platformn-independent ARGB-mode (8-bit[0-255] per color-channel, ARGB-byte-order)
	/// </summary>
	public class BrarariaColor
	{
		public static readonly BrarariaColor ConstBlack = BrarariaColor.FromARGB(255, 0, 0, 0);
		public static readonly BrarariaColor ConstWhite = BrarariaColor.FromARGB(255, 255, 255, 255);
		public static readonly BrarariaColor ConstRed = BrarariaColor.FromARGB(255, 255, 0, 0);
		public static readonly BrarariaColor ConstBrarariaRed = BrarariaColor.FromARGB(255, 189, 57, 57);
		public static readonly BrarariaColor ConstBrarariaGreen = BrarariaColor.FromARGB(255, 17, 177, 81);
		/// <summary>
		/// Fully transparent: alpha 0 makes the white channels invisible.
		/// </summary>
		public static readonly BrarariaColor ConstTransparentWhite = BrarariaColor.FromARGB(0, 255, 255, 255);

		public readonly byte Alpha, Red, Green, Blue;

		/// <summary>
		/// Stores Color as a 32-bit-integer in ARGB-order
		/// </summary>
		public readonly int ArgbInt;

		/// <summary>
		/// Stores Color as RGB hex string with leading '#' (for CSS, C# etc)
		/// </summary>
		public readonly string RgbHex;

		/// <summary>
		/// Stores Color as ARGB hex string with leading '#'
		/// </summary>
		public readonly string ArgbHex;

		/// <summary>
		/// True if it is a fallback color used due to error / invalid client-side values
		/// </summary>
		public bool IsFallback { get; set; }

		/// <summary>
		/// True if it was defined / parsed by developer in dal-value;
		/// </summary>
		public bool IsDalDefined { get; set; }

		/// <summary>
		/// The only reason to create this setter is to indicate that color comes from theme related color
		/// </summary>
		public bool IsThemeColor { get; set; }

		public bool SfaValuePerScriptCall;

		internal BrarariaColor(byte alpha, byte red, byte green, byte blue)
		{
			Alpha = alpha;
			Red = red;
			Green = green;
			Blue = blue;
			// Packs the channels as AARRGGBB; with alpha at or above 128 the int is negative.
			ArgbInt = (alpha & 0xFF) << 24
					| (red & 0xFF) << 16
					| (green & 0xFF) << 8
					| (blue & 0xFF);
			// BitConverter gives "FF-00-00-00"; removing the dashes gives "#FF000000".
			ArgbHex = "#" + BitConverter.ToString(new byte[] { alpha, red, green, blue }).Replace("-", string.Empty);
			RgbHex = "#" + BitConverter.ToString(new byte[] { red, green, blue }).Replace("-", string.Empty);
		}

		public static BrarariaColor FromARGB(byte alpha, byte red, byte green, byte blue)
		{
			return new BrarariaColor(alpha, red, green, blue);
		}

		public static BrarariaColor FromByteArrayARGB(byte[] val)
		{
			// A null array gives red; an array shorter than 4 throws.
			if (val == null) return ConstRed;
			return new BrarariaColor(val[0], val[1], val[2], val[3]);
		}

		/// <summary>
		/// Converts a Hex-Representation into BrarariaColor
		/// </summary>
		/// <param name="hex">
		/// In all following formats Alpha-channel is optional and defaults to 255 (full opacity) when not present. 
		/// RGB: with RRGGBB (#-prefix optional); where RR=red (00-ff), GG=green (00-ff), BB=blue (00-ff)
		/// RGBA: with RRGGBBAA (#-prefix optional); where RR=red (00-ff), GG=green (00-ff), BB=blue (00-ff), AA=alpha-channel (00-ff)
		/// RGB-shortcut: where RGB is directly provided like "#FF0000" or "#FF0000AA"
		/// </param>
		/// <param name="fallbackColor">
		/// Returned if parsing fails - noteworthy: then returned color is marked as fallback; defaults to red.
		/// </param>
		/// <param name="useFallbackColorOnParseFail">
		/// False: red does not stand in when no fallbackColor is given, a failed parse then returns null.
		/// A given fallbackColor is always used.
		/// </param>
		/// <returns></returns>
		public static BrarariaColor FromHex(string hex, BrarariaColor fallbackColor = null, bool sfaValuePerScriptCall = false, bool useFallbackColorOnParseFail = true)
		{
			try
			{
				if (!string.IsNullOrWhiteSpace(hex))
				{
					// Every non-hex character is removed first, so "#" and separators are ignored.
					hex = StaticClassExtensions.ReplaceWithRegEx(hex, "[^0-9a-fA-F]", string.Empty);
					if (hex.Length == 6 || hex.Length == 8)
					{
						byte alpha = 0xFF;
						if (hex.Length == 8)
						{
							// Eight digits are read as RRGGBBAA, with alpha last even though
							// storage is ARGB.
							alpha = HexCharToByte(hex[6], hex[7]);
						}
						var red = HexCharToByte(hex[0], hex[1]);
						var green = HexCharToByte(hex[2], hex[3]);
						var blue = HexCharToByte(hex[4], hex[5]);
						return new BrarariaColor(alpha, red, green, blue) { SfaValuePerScriptCall = sfaValuePerScriptCall };
					}
				}
			}
			catch (Exception)
			{
				// fallback color below
			}
			if (fallbackColor == null && !useFallbackColorOnParseFail)
				return null;
			// Input that is blank, not 6 or 8 digits, or unparsable gives a new copy of the
			// fallback marked IsFallback, so shared constants are never flagged.
			fallbackColor = (fallbackColor ?? ConstRed);
			return new BrarariaColor(fallbackColor.Alpha, fallbackColor.Red, fallbackColor.Green, fallbackColor.Blue) { IsFallback = true };
		}

		public static BrarariaColor TranslateThemeColor(string hex)
		{
			var color = BrarariaColor.FromHex(hex);
			color.IsThemeColor = true;
			return color;
		}

		public static BrarariaColor FromInteger(int intColor, bool ignoreAlpha = false)
		{
			// On little-endian devices byte 3 is the high byte, so 0xFF102030 gives a=FF, r=10,
			// g=20, b=30.
			var bytes = BitConverter.GetBytes(intColor);
			var a = bytes[3];
			var r = bytes[2];
			var g = bytes[1];
			var b = bytes[0];
			if (ignoreAlpha)
			{
				a = 255;
			}
			return new BrarariaColor(a, r, g, b);
		}

		private static byte HexCharToByte(char a, char b)
		{
			NumberStyles style = NumberStyles.HexNumber;
			var nibble = "" + a + b;
			return byte.Parse(nibble, style);
		}

		/// <summary>
		/// Equality compares only the ARGB value; flags such as IsFallback are ignored.
		/// </summary>
		public override bool Equals(object obj)
		{
			var col = obj as BrarariaColor;
			if (col != null)
			{
				return ArgbInt.Equals(col.ArgbInt);
			}
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			// Matches Equals so that equal colours hash the same.
			return ArgbInt.GetHashCode();
		}
	}
}
