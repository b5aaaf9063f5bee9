/*
 * Displays one register value in three labels: a title, a formatted number and a unit. Setting
 * Value truncates the incoming double to a uint and keeps it in _value. It then runs FormatValue
 * on the label's dispatcher, whose switch on Format picks the text shown. Reading Value parses
 * that displayed text back with the invariant culture, so what comes back is the formatted figure,
 * not _value. Format must be set before Value, because changing Format alone does not redraw the
 * label.
 */
using NorbeVel.Extensions;
using NorbeVel.Resources;
using System;
using System.Windows.Controls;
using System.Windows.Media;
using NorbeVel.Controls.ValueTypes;
using NorbeVel.Util;

namespace NorbeVel.Controls
{
    /// <summary>
    /// Interaktionslogik für NumericalValue.xaml
    /// </summary>
    public partial class NumericalValue : UserControl
    {
        /// <summary>
        /// Raw register bits from the last Value assignment; the cast in the setter drops the
        /// fractional part of the assigned double.
        /// </summary>
        private uint _value;

        /// <summary>
        /// Register for the command
        /// </summary>
        public BusRegisters Register { get; set; }
        /// <summary>
        /// Brush color for the title label and the value label
        /// </summary>
        public Brush FrontColor { get; set; } = Brushes.Black;
        /// <summary>
        /// Format for the output
        /// </summary>
        public FormatTypes Format { get; set; } = FormatTypes.Decimal;
        /// <summary>
        /// Formatted Value from the read register
        /// </summary>
        public double Value
        {
            get { return double.Parse((string)ValueLabel.Content, System.Globalization.CultureInfo.InvariantCulture); }
            set
            {
                _value = (uint)value;
                // Invoke runs the update on the label's UI thread and blocks until it finishes, so
                // Value may be set from a background thread.
                ValueLabel.Dispatcher.Invoke(new System.Action(() =>
                {
                    ValueLabel.Content = FormatValue(_value);
                }));
            }
        }
        /// <summary>
        /// Colors all three labels once; the constructor calls it, so changing FrontColor
        /// afterwards leaves the labels as they are.
        /// </summary>
        private void Front()
        {
            TitleLabel.Foreground = FrontColor;
            UnitLabel.Foreground = FrontColor;
            ValueLabel.Foreground = FrontColor;
        }

        /// <summary>
        /// Unit, which will appear on the right side of the value
        /// </summary>
        public string Unit
        {
            get { return (string)UnitLabel.Content; }
            set { UnitLabel.SetText(value); }
        }
        /// <summary>
        /// Title, which will appear on the left side of the value
        /// </summary>
        public string Title
        {
            get { return (string)TitleLabel.Content; }
            set { TitleLabel.SetText(value); }
        }
        /// <summary>
        /// Returns the text for val under the current Format; an enum value with no case here
        /// yields an empty string.
        /// </summary>
        private string FormatValue(uint val)
        {
            string ret = null;
            switch (Format)
            {
                case FormatTypes.Decimal:
                    ret = val.ToString("D");
                    break;
                case FormatTypes.SignedDecimal:
                    ret = val.AsInt().ToString("D");
                    break;
                case FormatTypes.Hexadecimal:
                    ret = string.Format("0x{0:X8}", val);
                    break;
                case FormatTypes.Letterrs:
                    // GetBytes yields the four bytes in the machine's byte order, lowest byte
                    // first on little-endian hardware, and each byte becomes one character, zero
                    // bytes included.
                    var allbytes = BitConverter.GetBytes(val);
                    foreach (var cc in allbytes)
                    {
                        var c1 = (char)cc;
                        ret += c1.ToString();
                    }
                    break;
                case FormatTypes.Date:
                    ret = DateTransform.GetDateText(val);
                    break;
                case FormatTypes.HexDecMix:
                    // Splits the 32 bits into halves, upper in hex and lower in decimal:
                    // 0x00120034 shows as "0x0012 / 52".
                    var losb = (ushort)((val >> 0) & 0xFFFF);
                    var hisb = (ushort)((val >> 16) & 0xFFFF);
                    ret = string.Format("0x{0:X4} / {1:D}", hisb, losb);
                    break;
                case FormatTypes.Double10:
                    // Division happens in float before rounding to one decimal, so a signed result
                    // of 1234 shows 123.4.
                    var d1 = val.AsInt() / 10.0f;
                    var d2 = Math.Round(d1, 1);
                    ret = string.Format("{0:F1}", d2);
                    break;
                case FormatTypes.Double100:
                    var d3 = val.AsInt() / 100.0d;
                    var d4 = Math.Round(d3, 1);
                    ret = string.Format("{0:F1}", d4);
                    break;
                case FormatTypes.Speed:
                    var d5 = val.AsInt() / 100.0d;
                    // Rounds to whole units with banker's rounding: 250 gives 2.5 and shows "2",
                    // while 350 gives 3.5 and shows "4".
                    d5 = Math.Round(d5, 0, MidpointRounding.ToEven);
                    ret = string.Format("{0:F0}", d5);
                    break;
                case FormatTypes.Decimal100:
                    // Integer division truncates toward zero, so 199 shows 1 and -199 shows -1.
                    var i1 = val.AsInt() / 100;
                    ret = i1.ToString("D");
                    break;
                case FormatTypes.Auto:
                    ret = val.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    break;
                default:
                    ret = string.Empty;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Access level for this element
        /// </summary>
        public DalnoNix.AccessManager.AccessLevel Access { get; set; } = DalnoNix.AccessManager.AccessLevel.None;
        
        /// <summary>
        /// Inits all components and applies the front color to the labels
        /// </summary>
        public NumericalValue()
        {
            InitializeComponent();
            Front();
        }
    }
}
