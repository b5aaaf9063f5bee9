/*
 * Shows one bit of a register word as a coloured circle. Assigning Value masks the bit chosen by
 * RegisterBit and sets IsOn on the control's dispatcher. IsOn then repaints LedCircle with OnColor
 * or OffColor and raises PropertyChanged. The colour is applied again on Loaded, so brushes
 * assigned after construction appear once the control loads.
 */
using System.Windows.Controls;
using System.Windows.Media;
using NorbeVel.Extensions;
using NorbeVel.Resources;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows;

namespace NorbeVel.Controls
{
    public partial class Led : UserControl, INotifyPropertyChanged
    {
        public int RegisterBit { get; set; }
        public BusRegisters Register { get; set; }
        
        private bool _on = false;
        /// <summary>
        /// Every assignment repaints the circle and raises PropertyChanged, even when the value has
        /// not changed.
        /// </summary>
        public bool IsOn { get => _on; set { _on = value; this.SetColor();  this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsOn)));} }
        public Brush OnColor { get;set; } = Brushes.LightGreen;
        public Brush OffColor { get;set; } = Brushes.OrangeRed;
        
        public event PropertyChangedEventHandler PropertyChanged;

        public Led()
        {   
            this.InitializeComponent();
            this.Loaded += (object sender, System.Windows.RoutedEventArgs args) =>
            {
                this.SetColor();
            };
        }

        private uint _value = 0;
        public uint Value { get => this._value; set { this._value = value; this.SetState(this._value);} }
        private void SetState(uint val)
        {
            // With RegisterBit 3 the mask is 8, so Value 12 (binary 1100) turns the LED on and
            // Value 4 turns it off.
            uint mask = (uint)1 << this.RegisterBit;
            this.Dispatcher?.Invoke(() => this.IsOn =  (val & mask) != 0);
        }

        public RoutedEventArgs RoutedEventArgs { get; set; }

        private void SetColor()
        {
            var color = this._on ? this.OnColor : this.OffColor;
            // On the UI thread Fill is written directly. From any other thread the call waits
            // until the circle's dispatcher has written it.
            if (this.LedCircle.Dispatcher.CheckAccess())
            {
                this.LedCircle.Fill = color;
            }
            else
            { 
                this.LedCircle.Dispatcher.Invoke(() => this.LedCircle.Fill = color);
            }
            
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
    }
}
