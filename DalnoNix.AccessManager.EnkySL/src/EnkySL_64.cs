using System;
using System.Runtime.InteropServices;

namespace DalnoNix.AccessManager.EnkySL
{
    class EnkySL_64
    {

        #region [Definitions]
        //  Error codes
        public static UInt32 SL_SUCCESS                = 0x80000000;    // operation success, not a error code
        public static UInt32 SL_INVALID_PARAMETER      = 0x80000001;    // Invalid parameter
        public static UInt32 SL_NO_KEY                 = 0x80000002;    // Could not find specified device
        public static UInt32 SL_OPEN_FAILED            = 0x80000003;    // Open device failed
        public static UInt32 SL_KEY_BUSY               = 0x80000004;    // The key is closed, or opened by other progress
        public static UInt32 SL_INVALID_HANDLE         = 0x80000005;    // Invalid device handle
        public static UInt32 SL_INSUFFICIENT_BUFFER    = 0x80000006;    // Insufficient buffer for st
        public static UInt32 SL_ACCESS_DENIED          = 0x80000007;    // Access denied
        public static UInt32 SL_OUT_OF_RANGE           = 0x80000008;    // Memory accessed is out of range
        public static UInt32 SL_WRONG_PWD              = 0x80000009;    // Wrong password
        public static UInt32 SL_INVALID_LICENSE        = 0x8000000A;    // Invlaid license
        public static UInt32 SL_LICENSE_NOT_ACTIVE     = 0x8000000B;    // The function not been activate
        public static UInt32 SL_BAD_UPDATE_PKG         = 0x8000000C;    // Win32 Code, GetLastError Code
        public static UInt32 SL_COMM_ERROR             = 0x8000000D;    // internal error
        public static UInt32 SL_EEPROM_ERROR           = 0x8000000E;    // internal error
        public static UInt32 SL_LICENSE_EXPIRED        = 0x8000000F;    // the key has aready expired
        public static UInt32 SL_TIME_ERROR             = 0x80000010;    // check real time clock error
        public static UInt32 SL_NOT_SET_PID            = 0x80000011;    // New key not set PID
        public static UInt32 SL_EXCHAGE_KEY_FAILED     = 0x80000012;    // Exchange key between DLL and device failed
        public static UInt32 SL_PWD_LOCKED             = 0x80000013;    // password locked
        public static UInt32 SL_PID_SET_COUNT_OVERFLOW = 0x80000014;    // product id set count overflow       
        public static UInt32 SL_CLK_NOT_SUPPORT        = 0x80000015;    // read clock not support        
        public static UInt32 SL_MEMORY_ERROR           = 0x80000016;    // check read/write memory error
        public static UInt32 SL_SYNC_ERROR             = 0x80000017;    // sync error
        public static UInt32 SL_VERIFY_DEVICE_FAILED   = 0x80000018;    // verify device faield
        public static UInt32 SL_ALG_NOT_SUPPORTED      = 0x80000019;    // algorithm not supported
        public static UInt32 SL_INVALID_SEED_SIZE      = 0x8000001A;    // invalid seed size
        public static UInt32 SL_NOT_OPENED             = 0x8000001B;    // device not open       
        public static UInt32 SL_DATA_INVALID           = 0x8000001C;    // invalid data
        public static UInt32 SL_UNKNOWN_ERROR          = 0x800000FF;    // unknown error

        //  Key Memory Attribute    
        public static UInt32 SL_MEM_BLOCK_NUM          = 2;
        /// <summary>
        /// These are bit flags that can be combined per memory block.
        /// </summary>
        public static UInt32 MEM_ADMIN_READ            = 0x8000;
        public static UInt32 MEM_ADMIN_WRITE           = 0x4000;
        public static UInt32 MEM_USER_READ             = 0x2000;
        public static UInt32 MEM_USER_WRITE            = 0x1000;
        public static UInt32 MEM_ANONYMOUS_READ        = 0x800;
        public static UInt32 MEM_ANYOYMOUS_WRITE       = 0x400;

        //  Key type
        public static UInt32 SL_DEVICE_TYPE_NORMAL     = 0;
        public static UInt32 SL_DEVICE_TYPE_MASTER     = 0x1;
        public static UInt32 SL_DEVICE_TYPE_CLOCK      = 0x2;
        public static UInt32 SL_DEVICE_TYPE_NETWORK    = 0x4;


        // Supported algorithm
        public static UInt32 SL_ALG_AES_128            = 0x1;
        public static UInt32 SL_ALG_AES_256            = 0x4;
        public static UInt32 SL_ALG_RSA_1024           = 0x100;
        public static UInt32 SL_ALG_RSA_2048           = 0x200;
        public static UInt32 SL_ALG_MD5                = 0x10000;
        public static UInt32 SL_ALG_SHA1               = 0x20000;
        
        //  flag for SLOpen
        public static UInt32 FLAG_OPEN_SHARE           = 0x00000040; // open key in share mode
        public static UInt32 FLAG_OPEN_EXCLUSIVE       = 0x00000000; // open key in exclusive mode
        public static UInt32 FLAG_OPEN_FORCE           = 0x00000080; // open key in exclusive mode

        // Data structure for SLEnumm
        public struct SLDevice
        {
            public UInt32  type;
            public UInt32  developerId;
            public UInt32  productId;
            public UInt32  serialHi;
            public UInt32  serialLo;		
        }
        
        // Struct for memory blocks
        public struct SLMemAttr
        {
            UInt16  size;
            UInt16  attribute;
        }

        /// <summary>
        /// The layout must match the native struct field for field. attrs holds two entries,
        /// matching SL_MEM_BLOCK_NUM.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
        public struct SLDeviceInfo
        {
            public UInt32 version;
            public UInt32  type;
            public UInt32  developerId;
            public UInt32  productId;
            public UInt32  serialHi;
            public UInt32  serialLo;		
            public UInt32  algs;
            public UInt32  maxLicenseNum;
            public UInt32  maxNetworkUserNum;
            public UInt32  memBlockNum;	
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=2)]		
            public SLMemAttr[] attrs;
        }
        #endregion

        [DllImport("enkysl64.dll", EntryPoint="SLEnum")]
        static extern UInt32 SLEnum(uint ulDeveloperId, uint ulProductId, [Out,MarshalAs(UnmanagedType.LPArray)]
                        SLDevice[] slDevice, ref uint pulSize, byte ucFlag);

        /// <summary>
        /// Unlike the 32-bit library, the native handle is 64 bits here, so it is held in UInt64.
        /// </summary>
        [DllImport("enkysl64.dll", EntryPoint="SLOpen")]
        static extern UInt32 SLOpen(ref UInt64 pulSLHandle, uint uldeveloperId, uint ulProductId, uint ulSerialHi, uint ulSerialLo,
                                    byte ucMode, byte ucFlag);

        [DllImport("enkysl64.dll", EntryPoint="SLGetDeviceInfo")]
        static extern UInt32 SLGetDeviceInfo(UIntPtr ulSLHandle, [Out,MarshalAs(UnmanagedType.LPArray)]
                                            SLDeviceInfo[] slDeviceInfo);

        [DllImport("enkysl64.dll", EntryPoint="SLClose")]
        static extern UInt32 SLClose(UInt64 ulSLHandle);

        [DllImport("enkysl64.dll", EntryPoint="SLReadMemory")]
        static extern UInt32 SLReadMemory(UInt64 ulSLHandle, uint ulAddress, Byte[] pucVal, uint ulLen);


        /// <summary>
        /// Finds the first key with the given developer id and opens it in share mode. It throws
        /// InvalidOperationException if enumeration or opening fails, or if that key's product id
        /// differs from productId.
        /// </summary>
        public static UIntPtr Open(uint developerId, uint productId)
        {
            UInt64 ulSLHandle = 0;
            UInt32 ret = 0;
            Byte mode = 0;
            uint developerIdToFind = developerId;
            uint productIdToFind = productId;
            uint productFilter = 0;
            UInt32 ulSize = 0;
            uint serialHi = 0;
            uint serialLo = 0;

            // Only one slot is given, so only the first key found is ever used.
            SLDevice[] pSLDevice = new SLDevice[1];
            SLDeviceInfo[] pSLDevInfo = new SLDeviceInfo[1];

            // ### enumeration for learning
            ret = SLEnum(developerIdToFind, productFilter, pSLDevice, ref ulSize, mode);
            // call again to make sure it has a good value
            ret = SLEnum(developerIdToFind, productFilter, pSLDevice, ref ulSize, mode);
            // Only the second call's status counts.
            if (SL_SUCCESS != ret)
                throw new System.InvalidOperationException("Enumeration dongle failed");

            // ## learn device
            ret = SLOpen(ref ulSLHandle, pSLDevice[0].developerId, pSLDevice[0].productId, 
                    pSLDevice[0].serialHi, pSLDevice[0].serialLo, (byte)FLAG_OPEN_SHARE, mode);
            // A key from the same developer but another product is rejected even when it opened
            // successfully.
            if (SL_SUCCESS != ret || pSLDevice[0].productId != productIdToFind)
                throw new System.InvalidOperationException("Open dongle failed");

            // UIntPtr is 64 bits in a 64-bit process, so the full handle value survives this cast
            // and the UInt64 casts in ReadMemory and Close.
            return (UIntPtr) ulSLHandle;
        }

        /// <summary>
        /// Reads ulLen bytes from key address 0 into a new buffer. It throws on any status other
        /// than SL_SUCCESS.
        /// </summary>
        public static Byte[] ReadMemory(UIntPtr ulHandle, UInt32 ulLen)
        {
            UInt32 retCode = 0;
            UInt32 ulAddress = 0;

            Byte[] readValue = new Byte[ulLen];
            retCode = SLReadMemory((UInt64) ulHandle, ulAddress, readValue, ulLen);
            if (SL_SUCCESS != retCode)
                throw new System.InvalidOperationException("Read dongle memory failed");
            
            return readValue;
        }
        
        /// <summary>
        /// Releases a handle from Open. A non-success status throws.
        /// </summary>
        public static void Close(UIntPtr ulHandle)
        {
            UInt32 retCode = SLClose((UInt64) ulHandle);
            if (SL_SUCCESS != retCode)
                throw new System.InvalidOperationException("Close dongle failed");
        }    
    }
}
