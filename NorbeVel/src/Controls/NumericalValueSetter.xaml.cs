/*
 * Edits a decimal as text in ValueBox beside a unit label, formatting and parsing with the
 * invariant culture so a dot is the separator.
 */
using System.Windows.Controls;
using NorbeVel.Extensions;
using System.Globalization;

namespace NorbeVel.Controls
{
    public partial class NumericalValueSetter : UserControl
    {
        /// <summary>
        /// Each read parses the text again, and non-numeric text throws.
        /// </summary>
        public decimal Value {get => decimal.Parse(this.ValueBox.Text, CultureInfo.InvariantCulture); set=>this.ValueBox.Text=value.ToString(CultureInfo.InvariantCulture);}	
        public string Unit { get => (string) this.UnitLabel.Content; set=>this.UnitLabel.SetText(value); }
		
        public NumericalValueSetter()
        {
            this.InitializeComponent();
        }
    }
}
