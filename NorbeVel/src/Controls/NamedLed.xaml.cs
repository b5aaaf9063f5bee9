/*
 * Puts a name label beside an inner Led and forwards its state and brushes to it. Assigning Value
 * tests bit RegisterBit of the word and sets the inner LED's IsOn through the dispatcher, blocking
 * until the UI thread applies it. LedName reads and writes the label's text.
 */
using System.Windows.Controls;
using System.Windows.Media;
using NorbeVel.Extensions;
using NorbeVel.Resources;

using NorbeVel.Controls.ValueTypes;

namespace NorbeVel.Controls
{
    public partial class NamedLed: UserControl
    {
        public int RegisterBit { get; set; }
        public BusRegisters Register {get;set;}
        public LscVariant LscId {get;set;}		
        public string LedName { get => (string) this.NameLabel.Content; set=>this.NameLabel.SetText(value); }
        private uint _value = 0;
        public uint Value { get => this._value; set { this._value = value; this.SetState(this._value); } }
        public bool IsOn { get=>this.Led.IsOn; set=>this.Led.IsOn=value; }
        public Brush OnColor { get=>this.Led.OnColor; set=>this.Led.OnColor=value; }
        public Brush OffColor { get=>this.Led.OffColor; set=>this.Led.OffColor=value; }
		
        private void SetState(uint val)
        {
            // Bit 0 gives mask 1, so only odd values switch the LED on.
            uint mask = (uint)1 << this.RegisterBit;
            this.Dispatcher.Invoke(
                () => this.Led.IsOn = (val & mask) != 0
            );
        }

        public NamedLed()
        {
            this.InitializeComponent();
        }
    }
}
