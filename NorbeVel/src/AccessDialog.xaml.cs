/*
 * Asks for a password and maps it to an access level. A match with one of two stored passwords
 * sets AccesLevel and sets DialogResult to true; anything else leaves the dialog open with an
 * error message.
 */
using System.Windows;
using DalnoNix.AccessManager;
using MahApps.Metro.Controls;

namespace NorbeVel
{
    public partial class AccessDialog : MetroWindow
    {
        private string _passwortDev = "<DEV_PASSWORD>";
        private string _passwortPro = "<PRO_PASSWORD>";

        public AccessLevel AccesLevel { get; set; } = AccessLevel.User;

        public AccessDialog()
        {
            InitializeComponent();
        }

        private void SetButton_OnClick(object sender, RoutedEventArgs e)
        {
            string passwort = "";
            if (AccessPasswort.Password != "")
            {
                passwort = AccessPasswort.Password;
            }

            // The caller reads AccesLevel after the dialog closes, so setting it after
            // DialogResult still counts; with no match it keeps its User default.
            if (passwort == _passwortDev)
            {
                DialogResult = true;
                AccesLevel = AccessLevel.Developer;
            }
            else if (passwort == _passwortPro)
            {
                DialogResult = true;
                AccesLevel = AccessLevel.Professional;
            }
            else
            {
                AccesLabel.Content = "Invalid passwort";
            }
        }

        private void AccessDialog_OnLoaded(object sender, RoutedEventArgs e)
        {
            AccessPasswort.Focus();
        }
    }
}
