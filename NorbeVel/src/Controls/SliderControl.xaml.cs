using NorbeVel.Extensions;
using NorbeVel.Resources;
using System;
using System.Windows.Controls;

namespace NorbeVel.Controls
{
    /// <summary>
    /// Interaktionslogik für SliderControl.xaml
    /// </summary>
    public partial class SliderControl : UserControl
    {
        /// <summary>
        /// Register for the position command
        /// </summary>
        public BusRegisters RegisterPos { get; set; }
        /// <summary>
        /// Register for the max position command
        /// </summary>
        public BusRegisters RegisterMax { get; set; }
        /// <summary>
        /// Both val and max are in hundredths. For example, val 12346 becomes 123.46, shown as
        /// 123.5.
        /// </summary>
        public void SetSlider(uint val, uint max)
        {
            this.Dispatcher.Invoke(new Action(() =>
                {
                    double position = (val / 100.0);
                    double max_pos = (max / 100.0);
                    // A value at or below the slider's Minimum is shown as 0.
                    AxisSlider.Value = (val.AsInt()) <= AxisSlider.Minimum ? 0 : Math.Round(position, 1);
                    AxisSlider.Maximum = Math.Round(max_pos, 1);
                }));
        }

        /// <summary>
        /// Inits all components and disable move the slider thumb with the mouse
        /// </summary>
        public SliderControl()
        {
            InitializeComponent();
            // Display only: the position follows the register and cannot be dragged.
            AxisSlider.IsHitTestVisible = false;
        }
    }
}
