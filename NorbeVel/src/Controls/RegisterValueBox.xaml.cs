/*
 * Shows one 32-bit register value as text under a title. Setting Value stores the number and then
 * renders it on the control's UI thread in the style chosen by Format, so the setter can be called
 * from a background thread.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using NorbeVel.Controls.ValueTypes;
using NorbeVel.Util;

namespace NorbeVel.Controls
{
    /// <summary>
    /// Interaction logic for RegisterValueBox.xaml
    /// </summary>
    public partial class RegisterValueBox : UserControl
    {
        private uint _value;

        public string Title { get => TitleLabel.Content.ToString(); set => TitleLabel.Content = value; }
        public byte Register { get; set; }
        public uint Value
        {
            get => this._value;
            set
            {
                this._value = value;
                // Dispatcher.Invoke runs the update synchronously on the UI thread, so the calling
                // thread waits until the text has been set.
                ValueBox.Dispatcher.Invoke(() => {

                    ValueBox.Text = FormatValue(this._value);

                });
            }
        }

        private string FormatValue(uint val)
        {
            string s = null;
            switch (Format)
            {
                case FormatTypes.Decimal:
                    s = val.ToString("D");
                    break;
                case FormatTypes.SignedDecimal:

                    break;


                case FormatTypes.Hexadecimal:
                    // Zero-padded to eight digits: 255 becomes 0x000000FF.
                    s = $"0x{val:X8}";
                    break;
                case FormatTypes.Letterrs:


                    // GetBytes returns bytes in machine order, so on a little-endian machine
                    // 0x41424344 yields the characters for 0x44, 0x43, 0x42 and 0x41, in that
                    // order.
                    var bytes = BitConverter.GetBytes(val);
                    foreach (var b in bytes)
                    {
                        s += ((char)b).ToString();
                    }
                    break;
                case FormatTypes.Date:
                    s = DateTransform.GetDateText(val);
                    break;
                case FormatTypes.HexDecMix:
                    // Example: 0x0001002A gives hi 0x0001 and lo 42, shown as 0x0001 / 42.
                    var lo = (ushort)(val & 0xFFFF);
                    var hi = (ushort)((val >> 16) & 0xFFFF);
                    s = $"0x{hi:X4} / {lo:D}";
                    break;
                case FormatTypes.Double10:
                    break;
                case FormatTypes.Double100:
                    break;

                case FormatTypes.Speed:
                    break;

                default:
                    s = string.Empty;
                    break;
            }
            return s;
        }
        /// <summary>
        /// Read only when Value is set, so changing Format alone does not redraw the text until the
        /// next Value is assigned.
        /// </summary>
        public FormatTypes Format { get; set; } = FormatTypes.Hexadecimal;

        public RegisterValueBox()
        {
            InitializeComponent();
        }
    }
}
