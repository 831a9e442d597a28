using System.Collections.ObjectModel;

namespace EWD100
{
    /// <summary>
    /// A timed profile: its entries run one a second, a pause for its length. It is saved and
    /// opened as XML by XmlSerializer.
    /// </summary>
    public class EWD100Profile
    {
        public EWD100Profile()
        {
            this.Commands = new ObservableCollection<EwdCommand>();
        }

        public ObservableCollection<EwdCommand> Commands { get; set; }
    }
}
