/*
 * Gives callers one Open, ReadMemory and Close API over the EnkySL dongle by forwarding each call
 * to the 64-bit or 32-bit native wrapper, chosen by the process pointer size.
 */
using System;

namespace DalnoNix.AccessManager.EnkySL
{
    class EnkySL
    {
        /// <summary>
        /// IntPtr.Size is 8 only in a 64-bit process and cannot change while it runs, so a handle
        /// always goes back to the wrapper that opened it.
        /// </summary>
        private static readonly bool _is64bit = IntPtr.Size == 8; 

        #region [dll import]
        public static UIntPtr Open(uint developerId, uint productId)
        {
            if(_is64bit)
                return (UIntPtr) EnkySL_64.Open(developerId, productId);

            return (UIntPtr) EnkySL_32.Open(developerId, productId);
        }

        public static byte[] ReadMemory(UIntPtr ulHandle, UInt32 ulLen)
        {
            if(_is64bit)
                return EnkySL_64.ReadMemory(ulHandle, ulLen);

            return EnkySL_32.ReadMemory(ulHandle, ulLen);
        }

        public static void Close(UIntPtr ulHandle)
        {
            if(_is64bit)
                EnkySL_64.Close(ulHandle);
            else
                EnkySL_32.Close(ulHandle);
        }
        #endregion

    }
}
