namespace EWD100
{
    /// <summary>
    /// One row of the device's program table, bound two-way in the grid
    /// </summary>
    public class Programmdata
    {
        /// <summary>
        /// A new row starts at the smallest values the import takes, as the window's inputs do.
        /// </summary>
        public Programmdata()
        {
            this.Index = 0;
            this.Temperature = "0.0";
            this.Resistance = 1;
        }

        /// <summary>
        /// The memory place, 0 to 399
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// The temperature in °C as typed, with a comma or a dot before its one decimal
        /// </summary>
        public string Temperature { get; set; }

        /// <summary>
        /// The resistance in ohms
        /// </summary>
        public int Resistance { get; set; }
    }
}
