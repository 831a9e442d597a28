namespace EWD100
{
    /// <summary>
    /// One profile entry: a command for the device, or a pause when Opcode is 0xFF
    /// </summary>
    public class EwdCommand
    {
        /// <summary>
        /// For XmlSerializer, which reads a saved profile
        /// </summary>
        public EwdCommand()
        {
        }

        public EwdCommand(byte opcode, int data, string description)
        {
            this.Opcode = opcode;
            this.Data = data;
            this.Description = description;
        }

        /// <summary>
        /// The command byte sent to the device; 0xFF marks a pause
        /// </summary>
        public byte Opcode { get; set; }

        /// <summary>
        /// The value sent with the command, or the pause's length in seconds
        /// </summary>
        public int Data { get; set; }

        /// <summary>
        /// The text shown in the profile list
        /// </summary>
        public string Description { get; set; }
    }
}
