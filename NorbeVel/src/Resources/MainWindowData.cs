/*
 * Describes the register bus: the numbered registers of the common and M3 maps, the module ids on
 * the bus, and the status codes read from them. Most members take their number implicitly from the
 * one before, so inserting or removing a member shifts every later register number up to the next
 * explicit value.
 */
using System.Xml.Serialization;

namespace NorbeVel.Resources
{
    public enum TunnelStatus : uint
    {
        Ready   = 0,
        Working = 1,
        Done    = 2,
        Broken  = 3,
        Timeout = 4,
        Error   = 5
    }
    public enum BusRegisters
    {
        /// <summary>
        /// Common registers run from 0x00 to 0x0F, with the last four reserved, so the M3 range
        /// below starts at 16.
        /// </summary>
        REG_COMMON_RESET = 0x00,
        REG_COMMON_MOD_ID,
        REG_COMMON_HW_REV,
        REG_COMMON_SVN_REV,
        REG_COMMON_SVN_MOD,
        REG_COMMON_MANUF_DATE,
        REG_COMMON_SERNO_1,
        REG_COMMON_SERNO_2,
        REG_COMMON_SERNO_3,
        REG_COMMON_SERNO_4,
        REG_COMMON_SERNO_5,
        REG_COMMON_POST_STATUS,
        REG_COMMON__RESERVED_0C,
        REG_COMMON__RESERVED_0D,
        REG_COMMON__RESERVED_0E,
        REG_COMMON__RESERVED_0F,

        /// <summary>
        /// Implicit numbering makes this 16, HEADER 17 and PAYLOAD 18.
        /// </summary>
        REG_M3_TUNNEL_STATUS,
        REG_M3_TUNNEL_HEADER,
        REG_M3_TUNNEL_PAYLOAD,

        /// <summary>
        /// The explicit 31 leaves 19 to 30 unnamed, and the next member is 32.
        /// </summary>
        REG_M3_FACTORY_FUNCS = 31,
        // 32
        REG_M3_JOY_ZERO_X,
        REG_M3_JOY_ZERO_Y,
        REG_M3_JOY_ZERO_Z,

        REG_M3_JOY_ZERORANGE_X,     // 35
        REG_M3_JOY_ZERORANGE_Y,
        REG_M3_JOY_ZERORANGE_Z,

        REG_M3_ZERO_POS_X,
        REG_M3_ZERO_POS_Y,
        REG_M3_ZERO_POS_Z,

        REG_M3_MAX_POS_X,
        REG_M3_MAX_POS_Y,
        REG_M3_MAX_POS_Z,

        REG_M3_MAX_PWM_X,
        REG_M3_MAX_PWM_Y,
        REG_M3_MAX_PWM_Z,

        /// <summary>
        /// Counting from 32, the five groups JOY_ZERO, JOY_ZERORANGE, ZERO_POS, MAX_POS and MAX_PWM
        /// take three registers each, which brings this member to 47, as its comment says.
        /// </summary>
        REG_M3_DIRECTIONFLAGS,          // 47


        REG_M3_JOY_MIN_X,
        REG_M3_JOY_MIN_Y,
        REG_M3_JOY_MIN_Z,

        REG_M3_JOY_MAX_X,
        REG_M3_JOY_MAX_Y,
        REG_M3_JOY_MAX_Z,

        REG_M3_MIN_PWM_Z_DOWN,
        REG_M3_MIN_PWM_Z_UP,

        REG_M3_PWM_ZH_DOWN,
        REG_M3_PWM_ZH_UP,

        REG_M3_IL1_SCALE,			// 58
        REG_M3_IL1_DISTANCE,		// 59

        /// <summary>
        /// The explicit 64 leaves 60 to 63 unnamed after IL1_DISTANCE at 59.
        /// </summary>
        REG_M3_STATUS_APM_POS_X = 64,
        REG_M3_STATUS_APM_POS_Y,
        REG_M3_STATUS_APM_POS_Z,

        REG_M3_STATUS_PWM_X,
        REG_M3_STATUS_PWM_Y,
        REG_M3_STATUS_PWM_Z,

        REG_M3_STATUS_PWM_ZH,		// 70

        REG_M3_STATUS_SWITCHES,
        REG_M3_STATUS_INTERLOCK,
        REG_M3_STATUS_REVERSE,

        REG_M3_STATUS_MISC_1,   //  74
        REG_M3_STATUS_MISC_2,   //  75
        REG_M3_STATUS_MISC_3,   //  76

        REG_M3_STATUS_APM_STATUS_X,     // 77
        REG_M3_STATUS_APM_STATUS_Y,
        REG_M3_STATUS_APM_STATUS_Z,

        REG_M3_MOTOR_SUPPLY,
        REG_M3_BUS_SUPPLY,
        REG_M3_AMI_1_CURRENT,
        REG_M3_AMI_2_CURRENT,
        REG_M3_AMI_3_CURRENT,
        REG_M3_AMI_4_CURRENT,
        REG_M3_RLI_CURRENT,						// 86

        REG_M3_JOY_X,
        REG_M3_JOY_Y,
        REG_M3_JOY_Z,							// 89

        REG_M3_BUTTONS_UM_1,
        REG_M3_BUTTONS_UM_2,

        REG_M3_STATUS_APM_REL_POS_X,
        REG_M3_STATUS_APM_REL_POS_Y,
        REG_M3_STATUS_APM_REL_POS_Z,

        REG_M3_STATUS_SPEED_X,
        REG_M3_STATUS_SPEED_Y,
        REG_M3_STATUS_SPEED_Z,

        REG_M3_STATUS_LOCKING,					// 98 (0x62h)
        REG_M3_STATUS_JOY_ERROR,
        REG_M3_STATUS_POST_STEP,

        REG_M3_STATUS_SUPERVISOR,				// 101 (0x65h)
        /// <summary>
        /// From here the explicit values carry on from 101, so they match what implicit numbering
        /// would give.
        /// </summary>
        REG_M3_BUTTONS_UM_3 = 102,
        REG_M3_STATUS_BROKEN_MSG_COUNT = 103,
        REG_M3_STATUS_TIMER_COUNT = 104,
        REG_M3_BUTTONS_UM_IL = 105,
        REG_M3_INPUT_MODE = 106,

        /// <summary>
        /// Each AUTOPOS block takes four registers, program then X, Y and Z: 128 to 131, 132 to 135
        /// and 136 to 139. Registers 107 to 127 are unnamed.
        /// </summary>
        REG_M3_AUTOPOS1_PROGRAM = 128,
        REG_M3_AUTOPOS1_X,
        REG_M3_AUTOPOS1_Y,
        REG_M3_AUTOPOS1_Z,

        REG_M3_AUTOPOS2_PROGRAM,
        REG_M3_AUTOPOS2_X,
        REG_M3_AUTOPOS2_Y,
        REG_M3_AUTOPOS2_Z,

        REG_M3_AUTOPOS3_PROGRAM,
        REG_M3_AUTOPOS3_X,
        REG_M3_AUTOPOS3_Y,
        REG_M3_AUTOPOS3_Z,

        REG_M3_LOCKING_LOCK_TIME,
        REG_M3_LOCKING_UNLOCK_TIME,

        REG_M3_LOCKING_POST_DELAY,
        REG_M3_LOCKING_REVERSE_DELAY,
        REG_M3_LOCKING_REQUEST_DELAY,


        /// <summary>
        /// Counting on from LOCKING_REQUEST_DELAY at 144, this member is 145 and the five serial
        /// registers are 146 to 150, which lines up with the explicit 151 below.
        /// </summary>
        REG_M3_SYS_MANUF_DATE,
        REG_M3_SYS_SERNO_1,
        REG_M3_SYS_SERNO_2,
        REG_M3_SYS_SERNO_3,
        REG_M3_SYS_SERNO_4,
        REG_M3_SYS_SERNO_5,

        REG_M3_AMD_SCALE_X_POS = 151,
	    REG_M3_AMD_SCALE_X_NEG,
	    REG_M3_AMD_SCALE_Y_POS,
	    REG_M3_AMD_SCALE_Y_NEG,
	    REG_M3_AMD_SCALE_Z_POS,
        REG_M3_AMD_SCALE_Z_NEG,
        REG_M3_AMD_SCALE_ZH_POS,
        REG_M3_AMD_SCALE_ZH_NEG,

        /// <summary>
        /// These take 159 to 162, the highest register number here, which still fits the byte range
        /// of RegisterValueBox.Register.
        /// </summary>
        REG_M3_STATUS_SCALED_PWM_X,
        REG_M3_STATUS_SCALED_PWM_Y,
        REG_M3_STATUS_SCALED_PWM_Z,
        REG_M3_STATUS_SCALED_PWM_ZH,
    }

    /// <summary>
    /// Module ids are explicit and not in numeric order, so a value cannot be worked out from its
    /// position.
    /// </summary>
    public enum BusModules : uint
    {
        M3             = 175,
        Apm200X        = 17,
        Apm200Z        = 18,
        Apm300Y        = 21,
        Um1            = 33,
        Um2            = 34,
        Um3            = 35,
        Um4            = 36,
    }

    /// <summary>
    /// Numbered from 0, so Count equals the number of real states, 13 here. The same holds for
    /// ResetStates (6), SupervisorStates (16) and InterlockStates (2).
    /// </summary>
    public enum PostStates
    {
        WdFailed = 0,
        FlashFailed,
        SupplyFailed,
        BusFailed,
        InterlockFailed,
        MotorInterfaceFailed,
        RliFailed,
        OpmicFailed,
        AxisFailed,
        UnexpectedReset,
        CpldFailed,
        StorageFailed,
        JoyZeroFailed,

        Count
    }
    public enum ResetStates
    {
        PowerUp = 0,
        Backup,
        InternalWatchdog,
        Software,
        ExternalReset,
        Unknown,

        Count
    }
    public enum SupervisorStates
    {
        Ok=0,
        BadState,
        ZMoved,
        PostFailed,
        ApmXTimeout,
        ApmYTimeout,
        ApmZTimeout,
        Um1Timeout,
        Um2Timeout,
        Um3Timeout,
        XStalled,
        YStalled,
        ZStalled,
        JoyHwError,
        RotStalled,
        IllHwError,

        Count
    }
    public enum InterlockStates
    {
        Interlock1,
        Interlock23,

        Count
    }
}
