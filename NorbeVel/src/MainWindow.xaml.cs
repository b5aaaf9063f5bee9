/*
 * Drives the main window that talks over a serial port to the bus device at M3Address. On connect
 * it checks access, reads a first register block and the module ID, sends the same block request
 * to sub-modules through a tunnel and shows or hides panels by ID, then polls a register block on
 * a one-shot timer. Every reply goes through HandleRegisterData, which pushes words into the
 * controls that MainWindow_OnLoaded grouped by register. User actions write registers through
 * WriteRegister or WriteBit after WaitForStorage reports the device ready. While _disconected is
 * set, reads return zero and writes are skipped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using NorbeVel.Controls;
using NorbeVel.Controls.ValueTypes;
using NorbeVel.Extensions;
using NorbeVel.Properties;
using NorbeVel.Resources;
using NorbeVel.Util;
using BusProtocol;
using BusProtocol.Material;
using DalnoNix.AccessManager;
using DalnoNix.AccessManager.EnkyAL;
using DalnoNix.AccessManager.EnkySL;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using Newtonsoft.Json;
using Pechkin;
using Pechkin.Synchronized;
using BusRegisters = NorbeVel.Resources.BusRegisters;
using TimePicker = MahApps.Metro.Controls.TimePicker;

namespace NorbeVel
{
    public partial class MainWindow
    {
        /// <summary>
        /// Every direct frame in this window is addressed here; other modules are reached by
        /// tunnelling through this device's header and status registers.
        /// </summary>
        private const int M3Address = (int) BusModules.M3;

        /// <summary>
        /// Block requested at connect: 0x0B (11) registers starting at register 0x01. The same
        /// range is sent to each sub-module through the tunnel.
        /// </summary>
        private const int PartOneFirstReg = 0x01;
        private const int PartOneRegNumber = 0x0B;
        /// <summary>
        /// Start of the poll block. HandleRegisterData treats a multi-word reply starting here as
        /// poll data and turns each control's register into a payload index by subtracting this
        /// value. CanStartWrite also uses it as a bit index.
        /// </summary>
        private const int PartTwoFirstReg = 0x1F;

        /// <summary>
        /// Keys handed to the two access providers in SetAccessLevel.
        /// </summary>
        private const ulong DevelopKey = 0x0UL;
        private const ulong ProductKey = 0x0UL;
        private const ulong ServiceKey = 0x0UL;

        /// <summary>
        /// Identify the adapter that SerialPortInfo.GetPort picks when AutoPort is on; DefBaud is
        /// the rate used in that case.
        /// </summary>
        private const string Description = "USBtoSerialConverter";
        private const string Serial = "CMUSB2SERIAL";
        private const string DefBaud = "115200";

        /// <summary>
        /// Serial link used for every bus exchange; Send returns the reply frame or throws on
        /// failure.
        /// </summary>
        private readonly CommunicationHandler _comm = null;

        /// <summary>
        /// Each completes one wait in the calibration flows: Save and Cancel complete
        /// _calibrationCompletion, the axis popup buttons complete _adjustmentCompletion. A fresh
        /// source is made before each wait, so one click ends one stage.
        /// </summary>
        private TaskCompletionSource<bool> _calibrationCompletion = null;
        private TaskCompletionSource<bool> _adjustmentCompletion = null;
        /// <summary>
        /// Collects joystick samples from every poll; the joystick calibration reads current,
        /// minimum and maximum values from it.
        /// </summary>
        private readonly JoystickData _joyData = null;

        /// <summary>
        /// Register-to-control maps, filled once in MainWindow_OnLoaded and read on every poll.
        /// _numValues and _modules hold one control per key; the others allow several controls on
        /// one register.
        /// </summary>
        private Dictionary<byte, List<RegisterTextBlock>> _blocks = null;
        private Dictionary<byte, List<ToggleSwControl>> _toggle = null;
        private Dictionary<byte, NumericalValue> _numValues = null;
        private Dictionary<byte, List<NamedNumericalValueSetter>> _setter = null;
        private Dictionary<byte, List<NamedLed>> _nameLeds = null;
        private Dictionary<byte, List<Led>> _leds = null;
        private Dictionary<byte, List<ProgressBarControl>> _progress = null;
        private Dictionary<byte, ModulControl> _modules = null;
        /// <summary>
        /// One-shot poll timer; null before connect and after disconnect.
        /// </summary>
        private Timer _timer = null;

        /// <summary>
        /// Starts true, so reads, writes and SetTimer do nothing until a connection succeeds.
        /// _reconecting is set by DeactivateWindow after a poll timeout and cleared by
        /// ActivateWindow after the next good poll; calibration starts are refused while either
        /// flag is set.
        /// </summary>
        private bool _disconected = true;
        private bool _reconecting = false;

        /// <summary>
        /// Which axis the adjustment popup works on; HandleAxisCalibration sets exactly one, and
        /// the Set Zero and Set Max handlers act on the first flag they find set.
        /// </summary>
        private bool _adjXActive = false;
        private bool _adjYActive = false;
        private bool _adjZActive = false;

        /// <summary>
        /// Set at connect from REG_COMMON_MOD_ID and compared with the four-character codes below
        /// to choose which panels, LEDs and group boxes are shown.
        /// </summary>
        private uint _moduleId = 0;

        /// <summary>
        /// Length of the poll block starting at PartTwoFirstReg. The REG_M3_STATUS_POST_STEP word and
        /// all control offsets must be below it.
        /// </summary>
        private readonly int _partTwoRegNumber = 0x84; //132

        /// <summary>
        /// Module ID codes built from four characters with Fourcc.GetFourcc; compared only against
        /// _moduleId.
        /// </summary>
        private readonly uint _lscId = Fourcc.GetFourcc('M', '3', ' ', ' ');
        private readonly uint _lsc80Id = Fourcc.GetFourcc('M', '3', '8', '0');
        private readonly uint _ligiId = Fourcc.GetFourcc('M', '3', 'I', 'L');
        private readonly uint _jjId = Fourcc.GetFourcc('M', '3', 'J', 'J');

        /// <summary>
        /// Words written to REG_M3_FACTORY_FUNCS to enter and leave joystick calibration or the
        /// ignore-APM mode used by axis adjustment; each reply is checked against the matching
        /// mask.
        /// </summary>
        private readonly uint _maskJoyCalibStart = Fourcc.GetFourcc('J', 'o', 'y', 'C');
        private readonly uint _maskJoyCalibStop = Fourcc.GetFourcc('0', 'j', 'O', 'Y');
        private readonly uint _maskIgnoreApmStart = Fourcc.GetFourcc('A', 'p', 'm', 'X');
        private readonly uint _maskIgnoreApmStop = Fourcc.GetFourcc('0', 'a', 'P', 'M');

        /// <summary>
        /// The three words sent together in one frame by FactoryDefButton_OnClick.
        /// </summary>
        private readonly uint _factDefMagic1 = Fourcc.GetFourcc('f', 'A', 'c', 't');
        private readonly uint _factDefMagic2 = Fourcc.GetFourcc('o', 'R', 'y', 'R');
        private readonly uint _factDefMagic3 = Fourcc.GetFourcc('e', 'S', 'e', 't');

        public MainWindow()
        {
            // Only creates the link object and empty maps; the maps are filled in
            // MainWindow_OnLoaded, once the XAML tree exists.
            InitializeComponent();

            _comm = new CommunicationHandler();

            _joyData = new JoystickData();
            _blocks = new Dictionary<byte, List<RegisterTextBlock>>();
            _toggle = new Dictionary<byte, List<ToggleSwControl>>();
            _numValues = new Dictionary<byte, NumericalValue>();
            _setter = new Dictionary<byte, List<NamedNumericalValueSetter>>();
            _nameLeds = new Dictionary<byte, List<NamedLed>>();
            _leds = new Dictionary<byte, List<Led>>();
            _progress = new Dictionary<byte, List<ProgressBarControl>>();
            _modules = new Dictionary<byte, ModulControl>();
        }
    
        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {

            //Access Handling
            SetAccessLevel();

            //sort out register bound controls
            foreach (RegisterTextBlock b in this.FindLogicalChildren<RegisterTextBlock>())
            {
                // A list is created on first sight of a register, so several text blocks may show
                // the same register.
                if (!_blocks.ContainsKey((byte) b.Register))
                {
                    _blocks.Add((byte) b.Register, new List<RegisterTextBlock>());
                }

                _blocks[(byte) b.Register].Add(b);
            }

            foreach (ToggleSwControl i in this.FindLogicalChildren<ToggleSwControl>())
            {
                if (!_toggle.ContainsKey((byte)i.Register))
                {
                    _toggle.Add((byte)i.Register, new List<ToggleSwControl>());
                }

                _toggle[(byte)i.Register].Add(i);
            }

            foreach (NumericalValue x in this.FindLogicalChildren<NumericalValue>())
            {
                // Add throws ArgumentException if two NumericalValue controls share a register, so
                // each register may carry only one.
                _numValues.Add((byte) x.Register, x);
            }

            foreach (NamedNumericalValueSetter x in this.FindLogicalChildren<NamedNumericalValueSetter>())
            {
                if (!_setter.ContainsKey((byte)x.Register))
                {
                    _setter.Add((byte)x.Register, new List<NamedNumericalValueSetter>());
                }

                _setter[(byte)x.Register].Add(x);
            }

            foreach (NamedLed x in this.FindLogicalChildren<NamedLed>())
            {
                if (!_nameLeds.ContainsKey((byte)x.Register))
                {
                    _nameLeds.Add((byte)x.Register, new List<NamedLed>());
                }

                _nameLeds[(byte)x.Register].Add(x);
            }

            foreach (Led x in this.FindLogicalChildren<Led>())
            {
                if (!_leds.ContainsKey((byte)x.Register))
                {
                    _leds.Add((byte)x.Register, new List<Led>());
                }

                _leds[(byte)x.Register].Add(x);
            }

            foreach (ModulControl m in this.FindLogicalChildren<ModulControl>())
            {
                // Keyed by bus address; two ModulControls with the same Address throw
                // ArgumentException here. HandleTunnelData looks replies up by this key.
                _modules.Add((byte)m.Address, m);
            }

            foreach (ProgressBarControl p in this.FindLogicalChildren<ProgressBarControl>())
            {
                {
                    if (!_progress.ContainsKey((byte)p.Register))
                    {
                        _progress.Add((byte)p.Register, new List<ProgressBarControl>());
                    }

                    _progress[(byte)p.Register].Add(p);
                }
            }
        }

        //Funktions to conect Bed with PC, open and close connection
        private void mitSettings_onClick(object sender, RoutedEventArgs e)
        {
            // Saves the chosen port and baud to user settings, which ConnectButton_OnClick uses
            // when AutoPort is off. Cancelling the dialog keeps the old values.
            SettingsDialog s = new SettingsDialog();
            s.SetPorts(SerialPort.GetPortNames());

            if (s.ShowDialog() == true)
            {
                string port = s.PortName;
                int baud = s.BaudRate;

                Settings.Default.Port = port;
                Settings.Default.Baud = baud.ToString();
                Settings.Default.Save();
                Settings.Default.Reload(); // Reload Settings
            }
        }

        private async void ConnectButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The auto-detected port and default baud are computed first and kept only when
            // AutoPort is on.
            SerialPortInfo serialInfos = SerialPortInfo.GetPort(Serial, Description);
            string port = serialInfos.Port;
            int baud = Convert.ToInt32(DefBaud);
            bool autoPort = Settings.Default.AutoPort;

            // Without AutoPort, an empty saved port or baud opens the settings dialog and ends
            // this click without connecting; the user must press Connect again.
            if ((Settings.Default.Port == "" || Settings.Default.Baud == "") && !autoPort)
            {
                MessageBox.Show("Set the settings first...");
                mitSettings_onClick(this, e);
                return;
            }

            if (!autoPort)
            {
                port = Settings.Default.Port;
                baud = Convert.ToInt32(Settings.Default.Baud);
            }

            try
            {
                // A false return from Connect leaves the window in the disconnected layout of the
                // else branch below.
                if (_comm.Connect(port, baud))
                {
                    // Access is checked again after the port opens; without a usable level the
                    // port is closed at once and no polling starts.
                    if (!SetAccessLevel())
                    {
                        _comm.Disconnect();
                        return;
                    }

                    ConnectionStatus.Content = port;

                    ConnectButton.IsEnabled = false;
                    ConnectButton.Visibility = Visibility.Hidden;
                    ConnectMenuButton.IsEnabled = false;

                    DisconnectMenuButton.IsEnabled = true;
                    DisconnectButton.IsEnabled = true;
                    DisconnectButton.Visibility = Visibility.Visible;

                    // Cleared before SetTimer, otherwise the timer would not be armed and the
                    // reads below would return early with zero.
                    _disconected = false;

                    ActivateWindow();
                    // Polling starts here, so the first poll tick can run while the reads and
                    // tunnel exchanges below are still being awaited.
                    SetTimer();

                    //Get Module id
                    MessageFrame msg = new MessageFrame(
                        M3Address,
                        PartOneFirstReg,
                        PartOneRegNumber,
                        new List<uint>());
                    
                    // The reply passes through HandleRegisterData, which for this non-poll block
                    // only updates text blocks and their progress bars.
                    MessageFrame received = await _comm.Send(msg);
                    HandleRegisterData(received);

                    // Reads PartOneRegNumber registers starting at REG_COMMON_MOD_ID and keeps
                    // only the first word as the module ID.
                    _moduleId = await Read(BusRegisters.REG_COMMON_MOD_ID, PartOneRegNumber, 0);

                    //Tunnel User Messages
                    if (_moduleId == _lscId)
                    {
                        // Panels 1 and 3 are shown for every ID; the Lsc ID hides panels 2 and 4,
                        // the Ligi ID shows 4 but not 2, and any other ID shows 2 but not 4.
                        UserModule1.Visibility = Visibility.Visible;
                        UserModule2.Visibility = Visibility.Collapsed;
                        UserModule3.Visibility = Visibility.Visible;
                        UserModule4.Visibility = Visibility.Collapsed;
                    }
                    else if (_moduleId == _ligiId)
                    {
                        UserModule1.Visibility = Visibility.Visible;
                        UserModule2.Visibility = Visibility.Collapsed;
                        UserModule3.Visibility = Visibility.Visible;
                        UserModule4.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        UserModule1.Visibility = Visibility.Visible;
                        UserModule2.Visibility = Visibility.Visible;
                        UserModule3.Visibility = Visibility.Visible;
                        UserModule4.Visibility = Visibility.Collapsed;
                    }


                    //Tunnel Receive
                    MessageFrame tunnelMsgUm1 = new MessageFrame(
                        (byte) BusModules.Um1,
                        PartOneFirstReg,
                        PartOneRegNumber,
                        new List<uint>());
  
                    // Each sub-module gets the same block request through the tunnel, strictly one
                    // after another; HandleTunnelData puts the reply into the ModulControl at that
                    // address or collapses it when the reply is empty.
                    MessageFrame receivedTunnelUm1 = await Tunnel(tunnelMsgUm1);
                    HandleTunnelData(receivedTunnelUm1);

                    MessageFrame tunnelMsgUm2 = new MessageFrame(
                        (byte) BusModules.Um2,
                        PartOneFirstReg,
                        PartOneRegNumber,
                        new List<uint>());

                    MessageFrame receivedTunnelUm2 = await Tunnel(tunnelMsgUm2);
                    HandleTunnelData(receivedTunnelUm2);

                    MessageFrame tunnelMsgUm3 = new MessageFrame(
                        (byte) BusModules.Um3,
                        PartOneFirstReg,
                        PartOneRegNumber,
                        new List<uint>());

                    MessageFrame receivedTunnelUm3 = await Tunnel(tunnelMsgUm3);
                    HandleTunnelData(receivedTunnelUm3);

                    MessageFrame tunnelMsgUm4 = new MessageFrame(
                        (byte) BusModules.Um4,
                        PartOneFirstReg,
                        PartOneRegNumber,
                        new List<uint>());

                    MessageFrame receivedTunnelUm4 = await Tunnel(tunnelMsgUm4);
                    HandleTunnelData(receivedTunnelUm4);

                    //Tunnel Sort out new Modules
                    MessageFrame tunnelMsgApm1 = new MessageFrame(
                        (byte) BusModules.Apm200X,
                        PartOneFirstReg,
                        PartOneRegNumber,
                        new List<uint>());
                    
                    // The three APM modules are queried the same way as the user modules above.
                    MessageFrame receivedTunnelApm1 = await Tunnel(tunnelMsgApm1);
                    HandleTunnelData(receivedTunnelApm1);

                    MessageFrame tunnelMsgApm2 = new MessageFrame(
                        (byte) BusModules.Apm200Z,
                        PartOneFirstReg,
                        PartOneRegNumber,
                        new List<uint>());
                    
                    MessageFrame receivedTunnelApm2 = await Tunnel(tunnelMsgApm2);
                    HandleTunnelData(receivedTunnelApm2);

                    MessageFrame tunnelMsgApm3 = new MessageFrame(
                        (byte) BusModules.Apm300Y,
                        PartOneFirstReg,
                        PartOneRegNumber,
                        new List<uint>());
                    
                    MessageFrame receivedTunnelApm3 = await Tunnel(tunnelMsgApm3);
                    HandleTunnelData(receivedTunnelApm3);

                    //Dis- enable Leds for special modules
                    foreach (NamedLed led in this.FindLogicalChildren<NamedLed>())
                    {
                        // Lsc80-tagged LEDs show for the Lsc80 and JJ IDs, Lsc-tagged for the Lsc
                        // ID and Ligi-tagged for the Ligi ID. LigiCom LEDs are not handled here
                        // and keep their visibility until Led_OnPropertyChanged sets it.
                        switch (led.LscId)
                        {
                            case LscVariant.Lsc80:
                                led.Visibility = (_moduleId == _lsc80Id || _moduleId == _jjId) ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            case LscVariant.Lsc:
                                led.Visibility = (_moduleId == _lscId) ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            case LscVariant.Ligi:
                                led.Visibility = (_moduleId == _ligiId) ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            case LscVariant.Common:
                                led.Visibility = Visibility.Visible;
                                break;
                        }
                    }

                    //Render stuff
                    if (_moduleId == _lscId)
                    {
                        // Only the Lsc ID swaps the bed picture; the bitmap is loaded from a
                        // relative URI and assigned on the UI thread.
                        BitmapImage bitLsc = new BitmapImage();
                        bitLsc.BeginInit();
                        bitLsc.UriSource =
                            new Uri("Images/LSC.png", UriKind.Relative);
                        bitLsc.EndInit();
                         await BedImageLsc80.Dispatcher?.BeginInvoke(new Action(
                            ()=>{BedImageLsc80.Source = bitLsc;}));

                        Dispatcher?.Invoke(new Action(
                            ()=>{BedImageLsc80.Source = bitLsc;}));
                    }

                    // Group boxes are Hidden rather than Collapsed, so their space stays in the
                    // layout, and Lsc80 boxes also show for the Ligi ID, unlike the Lsc80 LEDs. A
                    // Tag that is not an LscVariant throws InvalidCastException, which the catch
                    // below turns into a disconnect.
                    foreach (GroupBox gbox in this.FindLogicalChildren<GroupBox>())
                    {
                        if (gbox.Tag != null)
                        {
                            switch ((LscVariant)gbox.Tag)
                            {
                                  
                                case LscVariant.Lsc80:
                                    gbox.Visibility = (_moduleId == _lsc80Id || _moduleId == _ligiId || _moduleId == _jjId) ? Visibility.Visible : Visibility.Hidden;
                                    break;
                                case LscVariant.Ligi:
                                    gbox.Visibility = (_moduleId == _ligiId) ? Visibility.Visible : Visibility.Hidden;
                                    break;
                                case LscVariant.Lsc:
                                    gbox.Visibility = (_moduleId == _lscId) ? Visibility.Visible : Visibility.Hidden;
                                    break;
                                case LscVariant.Common:
                                    gbox.Visibility = Visibility.Visible;
                                    break;
                            }
                        }
                    }

                    // Unfreezes every setter so the next polls write device values into them.
                    foreach (NamedNumericalValueSetter setter in this.FindLogicalChildren<NamedNumericalValueSetter>())
                    {
                       setter.FreezeValue = false;
                    }
                }
                else
                {
                    // Connect returned false: the window is reset to its disconnected look without
                    // touching the timer, which was never armed.
                    ConnectButton.IsEnabled = true;
                    ConnectButton.Visibility = Visibility.Visible;
                    ConnectionStatus.Content = "Not connected.";
                    DisconnectButton.IsEnabled = false;
                    DisconnectButton.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception)
            {
                // Any exception in the sequence above, including tunnel reads, shows this message
                // and runs the disconnect handler to stop polling and reset the buttons.
                MessageBox.Show("No bed found or wrong COM-Port selected.\n Please check the settings", "Not connected",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                DisconnectButton_OnClick(sender, e);
            }
            
        }

        private async void DisconnectButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Set first so an in-flight poll tick cannot re-arm the timer in its finally block
                // and its IOException and general handlers stay silent.
                _disconected = true;

                if (_timer != null)
                {
                    // Removing a newly created delegate works because delegates compare equal when
                    // target and method match.
                    _timer.Elapsed -= new ElapsedEventHandler(TimeoutEvent);
                    _timer.Stop();
                    _timer.Dispose();
                    _timer = null;
                }

                // Leaves _reconecting set and the controls disabled until the next connect calls
                // ActivateWindow.
                DeactivateWindow();

                Dispatcher.Invoke(new Action(() =>
                {
                    _comm.Disconnect();
                    ConnectionStatus.Content = "Disconnected";
                }));
                
                DisconnectButton.IsEnabled = false;
                // Connect is offered again only after a one-second pause.
                await Task.Delay(1000);

                ConnectButton.IsEnabled = true;
                ConnectButton.Visibility = Visibility.Visible;

                ConnectMenuButton.IsEnabled = true;
                DisconnectMenuButton.IsEnabled = false;

                DisconnectButton.Visibility = Visibility.Hidden;
            }
            catch(Exception exception)
            {
                MessageBox.Show("Connection Error..." + exception.Message);
            }
        }

        
        private void ActivateWindow()
        {
            // Called at connect and after every successful poll; poll ticks arrive on a timer
            // thread, so all UI changes go through Dispatcher.Invoke.
            Dispatcher.Invoke(new Action(() =>
            {
                ActivStatus.Content = "Active";
                _reconecting = false;

                // enable all toggles
                foreach (NamedNumericalValueSetter setter in this.FindLogicalChildren<NamedNumericalValueSetter>())
                {
                    setter.IsEnabled = true;
                }

                foreach (ToggleSwControl t in this.FindLogicalChildren<ToggleSwControl>())
                {
                    t.IsEnabled = true;
                }
            }));
        }

        private void DeactivateWindow()
        {
            // Called on a poll timeout and on disconnect; disables setters and toggles so no
            // writes are attempted while the link is down.
            Dispatcher.Invoke(new Action(() =>
            {
                ActivStatus.Content = "Lost";
                _reconecting = true;

                // disable all toggles
                foreach (NamedNumericalValueSetter setter in this.FindLogicalChildren<NamedNumericalValueSetter>())
                {
                    setter.IsEnabled = false;
                }

                foreach (ToggleSwControl t in this.FindLogicalChildren<ToggleSwControl>())
                {
                    t.IsEnabled = false;
                }

                ResetProgress();
            }));
        }

        //Funktions to calib & adjust the Joystick
        private async void StartJoyCalibButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Refuses to start while disconnected or after a poll timeout, since every step below
            // needs bus access.
            if (_disconected || _reconecting)
            {
                await DialogManager.ShowMessageAsync(this, "Warning",
                    "Please, connect first");
                return;
            }

            HandleJoyCalibration();
        }

        private async void HandleJoyCalibration()
        {
            // Two-stage joystick calibration driven by Save and Cancel clicks: enter calibration
            // mode, record and check the zero position, record and check the extremes, then leave
            // calibration mode. The tab control stays disabled for the whole run. Success needs
            // every write to succeed and the final mode word to report calibration off.
            _calibrationCompletion = new TaskCompletionSource<bool>();
            TabablzControl.IsEnabled = false;

            BusRegisters calibRegister = BusRegisters.REG_M3_FACTORY_FUNCS;

            // Enters calibration mode; the result tells whether the reply has a MaskJoyCalib bit
            // set, and the flow runs only when it does.
            bool calibActive = await WriteRegister(calibRegister, _maskJoyCalibStart, Constants.MaskJoyCalib);

            if (calibActive)
            {
                JoyCalibPopup.IsOpen = true;
                JoyCalibPopup.IsEnabled = true;
                BlockCalibState.Text = "Zero position adjustment";
                BlockCalibMessage.Text = "Please, don't move the joystick and press the Set-Button";

                ButtonSaveCalib.IsEnabled = true;
                ButtonCancelCalib.IsEnabled = true;

                bool succsess = true;
                bool contin = true;

                // Replaces the source made above; Save completes it with true, Cancel with false.
                _calibrationCompletion = new TaskCompletionSource<bool>();
                contin = await _calibrationCompletion.Task;

                ButtonSaveCalib.IsEnabled = false;
                ButtonCancelCalib.IsEnabled = false;

                // Waits one second, during which poll ticks keep feeding _joyData, before the zero
                // values are taken.
                await Task.Delay(1000);

                uint nullX = _joyData.GetCurrent(Axis.X);
                uint nullY = _joyData.GetCurrent(Axis.Y);
                uint nullZ = _joyData.GetCurrent(Axis.Z);

                if (contin)
                {
                    for (Axis i = Axis.X; i <= Axis.Z; i++)
                    {
                        // Each axis must lie strictly within JoyZeroDefault plus or minus
                        // JoyZeroRange; every axis outside shows its own message, so up to three
                        // can appear.
                        if (_joyData.GetCurrent(i) > Constants.JoyZeroDefault + Constants.JoyZeroRange
                            || _joyData.GetCurrent(i) < Constants.JoyZeroDefault - Constants.JoyZeroRange)
                        {
                            contin = false;

                            MessageBox.Show("Invalid Zero position", "Invalid value", MessageBoxButton.OK,
                                MessageBoxImage.Exclamation);
                        }
                    }
                }

                if (contin)
                {
                    // Written only when all three axes passed; succsess collects every write
                    // result with &=.
                    succsess &= await WriteRegister(BusRegisters.REG_M3_JOY_ZERO_X, nullX);
                    succsess &= await WriteRegister(BusRegisters.REG_M3_JOY_ZERO_Y, nullY);
                    succsess &= await WriteRegister(BusRegisters.REG_M3_JOY_ZERO_Z, nullZ);
                }

                // The min/max stage runs even when the zero stage was cancelled or rejected.
                BlockCalibState.Text = "Max/Min position adjustment";
                BlockCalibMessage.Text = "Please, stir all axes of the joystick around \r\n and press the Set-Button";

                ButtonSaveCalib.IsEnabled = true;
                ButtonCancelCalib.IsEnabled = true;

                _calibrationCompletion = new TaskCompletionSource<bool>();
                // Reset after the new source is made and before the wait, so the extremes read
                // after Set come only from samples polled during this stage.
                _joyData.Reset();

                contin = await _calibrationCompletion.Task;

                ButtonSaveCalib.IsEnabled = false;
                ButtonCancelCalib.IsEnabled = false;

                if (contin)
                {
                    for (Axis i = Axis.X; i <= Axis.Z; i++)
                    {
                        // All four bounds are strict and checked per axis; one axis out of range
                        // fails the whole stage.
                        contin &= _joyData.GetMin(i) < Constants.JoyMinDefault + Constants.JoyMinRange;
                        contin &= _joyData.GetMin(i) > Constants.JoyMinDefault - Constants.JoyMinRange;
                        contin &= _joyData.GetMax(i) < Constants.JoyMaxDefault + Constants.JoyMaxRange;
                        contin &= _joyData.GetMax(i) > Constants.JoyMaxDefault - Constants.JoyMaxRange;
                    }

                    if (contin)
                    {
                        // The stored limits are moved inward by JoyOffset: for example, with an
                        // offset of 50, a recorded minimum of 200 is written as 250 and a maximum
                        // of 3800 as 3750.
                        succsess &= await WriteRegister(BusRegisters.REG_M3_JOY_MIN_X,
                            _joyData.GetMin(Axis.X) + Constants.JoyOffset);
                        succsess &= await WriteRegister(BusRegisters.REG_M3_JOY_MIN_Y,
                            _joyData.GetMin(Axis.Y) + Constants.JoyOffset);
                        succsess &= await WriteRegister(BusRegisters.REG_M3_JOY_MIN_Z,
                            _joyData.GetMin(Axis.Z) + Constants.JoyOffset);

                        succsess &= await WriteRegister(BusRegisters.REG_M3_JOY_MAX_X,
                            _joyData.GetMax(Axis.X) - Constants.JoyOffset);
                        succsess &= await WriteRegister(BusRegisters.REG_M3_JOY_MAX_Y,
                            _joyData.GetMax(Axis.Y) - Constants.JoyOffset);
                        succsess &= await WriteRegister(BusRegisters.REG_M3_JOY_MAX_Z,
                            _joyData.GetMax(Axis.Z) - Constants.JoyOffset);
                    }
                    else
                    {
                        succsess = false;

                        MessageBox.Show("Invalid Max/Min position", "Invalid value", MessageBoxButton.OK,
                            MessageBoxImage.Exclamation);
                    }
                }

                // Leaves calibration mode; here a set MaskJoyCalib bit in the reply means
                // calibration is still on, which counts as failure below.
                calibActive = await WriteRegister(calibRegister, _maskJoyCalibStop, Constants.MaskJoyCalib);

                TabablzControl.IsEnabled = true;
                JoyCalibPopup.IsOpen = false;

                if (calibActive || !succsess)
                {
                    MessageBox.Show("Adjustment failed", "Error", MessageBoxButton.OK,
                        MessageBoxImage.Hand);
                }
            }
            else
            {
                TabablzControl.IsEnabled = true;
            }
        }

        private void ButtonSaveCalib_OnClick(object sender, RoutedEventArgs e)
        {
            // Before the first calibration the source is null and the click does nothing.
            _calibrationCompletion?.SetResult(true);
        }

        private void ButtonCancelCalib_Click(object sender, RoutedEventArgs e)
        {
            _calibrationCompletion?.SetResult(false);
        }

        private void StartAxisAdjButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_disconected || _reconecting)
            {
                MessageBox.Show("Please, connect first");
                return;
            }

            // The clicked button's Tag selects the axis; senders that are not Buttons are ignored.
            if (!(sender is Button b))
                return;

            HandleAxisCalibration((Axis) b.Tag);
        }

        private async void HandleAxisCalibration(Axis axis)
        {
            // Two-stage adjustment of one axis: enter ignore-APM mode, wait for Set Zero, then for
            // Set Max, then leave the mode. The chosen axis reaches the click handlers only
            // through the _adj*Active flags.
            _adjustmentCompletion = new TaskCompletionSource<bool>();
            TabablzControl.IsEnabled = false;

            ButtonSaveAdjZero.IsEnabled = true;

            _adjXActive = false;
            _adjYActive = false;
            _adjZActive = false;

            switch (axis)
            {
                case Axis.X:
                    _adjXActive = true;
                    break;
                case Axis.Y:
                    _adjYActive = true;
                    break;
                case Axis.Z:
                    _adjZActive = true;
                    break;
            }

            BusRegisters adjRegister = BusRegisters.REG_M3_FACTORY_FUNCS;

            // Runs only when the reply has a MaskIgnoreApm bit set.
            bool adjActive = await WriteRegister(adjRegister, _maskIgnoreApmStart, Constants.MaskIgnoreApm);

            if (adjActive)
            {
                AxisAdjPopup.IsOpen = true;

                ButtonSaveAdjZero.Visibility = Visibility.Visible;
                BlockAdjMessage.Text = "Set zero offset";

                ButtonSaveAdjMax.IsEnabled = false;
                ButtonSaveAdjMax.Visibility = Visibility.Hidden;

                _adjustmentCompletion = new TaskCompletionSource<bool>();

                // The result is not checked; Set Zero and Cancel both complete this wait with
                // true, so either one moves the flow on to the max stage.
                await _adjustmentCompletion.Task;

                ButtonSaveAdjZero.IsEnabled = false;
                ButtonSaveAdjZero.Visibility = Visibility.Hidden;
                BlockAdjMessage.Text = "Set maximum distance";

                ButtonSaveAdjMax.IsEnabled = true;
                ButtonSaveAdjMax.Visibility = Visibility.Visible;

                _adjustmentCompletion = new TaskCompletionSource<bool>();

                await _adjustmentCompletion.Task;

                ButtonSaveAdjMax.IsEnabled = false;

                // The popup and tabs are restored only when the reply reports the ignore-APM bits
                // clear; otherwise both stay as they are.
                adjActive = await WriteRegister(adjRegister, _maskIgnoreApmStop, Constants.MaskIgnoreApm);

                if (!adjActive)
                {
                    TabablzControl.IsEnabled = true;
                    AxisAdjPopup.IsOpen = false;
                }
            }
            else
            {
                TabablzControl.IsEnabled = true;
            }
        }

        private async void ButtonSetZero_OnClick(object sender, RoutedEventArgs e)
        {
            // Reads the chosen axis's APM position and stores it as that axis's zero, then
            // releases the pending wait. With no flag set the click does nothing.
            if (_adjXActive)
            {
                uint position = await Read(BusRegisters.REG_M3_STATUS_APM_POS_X, 1, 0);
                await WriteRegister(BusRegisters.REG_M3_ZERO_POS_X, position);
                _adjustmentCompletion?.SetResult(true);
            }
            else if (_adjYActive)
            {
                uint position = await Read(BusRegisters.REG_M3_STATUS_APM_POS_Y, 1, 0);
                await WriteRegister(BusRegisters.REG_M3_ZERO_POS_Y, position);
                _adjustmentCompletion?.SetResult(true);
            }
            else if (_adjZActive)
            {
                uint position = await Read(BusRegisters.REG_M3_STATUS_APM_POS_Z, 1, 0);
                await WriteRegister(BusRegisters.REG_M3_ZERO_POS_Z, position);
                _adjustmentCompletion?.SetResult(true);
            }
        }

        private async void ButtonSetMax_OnClick(object sender, RoutedEventArgs e)
        {
            // Stores the REL_POS status register of the chosen axis as its maximum, unlike Set
            // Zero, which reads the APM_POS register.
            if (_adjXActive)
            {
                uint position = await Read(BusRegisters.REG_M3_STATUS_APM_REL_POS_X, 1, 0);
                await WriteRegister(BusRegisters.REG_M3_MAX_POS_X, position);
                _adjustmentCompletion?.SetResult(true);
            }
            else if (_adjYActive)
            {
                uint position = await Read(BusRegisters.REG_M3_STATUS_APM_REL_POS_Y, 1, 0);
                await WriteRegister(BusRegisters.REG_M3_MAX_POS_Y, position);
                _adjustmentCompletion?.SetResult(true);
            }
            else if (_adjZActive)
            {
                uint position = await Read(BusRegisters.REG_M3_STATUS_APM_REL_POS_Z, 1, 0);
                await WriteRegister(BusRegisters.REG_M3_MAX_POS_Z, position);
                _adjustmentCompletion?.SetResult(true);
            }
        }

        private async void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
        {
            // Writes the ignore-APM stop word before completing the pending wait with true;
            // HandleAxisCalibration then continues from whichever stage it was waiting in.
            bool adjActive =
                await WriteRegister(BusRegisters.REG_M3_FACTORY_FUNCS, _maskIgnoreApmStop, Constants.MaskIgnoreApm);

            if (!adjActive)
            {
                TabablzControl.IsEnabled = true;
                AxisAdjPopup.IsOpen = false;
            }

            _adjustmentCompletion?.SetResult(true);
        }

        //Special Progress bar stuff

        private void ResetProgress()
        {
            // Clears the Ok and Failed marks and puts every progress bar back into its busy state.
            foreach (ProgressBarControl r in this.FindLogicalChildren<ProgressBarControl>())
            {
                r.Failed.Visibility = Visibility.Hidden;
                r.Ok.Visibility = Visibility.Hidden;
                r.Progress.IsActive = true;
            }
        }

        //Simple Event handling out of the .cs

        private async void ToggleEvent_onCheck(object sender, RoutedEventArgs e)
        {
            if (!(sender is ToggleSwControl toggle)) return;

            try
            {
                // The toggle leaves the poll map while its write runs, so polling cannot flip it
                // back to the old register value. It is put back after the write, even a failed
                // one. The poll thread copies the list under the same lock.
                lock (_toggle) _toggle[(byte) toggle.Register].Remove(toggle);
                // Waits until the device accepts writes; WriteBit waits again before its own
                // write.
                await WaitForStorage();
                await WriteBit(toggle.Register, toggle.RegisterBit, true);
            }
            catch (TimeoutException)
            {
                MessageBox.Show("Seams like the connection is lost.\n Please check the connection and try again",
                    toggle.Title + "Error");
            }
            catch (Exception)
            {
                MessageBox.Show("Something went wrong, Please try again",
                    toggle.Title + "Error");
            }
            finally
            {
                lock (_toggle) _toggle[(byte) toggle.Register].Add(toggle);
            }
        }

        /// <summary>
        /// Mirror of ToggleEvent_onCheck that clears the bit instead of setting it.
        /// </summary>
        private async void ToggleEvent_onUncheck(object sender, RoutedEventArgs e)
        {
            if (!(sender is ToggleSwControl toggle)) return;

            try
            {
                lock (_toggle) _toggle[(byte) toggle.Register].Remove(toggle);
                await WaitForStorage();

                await WriteBit(toggle.Register, toggle.RegisterBit, false);
            }
            catch (TimeoutException)
            {
                MessageBox.Show("Seems like the connection was lost.\n Please check the connection and try again",
                    toggle.Title + "Error");
            }
            catch (Exception)
            {
                MessageBox.Show("Something went wrong, Please try again",
                    toggle.Title + "Error");
            }
            finally
            {
                lock (_toggle) _toggle[(byte) toggle.Register].Add(toggle);
            }
        }

        private async void ButtonSetter_OnClick(object sender, RoutedEventArgs e)
        {
            // Validates the entry, scales it and writes it; the setter stays frozen when the write
            // reports failure, so polling does not overwrite the user's value.
            if (!(sender is NamedNumericalValueSetter setter)) return;

            try
            {
                // Decimal100 values are sent times 100, so 12.34 becomes 1234. Convert.ToUInt32
                // rounds to the nearest integer and throws OverflowException for negative input,
                // which ends in the general catch.
                uint value = setter.Format == FormatTypes.Decimal100
                    ? Convert.ToUInt32(setter.Value * 100)
                    : Convert.ToUInt32(setter.Value);

                // The percent check uses the scaled value, so a Decimal100 percent setter rejects
                // anything above 1.00.
                if (setter.Unit == "%" && value > 100)
                {
                    throw new FormatException("Please, enter the value between 0 and 100 %");
                }

                // PWM limits are checked against the other setters' current Values, unscaled.
                if ((Equals(setter, MinUpPwmSetter) || Equals(setter, MinDownPwmSetter)) &&
                    setter.Value > MaxPwmZSetter.Value)
                {
                    throw new FormatException("Minimum PWM can't be over the maximum PWM");
                }

                if (Equals(setter, MaxPwmZSetter) &&
                    (setter.Value < MinUpPwmSetter.Value || setter.Value < MinDownPwmSetter.Value))
                {
                    throw new FormatException("Maximum PWM can't be under the minimum PWM");
                }

                // Position limits are matched by Title text and must stay strictly below the
                // MaxDist setter of the same axis.
                if (setter.Title == "Position X" && setter.Value >= MaxDistX.Value)
                {
                    throw new FormatException("Please, enter the value between 0 and " + MaxDistX.ValueBox2.Text);
                }

                if (setter.Title == "Position Y" && setter.Value >= MaxDistY.Value)
                {
                    throw new FormatException("Please, enter the value between 0 and " + MaxDistY.ValueBox2.Text);
                }

                if (setter.Title == "Position Z" && setter.Value >= MaxDistZ.Value)
                {
                    throw new FormatException("Please, enter the value between 0 and " + MaxDistZ.ValueBox2.Text);
                }

                await WaitForStorage();
                // WriteRegister returns false only when disconnected; transport errors arrive as
                // IOException in the catch below, which also unfreezes.
                setter.FreezeValue = !await WriteRegister(setter.Register, value);
            }
            catch (FormatException formExcept)
            {
                MessageBox.Show(formExcept.Message, setter.Title + "Invalid Value",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                setter.FreezeValue = false;
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, setter.Title + "Error");
                setter.FreezeValue = false;
            }
        }


        //The "watchdog" and heartbeat of our systems. Busreponses are handled in here.
        //Needs update, if more registers will be needed
        private async void TimeoutEvent(object sender, ElapsedEventArgs e)
        {
            // This runs on a timer thread. The timer does not auto-reset and is re-armed in
            // finally, so polls never overlap; the next one starts 200 ms after this one ends.
            // Each tick reads, for Ligi modules, two single registers, then the 132-register block
            // from PartTwoFirstReg, then REG_COMMON_POST_STATUS alone.
            try
            {
                // Ligi counters are read first; for other IDs only the block and the post status
                // are read.
                if (_moduleId == _ligiId)
                {
                    //Get Ligi Counters
                    MessageFrame msg3 = new MessageFrame(
                        M3Address,
                        (byte) BusRegisters.REG_M3_BUTTONS_UM_IL,
                        1,
                        new List<uint>());

                    MessageFrame received2 = await _comm.Send(msg3);
                    HandleRegisterData(received2);

                    MessageFrame msg4 = new MessageFrame(
                        M3Address,
                        (byte) BusRegisters.REG_M3_INPUT_MODE,
                        1,
                        new List<uint>());

                    MessageFrame received3 = await _comm.Send(msg4);
                    HandleRegisterData(received3);
                }

                // The count of 132 fits the byte-sized count field; a reply shorter than the
                // highest offset HandleRegisterData reads throws ArgumentOutOfRangeException,
                // reported by the general catch.
                MessageFrame msg2 = new MessageFrame(
                    M3Address,
                    PartTwoFirstReg,
                    (byte)_partTwoRegNumber,
                    new List<uint>());

                MessageFrame received = await _comm.Send(msg2);
                HandleRegisterData(received);

                MessageFrame msg1 = new MessageFrame(
                    M3Address,
                    (byte) BusRegisters.REG_COMMON_POST_STATUS,
                    1,
                    new List<uint>());

                MessageFrame received1 = await _comm.Send(msg1);
                HandleRegisterData(received1);

                // A complete tick re-enables controls and clears the lost state a timeout may have
                // set.
                ActivateWindow();
            }
            catch (IOException)
            {
                // An IOException while connected ends the session through the disconnect handler
                // on the UI thread; after a deliberate disconnect it is ignored.
                if (!_disconected)
                {
                    MessageBox.Show("Connection lost! Please, check the connection cable.", "Error", MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    Dispatcher.Invoke(() => DisconnectButton_OnClick(sender, new RoutedEventArgs()));
                }
            }
            catch (TimeoutException)
            {
                // A timeout keeps the connection and only marks it lost; the finally re-arms the
                // timer, so the next tick retries.
                DeactivateWindow();
            }
            catch (Exception exception)
            {
                if (!_disconected)
                {
                    MessageBox.Show("Error sending package" + exception, "Error",
                        MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            finally
            {
                // SetTimer does not start the timer when _disconected is set, which is how the
                // disconnect handler stops the loop.
                SetTimer();
            }
        }

        //Method to read a Register from the connected Device and be sure, that the data is a valid uint.
        private async Task<uint> Read(BusRegisters reg, byte count, byte index)
        {
            // Returns 0 without bus traffic when disconnected. The reply also goes through
            // HandleRegisterData so bound text blocks update; an index beyond the payload throws
            // ArgumentOutOfRangeException, which is logged and rethrown.
            if (_disconected)
            {
                return 0;
            }

            try
            {
                MessageFrame msg = new MessageFrame(
                    M3Address,
                    (byte)reg,
                    count,
                    new List<uint>());

                MessageFrame received = await _comm.Send(msg);
                HandleRegisterData(received);
                return received.Payload[index];
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        private async Task<List<uint>> ReadList(BusRegisters reg, byte count)
        {
            // Like Read but returns the whole payload; when disconnected it returns a one-element
            // list holding 0, which Tunnel passes to MessageFrame.FromUint.
            if (_disconected)
            {
                return new List<uint>() { 0};
            }

            try
            {
                MessageFrame msg = new MessageFrame(
                    M3Address,
                    (byte)reg,
                    count,
                    new List<uint>());

                MessageFrame received = await _comm.Send(msg);
                HandleRegisterData(received);
                return received.Payload;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        // set up request to which register to written, read register, modify value and write back
        private async Task WriteBit(BusRegisters reg, int bit, bool set)
        {
            // Read-modify-write of one bit: setting bit 3 on 0x10 gives 0x18, clearing bit 3 on
            // 0x18 gives 0x10. Only the write reply is passed to HandleRegisterData.
            if (_disconected)
            {
                return;
            }

            // read register
            try
            {
                MessageFrame writeStat = new MessageFrame(M3Address,
                    (byte)reg,
                    1,
                    new List<uint>());

                MessageFrame receivedStat = await _comm.Send(writeStat);

                List<uint> newPayload = new List<uint>();

                if (set)
                {
                    // The mask is built as an int shift and then cast, so bit 31 becomes
                    // 0x80000000.
                    newPayload.Add(receivedStat.Payload[0] | (uint)(1 << bit));
                }
                else
                {
                    newPayload.Add(receivedStat.Payload[0] & ~(uint)(1 << bit));
                }

                // write changes back
                MessageFrame writeMsg = new MessageFrame(M3Address,
                    (byte)reg,
                    1,
                    newPayload);

                await WaitForStorage();
                MessageFrame received = await _comm.Send(writeMsg);
                HandleRegisterData(received);
            }
            catch (TimeoutException timeExcept)
            {
                // Rethrown as new exceptions of the same type with the same message; other
                // exception types pass through unchanged.
                throw new TimeoutException(timeExcept.Message);
            }
            catch (IOException exception)
            {
                throw new IOException(exception.Message);
            }
        }

        // write Register and handle answer / Errors
        private async Task<bool> WriteRegister(BusRegisters reg, uint value, uint mask)
        {
            // Writes one word and reports whether the reply's first word has any bit of mask set.
            // For the factory-function words, true after a start word means the mode is on and
            // true after a stop word means it is still on. Every failure, timeouts included, is
            // rethrown as IOException.
            if (_disconected)
            {
                return false;
            }

            try
            {
                List<uint> payload = new List<uint>() {value};
                    
                MessageFrame writeMsg = new MessageFrame(M3Address,
                    (byte)reg,
                    1,
                    payload);

                await WaitForStorage();
                MessageFrame received = await _comm.Send(writeMsg);
                HandleRegisterData(received);
                return ((received.Payload[0] & mask) != 0);
            }
            catch (Exception exception)
            {
                throw new IOException(exception.Message);
            }
        }
        
        private async Task<bool> WriteRegister(BusRegisters reg, uint value)
        {
            // Returns true for any reply and false only when disconnected; failures become
            // IOException.
            if (_disconected)
            {
                return false;
            }

            try
            {
                List<uint> payload = new List<uint>() {value};
                    
                MessageFrame writeMsg = new MessageFrame(M3Address,
                    (byte)reg,
                    1,
                    payload);

                await WaitForStorage();
                MessageFrame received = await _comm.Send(writeMsg);
                HandleRegisterData(received);

                return true;
            }
            catch (Exception exception)
            {
                throw new IOException(exception.Message);
            }
        }

        private async Task<bool> WriteRegister(BusRegisters reg, List<uint> payload)
        {
            // Sends the whole list in one frame with a count of 1; the serial number words use
            // this overload. Returns like the single-value overload.
            if (_disconected)
            {
                return false;
            }

            try
            {
                MessageFrame writeMsg = new MessageFrame(M3Address,
                    (byte)reg,
                    1,
                    payload);
                    
                await WaitForStorage();
                MessageFrame received = await _comm.Send(writeMsg);
                HandleRegisterData(received);
                return true;
            }
            catch (Exception exception)
            {
                throw new IOException(exception.Message);
            }
        }

        //check if the device is ready for new write access
        private async Task<bool> CanStartWrite()
        {
            // Allows writes when the Bitarray entry at index PartTwoFirstReg (0x1F) of
            // REG_COMMON_RESET is false. When disconnected, Read returns 0 without bus traffic.
            uint resp = await Read(BusRegisters.REG_COMMON_RESET, 1, 0);

            Bitarray ba = new Bitarray()
            {
                Value = resp
            };

            return ba[PartTwoFirstReg] == false;
        }

        //Wait for the bed to be ready for new write request
        private async Task WaitForStorage()
        {
            // Polls every 10 ms until CanStartWrite is true; a failing read ends the wait with its
            // exception.
            while (await CanStartWrite() == false)
            {
                await Task.Delay(10);
            }
        }


        //Handlers of data
        private void HandleRegisterData(MessageFrame frame)
        {
            // Routes one reply to the UI and is called from both the timer thread and the UI
            // thread. A multi-word reply starting at PartTwoFirstReg is the poll block: a control
            // on register 0x25 reads Payload[6]. Any other reply only updates text blocks and
            // their progress bars.
            byte reg = frame.Register;

            if (reg == PartTwoFirstReg && frame.Payload.Count > 1)
            {
                //Polling data
                uint x = frame.Payload[(int)JoystickControl.RegisterX - PartTwoFirstReg];
                uint mxX = frame.Payload[(int)JoystickControl.RegisterMaxX - PartTwoFirstReg];
                uint mnX = frame.Payload[(int)JoystickControl.RegisterMinX - PartTwoFirstReg];
                uint mdX = frame.Payload[(int)JoystickControl.RegisterMidX - PartTwoFirstReg];

                uint y = frame.Payload[(int)JoystickControl.RegisterY - PartTwoFirstReg];
                uint mxY = frame.Payload[(int)JoystickControl.RegisterMaxY - PartTwoFirstReg];
                uint mnY = frame.Payload[(int)JoystickControl.RegisterMinY - PartTwoFirstReg];
                uint mdY = frame.Payload[(int)JoystickControl.RegisterMidY - PartTwoFirstReg];

                uint z = frame.Payload[(int)JoystickControl.RegisterZ - PartTwoFirstReg];
                uint mxZ = frame.Payload[(int)JoystickControl.RegisterMaxZ - PartTwoFirstReg];
                uint mnZ = frame.Payload[(int)JoystickControl.RegisterMinZ - PartTwoFirstReg];
                uint mdZ = frame.Payload[(int)JoystickControl.RegisterMidZ - PartTwoFirstReg];

                // Every poll feeds the raw axis values to _joyData, which the joystick calibration
                // reads.
                _joyData.HandleData(Axis.X, x);
                _joyData.HandleData(Axis.Y, y);
                _joyData.HandleData(Axis.Z, z);

                uint dirFlag = frame.Payload[(int)JoystickControl.RegisterDirectFlag - PartTwoFirstReg];

                // All three axes share the same direction-flag word.
                JoystickControl.SetAxis(Axis.X, mnX, mxX, mdX, x, dirFlag);
                JoystickControl.SetAxis(Axis.Y, mnY, mxY, mdY, y, dirFlag);
                JoystickControl.SetAxis(Axis.Z, mnZ, mxZ, mdZ, z, dirFlag);

                SemaLock.Value = frame.Payload[(int)SemaLock.Register - PartTwoFirstReg];
                SemaOpmic.Value = frame.Payload[(int)SemaOpmic.Register - PartTwoFirstReg];

                uint xPos = frame.Payload[(int)XSlider.RegisterPos - PartTwoFirstReg];
                uint xMax = frame.Payload[(int)XSlider.RegisterMax - PartTwoFirstReg];

                uint yPos = frame.Payload[(int)YSlider.RegisterPos - PartTwoFirstReg];
                uint yMax = frame.Payload[(int)YSlider.RegisterMax - PartTwoFirstReg];

                uint zPos = frame.Payload[(int)ZSlider.RegisterPos - PartTwoFirstReg];
                uint zMax = frame.Payload[(int)ZSlider.RegisterMax - PartTwoFirstReg];

                XSlider.SetSlider(xPos, xMax);
                YSlider.SetSlider(yPos, yMax);
                ZSlider.SetSlider(zPos, zMax);

                // start postprocess
                int postReg = (int) BusRegisters.REG_M3_STATUS_POST_STEP - PartTwoFirstReg;


                Dispatcher?.Invoke(new Action(() =>
                {
                    // The REG_M3_STATUS_POST_STEP word holds two 16-bit halves. The high half is the
                    // total step count and the low half is the zero-based current step, shown plus
                    // one. For example, 0x000A0003 gives Maximum 10 and Value 4.
                    PostProgress.Maximum = (frame.Payload[postReg] & Constants.MaskPostTotal) >> 16;
                    PostProgress.Value = (frame.Payload[postReg] & Constants.MaskPostState) + 1;
                    PostCountLabel.Content = PostProgress.Value.ToString(CultureInfo.InvariantCulture);
                    PostTotalLabel.Content = PostProgress.Maximum.ToString(CultureInfo.InvariantCulture);

                    // This expects a ProgressBarControl list under key REG_COMMON_POST_STATUS.
                    // Without one, the lookup throws KeyNotFoundException inside Invoke.
                    foreach (ProgressBarControl pg in _progress[(byte) BusRegisters.REG_COMMON_POST_STATUS])
                    {
                        pg.Step = frame.Payload[postReg] & Constants.MaskPostState;
                    }
                }));


                // After the fixed controls, every word is offered to the maps. The chain is
                // else-if, so a register with toggles never reaches numeric values, setters, LEDs
                // or text blocks mapped to the same register.
                for (int i = 0; i < frame.Payload.Count; i++)
                {
                    if (_toggle.ContainsKey((byte) (reg + i)))
                    {
                        ToggleSwControl[] toggles;
                        lock (_toggle) toggles = _toggle[(byte) (reg + i)].ToArray();
                        foreach (ToggleSwControl toggleSw in toggles)
                        {
                            toggleSw.Value = frame.Payload[i];
                        }
                    }

                    else if (_numValues.ContainsKey((byte) (reg + i)))
                    {
                        _numValues[(byte) (reg + i)].Value = frame.Payload[i];
                    }
                    else if (_setter.ContainsKey((byte) (reg + i)))
                    {
                        foreach (NamedNumericalValueSetter setter in _setter[(byte) (reg + i)])
                        {
                            // Frozen setters keep the user's entry; the others are set on the
                            // setter's own UI thread.
                            if (!setter.FreezeValue)
                            {
                                int index = i;
                                setter.Dispatcher?.Invoke(() => setter.Value = frame.Payload[index]);
                            }
                        }
                    }

                    else if (_nameLeds.ContainsKey((byte) (reg + i)))
                    {
                        foreach (NamedLed t in _nameLeds[(byte) (reg + i)])
                        {
                            t.Value = frame.Payload[i];
                        }
                    }

                    else if (_leds.ContainsKey((byte) (reg + i)))
                    {
                        foreach (Led u in _leds[(byte) (reg + i)])
                        {
                            u.Value = frame.Payload[i];
                        }
                    }
                    else if (_blocks.ContainsKey((byte) (reg + i)))
                    {
                        foreach (RegisterTextBlock o in _blocks[(byte) (reg + i)])
                        {
                            o.Value = frame.Payload[i];
                        }
                    }
                }
            }
            else
            {
                // Progress bars get a value only when the same register also has a text block.
                for (int i = 0; i < frame.Payload.Count; i++)
                {
                    if (_blocks.ContainsKey((byte) (reg + i)))
                    {
                        foreach (RegisterTextBlock o in _blocks[(byte) (reg + i)])
                        {
                            o.Value = frame.Payload[i];
                        }

                        if (_progress.ContainsKey((byte) (reg + i)))
                        {
                            foreach (ProgressBarControl p in _progress[(byte) (reg + i)])
                            {
                                p.Value = frame.Payload[i];
                            }
                        }
                    }
                }
            }
        }

        private void HandleTunnelData(MessageFrame frame)
        {
            //Handle nonexisting modules
            if (frame.TxCount == 0 && _modules.ContainsKey(frame.Address))
            {
                _modules[frame.Address].Visibility = Visibility.Collapsed;
            }

            //Handle all Modules
            if (_modules.ContainsKey(frame.Address))
            {
                _modules[frame.Address].Value = frame.Payload;
            }
        }

        //To avoid over- bombing the bus with requests. Deltatime in msec
        private void SetTimer()
        {
            // The timer is made once per connection with AutoReset off, so each Start gives one
            // tick, and TimeoutEvent calls this again when it finishes. A SamplTimeout of 0 turns
            // polling off.
            const int requestTimeout = Constants.SamplTimeout;

            if (requestTimeout == 0 || _disconected)
            {
                return;
            }

            if (_timer == null)
            {
                _timer = new Timer(requestTimeout);
                _timer.AutoReset = false;
                _timer.Elapsed += new ElapsedEventHandler(TimeoutEvent);
            }

            _timer.Start();
        }

        // --------------Tunnel Part--------------------
        private async Task WaitForReady(TimeSpan initWait)
        {
            // Waits initWait, then reads REG_M3_TUNNEL_STATUS back to back until it no longer
            // reads Working.
            BusRegisters statusRegister = BusRegisters.REG_M3_TUNNEL_STATUS;
            TunnelStatus regStatus = TunnelStatus.Working;

            await Task.Delay(initWait);

            while (regStatus == TunnelStatus.Working)
            {
                regStatus = (TunnelStatus) (await Read(statusRegister, 1, 0));
            }
        }

        private async Task<MessageFrame> Tunnel(MessageFrame frame)
        {
            // One tunnelled exchange: wait until the tunnel is idle, write the frame's transmit
            // words to REG_M3_TUNNEL_HEADER with a count of 0, wait InitWait and until idle again,
            // then read RxCount plus one words from the header register and parse them into a
            // reply frame. Every call uses the same header and status registers.
            BusRegisters header = BusRegisters.REG_M3_TUNNEL_HEADER;

            await WaitForReady(TimeSpan.Zero);

            await _comm.Send(new MessageFrame(M3Address,
                (byte)header,
                0,
                frame.GetTxUint()));

            await WaitForReady(Constants.InitWait);

            return MessageFrame.FromUint(
                await ReadList(header, (byte)(frame.RxCount + 1)));
        }
        // -------------------------------------------------------------------------------------------------

        // open about page
        private void mitAbout_onClick(object sender, RoutedEventArgs e)
        {
            AboutWindow about = new AboutWindow();
            about.ShowDialog();
        }

        //Report handling
        private void SaveItem_Click(object sender, RoutedEventArgs e)
        {
            // Builds a report from the texts currently shown, not from fresh bus reads: device
            // data, then one entry for the M3 module and one per ModulControl. The module list
            // goes in as a JSON string, InputParser fills the report.html template, and Pechkin
            // renders the result as an A4 PDF.
            var dic = new Dictionary<string, string>();

            // Add Information about LSC and the sub modules.
            string lscSn = LscSn1Block.TextBlock.Text + LscSn2Block.TextBlock.Text
                                                      + LscSn3Block.TextBlock.Text + LscSn4Block.TextBlock.Text +
                                                      LscSn5Block.TextBlock.Text;

            // Only the Lsc80 ID gives "LSC80"; every other ID, including Ligi and JJ, is reported
            // as "LSC".
            dic.Add("Type", (_moduleId == _lsc80Id) ? "LSC80" : "LSC");
            dic.Add("Serial_Number", lscSn);
            dic.Add("Manufacturing_Date", LscDateBlock.TextBlock.Text);

            List<Dictionary<string, string>> modules = new List<Dictionary<string, string>>();
            Dictionary<string, string> modDic = new Dictionary<string, string>();
            modDic.Add("mName", M3IdBlock.TextBlock.Text);
            modDic.Add("mSoftware_Version", M3SvBlock.TextBlock.Text);
            modDic.Add("mSerial_Number", M3Ser1Block.TextBlock.Text + M3Ser2Block.TextBlock.Text
                                                                    + M3Ser3Block.TextBlock.Text + M3Ser4Block.TextBlock.Text +
                                                                    M3Ser5Block.TextBlock.Text);
            modDic.Add("mManufacturing_Date", M3ManBlock.TextBlock.Text);
            // Formatted as two hex digits, so address 10 gives 0x0A.
            modDic.Add("mBus_Addr", $"0x{M3Address:X2}");
            modules.Add(modDic);

            foreach (ModulControl modControl in this.FindLogicalChildren<ModulControl>())
            {
                var modDictionary = new Dictionary<string, string>();
                modDictionary.Add("mName", modControl.ModulTypeBlock.TextBlock.Text);
                modDictionary.Add("mSoftware_Version", modControl.SvBlock.TextBlock.Text);
                modDictionary.Add("mSerial_Number", modControl.Sn1Block.TextBlock.Text
                                                    + modControl.Sn2Block.TextBlock.Text
                                                    + modControl.Sn3Block.TextBlock.Text + modControl.Sn4Block.TextBlock.Text +
                                                    modControl.Sn5Block.TextBlock.Text);
                modDictionary.Add("mManufacturing_Date", modControl.DateBlock.TextBlock.Text);
                modDictionary.Add("mBus_Addr", $"0x{(uint) modControl.Address:X2}");
                modules.Add(modDictionary);
            }

            dic.Add("Modules", JsonConvert.SerializeObject(modules));

            string path = "report.html";
            InputParser parser = new InputParser(path);
            string output = parser.Parse(dic);

            var sfd = new SaveFileDialog();
            sfd.OverwritePrompt = true;
            sfd.InitialDirectory = Settings.Default.StoragePath;

            // The serial number text becomes the suggested file name.
            sfd.FileName = lscSn;

            sfd.DefaultExt = ".pdf";
            sfd.Filter = "PDF (*.pdf)|*.pdf";
            if (sfd.ShowDialog(this) == true)
            {
                string path2 = sfd.FileName;
                GlobalConfig myGlobalConfig = new GlobalConfig()
                    .SetPaperSize(System.Drawing.Printing.PaperKind.A4);

                SynchronizedPechkin synchronizedInstance = new SynchronizedPechkin(myGlobalConfig);

                ObjectConfig objectConfig = new ObjectConfig();
                objectConfig = objectConfig
                    .SetLoadImages(true)
                    .SetAllowLocalContent(true)
                    .SetPrintBackground(true);

                byte[] bytes = synchronizedInstance.Convert(objectConfig, output);

                // The HTML is saved beside the PDF under the full PDF name plus .html, so ABC.pdf
                // is joined by ABC.pdf.html.
                File.WriteAllText(path2 + ".html", output);
                File.WriteAllBytes(path2, bytes);
            }
        }

        // close window and actual programm
        private void FExit_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        //Handle Access
        private bool SetAccessLevel()
        {
            // Queries the access providers, shows the level and shows or hides controls by
            // comparing their Access or Tag level with it. Returns false after a message when no
            // usable level is found; connect and factory reset both stop on false. Providers are
            // cleared and added again on every call.
            try
            {
                var access = AccessLevel.AccessHighest;

                AccessManager.Providers.Clear();
                AccessManager.Providers.Add(new EnkySLAccessProvider(DevelopKey));
                AccessManager.Providers.Add(new EnkyALAccessProvider(ProductKey, ServiceKey));

                access = AccessManager.GetAccessLevel(new Dictionary<string, AccessLevel>
                {
                    { "Develop", AccessLevel.Developer },
                    { "Produkt", AccessLevel.Factory },
                    { "CmProd", AccessLevel.Factory },
                    { "Service", AccessLevel.Professional }
                }, AccessLevel.AccessLowest, AccessLevel.AccessError);

                // AccessLowest counts as failure as well, so the lowest level never unlocks the
                // window.
                if (access == AccessLevel.AccessError || access == AccessLevel.AccessLowest)
                {
                    throw new InvalidOperationException("Could not get access level. Is the cable plugged in?");
                }

                AccessStatus.Content = access;

                // Setters above the level are collapsed but keep their IsEnabled state; those at
                // or below are enabled.
                foreach (NamedNumericalValueSetter n in this.FindLogicalChildren<NamedNumericalValueSetter>())
                {
                    if (n.Access <= access)
                    {
                        n.IsEnabled = true;
                        n.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        n.Visibility = Visibility.Collapsed;
                    }
                }

                // Only Expanders and StackPanels with a Tag take part; a Tag that is not an
                // AccessLevel throws InvalidCastException, which the catch here does not handle.
                foreach (Expander e in this.FindLogicalChildren<Expander>())
                {
                    if (e.Tag != null && ((AccessLevel) e.Tag) <= access)
                    {
                        e.Visibility = Visibility.Visible;
                    }
                    else if (e.Tag != null && ((AccessLevel) e.Tag) > access)
                    {
                        e.Visibility = Visibility.Collapsed;
                    }
                }

                foreach (StackPanel s in this.FindLogicalChildren<StackPanel>())
                {
                    if (s.Tag != null && ((AccessLevel) s.Tag) <= access)
                    {
                        s.Visibility = Visibility.Visible;
                        s.IsEnabled = true;
                    }
                    else if (s.Tag != null && ((AccessLevel) s.Tag) > access)
                    {
                        s.Visibility = Visibility.Collapsed;
                    }
                }

                foreach (ToggleSwControl t in this.FindLogicalChildren<ToggleSwControl>())
                {
                    if (t.Access <= access)
                    {
                        t.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Toggles above the level are Hidden and keep their space, while the other
                        // control types are Collapsed.
                        t.Visibility = Visibility.Hidden;
                    }
                }

                foreach (NumericalValue n in this.FindLogicalChildren<NumericalValue>())
                {
                    if (n.Access <= access)
                    {
                        n.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        n.Visibility = Visibility.Collapsed;
                    }
                }

                return true;
            }
            catch (InvalidOperationException)
            {
                MessageBox.Show("No cable connected", "Access error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
        }

        private async void SnButton_OnClick(object sender, RoutedEventArgs e)
        {
            // All serial words go out in one frame starting at REG_M3_SYS_SERNO_1.
            string serNum = SnTextBox.Text;
            await WaitForStorage();
            await WriteRegister(BusRegisters.REG_M3_SYS_SERNO_1, GetSerialNum(serNum));
        }

        private async void DateButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Falls back to the calendar's displayed date and to midnight when nothing is
            // selected.
            DateTime date = DatePicker.DisplayDate;
            TimeSpan time = new TimeSpan(0, 0, 0);
            if (TimePicker.SelectedTime.HasValue) time = TimePicker.SelectedTime.Value;
            if (DatePicker.SelectedDate.HasValue) date = DatePicker.SelectedDate.Value;
            await WaitForStorage();
            await WriteRegister(BusRegisters.REG_M3_SYS_MANUF_DATE, GetManDate(date, time));
        }


        //Factory defaults
        private async void FactoryDefButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Access is checked again before the reset words are sent.
            if (!SetAccessLevel())
            {
                MessageBox.Show("Please, connect first", "Access error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            MessageBoxResult factoryDefResult = MessageBox.Show("Are you sure?", "Factory Defaults",
                MessageBoxButton.YesNo);
            if (factoryDefResult == MessageBoxResult.No)
            {
                MessageBox.Show(" The change to default settings is canceled", "Factory Defaults");
                return;
            }

            // The reset request is three fixed four-character words written to REG_COMMON_RESET.
            // The reply content is not checked; any reply counts as success.
            List<uint> payload = new List<uint>() { _factDefMagic1, _factDefMagic2, _factDefMagic3 };

            try
            {
                MessageFrame writeMsg = new MessageFrame(M3Address,
                    (byte) BusRegisters.REG_COMMON_RESET,
                    1,
                    payload);

                await WaitForStorage();
                await _comm.Send(writeMsg);
                
                // Shown for any reply, since the reply content is not inspected.
                await DialogManager.ShowMessageAsync(this, "Information", "Succesfully reseted to default settings");
            }
            catch (Exception exception)
            {
                await DialogManager.ShowMessageAsync(this, "Error", "Error by sending" + exception);
            }
        }

        /// <summary>
        /// Use this method to convert a string to a list of uint
        /// that can be sent via bussystem. Leave empty spaces with zero.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static List<uint> GetSerialNum(string text)
        {
            // Encoding.ASCII turns each non-ASCII character into '?'.
            List<byte> arrayText = Encoding.ASCII.GetBytes(text).ToList();
            List<uint> serializedData = new List<uint>();

            // Pads with zero bytes to whole SizeOfWord-byte words, then packs each group with
            // BitConverter in the machine's byte order; with 4-byte words on a little-endian
            // machine, "AB" becomes bytes 41 42 00 00 and the word 0x00004241.
            while (arrayText.Count % Constants.SizeOfWord != 0)
            {
                arrayText.Add(0);
            }

            for (int i = 0; i < arrayText.Count; i += Constants.SizeOfWord)
            {
                serializedData.Add(BitConverter.ToUInt32(arrayText.Skip(i).Take(Constants.SizeOfWord).ToArray(), 0));
            }

            // Pads with zero words up to NumberOfParts; longer text is not cut and yields more
            // words.
            while (serializedData.Count < Constants.NumberOfParts)
            {
                serializedData.Add(0);
            }

            return serializedData;
        }

        private static List<uint> GetManDate(DateTime date, TimeSpan time)
        {
            List<uint> serializedData = new List<uint>();

            // Packs time and date into one word: seconds from bit 0, minutes from bit 6, hours
            // from bit 12, day from bit 17, month from bit 22, year minus ManYearOffset from bit
            // 26. Seconds 15, minutes 30, hours 14, day 3 and month 5 give 0x0146E78F before the
            // year bits.
            uint manufacturingDate = 0;

            manufacturingDate |= (uint) time.Seconds;
            manufacturingDate |= (uint) time.Minutes << 6;
            manufacturingDate |= (uint) time.Hours << 12;
            manufacturingDate |= (uint) date.Day << 17;
            manufacturingDate |= (uint) date.Month << 22;
            manufacturingDate |= (uint) (date.Year - Constants.ManYearOffset) << 26;
            serializedData.Add(manufacturingDate);

            return serializedData;
        }

        //Workaround for special models
        private void Led_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Acts only for the Ligi ID: StateLed decides whether the calibration expander or the
            // command panel is shown, and Ligi and LigiCom LEDs swap visibility with it. The other
            // LED variants get the same rules as at connect.
            if (_moduleId == _ligiId)
            {
                Dispatcher?.Invoke(new Action(() =>
                {
                    if (CalibExpander == null || StateLed == null || CommandPanel == null) return;

                    CalibExpander.Visibility = (StateLed.IsOn ? Visibility.Hidden : Visibility.Visible);
                    CommandPanel.Visibility = (StateLed.IsOn ? Visibility.Visible : Visibility.Collapsed);

                    foreach (NamedLed led in this.FindLogicalChildren<NamedLed>())
                    {
                        switch (led.LscId)
                        {
                            case LscVariant.Lsc80:
                                led.Visibility = (_moduleId == _lsc80Id || _moduleId == _jjId) ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            case LscVariant.Lsc:
                                led.Visibility = (_moduleId == _lscId) ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            case LscVariant.Ligi:
                                led.Visibility = (StateLed.IsOn) ? Visibility.Collapsed : Visibility.Visible;
                                break;
                            case LscVariant.LigiCom:
                                led.Visibility = (StateLed.IsOn) ? Visibility.Visible : Visibility.Collapsed;
                                break;
                            case LscVariant.Common:
                                led.Visibility = Visibility.Visible;
                                break;
                        }
                    }

                    InverseLigiLed.Visibility = Visibility.Visible;
                }));
            }
        }
    }
}
