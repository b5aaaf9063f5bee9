/*
 * Reads an identifier string from an EnkySL dongle: opens the device for the configured developer
 * and product ids, reads eight bytes of its memory, closes it, and decodes the bytes before the
 * first zero as UTF-8. Any exception on the way is logged as a warning and turns into a null
 * result.
 */
using System;
using System.Text;
using NLog;

namespace DalnoNix.AccessManager.EnkySL {
    public class EnkySLAccessProvider : IAccessProvider {
        public string Name { get; } = "EnkySL"; 
        public uint DeveloperID { get; set; } = 0;
        public uint ProductID { get; set; } = 0;

        private static ILogger _log = LogManager.GetCurrentClassLogger();

        public EnkySLAccessProvider(uint developerId, uint productId)
        {
            DeveloperID = developerId;
            ProductID = productId;
        }

        /// <summary>
        /// The high 32 bits of key are the developer id, the low 32 bits the product id.
        /// </summary>
        public EnkySLAccessProvider(ulong key) : this((uint)(key >> 32), (uint)key)
        {
        }

        public string GetAccessIdentifier() {
            try
            {
                UIntPtr ulHandle = EnkySL.Open(DeveloperID, ProductID);
                // The wrappers read from address 0, so these are the dongle's first eight bytes.
                Byte[] pucVal = EnkySL.ReadMemory(ulHandle, 8);
                EnkySL.Close(ulHandle);

                // find 0 termination
                int len;
                // Bytes 0x41 0x42 0x00 ... give len 2 and the string "AB"; with no zero byte all 8
                // bytes are decoded.
                for (len = 0; len < pucVal.Length && pucVal[len] != 0; len++) {}
                string hwId = Encoding.UTF8.GetString(pucVal, 0, len);
                return hwId; 
            }
            catch (Exception e) 
            {
               _log.Warn(e, "Error while trying to read EnkySL dongle");
               return null;
            }
        }
    }
} 
