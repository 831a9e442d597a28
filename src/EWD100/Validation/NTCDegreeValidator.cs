namespace EWD100.Validation
{
    /// <summary>
    /// Verifies the given value of parameter input is a valid dergee value for the NTC resistances
    /// </summary>
    public static class NTCDegreeValidator
    {
        private const int MaxValue = 125;
        private const int MinValue = -40;
        private const double Step = 0.1;

        /// <summary>
        /// Validates the input value and returns true if the value is in range
        /// </summary>
        /// <param name="value">NTC resistance value to validate</param>
        public static bool Validate(double value)
        {
            // Only the range is checked; Step is not used here, and the caller rounds to one
            // decimal place.
            if (value <= MaxValue &&
                value >= MinValue)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
