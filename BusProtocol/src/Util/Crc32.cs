using System;
using System.Collections.Generic;
using System.Linq;

namespace BusProtocol.Util
{
    /// <summary>
    /// The common CRC-32 (reflected polynomial 0xEDB88320) over the bytes of a frame.
    /// </summary>
    public static class Crc32
    {
        private const uint Polynomial = 0xEDB88320;
        private const int SizeOfWord = 4;

        /// <summary>
        /// seed is a previous CRC to go on from; 0 starts a new one.
        /// </summary>
        public static uint Calculate(List<byte> data, uint seed)
        {
            uint crc = ~seed;
            foreach (var b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ Polynomial : crc >> 1;
                }
            }
            return ~crc;
        }

        /// <summary>
        /// True when the last word, little-endian as GetTxBytes appends it, is the CRC of the bytes
        /// before it.
        /// </summary>
        public static bool Check(List<byte> data)
        {
            if (data.Count < SizeOfWord)
            {
                return false;
            }
            var body = data.Take(data.Count - SizeOfWord).ToList();
            uint received = BitConverter.ToUInt32(data.Skip(body.Count).ToArray(), 0);
            return received == Calculate(body, 0u);
        }
    }
}
