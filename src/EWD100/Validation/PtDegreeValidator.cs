namespace EWD100.Validation
{
    /// <summary>
    /// Verifies the given value of parameter input is a valid dergee value for the PT resistances
    /// </summary>
    public static class PtDegreeValidator
    {
        private const int MaxValue = 850;
        private const int MinValue = -200;
        private const int Step = 5;

        public static bool Validate(int value)
        {
            // A value is valid if it lies between -200 and 850 inclusive and is a multiple of 5,
            // e.g. -195 passes and 12 fails.
            if (value <= MaxValue &&
                value >= MinValue &&
                value % Step == 0)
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
