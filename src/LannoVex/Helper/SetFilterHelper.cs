/*
 * Turns a filter expression that holds %1, %2 placeholders, together with its argument values,
 * into a parameterized SQLite condition. Each value is first normalized for the column type by
 * ReplaceValue and written in the invariant culture, then substituted into the text. FilterParser
 * then tokenizes the text, and SqlLiteNavFilterVisitor emits SQL with ? markers while it collects
 * the literals as parameter values.
 */
using System;
using LannoVex.NAVFilter;
using LannoVex.SQLite;
using LannoVex.THC;

namespace LannoVex.Helper
{
	public partial class SetFilterHelper
	{
		/// <summary>
		/// Returns an empty array when the visitor produced no SQL text. Otherwise it returns two
		/// elements: the SQL string and the List&lt;object&gt; of values in placeholder order.
		/// </summary>
		public static object[] ParseNavFilter(int virtualColumnType, string columnName, object filter, object[] value)
		{
			string filterText = NavSubStringNoForSetFilter(virtualColumnType, filter.ToString(), value);
			SqlLiteNavFilterVisitor visitor = new SqlLiteNavFilterVisitor(columnName);
			FilterParser.Parse(filterText, visitor);
			if (string.IsNullOrEmpty(visitor.GetSqlStatement()))
			{
				return new object[0];
			}
			else
			{
				return new object[] { visitor.GetSqlStatement(), visitor.GetSqlValues() };
			}
		}

		public static object ReplaceValue(int virtualColumnType, object orgValue, bool isCalledFromSetRange = false)
		{
			if (orgValue is DateTime)
			{
				DateTime value = (DateTime)orgValue;
				// Column type 17 with a local DateTime is shifted to UTC before it becomes NAV
				// ticks. Every other DateTime goes through TableHelperCls.FormatValue and is cast
				// to long.
				if (virtualColumnType == 17 && value.Kind == DateTimeKind.Local)
				{
					return DateTimeHelperGlobal.NAVTicks(DateTimeHelper.TryConvertDateTimeToUtc(value, virtualColumnType)); //Convert to UTC standard and then to NAV ticks
				}

				return (long)TableHelperCls.FormatValue(virtualColumnType, ref orgValue, false);
			}
			
			if (orgValue is string)
			{
				// The text values 0D, 0T and 0DT all map to DateTimeDefaults.DTTicks.
				if (orgValue.ToString() == "0D" || orgValue.ToString() == "0T" || orgValue.ToString() == "0DT")
				{
					return DateTimeDefaults.DTTicks;
				}
				// In a filter, an empty string becomes two apostrophes, which the parser reads as
				// an empty quoted literal. SetRange callers get the empty string back unchanged.
				if(String.IsNullOrEmpty(orgValue.ToString()))
				{
					if (!isCalledFromSetRange)
					{
						return "''";
					}
					else
					{
						return ""; // difference between normal and isCalledFromSetRange
					}
				}
				return orgValue;
			}
			if (isCalledFromSetRange && orgValue is Double)
			{
				// Convert.ToInt32 rounds the double to the nearest integer, with halves going to
				// the even neighbour: 2.5 gives 2 and 3.5 gives 4.
				if (virtualColumnType == 13 || virtualColumnType == 11)
				{
					return Convert.ToInt32(orgValue);
				}
			}
			if(orgValue is long && virtualColumnType == 17)
			{
				// The long is read as DateTime ticks and marked local, so it is converted to UTC
				// before being returned as NAV ticks.
				return DateTimeHelperGlobal.NAVTicks(DateTimeHelper.TryConvertDateTimeToUtc(DateTime.SpecifyKind(new DateTime((long)orgValue), DateTimeKind.Local), virtualColumnType));
			}
			return orgValue;
		}
		
		/// <summary>
		/// Like NavSubStringNo, but each value is first converted for the column type by ReplaceValue
		/// (local DateTime to UTC NAV ticks, "" to "''") and numbers are written invariantly.
		/// </summary>
		public static string NavSubStringNoForSetFilter(int virtualColumnType, string filter, object[] value)
		{
			var values = new object[value.Length];
			for (int i = 0; i < value.Length; i++)
			{
				// isCalledFromSetRange is left false here, so empty strings become a quoted empty
				// literal.
				values[i] = ReplaceValue(virtualColumnType, value[i]);
				// Numbers and dates are written in the invariant culture, so 1.5 stays "1.5" even
				// under a culture that uses a decimal comma, and the parser never sees a comma.
				if (values[i] is IFormattable formattable)
					values[i] = formattable.ToString(null, System.Globalization.CultureInfo.InvariantCulture);
			}
			return NavSubStringNo(filter, values);
		}

		public static string NavSubStringNo(string text, params object[] value)
		{
			if (text == null)
			{
				return "error: text cannot be null";
			}
			// Rewrites %n to a zero-based format slot, so "%1..%2" with values 10 and 20 becomes
			// "{0}..{1}", and then "10..20".
			for (int i = 1; i <= value.Length; i++)
			{
				text = text.Replace("%" + i, "{" + (i - 1) + "}");
			}
			return string.Format(text, value);
		}
	}
}
