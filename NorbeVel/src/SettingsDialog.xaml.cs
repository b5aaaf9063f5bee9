/*
 * Edits the serial connection and storage settings. The constructor fills the baud list and loads
 * saved values from Settings.Default, the caller adds port names through SetPorts, and the Set
 * button writes the choices back and persists them. Checking auto-connect fixes the baud rate at
 * 115200 and locks both combo boxes.
 */
using System.Windows;
using Cannoli.Services;
using MahApps.Metro.Controls;
using NorbeVel.Properties;

namespace NorbeVel
{
    public partial class SettingsDialog : MetroWindow
    {
        public string PortName
        {
            // Assumes a port is selected; with no selection SelectedValue is null and ToString
            // throws.
            get { return CboPorts.SelectedValue.ToString(); }
            set { CboPorts.SelectedValue = value; }
        }

        public int BaudRate
        {
            // Parses the selected item's text, for example "115200" to 115200, and throws when
            // nothing is selected.
            get { return int.Parse(CboBaud.SelectedValue.ToString()); }
            set { CboBaud.SelectedValue = value.ToString(); }
        }

        public string StorPath
        {
            get { return StorTextBox.Text; }
            set { StorTextBox.Text = value; }
        }

        public bool AutoConnect
        {
            get { return AutoCheckBox.IsChecked.GetValueOrDefault(); }
            set { AutoCheckBox.IsChecked = value; }
        }

        public SettingsDialog()
        {
            InitializeComponent();
            CboBaud.Items.Add("9600");
            CboBaud.Items.Add("38400");
            CboBaud.Items.Add("115200");
            CboBaud.Items.Add("230400");
            // The port list is still empty at this point; its items come from SetPorts, which is
            // called after construction.
            CboPorts.SelectedValue = Settings.Default.Port;
            CboBaud.SelectedValue = Settings.Default.Baud;
            StorTextBox.Text = Settings.Default.StoragePath;
            AutoCheckBox.IsChecked = Settings.Default.AutoPort;
        }

        public void SetPorts(string[] portNames)
        {
            // Only appends, so a second call adds duplicate entries.
            foreach (string portName in portNames)
            {
                CboPorts.Items.Add(portName);
            }
        }

        private void StorButton_OnClick(object sender, RoutedEventArgs e)
        {
            FolderBrowserService folderBrowser = new FolderBrowserService();
            folderBrowser.ShowDialog((Window)null, (System.Windows.Forms.IWin32Window)null);
            // The text box takes whatever SelectedPath holds once the dialog returns.
            StorTextBox.Text = folderBrowser.SelectedPath;
        }

        private void SetButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Without a port or a baud rate the dialog closes with false and nothing is saved.
            if (CboPorts.SelectedValue == null || CboBaud.SelectedValue == null)
            {
                DialogResult = false;
            }
            else
            {
                // Upgrade first, so the previous version's values never replace the ones set
                // here.
                Settings.Default.Upgrade();
                Settings.Default.Port = CboPorts.SelectedValue.ToString();
                Settings.Default.Baud = CboBaud.SelectedValue.ToString();
                Settings.Default.StoragePath = StorTextBox.Text;
                Settings.Default.AutoPort = AutoCheckBox.IsChecked.GetValueOrDefault();
                Settings.Default.Save();
                // Reload rereads the persisted values, so Settings.Default reflects what was just
                // saved.
                Settings.Default.Reload();
                DialogResult = true;
            }
        }

        private void AutoCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            CboPorts.IsEnabled = false;
            CboBaud.Text = "115200";
            CboBaud.IsEnabled = false;
        }

        private void AutoCheckBox_OnUnchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking re-enables the boxes but leaves the baud rate at 115200.
            CboPorts.IsEnabled = true;
            CboBaud.IsEnabled = true;
        }
    }
}
