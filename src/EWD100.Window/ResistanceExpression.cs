namespace EWD100
{
    /// <summary>
    /// Checks a resistance of the program table as read from a file
    /// </summary>
    public static class ResistanceExpression
    {
        /// <summary>
        /// True for a whole number of ohms that the resistance validator accepts
        /// </summary>
        public static bool IsValidResistanceValue(string value)
        {
            int resistance;
            return int.TryParse(value, out resistance) && Validation.ResistanceValidator.Validate(resistance);
        }
    }
}
