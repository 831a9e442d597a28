namespace EWD100
{
    /// <summary>
    /// A copy of a program row for the background writer, which must not read the grid's rows.
    /// </summary>
    public class ProgrammDataContent
    {
        public ProgrammDataContent(Programmdata data)
        {
            this.Index = data.Index;
            this.Temperature = data.Temperature;
            this.Resistance = data.Resistance;
        }

        public int Index { get; private set; }

        public string Temperature { get; private set; }

        public int Resistance { get; private set; }
    }
}
