namespace EWD100.Validation
{
    /// <summary>
    /// Verifies the given value of parameter input is a valid resistance for the resistance value
    /// </summary>
    public static class ResistanceValidator
    {
        /// <summary>
        /// 8388607 is 2^23 - 1, the largest signed 24-bit value.
        /// </summary>
        private const int MaxValue = 8388607;
        private const int MinValue = 1;
        private const int Step = 1;

        /// <summary>
        /// Verifies the given value of parameter input is a valid resistance value
        /// </summary>
        /// <param name="value">resistance value to validate</param>
        public static bool Validate(int value)
        {
            // Both ends are inclusive; zero and negative values are rejected.
            if(value<=MaxValue &&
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
