/*
 * Fills an about box from Version.VersionInfo when it loads, and formats both dates in the current
 * culture; the OK button closes the window.
 */
using System.Globalization;
using System.Windows;
using MahApps.Metro.Controls;

namespace NorbeVel
{
    public partial class AboutWindow : MetroWindow
    {
        public AboutWindow()
        {
            InitializeComponent();
            Background = SystemColors.ControlBrush;
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void AboutWindow_OnLoad(object sender, RoutedEventArgs e)
        {
            // A trailing plus marks local changes, so revision 512 with LocalChanges true shows as
            // 512+.
            RevisionBlock.Text = string.Format("{0}{1}", Version.VersionInfo.Revision, Version.VersionInfo.LocalChanges ? "+" : "");
            VersionDateBlock.Text = Version.VersionInfo.SvnDate.ToString(CultureInfo.CurrentCulture);
            BuildDateBlock.Text = Version.VersionInfo.BuildDate.ToString(CultureInfo.CurrentCulture);
        }
    }
}
