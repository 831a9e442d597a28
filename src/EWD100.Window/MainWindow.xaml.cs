/*
 * Main window of a desktop tool that drives a device over a serial port. It lists matching COM
 * ports, opens one at 19200 baud with 8 data bits, even parity and one stop bit, and sends single
 * commands (resistance, Pt and NTC temperatures) through a ComPortDevice. It also builds a
 * profile, an ordered list of commands and pauses, which a one-second DispatcherTimer plays back
 * by moving the selected entry; profiles are saved as XML. A second list of program entries
 * (index, temperature, resistance) is stored as semicolon CSV and written to the device on a
 * BackgroundWorker that reports progress. The open port and its ComPortDevice exist only between a
 * connect and Disconnect, and every device action goes through them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;

namespace EWD100
{
    public partial class MainWindow : Window
    {
        #region Dependency Properties

        /// <summary>
        /// Port names offered to the user; UpdateComports replaces the whole collection rather than
        /// clearing it.
        /// </summary>
        public static readonly DependencyProperty ComportsProperty =
            DependencyProperty.Register("Comports", typeof(ObservableCollection<string>), typeof(MainWindow),
            new UIPropertyMetadata(null));

        /// <summary>
        /// An empty string means no port is chosen, and ButtonConnect_Click refuses to connect in
        /// that case.
        /// </summary>
        public static readonly DependencyProperty SelectedComportProperty =
            DependencyProperty.Register("SelectedComport", typeof(string), typeof(MainWindow),
            new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// The default is the same text that Disconnect restores, so the button label after a
        /// disconnect matches the one at startup.
        /// </summary>
        public static readonly DependencyProperty ConnectStringProperty =
            DependencyProperty.Register("ConnectString", typeof(string), typeof(MainWindow),
            new UIPropertyMetadata("Verbindung mit COM-Port aufbauen"));

        /// <summary>
        /// Connected and NotConnected are always set together as opposites, in ButtonConnect_Click
        /// and in Disconnect, so each binding gets a flag for its own state.
        /// </summary>
        public static readonly DependencyProperty ConnectedProperty =
            DependencyProperty.Register("Connected", typeof(bool), typeof(MainWindow),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty NotConnectedProperty =
            DependencyProperty.Register("NotConnected", typeof(bool), typeof(MainWindow),
            new UIPropertyMetadata(true));

        /// <summary>
        /// Resistance in ohms, sent unscaled; the default 1 is the lowest value the error message
        /// allows.
        /// </summary>
        public static readonly DependencyProperty ResistanceInputProperty =
            DependencyProperty.Register("ResistanceInput", typeof(int), typeof(MainWindow),
            new UIPropertyMetadata(1));

        /// <summary>
        /// Pt temperatures are whole degrees; the Set and Add handlers multiply them by 10 before
        /// they reach the device.
        /// </summary>
        public static readonly DependencyProperty Pt100InputProperty =
            DependencyProperty.Register("Pt100Input", typeof(int), typeof(MainWindow),
            new UIPropertyMetadata(0));

        public static readonly DependencyProperty Pt500InputProperty =
            DependencyProperty.Register("Pt500Input", typeof(int), typeof(MainWindow),
            new UIPropertyMetadata(0));

        public static readonly DependencyProperty Pt1000InputProperty =
            DependencyProperty.Register("Pt1000Input", typeof(int), typeof(MainWindow),
            new UIPropertyMetadata(0));

        /// <summary>
        /// Held as text so that a decimal comma or dot can be typed; TryParseDegree turns it into a
        /// number before use.
        /// </summary>
        public static readonly DependencyProperty Ntc10KInputProperty =
            DependencyProperty.Register("Ntc10KInput", typeof(string), typeof(MainWindow),
            new UIPropertyMetadata("0.0"));

        public static readonly DependencyProperty Ntc100KInputProperty =
            DependencyProperty.Register("Ntc100KInput", typeof(string), typeof(MainWindow),
            new UIPropertyMetadata("0.0"));

        /// <summary>
        /// Pause length in seconds, stored as the Data of a profile entry with opcode 0xFF.
        /// </summary>
        public static readonly DependencyProperty PauseInputProperty =
            DependencyProperty.Register("PauseInput", typeof(int), typeof(MainWindow),
            new UIPropertyMetadata(1));

        /// <summary>
        /// Set to a fresh profile in the constructor and replaced as a whole when a profile file is
        /// opened.
        /// </summary>
        public static readonly DependencyProperty ProfileProperty =
            DependencyProperty.Register("Profile", typeof(EWD100Profile), typeof(MainWindow),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Serves two roles: the add buttons insert after it, and ProfileTimer_Tick uses it as the
        /// playback cursor.
        /// </summary>
        public static readonly DependencyProperty SelectedProfileEntryProperty =
            DependencyProperty.Register("SelectedProfileEntry", typeof(EwdCommand), typeof(MainWindow),
            new UIPropertyMetadata(null));

        public static readonly DependencyProperty ProgrammdatasProperty =
            DependencyProperty.Register("Programmdatas", typeof(ObservableCollection<Programmdata>), typeof(MainWindow),
            new UIPropertyMetadata(null));

        public static readonly DependencyProperty SelectedProgrammdataProperty =
            DependencyProperty.Register("SelectedProgrammdata", typeof(Programmdata), typeof(MainWindow),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Progress and its visibility are shared by the firmware update and the program transfer.
        /// </summary>
        public static readonly DependencyProperty ProgressVisibilityProperty =
            DependencyProperty.Register("ProgressVisibility", typeof(Visibility), typeof(MainWindow),
            new UIPropertyMetadata(Visibility.Hidden));

        public static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register("Progress", typeof(int), typeof(MainWindow),
            new UIPropertyMetadata(0));
        #endregion

        #region Field

        /// <summary>
        /// Null whenever no port is open; ButtonConnect_Click uses this null test to choose between
        /// connecting and disconnecting.
        /// </summary>
        private SerialPort deviceconnection;
        /// <summary>
        /// Created only after the port has opened and cleared in Disconnect; every device command
        /// goes through it.
        /// </summary>
        private ComPortDevice devicecommunication;
        /// <summary>
        /// Mouse position at the last mouse-down in the profile list, relative to the window, used
        /// to decide whether a drag has begun.
        /// </summary>
        private Point startPoint;
        private DispatcherTimer profileTimer;
        /// <summary>
        /// Counts the timer ticks spent on the current pause entry; it is reset when a profile
        /// starts and whenever a pause ends.
        /// </summary>
        private int pausenCounter;
        /// <summary>
        /// Runs the transfer of all program entries off the UI thread.
        /// </summary>
        private BackgroundWorker programmDataWriter;

        #endregion

        #region Constructor

        /// <summary>
        /// Wires up the program writer and the profile timer, creates empty data, fills the port
        /// list and binds the window to itself.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            this.programmDataWriter = new BackgroundWorker();
            this.programmDataWriter.ProgressChanged += ProgrammDataWriter_ProgressChanged;
            this.programmDataWriter.DoWork += ProgrammDataWriter_DoWork;
            this.programmDataWriter.RunWorkerCompleted += ProgrammDataWriter_RunWorkerCompleted;
            // Must be true, because BackgroundWorker.ReportProgress throws
            // InvalidOperationException otherwise.
            this.programmDataWriter.WorkerReportsProgress = true;
            this.profileTimer = new DispatcherTimer();
            // TimeSpan(days, hours, minutes, seconds, ms) here gives one second, which is the pace
            // of profile playback and the unit of pause lengths.
            this.profileTimer.Interval = new TimeSpan(0, 0, 0, 1, 0);
            profileTimer.Tick += ProfileTimer_Tick;
            this.Profile = new EWD100Profile();
            this.Programmdatas = new ObservableCollection<Programmdata>();
            // Fills Comports and preselects the first matching port, so a single attached device
            // is ready to connect.
            UpdateComports();
            // With the window as its own DataContext, the XAML bindings address these dependency
            // properties by name.
            this.DataContext = this;
        }
        #endregion

        #region Properties

        public ObservableCollection<string> Comports
        {
            get { return (ObservableCollection<string>)GetValue(ComportsProperty); }
            set { SetValue(ComportsProperty, value); }
        }


        public string SelectedComport
        {
            get { return (string)GetValue(SelectedComportProperty); }
            set { SetValue(SelectedComportProperty, value); }
        }

        public string ConnectString
        {
            get { return (string)GetValue(ConnectStringProperty); }
            set { SetValue(ConnectStringProperty, value); }
        }

        public bool Connected
        {
            get { return (bool)GetValue(ConnectedProperty); }
            set { SetValue(ConnectedProperty, value); }
        }

        public bool NotConnected
        {
            get { return (bool)GetValue(NotConnectedProperty); }
            set { SetValue(NotConnectedProperty, value); }
        }

        public int ResistanceInput
        {
            get { return (int)GetValue(ResistanceInputProperty); }
            set { SetValue(ResistanceInputProperty, value); }
        }

        public int Pt100Input
        {
            get { return (int)GetValue(Pt100InputProperty); }
            set { SetValue(Pt100InputProperty, value); }
        }

        public int Pt500Input
        {
            get { return (int)GetValue(Pt500InputProperty); }
            set { SetValue(Pt500InputProperty, value); }
        }

        public int Pt1000Input
        {
            get { return (int)GetValue(Pt1000InputProperty); }
            set { SetValue(Pt1000InputProperty, value); }
        }

        public string Ntc10KInput
        {
            get { return (string)GetValue(Ntc10KInputProperty); }
            set { SetValue(Ntc10KInputProperty, value); }
        }

        public string Ntc100KInput
        {
            get { return (string)GetValue(Ntc100KInputProperty); }
            set { SetValue(Ntc100KInputProperty, value); }
        }

        public int PauseInput
        {
            get { return (int)GetValue(PauseInputProperty); }
            set { SetValue(PauseInputProperty, value); }
        }

        public EWD100Profile Profile
        {
            get { return (EWD100Profile)GetValue(ProfileProperty); }
            set { SetValue(ProfileProperty, value); }
        }

        public EwdCommand SelectedProfileEntry
        {
            get { return (EwdCommand)GetValue(SelectedProfileEntryProperty); }
            set { SetValue(SelectedProfileEntryProperty, value); }
        }

        public ObservableCollection<Programmdata> Programmdatas
        {
            get { return (ObservableCollection<Programmdata>)GetValue(ProgrammdatasProperty); }
            set { SetValue(ProgrammdatasProperty, value); }
        }

        public Programmdata SelectedProgrammdata
        {
            get { return (Programmdata)GetValue(SelectedProgrammdataProperty); }
            set { SetValue(SelectedProgrammdataProperty, value); }
        }

        public Visibility ProgressVisibility
        {
            get { return (Visibility)GetValue(ProgressVisibilityProperty); }
            set { SetValue(ProgressVisibilityProperty, value); }
        }

        public int Progress
        {
            get { return (int)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }
        #endregion

        #region Functions

        /// <summary>
        /// Walks up the visual tree, starting with the element itself, and returns the first
        /// element of type T, or null once the root is passed. It is used to find the list row
        /// under the mouse.
        /// </summary>
        private static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);

            return null;
        }

        /// <summary>
        /// Reads a temperature typed with a comma or a dot, under the invariant culture. False for
        /// a text that is no number.
        /// </summary>
        private static bool TryParseDegree(string value, out double degree)
        {
            // Example: "23,5" becomes "23.5" and parses to 23.5. Because every comma is replaced
            // first, "1,234" reads as 1.234 and never as a thousands group.
            return double.TryParse(value.Replace(',', '.'), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out degree);
        }

        /// <summary>
        /// Rebuilds the port list from COMPortInfo, keeping only ports whose description contains
        /// "Elektronische", and selects the first of them. If none match, SelectedComport stays
        /// empty.
        /// </summary>
        private void UpdateComports()
        {
            Comports = new ObservableCollection<string>();
            SelectedComport = string.Empty;
            List<COMPortInfo> comports = COMPortInfo.GetCOMPortsInfo();
            foreach (COMPortInfo info in comports)
            {
                if (info.Description.Contains("Elektronische"))
                {
                    Comports.Add(info.Name);
                    // True only for the first match, so later matches never move the selection
                    // away from Comports[0].
                    if (SelectedComport == string.Empty)
                    {
                        SelectedComport = Comports[0];
                    }
                }
            }
        }
        #endregion

        #region EventHandler
        private void MenuExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        /// <summary>
        /// Shows the about dialog, filling in firmware and bootloader versions only while
        /// connected; otherwise the dialog keeps its own texts.
        /// </summary>
        private void MenuItemInfo_Click(object sender, RoutedEventArgs e)
        {
            AboutDialog infoWindow = new AboutDialog();
            infoWindow.Owner = this;
            if (Connected)
            {
                byte[] answer = this.devicecommunication.SendCommandToDevice((byte)Opcode.FirmwareVersion, new byte[] { }, 15);
                // Bytes 3 to 10 are read below, so shorter answers, including an empty one, leave
                // the version texts untouched.
                if (answer.Length >= 11)
                {
                    // The third part is built from two bytes, high byte first: bytes 1, 2, 0x01,
                    // 0x05 give "Firmwareversion 1.2.261".
                    infoWindow.ApplicationVersionString = "Firmwareversion " + answer[7] + "." + answer[8] + "." + (answer[9] * 256 + answer[10]);
                    infoWindow.BootloaderVersionString = "Bootloaderversion " + answer[3] + "." + answer[4] + "." + (answer[5] * 256 + answer[6]);
                }
            }
            infoWindow.ShowDialog();
        }

        private void ButtonUpdateComPorts_Click(object sender, RoutedEventArgs e)
        {
            UpdateComports();
        }

        /// <summary>
        /// Toggles the connection. Connecting needs a selected port, opens it with fixed settings
        /// and then creates the ComPortDevice; disconnecting is left to Disconnect.
        /// </summary>
        private void ButtonConnect_Click(object sender, RoutedEventArgs e)
        {
            if (this.deviceconnection == null)
            {
                if (SelectedComport == string.Empty)
                {
                    MessageBox.Show("Es ist kein EWD 100 angeschlossen oder ausgewählt. Bitte schließen Sie ein EWD 100 an und aktualisieren Sie die Liste der COM-Ports.",
                        "Kein EWD 100 angeschlossen", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                this.deviceconnection = new SerialPort(SelectedComport, 19200, Parity.Even, 8, StopBits.One);
                try
                {
                    // A failure here only shows the message; the IsOpen test below then sees a
                    // closed port and resets the field.
                    this.deviceconnection.Open();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Die Verbindung konnte nicht aufgebaut werden.\r\n" + ex.Message);
                }
                if (this.deviceconnection.IsOpen)
                {
                    ConnectString = "Verbindung zu " + SelectedComport + " trennen";
                    Connected = true;
                    NotConnected = false;
                    this.devicecommunication = new ComPortDevice(this.deviceconnection);
                }
                else
                {
                    // Resetting to null lets the next click try again instead of taking the
                    // disconnect path.
                    this.deviceconnection = null;
                }
            }
            else
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Ends the session: stops profile playback, closes the port, drops both connection objects
        /// and resets the bound state.
        /// </summary>
        private void Disconnect()
        {
            // The timer is stopped first, because a tick after devicecommunication is cleared
            // would have no device to send to.
            if(this.profileTimer.IsEnabled)
            {
                this.profileTimer.Stop();
            }
            this.deviceconnection.Close();
            this.deviceconnection = null;
            this.devicecommunication = null;
            ConnectString = "Verbindung mit COM-Port aufbauen";
            Connected = false;
            NotConnected = true;
        }

        private void ButtonSetResistance_Click(object sender, RoutedEventArgs e)
        {
            // Compares the box text with the bound value to catch text that never reached the
            // property, for example text the binding could not convert; the property then still
            // holds an earlier value and nothing is sent.
            if (tbResistanceInput.Text != ResistanceInput.ToString())
            {
                MessageBox.Show("Der eingegebene Widerstand ist ungültig, bitte korrigieren Sie diesen.\nDer Widerstandswert muss zwischen 1 und 8 388 607 liegen.");
                return;
            }

            // An empty answer is treated as failure; any other answer counts as success.
            byte[] answer = this.devicecommunication.SendCommandToDevice((byte)Opcode.Resistance, ResistanceInput, 10);
            if (answer.Length == 0)
            {
                MessageBox.Show("Der Widerstand konnte nicht gesetzt werden");
            }
        }

        private void ButtonAddResistance_Click(object sender, RoutedEventArgs e)
        {
            if (tbResistanceInput.Text != ResistanceInput.ToString())
            {
                MessageBox.Show("Der eingegebene Widerstand ist ungültig, bitte korrigieren Sie diesen.\nDer Widerstandswert muss zwischen 1 und 8 388 607 liegen.");
                return;
            }
            // New entries go right after the selected one, or at the end when nothing is selected.
            // With [A, B, C] and B selected, index is 2 and the list becomes [A, B, X, C]. A
            // selection that is not in the list gives IndexOf -1, so the entry goes to position 0.
            int index = this.Profile.Commands.Count;
            if (SelectedProfileEntry != null)
            {
                index = this.Profile.Commands.IndexOf(SelectedProfileEntry) + 1;
            }
            this.Profile.Commands.Insert(index, new EwdCommand((byte)Opcode.Resistance, ResistanceInput, "Widerstand(" + ResistanceInput + " Ω)"));
            // Selecting the new entry makes the next add go right after it, so repeated adds keep
            // their order.
            SelectedProfileEntry = this.Profile.Commands[index];
        }

        private void ButtonSetPt100_Click(object sender, RoutedEventArgs e)
        {
            if (tbPt100Input.Text != Pt100Input.ToString())
            {
                MessageBox.Show("Der eingegebene Temperaturwert ist ungültig, bitte korrigieren Sie diesen.\nDer Pt Temperaturwert muss zwischen -200 und 850 liegen und durch 5 teilbar sein.");
                return;
            }

            // The device gets tenths of a degree: 25 °C becomes 250 and -200 °C becomes -2000.
            int tempValue = this.Pt100Input * 10;
            byte[] answer = this.devicecommunication.SendCommandToDevice((byte)Opcode.Pt100, tempValue, 10);
            if (answer.Length == 0)
            {
                MessageBox.Show("Der Pt 100 Temperaturwert konnte nicht gesetzt werden");
            }

        }

        private void ButtonAddPt100_Click(object sender, RoutedEventArgs e)
        {
            if (tbPt100Input.Text != Pt100Input.ToString())
            {
                MessageBox.Show("Der eingegebene Temperaturwert ist ungültig, bitte korrigieren Sie diesen.\nDer Pt Temperaturwert muss zwischen -200 und 850 liegen und durch 5 teilbar sein.");
                return;
            }

            int tempValue = this.Pt100Input*10;
            int index = this.Profile.Commands.Count;
            if (SelectedProfileEntry != null)
            {
                index = this.Profile.Commands.IndexOf(SelectedProfileEntry) + 1;
            }
            // The label keeps the whole degrees the user typed, while Data holds the value times
            // ten.
            this.Profile.Commands.Insert(index, new EwdCommand((byte)Opcode.Pt100, tempValue, "Pt 100 (" + Pt100Input + " °C)"));
            SelectedProfileEntry = this.Profile.Commands[index];
        }

        private void ButtonSetPt500_Click(object sender, RoutedEventArgs e)
        {
            if (tbPt500Input.Text != Pt500Input.ToString())
            {
                MessageBox.Show("Der eingegebene Temperaturwert ist ungültig, bitte korrigieren Sie diesen.\nDer Pt Temperaturwert muss zwischen -200 und 850 liegen und durch 5 teilbar sein.");
                return;
            }

            int tempValue = this.Pt500Input * 10;
            // The same tenths-of-a-degree scaling applies to Pt 500.
            byte[] answer = this.devicecommunication.SendCommandToDevice((byte)Opcode.Pt500, tempValue, 10);
            if (answer.Length == 0)
            {
                MessageBox.Show("Der Pt 500 Temperaturwert konnte nicht gesetzt werden");
            }

        }

        private void ButtonAddPt500_Click(object sender, RoutedEventArgs e)
        {
            if (tbPt500Input.Text != Pt500Input.ToString())
            {
                MessageBox.Show("Der eingegebene Temperaturwert ist ungültig, bitte korrigieren Sie diesen.\nDer Pt Temperaturwert muss zwischen -200 und 850 liegen und durch 5 teilbar sein.");
                return;
            }

            int tempValue = this.Pt500Input * 10;
            int index = this.Profile.Commands.Count;
            if (SelectedProfileEntry != null)
            {
                index = this.Profile.Commands.IndexOf(SelectedProfileEntry) + 1;
            }
            // Entry label and data follow the same pattern as the Pt 100 entry, with the Pt 500
            // opcode.
            this.Profile.Commands.Insert(index, new EwdCommand((byte)Opcode.Pt500, tempValue, "Pt 500 (" + Pt500Input + " °C)"));
            SelectedProfileEntry = this.Profile.Commands[index];
        }

        private void ButtonSetPt1000_Click(object sender, RoutedEventArgs e)
        {
            if (tbPt1000Input.Text != Pt1000Input.ToString())
            {
                MessageBox.Show("Der eingegebene Temperaturwert ist ungültig, bitte korrigieren Sie diesen.\nDer Pt Temperaturwert muss zwischen -200 und 850 liegen und durch 5 teilbar sein.");
                return;
            }

            int tempValue = this.Pt1000Input * 10;
            // The same tenths-of-a-degree scaling applies to Pt 1000.
            byte[] answer = this.devicecommunication.SendCommandToDevice((byte)Opcode.Pt1000, tempValue, 10);
            if (answer.Length == 0)
            {
                MessageBox.Show("Der Pt 1000 Temperaturwert konnte nicht gesetzt werden");
            }

        }

        private void ButtonAddPt1000_Click(object sender, RoutedEventArgs e)
        {
            if (tbPt1000Input.Text != Pt1000Input.ToString())
            {
                MessageBox.Show("Der eingegebene Temperaturwert ist ungültig, bitte korrigieren Sie diesen.\nDer Pt Temperaturwert muss zwischen -200 und 850 liegen und durch 5 teilbar sein.");
                return;
            }

            int tempValue = this.Pt1000Input * 10;
            int index = this.Profile.Commands.Count;
            if (SelectedProfileEntry != null)
            {
                index = this.Profile.Commands.IndexOf(SelectedProfileEntry) + 1;
            }
            // Entry label and data follow the same pattern as the Pt 100 entry, with the Pt 1000
            // opcode.
            this.Profile.Commands.Insert(index, new EwdCommand((byte)Opcode.Pt1000, tempValue, "Pt 1000 (" + Pt1000Input + " °C)"));
            SelectedProfileEntry = this.Profile.Commands[index];
        }

        private void ButtonSetNTC10K_Click(object sender, RoutedEventArgs e)
        {
            // The text box is bound to a string, so only the parse shows a text that is no number.
            double ntcValue;
            if (tbNtc10KInput.Text != Ntc10KInput.ToString() ||
                !TryParseDegree(Ntc10KInput, out ntcValue))
            {
                MessageBox.Show("Der eingegebene Temperaturwert ist ungültig, bitte korrigieren Sie diesen.\nDer NTC Temperaturwert muss zwischen -40.0 und 125.0 liegen und maximal eine Nachkommastelle haben.");
                return;
            }

            // Example: "23,5" parses to 23.5, which gives 235.0 here and 235 after the int cast
            // below.
            double tempValue = ntcValue * 10;
            byte[] answer = this.devicecommunication.SendCommandToDevice((byte)Opcode.NTC10K, (int)tempValue, 10);
            if (answer.Length == 0)
            {
                MessageBox.Show("Der NTC 10K Temperaturwert konnte nicht gesetzt werden");
            }

        }

        private void ButtonAddNTC10K_Click(object sender, RoutedEventArgs e)
        {
            // The text box is bound to a string, so only the parse shows a text that is no number.
            double ntcValue;
            if (tbNtc10KInput.Text != Ntc10KInput.ToString() ||
                !TryParseDegree(Ntc10KInput, out ntcValue))
            {
                MessageBox.Show("Der eingegebene Temperaturwert ist ungültig, bitte korrigieren Sie diesen.\nDer NTC Temperaturwert muss zwischen -40.0 und 125.0 liegen und maximal eine Nachkommastelle haben.");
                return;
            }

            // The int cast drops the fraction toward zero: 23.46 gives 234.6 and then 234, and
            // -0.05 gives -0.5 and then 0. The label keeps the text as typed.
            int tempValue = (int)(ntcValue * 10);
            int index = this.Profile.Commands.Count;
            if (SelectedProfileEntry != null)
            {
                index = this.Profile.Commands.IndexOf(SelectedProfileEntry) + 1;
            }
            this.Profile.Commands.Insert(index, new EwdCommand((byte)Opcode.NTC10K, tempValue, "NTC 10K (" + Ntc10KInput + " °C)"));
            SelectedProfileEntry = this.Profile.Commands[index];
        }

        private void ButtonSetNTC100K_Click(object sender, RoutedEventArgs e)
        {
            // The text box is bound to a string, so only the parse shows a text that is no number.
            double ntcValue;
            if (tbNtc100KInput.Text != Ntc100KInput.ToString() ||
                !TryParseDegree(Ntc100KInput, out ntcValue))
            {
                MessageBox.Show("Der eingegebene Temperaturwert ist ungültig, bitte korrigieren Sie diesen.\nDer NTC Temperaturwert muss zwischen -40.0 und 125.0 liegen und maximal eine Nachkommastelle haben.");
                return;
            }

            double tempValue = ntcValue * 10;
            // Sent as tenths of a degree, just like the NTC 10K value.
            byte[] answer = this.devicecommunication.SendCommandToDevice((byte)Opcode.NTC100K, (int)tempValue, 10);
            if (answer.Length == 0)
            {
                MessageBox.Show("Der NTC 100K Temperaturwert konnte nicht gesetzt werden");
            }

        }

        private void ButtonAddNTC100K_Click(object sender, RoutedEventArgs e)
        {
            // The text box is bound to a string, so only the parse shows a text that is no number.
            double ntcValue;
            if (tbNtc100KInput.Text != Ntc100KInput.ToString() ||
                !TryParseDegree(Ntc100KInput, out ntcValue))
            {
                MessageBox.Show("Der eingegebene Temperaturwert ist ungültig, bitte korrigieren Sie diesen.\nDer NTC Temperaturwert muss zwischen -40.0 und 125.0 liegen und maximal eine Nachkommastelle haben.");
                return;
            }

            int tempValue = (int)(ntcValue * 10);
            int index = this.Profile.Commands.Count;
            if (SelectedProfileEntry != null)
            {
                index = this.Profile.Commands.IndexOf(SelectedProfileEntry) + 1;
            }
            // Built like the NTC 10K entry; only the opcode and the label differ.
            this.Profile.Commands.Insert(index, new EwdCommand((byte)Opcode.NTC100K, tempValue, "NTC 100K (" + Ntc100KInput + " °C)"));
            SelectedProfileEntry = this.Profile.Commands[index];
        }

        /// <summary>
        /// After a confirmation, sends opcode 0xF1 with no payload, closes the connection whatever
        /// the answer, and then, if a firmware file is chosen, runs FirmwareUpdater on the same
        /// port name.
        /// </summary>
        private void ButtonStartBl_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Wenn der Bootloader gestartet ist können Sie nur über trennen und wiederherstellen der Spannungsversorgung das Gerät wieder benutzen, wenn das Firmwareupdate nicht durchgeführt wurde oder ein Fehler auftritt \r\nWollen Sie den Bootloader und das Firmwareupdate wirklich starten?",
                "Bootloader und Firmwareupdate starten", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                byte[] answer = this.devicecommunication.SendCommandToDevice(0xF1, new byte[] { }, 10);
                if (answer.Length == 0)
                {
                    MessageBox.Show("Der Bootloader konnte nicht gestartet werden");
                    Disconnect();
                    return;
                }
                // The port is closed before the updater is given its name, so this window no
                // longer holds it while the update runs.
                Disconnect();
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = "Firmware-Dateien|*.enc";
                dialog.Title = "Öffnen einer Firmware-Datei";
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                if (dialog.ShowDialog() == true)
                {
                    FirmwareUpdater fupdate = new FirmwareUpdater();
                    // Reset before showing the bar, so an earlier run's value is not displayed.
                    Progress = 0;
                    ProgressVisibility = Visibility.Visible;
                    fupdate.ProgressChanged += FirmwareUpdater_ProgressChanged;
                    fupdate.RunWorkerCompleted += FirmwareUpdater_RunWorkerCompleted;
                    // Only the port name and the file path are passed in; progress and the final
                    // message come back through the two handlers attached above.
                    fupdate.Start(SelectedComport, dialog.FileName);
                }
            }
        }

        /// <summary>
        /// Hides the progress bar and shows the updater's Result as text.
        /// </summary>
        void FirmwareUpdater_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ProgressVisibility = Visibility.Collapsed;
            MessageBox.Show(this, e.Result.ToString(), "Firmwareupdate");
        }

        void FirmwareUpdater_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Progress = e.ProgressPercentage;
        }

        /// <summary>
        /// After a confirmation, sends opcode 0xF2 with no payload and then disconnects whether or
        /// not an answer came back.
        /// </summary>
        private void ButtonStartReset_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Beim Werksreset gehen alle gespeicherten Daten verloren. \r\nWollen Sie den Werksreset wirklich starten?",
                "Werksreset starten", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                byte[] answer = this.devicecommunication.SendCommandToDevice(0xF2, new byte[] { }, 10);
                if (answer.Length == 0)
                {
                    MessageBox.Show("Der Werksreset konnte nicht gestartet werden");
                }
                Disconnect();
            }
        }

        /// <summary>
        /// Playback always starts at the first entry, whatever is selected; an empty profile does
        /// nothing.
        /// </summary>
        private void ButtonStartProfile_Click(object sender, RoutedEventArgs e)
        {
            if (this.Profile.Commands.Count > 0)
            {
                SelectedProfileEntry = this.Profile.Commands[0];
                this.profileTimer.Start();
                // Resetting after Start is harmless because DispatcherTimer ticks run on this same
                // UI thread and cannot run in between.
                pausenCounter = 0;
            }
        }

        private void ButtonStopProfile_Click(object sender, RoutedEventArgs e)
        {
            if (this.profileTimer.IsEnabled)
            {
                this.profileTimer.Stop();
            }
        }

        /// <summary>
        /// One playback step per second. A command entry is sent and the cursor moves on at once; a
        /// pause entry holds the cursor for several ticks. Reaching the end stops the timer.
        /// </summary>
        private void ProfileTimer_Tick(object sender, EventArgs e)
        {
            EwdCommand currentCommand=SelectedProfileEntry;
            int index = Profile.Commands.IndexOf(SelectedProfileEntry);
            // Deleting or deselecting the running entry leaves the run without its cursor, so the
            // run ends.
            if (currentCommand == null)
            {
                this.profileTimer.Stop();
                return;
            }

            if (currentCommand.Opcode != 0xFF)
            {
                // The answer is not checked here, so playback continues even if the device did not
                // respond.
                this.devicecommunication.SendCommandToDevice(currentCommand.Opcode, currentCommand.Data, 10);

                if (index + 1 < Profile.Commands.Count)
                {
                    SelectedProfileEntry = Profile.Commands[index + 1];
                }
                else
                {
                    this.profileTimer.Stop();
                }
            }
            else
            {   
                pausenCounter++;
                // The cursor moves on at the tick where the counter exceeds Data: a pause of 3
                // counts 1, 2 and 3 on three ticks and moves on at the fourth; the next entry is
                // then handled one tick later.
                if(pausenCounter>currentCommand.Data)
                {
                    pausenCounter = 0; 
                    if (index + 1 < Profile.Commands.Count)
                    {
                        SelectedProfileEntry = Profile.Commands[index + 1];
                    }
                    else
                    {
                        this.profileTimer.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Adds a pause entry with opcode 0xFF and the length in seconds as Data, using the same
        /// insert-after-selection rule as the other add buttons.
        /// </summary>
        private void ButtonAddPause_Click(object sender, RoutedEventArgs e)
        {
            if (tbPauseInput.Text != PauseInput.ToString())
            {
                MessageBox.Show("Der eingegebene Pause ist ungültig, bitte korrigieren Sie diesen.\nDie Dauer der Pause muss mindestens 1 Sekunde und eine Ganzzahl sein.");
                return;
            }
            int index = Profile.Commands.Count;
            if (SelectedProfileEntry != null)
            {
                index = Profile.Commands.IndexOf(SelectedProfileEntry) + 1;
            }
            Profile.Commands.Insert(index, new EwdCommand(0xFF, PauseInput, "Pause (" + PauseInput + " s)"));
            SelectedProfileEntry = Profile.Commands[index];
        }

        /// <summary>
        /// Refuses drops that carry no profile entry, and drops whose source is the target itself.
        /// </summary>
        private void ListViewProfile_DragEnter(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent("myEwdCommand") ||
                sender == e.Source)
            {
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Moves the dragged entry inside the profile list. Dropped on a row, it goes to that row's
        /// index; dropped elsewhere in the list, it goes to the end.
        /// </summary>
        private void ListViewProfile_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("myEwdCommand"))
            {
                EwdCommand droppedItem = (EwdCommand)e.Data.GetData("myEwdCommand");
                ListViewItem listviewItem = FindAncestor<ListViewItem>((DependencyObject)e.OriginalSource);
                if (listviewItem != null)
                {
                    EwdCommand droppedOnItem = (EwdCommand)((ListView)sender).ItemContainerGenerator.
                        ItemFromContainer(listviewItem);
                    // The index is taken before the removal. With [A, B, C, D]: A dropped on C
                    // gives index 2 and [B, C, A, D], so it lands after C; D dropped on B gives
                    // index 1 and [A, D, B, C], before B; an entry dropped on itself stays put.
                    int droppedIndex = this.Profile.Commands.IndexOf(droppedOnItem);
                    this.Profile.Commands.Remove(droppedItem);
                    this.Profile.Commands.Insert(droppedIndex, droppedItem);
                }
                else
                {
                    // Remove followed by Add moves an existing entry to the end without creating a
                    // duplicate.
                    this.Profile.Commands.Remove(droppedItem);
                    this.Profile.Commands.Add(droppedItem);
                }
            }
        }

        /// <summary>
        /// Starts a drag when the left button is held and the mouse has moved since the last
        /// mouse-down over a list row; the dragged data is the row's EwdCommand under the
        /// "myEwdCommand" format that the drop handlers check.
        /// </summary>
        private void ListViewProfile_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Point mousePos = e.GetPosition(null);
            // Any difference counts as movement, with no minimum distance.
            bool hasMovedDistance = startPoint.X != mousePos.X || startPoint.Y != mousePos.Y;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (hasMovedDistance)
                {
                    ListView listView = (ListView)sender;
                    ListViewItem listViewItem = FindAncestor<ListViewItem>((DependencyObject)e.OriginalSource);
                    if (listViewItem == null)
                        return;

                    EwdCommand draggedItem = (EwdCommand)listView.ItemContainerGenerator.
                        ItemFromContainer(listViewItem);
                    DataObject dragData = new DataObject("myEwdCommand", draggedItem);
                    // Initialize the drag & drop operation
                    DragDrop.DoDragDrop(listViewItem, dragData, DragDropEffects.Move);
                }
            }

        }

        private void ListViewProfile_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Recorded in the preview phase, so the position is stored even when a child element
            // handles the click.
            startPoint = e.GetPosition(null);
        }

        #region Profil

        /// <summary>
        /// The delete icon's DataContext is the entry of its own row, so this removes exactly that
        /// entry.
        /// </summary>
        private void ImageProfileDelete_MouseDown(object sender, MouseButtonEventArgs e)
        {
            EwdCommand selectedItem=(EwdCommand)((Image)sender).DataContext;
            this.Profile.Commands.Remove(selectedItem);
        }

        /// <summary>
        /// Writes the current profile with XmlSerializer to the chosen file. The outer catch
        /// reports a file that cannot be created; the inner one reports serialization errors, and
        /// its finally closes the writer in both cases.
        /// </summary>
        private void MenuSaveProfile_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "EWD100-Profil-Xml|*.xml";
            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    XmlSerializer ser = new XmlSerializer(typeof(EWD100Profile));
                    TextWriter textWriter = new StreamWriter(saveFileDialog.FileName);
                    try
                    {
                        ser.Serialize(textWriter, Profile);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(string.Format("Fehler beim Speichern: {0}", ex.Message));
                    }
                    finally
                    {
                        textWriter.Close();
                    }

                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format("Fehler beim Speichern: {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Reads a profile from XML and replaces Profile with it. A failed read shows a message and
        /// leaves the current profile as it was, since the assignment happens only after
        /// Deserialize returns.
        /// </summary>
        private void MenuOpenProfile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "EWD100-Profil-Xml|*.xml";
            if (openFileDialog.ShowDialog() == true)
            {
                XmlSerializer ser = new XmlSerializer(typeof(EWD100Profile));
                TextReader textReader = new StreamReader(openFileDialog.FileName);
                try
                {
                    // DTDs are rejected and no resolver is set, so the reader loads no external
                    // resources referenced by the file.
                    XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    Profile = (EWD100Profile)ser.Deserialize(XmlReader.Create(textReader, readerSettings));
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format("Fehler beim Öffnen: {0}", ex.Message));
                }
                finally
                {
                    textReader.Close();
                }
            }
        }
        #endregion

        /// <summary>
        /// Scrolls the list so that the newly selected item is visible, including selections
        /// changed from code.
        /// </summary>
        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((ListView)sender).ScrollIntoView(((ListView)sender).SelectedItem);
        }
        #endregion

        #region Programm

        /// <summary>
        /// Removes the program entry whose row holds the clicked delete icon.
        /// </summary>
        private void ImageProgrammDelete_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Programmdata selectedItem = (Programmdata)((Image)sender).DataContext;
            Programmdatas.Remove(selectedItem);
        }

        /// <summary>
        /// Appends an empty entry and selects it so that it can be edited straight away.
        /// </summary>
        private void ButtonAddProgramm_Click(object sender, RoutedEventArgs e)
        {
            Programmdata tempData = new Programmdata();
            Programmdatas.Add(tempData);
            SelectedProgrammdata = tempData;
        }

        private void ButtonSetProgramm_Click(object sender, RoutedEventArgs e)
        {
            // A click while a transfer is still running is ignored, since BackgroundWorker throws
            // InvalidOperationException when it is started again.
            if (programmDataWriter.IsBusy)
            {
                return;
            }
            ProgressVisibility = Visibility.Visible;
            Progress = 0;
            // The worker gets its own list of new ProgrammDataContent objects built here, so it
            // does not walk the Programmdatas collection the user keeps editing.
            List<ProgrammDataContent> progdata = new List<ProgrammDataContent>();
            foreach (Programmdata data in Programmdatas)
            {
                progdata.Add(new ProgrammDataContent(data));
            }

            // Progress arrives in ProgrammDataWriter_ProgressChanged and the outcome in
            // ProgrammDataWriter_RunWorkerCompleted.
            programmDataWriter.RunWorkerAsync(progdata);
        }

        /// <summary>
        /// Hides the progress bar and reports the transfer outcome. A null Result means every entry
        /// was sent, so no message appears.
        /// </summary>
        void ProgrammDataWriter_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ProgressVisibility = Visibility.Hidden;
            // An exception in the worker, e.g. from a temperature that is no number, ends the
            // transfer and leaves no Result to read.
            if (e.Error != null)
            {
                MessageBox.Show(string.Format("Fehler bei der Übertragung: {0}", e.Error.Message));
            }
            else if (e.Result != null)
            {
                MessageBox.Show(e.Result.ToString());
            }
        }

        /// <summary>
        /// Runs on a worker thread and sends each entry in order as a 7-byte payload with opcode
        /// 0xF3. The first entry with an index outside 0 to 399, or one without an answer, stops
        /// the run with a message in Result; entries sent before it stay on the device.
        /// </summary>
        void ProgrammDataWriter_DoWork(object sender, DoWorkEventArgs e)
        {
            List<ProgrammDataContent> progdata = (List<ProgrammDataContent>)e.Argument;
            int progress = 0;
            foreach (ProgrammDataContent progdat in progdata)
            {
                if (progdat.Index >= 400 || progdat.Index < 0)
                {
                    e.Result = "Der Speicherplatz \"" + progdat.Index + "\" liegt außerhalb des gültigen Bereichs.\r\nDie Übertragung wird abgebrochen.";
                    break;
                }

                // Same scaling as TryParseDegree but with double.Parse, so a temperature that is
                // no number throws; the exception ends up in e.Error.
                short tempValue = (short)(double.Parse(progdat.Temperature.Replace(',', '.'), CultureInfo.InvariantCulture) * 10);
                byte[] data = new byte[7];
                // Index as two bytes, high byte first: 300 gives 0x01, 0x2C.
                data[0] = (byte)(progdat.Index / 0x100);
                data[1] = (byte)(progdat.Index);
                byte[] tempByteValue = BitConverter.GetBytes(tempValue);
                // GetBytes follows the machine's byte order, so this branch always writes the high
                // byte first: 21.5 °C gives 215 and 0x00, 0xD7; -10.0 gives -100 and 0xFF, 0x9C.
                if (BitConverter.IsLittleEndian)
                {
                    data[2] = tempByteValue[1];
                    data[3] = tempByteValue[0];
                }
                else
                {
                    data[2] = tempByteValue[0];
                    data[3] = tempByteValue[1];
                }
                // Resistance as three bytes, high byte first, with each cast keeping the low 8
                // bits: 100000 gives 0x01, 0x86, 0xA0. Values up to 8 388 607 fit.
                data[4] = (byte)(progdat.Resistance / 0x10000);
                data[5] = (byte)(progdat.Resistance / 0x100);
                data[6] = (byte)(progdat.Resistance);
                // Counted before the send, but reported only after the send succeeds.
                progress++;
                byte[] answer = this.devicecommunication.SendCommandToDevice(0xF3, data, 10, 50);
                if (answer.Length == 0)
                {
                    e.Result = "Der Programmeintrag \"" + progdat.Index + "\" konnte nicht gesetzt werden.\r\nDie Übertragung wird abgebrochen.";
                    break;
                }
                // Integer percent of entries done: with 3 entries the reports are 33, 66 and 100.
                int currentProgress = (progress * 100) / progdata.Count;
                programmDataWriter.ReportProgress(currentProgress);
            }
        }

        /// <summary>
        /// Raised on the UI thread by the BackgroundWorker, so the bound property can be set
        /// directly.
        /// </summary>
        void ProgrammDataWriter_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Progress = e.ProgressPercentage;
        }

        /// <summary>
        /// Sends only the selected program entry, synchronously on the UI thread, with the same
        /// 7-byte layout as the bulk transfer. A temperature that is no number is caught beforehand
        /// by TryParseDegree instead of throwing.
        /// </summary>
        private void ButtonSetMarkedProgramm_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedProgrammdata != null)
            {
                double temperature;
                if (!TryParseDegree(SelectedProgrammdata.Temperature, out temperature))
                {
                    MessageBox.Show("Der eingegebene Temperaturwert ist ungültig, bitte korrigieren Sie diesen.");
                    return;
                }
                short tempValue = (short)(temperature * 10);
                byte[] data = new byte[7];
                data[0] = (byte)(SelectedProgrammdata.Index / 0x100);
                data[1] = (byte)(SelectedProgrammdata.Index);
                byte[] tempByteValue = BitConverter.GetBytes(tempValue);
                if (BitConverter.IsLittleEndian)
                {
                    data[2] = tempByteValue[1];
                    data[3] = tempByteValue[0];
                }
                else
                {
                    data[2] = tempByteValue[0];
                    data[3] = tempByteValue[1];
                }
                data[4] = (byte)(SelectedProgrammdata.Resistance / 0x10000);
                data[5] = (byte)(SelectedProgrammdata.Resistance / 0x100);
                data[6] = (byte)(SelectedProgrammdata.Resistance);
                byte[] answer = this.devicecommunication.SendCommandToDevice(0xF3, data, 10, 50);
                if (answer.Length == 0)
                {
                    MessageBox.Show("Der Programmeintrag \"" + SelectedProgrammdata.Index + "\" konnte nicht gesetzt werden.");
                }
            }
        }

        

        /// <summary>
        /// Writes the program list as semicolon-separated text with a header line; the nested try
        /// blocks split file creation errors from write errors, as in profile saving.
        /// </summary>
        private void MenuSaveProgramm_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "CSV-Datei|*.csv";
            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    TextWriter textWriter = new StreamWriter(saveFileDialog.FileName);
                    try
                    {
                        // MenuOpenProgramm_Click recognizes this header by its leading "Speicher"
                        // and skips it without reporting it.
                        textWriter.WriteLine("Speicherindex;Temperatur;Widerstandswert");
                        foreach (Programmdata progdata in this.Programmdatas)
                        {
                            // The temperature is written as the stored text, so a decimal comma
                            // stays in the file as typed.
                            textWriter.WriteLine(string.Format("{0};{1};{2}", progdata.Index, progdata.Temperature, progdata.Resistance));
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(string.Format("Fehler beim Speichern: {0}", ex.Message));
                    }
                    finally
                    {
                        textWriter.Close();
                    }

                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format("Fehler beim Speichern: {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Replaces the program list with the rows of a CSV file. Rows that pass all three
        /// validators are added; any other row except the header is collected and listed afterward.
        /// </summary>
        private void MenuOpenProgramm_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "CSV-Datei|*.csv";
            if (openFileDialog.ShowDialog() == true)
            {
                // The list is cleared before reading, so after an error partway through it holds
                // only the rows read up to that point.
                this.Programmdatas.Clear();
                StreamReader streamReader = new StreamReader(openFileDialog.FileName);
                List<string> invalidEntries = new List<string>();
                try
                {
                    while (!streamReader.EndOfStream)
                    {
                        string readLine = streamReader.ReadLine();
                        int index = 0;
                        // Split always returns at least one element, so progdatadata[0] below
                        // exists even for an empty line. Fields after the third are ignored.
                        string[] progdatadata = readLine.Split(new[] { ";" }, StringSplitOptions.None);

                        if (progdatadata.Length >= 3 && int.TryParse(progdatadata[0], out index))
                        {
                            if (IndexExpression.IsValidIndex(index) &&
                                ProgrammDegreeExpression.IsValidDegreeValue(progdatadata[1]) &&
                                ResistanceExpression.IsValidResistanceValue(progdatadata[2]))
                            {
                                Programmdata progData = new Programmdata();
                                progData.Index = index;
                                progData.Temperature = progdatadata[1];
                                progData.Resistance = int.Parse(progdatadata[2]);
                                this.Programmdatas.Add(progData);
                            }
                            else
                            {
                                invalidEntries.Add(readLine);
                            }
                        }
                        else
                        {
                            // A row with too few fields or a non-numeric index is reported unless
                            // it is the header; an empty line gives [""] and is reported.
                            if (!progdatadata[0].StartsWith("Speicher"))
                            {
                                invalidEntries.Add(readLine);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format("Fehler beim Öffnen: {0}", ex.Message));
                }
                finally
                {
                    streamReader.Close();
                }
                // Lists the rejected rows in one message.
                if (invalidEntries.Count > 0)
                {
                    StringBuilder messageBuilder = new StringBuilder();
                    messageBuilder.Append("Folgende Programmeinträge wurde wegen einem ungültigen Index, Temperatur- oder Widerstandswert nicht eingefügt:");
                    messageBuilder.AppendLine();
                    foreach (string invalidEntry in invalidEntries)
                    {
                        messageBuilder.AppendLine(invalidEntry);
                        // The length is checked after each row is appended, so the text may go
                        // past 500 characters before "..." ends the list.
                        if (messageBuilder.Length > 500)
                        {
                            messageBuilder.AppendLine("...");
                            break;
                        }
                    }
                    MessageBox.Show(messageBuilder.ToString());
                }
            }
        }
        #endregion
    }
}
