/*
 * Converts DateTime column values between local time and UTC for columns of type
 * VirtualColumnType.DateTime, and reduces DateTime and TimeSpan values to millisecond-precision
 * tick counts. A value whose truncated ticks equal DateTimeDefaults.DTTicks is treated as a
 * default: it is relabeled Local but never shifted. In the object overloads, values of other
 * column types pass through unchanged.
 */
using LannoVex.SQLite;
using System;

namespace LannoVex.THC
{
    static class DateTimeHelper
    {
        /// <summary>
        /// Only DateTime-typed columns are converted. A non-DateTime value in such a column throws.
        /// Ordinary values are shifted with ToLocalTime, which treats an Unspecified Kind as UTC.
        /// </summary>
        public static object ConvertDateTimeToLocal(this object obj, int virtualColumnType) {
            if (!(obj is DateTime) && virtualColumnType == (int)VirtualColumnType.DateTime)
                throw new Exception("ConvertDTToLocal value is not DateTime");

            if (obj is DateTime && virtualColumnType == (int)VirtualColumnType.DateTime) {
                if (((DateTime)obj).NAVTicks() == DateTimeDefaults.DTTicks) {
                    if (((DateTime)obj).Kind == DateTimeKind.Local) {
                        return obj;
                    } else {
                        return DateTime.SpecifyKind(((DateTime)obj), DateTimeKind.Local);
                    }
                } else {
                    return ((DateTime)obj).ToLocalTime();
                }
            }
            return obj;
        }

        /// <summary>
        /// Unlike ConvertDateTimeToLocal, this relabels every value as Local without shifting the
        /// clock time. A stored 10:00 stays 10:00.
        /// </summary>
        public static object ConvertDateTimeToLocalForTransferFields(this object obj, int virtualColumnType) {
            if (!(obj is DateTime) && virtualColumnType == (int)VirtualColumnType.DateTime)
                throw new Exception("ConvertDTToLocal value is not DateTime");

            if (obj is DateTime && virtualColumnType == (int)VirtualColumnType.DateTime) {
                if (((DateTime)obj).NAVTicks() == DateTimeDefaults.DTTicks) {
                    if (((DateTime)obj).Kind == DateTimeKind.Local) {
                        return obj;
                    } else {
                        return DateTime.SpecifyKind(((DateTime)obj), DateTimeKind.Local);
                    }
                } else {
                    return DateTime.SpecifyKind(((DateTime)obj), DateTimeKind.Local);
                }
            }
            return obj;
        }

        public static object TryConvertDateTimeToUtc(this object obj, int virtualColumnType) {
            if (obj is DateTime && virtualColumnType == (int)VirtualColumnType.DateTime) {
                return ((DateTime)obj).TryConvertDateTimeToUtc(virtualColumnType);
            }
            return obj;
        }

        public static object TryConvertDateTimeToUtcTicks(this object obj, int virtualColumnType) {
            if (obj is DateTime && virtualColumnType == (int)VirtualColumnType.DateTime) {
                // The result is a long tick count, not a DateTime, with sub-millisecond ticks
                // removed.
                return ((DateTime)obj).TryConvertDateTimeToUtc(virtualColumnType).NAVTicks();
            }
            return obj;
        }

        /// <summary>
        /// The input must already be Local, or CheckKindIsLocal throws. Passing any column type
        /// other than DateTime also throws.
        /// </summary>
        public static DateTime TryConvertDateTimeToUtc(this DateTime dt, int virtualColumnType) {
            if (virtualColumnType == (int)VirtualColumnType.DateTime) {
                dt.CheckKindIsLocal();
                if (dt.NAVTicks() != DateTimeDefaults.DTTicks) {
                    return dt.ToUniversalTime();
                }
                return dt;
            } else {
                throw new Exception("TryConvertDTToUtc column type is invalid");
            }
        }

        public static void CheckKindIsLocal(this DateTime dt) {
            if (dt.Kind != DateTimeKind.Local) {
                throw new Exception("DateTimeKind have to be local");
            }
        }
    }

    public static class DateTimeHelperGlobal
    {
        /// <summary>
        /// This rebuilds the date from its parts down to milliseconds. Sub-millisecond ticks are
        /// dropped: 12345678 ticks past a second become 12340000. The rebuilt value has Kind
        /// Unspecified.
        /// </summary>
        public static long NAVTicks(this DateTime dt) {
            return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond).Ticks;
        }

        /// <summary>
        /// The span's ticks are read as a DateTime and truncated the same way. A negative span
        /// makes the DateTime constructor throw ArgumentOutOfRangeException.
        /// </summary>
        public static long NAVTicks(this TimeSpan sp) {
            DateTime dtHelper = new DateTime(sp.Ticks);
            return new DateTime(dtHelper.Year, dtHelper.Month, dtHelper.Day, dtHelper.Hour, dtHelper.Minute, dtHelper.Second, dtHelper.Millisecond).Ticks;
        }
    }
}
