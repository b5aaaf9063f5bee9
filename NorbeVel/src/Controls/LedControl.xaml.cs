namespace NorbeVel.Controls
{
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows;

	/// <summary>
	/// Status LEDController.
	/// </summary>
	public partial class LedControl : UserControl
	{

		/// <summary>
		/// On/Off
		/// </summary>
		public bool IsOn
		{
			get => _on;
			set
			{
				_on = value;
				SetColor();
			}
		}
		
		/// <summary>
		/// Status on ?
		/// </summary>
		public Brush OnColor {get;set;} = Brushes.LightGreen;
		/// <summary>
		/// Status off ?
		/// </summary>
		public Brush OffColor {get;set;} = Brushes.OrangeRed;
			
		/// <summary>
		/// Set color 
		/// </summary>
		private void SetColor()
		{
			// The brush is read when the colour is applied, so changing OnColor or OffColor alone
			// does not repaint until IsOn is set or Loaded fires.
			var c = _on? OnColor : OffColor;
			if (LedCircle.Dispatcher.CheckAccess())
			{
				LedCircle.Fill = c;		
			}
			else
			{
				LedCircle.Dispatcher.Invoke(() => LedCircle.Fill = c);
			}
		}
		
		/// <summary>
		/// Status on ?
		/// </summary>
		private bool _on = false;


		/// <summary>
		/// Initializes a new instance of the LedControler class.
		/// </summary>
		public LedControl()
		{
			this.InitializeComponent();
			// Paints once on load, so a lamp whose IsOn was never set still shows OffColor,
			// including brushes assigned in XAML after construction.
			Loaded += (sender, args) => 
			{
				SetColor();
			};
		}
	}
}
