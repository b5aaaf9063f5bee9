// Stand-in for the MahApps.Metro library, which the NuGet here does not serve: only the members
// that NorbeVel calls, on plain WPF controls.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }

    /// <summary>
    /// An indeterminate progress bar while active.
    /// </summary>
    public class ProgressRing : ProgressBar
    {
        public bool IsActive
        {
            get => IsIndeterminate;
            set
            {
                IsIndeterminate = value;
                Visibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }
    }

    /// <summary>
    /// A text box for a time of day such as 10:30:00.
    /// </summary>
    public class TimePicker : TextBox
    {
        public TimeSpan? SelectedTime
        {
            get => TimeSpan.TryParse(Text, out var time) ? time : (TimeSpan?)null;
            set => Text = value?.ToString() ?? string.Empty;
        }
    }

    /// <summary>
    /// A check box whose state is a plain bool; Checked and Unchecked come from the check box.
    /// </summary>
    public class ToggleSwitch : CheckBox
    {
        public new bool IsChecked
        {
            get => base.IsChecked == true;
            set => base.IsChecked = value;
        }
    }
}

namespace MahApps.Metro.Controls.Dialogs
{
    public static class DialogManager
    {
        public static Task ShowMessageAsync(MetroWindow window, string title, string message)
        {
            MessageBox.Show(window, message, title);
            return Task.CompletedTask;
        }
    }
}
