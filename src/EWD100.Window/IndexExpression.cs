namespace EWD100
{
    /// <summary>
    /// Checks a memory place of the program table
    /// </summary>
    public static class IndexExpression
    {
        private const int Count = 400;

        /// <summary>
        /// True for the memory places 0 to 399
        /// </summary>
        public static bool IsValidIndex(int index)
        {
            return index >= 0 && index < Count;
        }
    }
}
