namespace NorbeVel.Controls
{
	using System.Windows.Controls;
	using System;
	using Resources;
	using Extensions;
	using System.Windows;

	/// <summary>
	/// Progress status: Checked inside POST phase
	/// </summary>
	public partial class ProgressBarControl : UserControl
	{
		/// <summary>
		/// Check state
		/// </summary>
		private uint _value;

		/// <summary>
		/// Register
		/// </summary>
		public BusRegisters Register {get;set;}

		/// <summary>
		/// Error bit
		/// </summary>
		public int ErrorBit {get;set;}

		/// <summary>
		/// Order
		/// </summary>
		public uint Order {get;set;}

		/// <summary>
		/// Step
		/// </summary>
		public uint Step {get;set;}

		/// <summary>
		/// Progress name
		/// </summary>
		public string ProgressName
		{
			get => (string) NameLabel.Content;
			set => NameLabel.SetText(value);
		}
		
		/// <summary>
		/// Check state
		/// </summary>
		public uint Value
		{
			get => _value;
			set
			{
				_value = value;
				SetValue(_value);
			}
		}
		
		/// <summary>
		/// Check the state against given error mask
		/// </summary>
		/// <param name="val">Give value to check</param>
		private void SetValue(uint val)
		{
			// Shifts a single bit into place; ErrorBit 4 gives 0x10. C# uses only the low five
			// bits of the shift count, so 32 wraps to bit 0.
			uint mask = 0x00000001U << ErrorBit;
			this.Dispatcher.Invoke(() =>
			{
				// The result is shown only once Step has reached this control's Order. Before that
				// the ring keeps spinning, even though Value is stored.
				if (Order <= Step)
				{
					Progress.IsActive = false;
					// A cleared error bit means the check passed.
					IsOk = (val & mask) == 0 ;
				}
			});
		}

		/// <summary>
		/// Is check ok?
		/// </summary>
		public bool IsOk
		{
			get => _ok;
			set
			{
				_ok = value;
				SetState();
			}
		}
				
		/// <summary>
		/// Change visibilities according to the state
		/// </summary>
		private void SetState()
		{
			// The state can be set from a worker thread, so the images are only touched directly
			// when the caller already owns them.
			if (Ok.Dispatcher.CheckAccess() && Failed.CheckAccess())
			{
				Ok.Visibility = _ok ? Visibility.Visible : Visibility.Hidden;
				Failed.Visibility = _ok ? Visibility.Hidden : Visibility.Visible;
			}
			else
			{
				Ok.Dispatcher.Invoke(() => Ok.Visibility = _ok ? Visibility.Visible : Visibility.Hidden);
				Failed.Dispatcher.Invoke(() => Failed.Visibility = _ok ? Visibility.Hidden : Visibility.Visible);
			}
		}

		/// <summary>
		/// Is check ok?
		/// </summary>
		private bool _ok = false;


		/// <summary>
		/// Initializes a new instance of the ProgressBarControl class.
		/// </summary>
		public ProgressBarControl()
		{
			this.InitializeComponent();
			// Both images stay hidden and the ring spins until a result arrives.
			Ok.Visibility = Visibility.Hidden;
			Failed.Visibility = Visibility.Hidden;
			Progress.IsActive = true;
		}
	}
}
