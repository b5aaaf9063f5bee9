using NorbeVel.Extensions;
using NorbeVel.Resources;
using System.Windows;
using System.Windows.Controls;

namespace NorbeVel.Controls
{
    /// <summary>
    /// Interaktionslogik für ToggleSwControl.xaml
    /// </summary>
    public partial class ToggleSwControl : UserControl
    {
        private uint _value;

        /// <summary>
        /// Register for the command
        /// </summary>
        public BusRegisters Register { get; set; }
        /// <summary>
        /// Title of the toggle button
        /// </summary>
        public string Title
        {
            get { return (string)TitleLabel.Content; }
            set { TitleLabel.SetText(value); }
        }
        /// <summary>
        /// Register Bit to test in Value
        /// </summary>
        public int RegisterBit { get; set; }
        /// <summary>
        /// Access level for this element
        /// </summary>
        public DalnoNix.AccessManager.AccessLevel Access { get; set; } = DalnoNix.AccessManager.AccessLevel.None;

        /// <summary>
        /// Occures when toggle switch is off and you turn it on
        /// </summary>
        public event RoutedEventHandler Checked;
        /// <summary>
        /// Occures when toggle switch is on and you turn it off
        /// </summary>
        public event RoutedEventHandler Unchecked;

        /// <summary>
        /// Whole Register value
        /// </summary>
        public uint Value
        {
            get { return _value; }
            set
            {
                _value = value;
                SetState(_value);
            }
        }
        /// <summary>
        /// Mirrors one register bit on the switch without raising Checked/Unchecked to subscribers.
        /// </summary>
        private void SetState(uint val)
        {
            // For example, RegisterBit 3 gives mask 0x8, so Value 0x0C turns the switch on. The
            // shift count uses only its low five bits, so 32 acts like 0.
            uint mask = (uint)(1 << RegisterBit);
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                // Detaching first keeps this state change, driven by a register read, from being
                // forwarded as a user toggle. Re-adding afterwards keeps exactly one subscription.
                ToggleSwitch.Checked -= new RoutedEventHandler(ToggleSwitch_Checked);
                ToggleSwitch.Unchecked -= new RoutedEventHandler(ToggleSwitch_Unchecked);

                ToggleSwitch.IsChecked = ((val & mask) != 0);

                ToggleSwitch.Checked += new RoutedEventHandler(ToggleSwitch_Checked);
                ToggleSwitch.Unchecked += new RoutedEventHandler(ToggleSwitch_Unchecked);
            }));
        }

        /// <summary>
        /// State of the toggle button
        /// </summary>>
        /// <returns>Returns here true if toggle switch is on; otherwise returns false.</returns>
        public bool IsOn
        {
            get { return ToggleSwitch.IsChecked; }
            // This setter does not detach the handlers, so setting IsOn raises Checked or
            // Unchecked.
            set { ToggleSwitch.IsChecked = value; }
        }

        /// <summary>
        /// Inits all components
        /// </summary>
        public ToggleSwControl()
        {
            InitializeComponent();
            ToggleSwitch.Checked += new RoutedEventHandler(ToggleSwitch_Checked);
            ToggleSwitch.Unchecked += new RoutedEventHandler(ToggleSwitch_Unchecked);
        }

        private void ToggleSwitch_Unchecked(object sender, RoutedEventArgs e)
        {
            // Forwarded with this control as sender, not the inner switch.
            Unchecked?.Invoke(this, e);
        }

        private void ToggleSwitch_Checked(object sender, RoutedEventArgs e)
        {
            Checked?.Invoke(this, e);
        }
    }
}
