using System.Globalization;
using System.Text.RegularExpressions;

namespace EWD100
{
    /// <summary>
    /// Checks a temperature of the program table as read from a file
    /// </summary>
    public static class ProgrammDegreeExpression
    {
        /// <summary>
        /// An optional minus, digits, and at most one decimal after a comma or a dot
        /// </summary>
        private static readonly Regex DegreeFormat = new Regex(@"^-?[0-9]+([,.][0-9])?$");

        /// <summary>
        /// True for a temperature in that form whose tenths fit the two signed bytes that the
        /// transfer sends
        /// </summary>
        public static bool IsValidDegreeValue(string value)
        {
            if (!DegreeFormat.IsMatch(value))
            {
                return false;
            }
            double tenths = double.Parse(value.Replace(',', '.'), CultureInfo.InvariantCulture) * 10;
            return tenths >= short.MinValue && tenths <= short.MaxValue;
        }
    }
}
