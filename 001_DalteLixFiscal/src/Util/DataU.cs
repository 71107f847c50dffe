using System;
using System.Globalization;

namespace DalteLix.Fiscal.Util
{
    /// <summary>
    /// Date/time texts of the documents. A null date gives an empty string.
    /// </summary>
    public static class DataU
    {
        /// <summary>
        /// "2024-03-05T10:00:00-03:00".
        /// </summary>
        public static string ParaDataHoraStringUtc(DateTimeOffset? data)
        {
            return data.HasValue ? data.Value.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture) : string.Empty;
        }

        /// <summary>
        /// "2024-03-05T10:00:00", without the offset.
        /// </summary>
        public static string ParaDataHoraStringSemUtc(DateTime? data)
        {
            return data.HasValue ? data.Value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) : string.Empty;
        }

        /// <summary>
        /// Only the offset of the date, e.g. "-03:00" (local time zone for a local date).
        /// </summary>
        public static string ParaDataHoraStringSomenteUtc(DateTime data)
        {
            return new DateTimeOffset(data).ToString("zzz", CultureInfo.InvariantCulture);
        }
    }
}
