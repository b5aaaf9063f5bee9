namespace NorbeVel.Resources
{
	using System;
	
	/// <summary>
	/// Some general definitions
	/// </summary>
	public class Constants
	{
		#region JoystickParameter
		/// <summary>
		/// Bit mask for joystick calibration
		/// </summary>
		public const uint MaskJoyCalib = 0x0001;
		
		/// <summary>
		/// Bit mask for ignore APM
		/// </summary>
		public const uint MaskIgnoreApm = 0x0002;
		
		/// <summary>
		/// Bit mask for joystick X axis inverse
		/// </summary>
		public const uint MaskInvertJoyX = 0x0001;
		
		/// <summary>
		/// Bit mask for joystick Y axis inverse
		/// </summary>
		public const uint MaskInvertJoyY = 0x0002;

		/// <summary>
		/// Bit mask for joystick Z axis inverse
		/// </summary>
		public const uint MaskInvertJoyZ = 0x0004;

		/// <summary>
		/// Bit mask for joystick XY axis swap
		/// </summary>
		public const uint MaskSwapJoyXy	= 0x0008;
		
		/// <summary>
		/// Bit mask for APM X axis inverse
		/// </summary>
		public const uint MaskInvertApmX = 0x0010;
		
		/// <summary>
		/// Bit mask for APM Y axis inverse
		/// </summary>
		public const uint MaskInvertApmY = 0x0020;
		
		/// <summary>
		/// Bit mask for APM Z axis inverse
		/// </summary>
		public const uint MaskInvertApmZ = 0x0040;
		
		/// <summary>
		/// Bit mask for motor X axis inverse
		/// </summary>
		public const uint MaskInvertMotorX = 0x0080;
		
		/// <summary>
		/// Bit mask for motor Y axis inverse
		/// </summary>
		public const uint MaskInvertMotorY = 0x0100;
		
		/// <summary>
		/// Bit mask for motor Z axis inverse
		/// </summary>
		public const uint MaskInvertMotorZ = 0x0200;
		
		/// <summary>
		/// Bit mask for motor Zk axis inverse
		/// </summary>
		public const uint MaskInvertMotorZk	= 0x0400;

		#endregion JoystickParameter


		#region POST

		/// <summary>
		/// Mask for Flash code failed
		/// </summary>
		public const uint MaskPostFlashFailed = 0x0002;

		/// <summary>
		/// Mask for Interlock failed
		/// </summary>
		public const uint MaskPostInterlockFailed = 0x0010;
		
		/// <summary>
		/// Mask for Joystick zero point failed
		/// </summary>
		public const uint MaskPostJoyZeroFailed = 0x1000;
		
		/// <summary>
		/// Mask for Motor interface failed
		/// </summary>
		public const uint MaskPostMotorInterfaceFailed = 0x0020;
		
		/// <summary>
		/// Mask for Expert Modules failed
		/// </summary>
		public const uint MaskPostOpmicFailed = 0x0080;
		
		/// <summary>
		/// Mask for Reed switch failed
		/// </summary>
		public const uint MaskPostRliFailed	= 0x0040;
		
		/// <summary>
		/// Mask for Storage failed
		/// </summary>
		public const uint MaskPostStorageFailed	= 0x0800;
		
		/// <summary>
		/// Mask for Supply unit failed
		/// </summary>
		public const uint MaskPostSupplyFailed = 0x0004;
		
		/// <summary>
		/// Mask for An unexpected reset occurred (warning)
		/// </summary>
		public const uint MaskPostUnexpectedReset = 0x0200;
		
		/// <summary>
		/// Mask for Watchdog test failed
		/// </summary>
		public const uint MaskPostWdFailed = 0x0001;

		/// <summary>
		/// Mask for summary of all POST components
		/// </summary>
		public const uint MaskPostTotal = 0xFFFF0000;

		/// <summary>
		/// Mask for status of single POST component
		/// </summary>
		public const uint MaskPostState = 0x0000FFFF;

		/// <summary>
		/// Number of evaluated states
		/// </summary>
		public const uint NumberPostStates = 14;

		#endregion POST

		/// <summary>
		/// Bit mask POST State IL Self Test
		/// </summary>
		public const uint MaskIlSelfTest = 0x80000000;



		/// <summary>
		/// Sampling timer interval
		/// </summary>
		public const int SamplTimeout = 200;

		/// <summary>
		/// Joystick zero position, default value
		/// </summary>
		public const uint JoyZeroDefault = 2048;

		/// <summary>
		/// Joystick max position, default value
		/// </summary>
		public const uint JoyMaxDefault = 3685;

		/// <summary>
		/// Joystick min position, default value
		/// </summary>
		public const uint JoyMinDefault = 400;

		/// <summary>
		/// Joystick zero range, allowed variation from zero position
		/// </summary>
		public const uint JoyZeroRange = 100;

		/// <summary>
		/// Joystick max range, allowed variation from max position
		/// </summary>
		public const uint JoyMaxRange = 200;

		/// <summary>
		/// Joystick min range, allowed variation from min position
		/// </summary>
		public const uint JoyMinRange = 100;

		/// <summary>
		/// Joystick offset to min/max
		/// </summary>
		public const uint JoyOffset = 50;

		/// <summary>
		/// Manufacturing year offset
		/// </summary>
		public const uint ManYearOffset = 2000;

		/// <summary>
		/// Size of an I2ß word
		/// </summary>
		public const int SizeOfWord = 4;
		
		/// <summary>
		/// Plausibility check, number of parts must be 5
		/// </summary>
		public const int NumberOfParts = 5;

		/// <summary>
		/// Answer timeout: time span to wait for an answer
		/// </summary>
		public static readonly TimeSpan AnswerTimeout = TimeSpan.FromMilliseconds(100);

		/// <summary>
		/// Init wait: time span to wait before sending after reset a new transfer
		/// </summary>
		public static readonly TimeSpan InitWait = TimeSpan.FromMilliseconds(5);
	}
}
