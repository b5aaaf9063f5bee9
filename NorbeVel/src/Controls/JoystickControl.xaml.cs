/*
 * Positions a joystick picture from bus readings. SetAxis turns one raw reading into a coordinate
 * with CoordinatesTransform.JoyTransform and flips its sign when that axis's bit is set in the
 * direct mask. It stores the result in XAxis, YAxis or ZAxis, and each setter raises
 * PropertyChanged. SetCoordinates then pushes all three stored values onto ControllerCanvas: X and
 * Y as the canvas left and top offsets, and Z as a rotation angle in degrees. Calls may come from
 * any thread, but the canvas is only touched on its dispatcher thread.
 */
using NorbeVel.Resources;
using NorbeVel.Util;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NorbeVel.Controls
{
    /// <summary>
    /// Логика взаимодействия для JoystickControl.xaml
    /// </summary>
    public partial class JoystickControl : UserControl, INotifyPropertyChanged
    {
        // =============================================================================================
        #region PROPERTIES
        public BusRegisters RegisterX { get; set; }
        public BusRegisters RegisterY { get; set; }
        public BusRegisters RegisterZ { get; set; }
        public BusRegisters RegisterMinX { get; set; }
        public BusRegisters RegisterMidX { get; set; }
        public BusRegisters RegisterMaxX { get; set; }
        public BusRegisters RegisterMinY { get; set; }
        public BusRegisters RegisterMidY { get; set; }
        public BusRegisters RegisterMaxY { get; set; }
        public BusRegisters RegisterMinZ { get; set; }
        public BusRegisters RegisterMidZ { get; set; }
        public BusRegisters RegisterMaxZ { get; set; }
        public BusRegisters RegisterDirectFlag { get; set; }

        /// <summary>
        /// Holds the last X value set by SetAxis, already sign-flipped, which SetCoordinates uses
        /// as the canvas left offset.
        /// </summary>
        private double _xAxis = 0.0;
        public double XAxis 
        {
            get => _xAxis;
            set 
            { 
                _xAxis = value;
                OnPropertyChanged();
            }
        }

        private double _yAxis = 0.0;
        public double YAxis
        {
            get => _yAxis;
            set
            {
                _yAxis = value;
                OnPropertyChanged();
            }
        }

        private double _zAxis = 0.0;
        public double ZAxis 
        {
            get => _zAxis;
            set
            {
                _zAxis = value;
                OnPropertyChanged();
            }
        }
        #endregion
        // =============================================================================================
        #region Methods
        public void SetAxis(ValueTypes.Axis axis, uint min, uint max, uint mid, uint val, uint direct)
        {
            // The raw reading and the calibration values min, max and mid go to JoyTransform, and
            // its result is used unchanged as the X or Y offset or the Z angle.
            var coordinate = CoordinatesTransform.JoyTransform(val, min, max, mid);
            
            bool flag = false;
            switch (axis)
            {
                case ValueTypes.Axis.X:
                    // Each axis tests its own bit of direct, so one mask word carries the invert
                    // flags of all three axes; a set bit negates the value, so a coordinate of 12
                    // becomes -12.
                    flag = (direct & Constants.MaskInvertJoyX) !=0;
                    XAxis = flag ? -coordinate : coordinate;
                    break;
                case ValueTypes.Axis.Y:
                    flag = (direct & Constants.MaskInvertJoyY) != 0;
                    YAxis = flag ? -coordinate : coordinate;
                    break;
                case ValueTypes.Axis.Z:
                    flag = (direct & Constants.MaskInvertJoyZ) != 0;
                    ZAxis = flag? - coordinate : coordinate;
                    break;
                // An unknown axis changes no stored value, yet SetCoordinates below still
                // reapplies the current three.
                default: 
                    break;
            }

            // All three axes are written to the canvas on every call, not only the one just
            // changed.
            SetCoordinates();
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        private void SetCoordinates()
        {
            if (ControllerCanvas.Dispatcher.CheckAccess())
            {
                Canvas.SetLeft(ControllerCanvas, XAxis);
                Canvas.SetTop(ControllerCanvas, YAxis);
                ControllerCanvas.RenderTransform = new RotateTransform(ZAxis);
            }
            else
            {
                // Off the UI thread each step is a separate synchronous Invoke, and each lambda
                // reads XAxis, YAxis or ZAxis when it runs, so a value changed between the calls
                // can mix old and new readings.
                ControllerCanvas.Dispatcher.Invoke(new Action(() => Canvas.SetLeft(ControllerCanvas, XAxis)));
                ControllerCanvas.Dispatcher.Invoke(new Action(() => Canvas.SetTop(ControllerCanvas, YAxis)));
                ControllerCanvas.Dispatcher.Invoke(() => ControllerCanvas.RenderTransform = new RotateTransform(ZAxis));
            }
            
        }
        #endregion
        // =============================================================================================
        #region CONSTRUCTOR

        public JoystickControl()
        {
            InitializeComponent();

            // Applies the stored axis values once the control is loaded, so values set by SetAxis
            // before that reach the canvas.
            Loaded += (sender, args) =>
            {
                SetCoordinates();
            };
        }
        #endregion
    }
}
