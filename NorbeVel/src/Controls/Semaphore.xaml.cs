/*
 * Shows two bits of one register word as a titled pair of named LEDs. Assigning Value tests
 * RegisterBit1 and RegisterBit2 and sets both LEDs inside one dispatcher call, which blocks until
 * the UI thread has applied them. The other properties pass names, states and brushes straight
 * through to the labels and the two LED elements.
 */
using NorbeVel.Resources;
using System.Windows.Controls;
using System.Windows.Media;
using NorbeVel.Extensions;
using System.Windows;

namespace NorbeVel.Controls
{
    public partial class Semaphore:UserControl
    {
        public string Title {get => (string) this.TitleLabel.Content; set=>this.TitleLabel.SetText(value);}	
        public BusRegisters Register { get; set; }
        public int RegisterBit1{get;set;}
        public int RegisterBit2{get;set;}    
        private uint _value = 0;
        public uint Value{get => this._value;set {this._value = value;this.SetState(this._value);}}
        private void SetState(uint val)
        {
            // With bits 0 and 1, Value 2 lights Led2 only and Value 3 lights both. Equal bit
            // numbers make the two LEDs mirror each other.
            uint mask1 = (uint)1 << this.RegisterBit1;
            uint mask2 = (uint)1 << this.RegisterBit2;
            Dispatcher.Invoke(() =>
            {
                this.Led1.IsOn = (val & mask1) != 0;
                this.Led2.IsOn = (val & mask2) != 0;
            });
        }

        public string Led1Name {get => (string) this.Led1NameLab.Content; set=>this.Led1NameLab.SetText(value);}
        public string Led2Name {get => (string) this.Led2NameLab.Content; set=>this.Led2NameLab.SetText(value);}
        public bool Led1IsOn {get=>this.Led1.IsOn;set=>this.Led1.IsOn=value;}
        public bool Led2IsOn {get=>this.Led2.IsOn;set=>this.Led2.IsOn=value;}	

        public Brush Led1OnColor {get=>this.Led1.OnColor;set=>this.Led1.OnColor=value;}
        public Brush Led2OnColor {get=>this.Led2.OnColor;set=>this.Led2.OnColor=value;}

        public Brush Led1OffColor {get=>this.Led1.OffColor;set=>this.Led1.OffColor=value;}
        public Brush Led2OffColor {get=>this.Led2.OffColor;set=>this.Led2.OffColor=value;}

        public Semaphore()
        {
            this.InitializeComponent();
        }

    }
}
