/*
 * Converts JSON values to CLR values for storage. GetMemberConstructor builds a map from column
 * name to declared type: for the login member it reads the LoginMember properties, and for any
 * other member it reads the table's insert columns. FormatValue converts a value by the TypeCode
 * of its declared type. When no type is declared, it uses the JSON token's own type instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LannoVex.DL;
using LannoVex.SQLite;
using Newtonsoft.Json.Linq;

namespace LannoVex.Value
{
	public static class Formater
	{
		public static Dictionary<string, Type> GetMemberConstructor(string jsonMember)
		{
			if (jsonMember == "login")
			{
				return typeof(LoginMember).GetProperties().ToDictionary(prop => prop.Name, prop => Type.GetType(prop.PropertyType.FullName));
			}
			// ToDictionary throws if two insert columns share a name.
			return LocalDatabaseSwitch.GetInstance(DatabaseType.Main).GetTableConstructor(jsonMember).InsertColumns.ToDictionary(prop => prop.Name, prop => prop.ColumnType);
		}

		public static object FormatValue(Dictionary<string, object> v, Type t, string property)
		{
			object v2;
			// A missing property leaves v2 null before conversion.
			v.TryGetValue(property, out v2);
			return FormatValue(ref v2, ref t);
		}

		internal static object FormatValue(ref object v, ref Type t)
		{
			if (t == null)
			{
				return FormatValueJsonDefault(ref v);
			}
			switch (Type.GetTypeCode(t))
			{
				case TypeCode.Decimal:
					{
						// Decimal columns come back as a double, with commas read as dots, so
						// "1,5" gives 1.5. Input that fails to parse gives 0.
						double.TryParse(v.ToString().Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out var result5);
						return result5;
					}
				case TypeCode.Boolean:
					{
						// bool.TryParse ignores case, so "TRUE" gives true, while "1" and
						// unparsable text give false.
						bool.TryParse(v.ToString(), out var result4);
						return result4;
					}
				case TypeCode.Int32:
					{
						// Any text that is not a whole Int32, such as "1.5", gives 0. The Int64
						// branch below behaves the same way.
						int.TryParse(v.ToString(), out var result6);
						return result6;
					}
				case TypeCode.Int64:
					{
						long.TryParse(v.ToString(), out var result3);
						return result3;
					}
				case TypeCode.String:
					return v.ToString();
				default:
					try
					{
						// Byte arrays are decoded from Base64 after the regex strips the listed
						// characters. A decode failure is swallowed and the raw string is returned
						// instead.
						if (t.FullName == "System.Byte[]")
						{
							string text = v.ToString();
							return Convert.FromBase64String(CleanInvalidXmlChars(ref text));
						}
					}
					catch (Exception)
					{
					}
					return v.ToString();
			}
		}

		private static string CleanInvalidXmlChars(ref string text)
		{
			return new System.Text.StringBuilder(System.Text.RegularExpressions.Regex.Replace(text, "[^\\x09\\x0A\\x0D\\x20-\\xD7FF\\xE000-\\xFFFD\\x10000-x10FFFF]", "")).ToString();
		}

		/// <summary>
		/// v must be a JToken. The finally block sets the caller's variable to null through the ref
		/// parameter, even when the cast throws.
		/// </summary>
		private static object FormatValueJsonDefault(ref object v)
		{
			try
			{
				switch (((JToken)v).Type.ToString())
				{
					case "Boolean":
						{
							bool.TryParse(v.ToString(), out var result3);
							return result3;
						}
					case "Integer":
						{
							// Integers too large for Int32 are returned as long, so 3000000000
							// gives a long. Values beyond the long range give 0.
							if (int.TryParse(v.ToString(), out var result2))
							{
								return result2;
							}
							long.TryParse(v.ToString(), out var result2Long);
							return result2Long;
						}
					case "Decimal":
						{
							// No culture is given here, so the current culture controls parsing,
							// unlike the Decimal and Double branches.
							decimal.TryParse(v.ToString(), out var result5);
							return result5;
						}
					case "Float":
						{
							double.TryParse(v.ToString(), out var result4);
							return result4;
						}
					case "Double":
						{
							double.TryParse(v.ToString().Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out var result);
							return result;
						}
					// A JSON null becomes a CLR null. Strings, dates and every other token type
					// fall through to ToString.
					case "Null":
						return null;
					default:
						return v.ToString();
				}
			}
			finally
			{
				v = null;
			}
		}
	}
}
