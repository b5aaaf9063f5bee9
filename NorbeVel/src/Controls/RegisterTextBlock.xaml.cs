/*
 * Shows one register value as text in a TextBlock, laid out according to Format. Setting Value
 * stores the raw uint in _value, and reading Value returns that raw value unchanged. FormatValue
 * builds the text on the TextBlock's dispatcher. Besides numeric layouts, several formats hand the
 * value to status helper classes, and the Supervisor case also checks the Status flag. The
 * Letterrs, SerialNum and Date formats treat UInt32.MaxValue as "no data" and print dashes
 * instead.
 */
using NorbeVel.Extensions;
using NorbeVel.Resources;
using NorbeVel.Util;
using System;
using System.Windows.Controls;
using NorbeVel.Controls.ValueTypes;

namespace NorbeVel.Controls
{
    /// <summary>
    /// Interaktionslogik für RegisterTextBlock.xaml
    /// </summary>
    public partial class RegisterTextBlock : UserControl
    {
        /// <summary>
        /// Raw register value from the last assignment; the Value getter returns it unchanged.
        /// </summary>
        private uint _value;

        /// <summary>
        /// Register for the command
        /// </summary>
        public BusRegisters Register { get; set; }
        /// <summary>
        /// Format for the output
        /// </summary>
        public FormatTypes Format { get; set; } = FormatTypes.Hexadecimal;
        /// <summary>
        /// true = check for supervisor and interlock status
        /// </summary>
        public bool Status { get; set; }
        /// <summary>
        /// Access level for this element
        /// </summary>
        public DalnoNix.AccessManager.AccessLevel Access { get; set; } = DalnoNix.AccessManager.AccessLevel.None;
        /// <summary>
        /// Formatted Value from the read register
        /// </summary>
        public uint Value
        {
            get { return _value; }
            set
            {
                _value = value;
                // Formatting runs synchronously on the UI thread, so the setter can be called from
                // any thread.
                TextBlock.Dispatcher.Invoke(new Action(() =>
                {
                    TextBlock.Text = FormatValue(_value);
                }));
            }
        }
        private string FormatValue(uint val)
        {
            // Starts null so the character loops can append directly; if SerialNum finds only zero
            // bytes, null is what gets returned.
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
                    // All bits set is shown as "--" rather than as four 0xFF characters.
                    if (val == UInt32.MaxValue)
                    {
                        ret = "--";
                    }
                    else
                    {
                        var allbytes = BitConverter.GetBytes(val);
                        foreach (var cc in allbytes)
                        {
                            var c1 = (char)cc;
                            ret += c1.ToString();
                        }
                    }                   
                    break;
                case FormatTypes.Double1000:
                    // The signed value is scaled down by 1000 and kept to one decimal: a result of
                    // 1234 shows 1.2.
                    var d1 = val.AsInt() / 1000.0;
                    var d2 = Math.Round(d1, 1);
                    ret = string.Format("{0:F1}", d2);
                    break;
                case FormatTypes.SerialNum:
                    if(val == UInt32.MaxValue)
                    {
                        ret = "--";
                    }
                    else
                    {
                        var allbytes = BitConverter.GetBytes(val);
                        foreach (var cc in allbytes)
                        {
                            var c1 = (char)cc;
                            // Zero bytes are skipped, so padding in the register does not show up
                            // as characters.
                            if (c1 != 0)
                            {
                                ret += c1.ToString();
                            }
                        }
                    }                    
                    break;
                case FormatTypes.Date:
                    if (val == UInt32.MaxValue)
                    {
                        ret = "--:--:--";
                    }
                    else
                    {
                        ret = DateTransform.GetDateText(val);
                    }                    
                    break;
                case FormatTypes.Post:
                    ret = PostStatus.GetStatus(val);
                    break;
                case FormatTypes.Supervisor:
                    ret = SupervisorStatus.GetStatus(val);
                    // With Status true, any status text other than "OK" is replaced by a plain
                    // "Warning!"; with Status false the helper's text is shown as returned.
                    if(ret != "OK")
                    {
                        if(Status)
                        {
                            ret = "Warning!";
                        }
                    }
                    break;
                case FormatTypes.Interlock:
                    ret = InterlockStatus.GetStatus(val);
                    break;
                case FormatTypes.Reset:
                    ret = ResetStatus.GetStatus(val);
                    break;
                default:
                    // Formats with no case here, such as HexDecMix, display nothing.
                    ret = string.Empty;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Inits all components
        /// </summary>
        public RegisterTextBlock()
        {
            InitializeComponent();
        }
    }
}
