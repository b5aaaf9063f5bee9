/*
 * Shows the identity data of one bus module. The Value setter spreads a list of 32-bit words over
 * the display blocks, and SetModulType picks the picture and label text from Address. The Loaded
 * handler calls SetModulType and assigns each block its display format. Address set before loading
 * therefore decides the picture, while a later change needs another SetModulType call.
 */
using NorbeVel.Controls.ValueTypes;
using NorbeVel.Resources;
using NorbeVel.Util;
using DalnoNix.AccessManager;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace NorbeVel.Controls
{
    /// <summary>
    /// Logique d'interaction pour ModulControl.xaml
    /// </summary>
    public partial class ModulControl : UserControl
    {
        // =============================================================================================
        #region PROPERTIES
        public List<UInt32> Value
        {
            // Returns the stored list itself, the same reference that was given to the setter.
            get => _payload;
            set
            {
                // The list is kept by reference. Words 0, 2 and 4 to 9 are shown, while words 1
                // and 3 are not. A list shorter than 10 items throws ArgumentOutOfRangeException
                // at the first missing index, after the earlier blocks have already been updated.
                _payload = value;

                ModulTypeBlock.Value = _payload[0];     // Module type 1         
                SvBlock.Value = _payload[2];            // Version

                DateBlock.Value = _payload[4];                  
                Sn1Block.Value = _payload[5];
                Sn2Block.Value = _payload[6];
                Sn3Block.Value = _payload[7];
                Sn4Block.Value = _payload[8];
                Sn5Block.Value = _payload[9];
            }
        }
        /// <summary>
        /// Starts empty, so reading Value before any set yields an empty list.
        /// </summary>
        private List<UInt32> _payload = new List<uint>();


        public ValueTypes.FormatTypes Format { get; set; } = ValueTypes.FormatTypes.Decimal;



        /// <summary>
        /// Decides the picture and label in SetModulType; defaults to Apm200X.
        /// </summary>
        public BusModules Address { get; set; } = BusModules.Apm200X;
        public void SetModulType()
        {
            switch (Address)
            {
                // The three Apm cases share APM200.png and the four Um cases share UM.png, so only
                // the label text tells the modules apart.
                case BusModules.Apm200X:
                    this.ModulImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Images/APM200.png", UriKind.RelativeOrAbsolute));
                    ModulType2Block.Text = "X";
                    break;
                case BusModules.Apm200Z:
                    this.ModulImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Images/APM200.png", UriKind.RelativeOrAbsolute));
                    ModulType2Block.Text = "Z";
                    break;
                case BusModules.Apm300Y:
                    this.ModulImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Images/APM200.png", UriKind.RelativeOrAbsolute));
                    ModulType2Block.Text = "Y";
                    break;
                case BusModules.Um1:
                    this.ModulImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Images/UM.png", UriKind.RelativeOrAbsolute));
                    ModulType2Block.Text = "Joystick";
                    break;
                case BusModules.Um2:
                    this.ModulImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Images/UM.png", UriKind.RelativeOrAbsolute));
                    ModulType2Block.Text = "Head";
                    break;
                case BusModules.Um3:
                    this.ModulImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Images/UM.png", UriKind.RelativeOrAbsolute));
                    ModulType2Block.Text = "Unlock";
                    break;
                case BusModules.Um4:
                    this.ModulImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Images/UM.png", UriKind.RelativeOrAbsolute));
                    ModulType2Block.Text = "Interface";
                    break;
                // Any other Address leaves the image and label as they are.
                default: break;

            }
        }
        #endregion
        // =============================================================================================
        #region CONSTRUCTOR

        public ModulControl()
        {
            // Subscribed before InitializeComponent, but the handler only runs at Loaded, when the
            // named blocks already exist.
            Loaded += (sender, args) =>
            {
                SetModulType();
                ModulTypeBlock.Format = ValueTypes.FormatTypes.Letterrs;
                SvBlock.Format = ValueTypes.FormatTypes.Decimal;
                DateBlock.Format = ValueTypes.FormatTypes.Date;
                Sn1Block.Format = ValueTypes.FormatTypes.SerialNum;
                Sn2Block.Format = ValueTypes.FormatTypes.SerialNum;
                Sn3Block.Format = ValueTypes.FormatTypes.SerialNum;
                Sn4Block.Format = ValueTypes.FormatTypes.SerialNum;
                Sn5Block.Format = ValueTypes.FormatTypes.SerialNum;
            };

            InitializeComponent();
        }
        #endregion
    }
}
