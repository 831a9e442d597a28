/*
 * Holds the two version texts as dependency properties, each defaulting to an empty string, and
 * makes the window its own data context so the XAML can bind to them by name; the CLR properties
 * only wrap GetValue and SetValue.
 */
using System.Windows;

namespace EWD100
{
    /// <summary>
    /// The Info window. The versions are set by the caller when a device is connected; without
    /// one they stay empty.
    /// </summary>
    public partial class AboutDialog : Window
    {
        public static readonly DependencyProperty ApplicationVersionStringProperty =
            DependencyProperty.Register("ApplicationVersionString", typeof(string), typeof(AboutDialog),
            new UIPropertyMetadata(string.Empty));

        public static readonly DependencyProperty BootloaderVersionStringProperty =
            DependencyProperty.Register("BootloaderVersionString", typeof(string), typeof(AboutDialog),
            new UIPropertyMetadata(string.Empty));

        public AboutDialog()
        {
            InitializeComponent();
            // Bindings without an explicit source resolve against the DataContext, so pointing it
            // at the window lets them find these properties.
            this.DataContext = this;
        }

        public string ApplicationVersionString
        {
            get { return (string)GetValue(ApplicationVersionStringProperty); }
            set { SetValue(ApplicationVersionStringProperty, value); }
        }

        public string BootloaderVersionString
        {
            get { return (string)GetValue(BootloaderVersionStringProperty); }
            set { SetValue(BootloaderVersionStringProperty, value); }
        }
    }
}
