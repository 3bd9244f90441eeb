using System.Globalization;

namespace SolreTec.Common.Tools
{
    public static class GameUtils
    {
        // Amounts are in hundredths: 150 is "1.50"
        public static string FormatValue(long value, string prefix, string suffix) =>
            prefix + (value / 100m).ToString("0.00", CultureInfo.InvariantCulture) + suffix;
    }
}
