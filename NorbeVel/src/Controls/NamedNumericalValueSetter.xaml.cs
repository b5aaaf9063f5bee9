namespace NorbeVel.Controls
{
	using NorbeVel.Controls.ValueTypes;
	using NorbeVel.Extensions;
	using NorbeVel.Resources;
	using DalnoNix.AccessManager;
	using System;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	/// <summary>
	/// Name a numerical value setter.
	/// </summary>
	public partial class NamedNumericalValueSetter : UserControl
	{
		/// <summary>
		/// Name
		/// </summary>
		public string Title
		{
			get => (string) TitleLabel.Content;
			set => TitleLabel.SetText(value);
		}


		
		/// <summary>
		/// Value
		/// </summary>
		public decimal Value
		{
			// This returns the text in the box, not _value, so user edits are included. The text
			// must parse as an invariant-culture decimal, or in Hexadecimal format as hex with an
			// optional 0x prefix.
			get => Format == FormatTypes.Hexadecimal
				? Convert.ToUInt32(ValueBox2.Text, 16)
				: decimal.Parse(ValueBox2.Text, CultureInfo.InvariantCulture);
			set
			{
				// A decimal-to-uint cast truncates the fraction and throws OverflowException for
				// negatives or values above uint.MaxValue.
				_value = (uint) value;
				// Invoke blocks the caller until the UI thread has updated the box.
				ValueBox2.Dispatcher.Invoke(() =>
				{
					ValueBox2.Text = FormatValue(_value);
				});
			}
		}
		
		/// <summary>
		/// Unit
		/// </summary>
		public string Unit
		{
			get => (string) UnitLabel2.Content;
			set => UnitLabel2.SetText(value);
		}
		
		/// <summary>
		/// Value representation
		/// </summary>
		public FormatTypes Format { get; set; } = FormatTypes.Decimal;
		
		/// <summary>
		/// Register
		/// </summary>
		public BusRegisters Register { get; set; } = BusRegisters.REG_COMMON_MOD_ID;

        /// <summary>
        /// Specifies the access level for the setter. Defaults to hidden.
        /// </summary>
		public AccessLevel Access { get; set; } = AccessLevel.Factory;

		/// <summary>
		/// Does the next feedback contain the current value?
		/// </summary>
		public bool FreezeValue = false;
		
		/// <summary>
		/// Click event handler
		/// </summary>
		public event RoutedEventHandler Click;

		/// <summary>
		/// Value
		/// </summary>
		private uint _value;


		/// <summary>
		/// Initializes a new instance of the NamedNumericalValueSetter class.
		/// </summary>
		public NamedNumericalValueSetter()
		{
			this.InitializeComponent();
			this.SaveButton2.Click += SaveButton2_onClick;
			// This uses the preview event so the press is seen before the TextBox handles it for
			// caret placement.
			this.ValueBox2.PreviewMouseDown += ValueBox2_onMouse;
		}
		
		/// <summary>
		/// Format the value to its representation given by the <see cref="Format">Format</see>
		/// </summary>
		/// <returns></returns>
		private string FormatValue(uint val)
		{
			string s = null;
			switch (Format)
			{
				case FormatTypes.Decimal:
				{
					s = val.ToString("D");
					break;
				}
				case FormatTypes.SignedDecimal:
				{
					s = val.AsInt().ToString("D");
					break;
				}
				case FormatTypes.Hexadecimal:
				{
					// The value is padded to eight hex digits, so 255 shows as "0x000000FF".
					s = string.Format("0x{0:X8}", val);
					break;
				}
				case FormatTypes.Double10:
				{
					// An int of 123 shows as "12.3".
					var r = val.AsInt() / 10f;
					var r1 = Math.Round((double) r, 1);
					s = $"{r1:F1}";
					break;
				}
				case FormatTypes.Double100:
				{
					var r = val.AsInt() / 100f;
					// The result is rounded to one place, so an int of 1234 shows as "12.3", not
					// "12.34".
					var r1 = Math.Round((double) r, 1);
					s = $"{r1:F1}";
					break;
				}
				case FormatTypes.Decimal100:
				{
					// Integer division truncates toward zero, so an int of 1299 shows as "12".
					int i = val.AsInt() / 100;
					s = i.ToString("D");
					break;
				}
				default:
				{
					// An unknown format leaves the box empty.
					s = string.Empty;
					break;
				}
			}
			return s;
		}
		
		/// <summary>
		/// React on a click on save 
		/// </summary>
		/// <param name="sender">Clicked button</param>
		/// <param name="e">Event arguments</param>
		private void SaveButton2_onClick(object sender, RoutedEventArgs e)
		{
			Click?.Invoke(this, e);
		}

		/// <summary>
		/// React on a mouse click into the value box
		/// </summary>
		/// <param name="sender">Mouse</param>
		/// <param name="e">Event arguments</param>
		private void ValueBox2_onMouse(object sender, MouseEventArgs e)
        {
			// This is set on any mouse press in the box. This control never clears it.
			FreezeValue = true;
        }
	}
}
