/*
 * Models one bus message: a four-byte header (Address, Register, TxCount, RxCount) followed by
 * 32-bit payload words. Outgoing master frames come from the public field constructor, and
 * received frames come from the byte-list constructor, which checks length, CRC and word count.
 * FromUint builds a frame from words. GetTxBytes serialises the frame with a trailing CRC, and
 * GetTxUint packs the header into one word in the layout FromUint reads. Payload word bytes follow
 * BitConverter, which uses the machine's byte order.
 */
using BusProtocol.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BusProtocol.Material
{
    public class MessageFrame
    {
        private const int SizeOfWord = 4;
        public byte Address { get; set; }
        public byte Register { get; set; }
        public byte TxCount { get; set; }
        public byte RxCount { get; set; }
        public bool IsMasterFrame { get; set; } = false;
        public bool CrcValid { get; set; } = false;

        public List<uint> Payload { get; private set; } = new List<uint>();

        private MessageFrame()
        {
        }
        /// <summary>
        /// TxCount is derived from the payload length, so a list over 255 words is rejected rather
        /// than cut down by the byte cast. The list reference is stored as given.
        /// </summary>
        public MessageFrame(byte address, byte register, byte rxCount, List<uint> payload)
        {
            if (payload.Count > 255)
            {
                throw new ArgumentException("Payload too larg. Only 255 are alived");
            }
            IsMasterFrame = true;
            CrcValid = true;
            Address = address;
            Register = register;
            TxCount = (byte)payload.Count;
            RxCount = rxCount;
            Payload = payload;

        }

        /// <summary>
        /// Expects a header word, the payload words and a final CRC word, all already unescaped;
        /// for example, 12 bytes give one payload word, so TxCount must be 1.
        /// </summary>
        public MessageFrame(List<byte> data, bool isMaster, bool ignoreCrc = false)
        {
            if (data.Count == 0 || (data.Count % SizeOfWord) != 0)
            {
                throw new FormatException("Data lenght must be divisible by 4");
            }

            // Checked even when ignoreCrc is true, so the caller can still read CrcValid.
            CrcValid = Crc32.Check(data);

            if (ignoreCrc == false && CrcValid == false)
            {
                throw new FormatException("Crc dosn't match");
            }
            IsMasterFrame = isMaster;
            Address = data[0];
            Register = data[1];
            TxCount = data[2];
            RxCount = data[3];
            var parsedPayload = new List<uint>();
            // Skips the header word and leaves out the last word, which holds the CRC.
            var payloadBytes = data.Skip(SizeOfWord).Take(data.Count - (2 * SizeOfWord)).ToList();            
            for (int k = 0; k < payloadBytes.Count; k+= SizeOfWord)
            {
                parsedPayload.Add(BitConverter.ToUInt32(payloadBytes.Skip(k).Take(SizeOfWord).ToArray(), 0));
            }

            if (TxCount != parsedPayload.Count)
            {
                throw new FormatException("Size of Payload dosn't match");
            }
            Payload = parsedPayload;
        }

        /// <summary>
        /// Address is read from the lowest byte; for example, 0x04030201 gives Address 1, Register
        /// 2, TxCount 3 and RxCount 4. TxCount is not checked against the payload length, and
        /// IsMasterFrame and CrcValid stay false.
        /// </summary>
        public static MessageFrame FromUint(List<uint> data)
        {
            if (data.Count < 1)
            {
                throw new FormatException("Data lenght must be divisible by 4");
            }
            var returnFrame = new MessageFrame();
            returnFrame.Address = (byte)(data[0] & 0x000000FF);
            returnFrame.Register = (byte)((data[0] & 0x0000FF00) >> 8);
            returnFrame.TxCount = (byte)((data[0] & 0xFF0000) >> 16);
            returnFrame.RxCount = (byte)((data[0] & 0xFF000000) >> 24);
            returnFrame.Payload = data.Skip(1).ToList();
            return returnFrame;
        }

        public List<byte> GetTxBytes()
        {
            var outBytes = new List<byte>();
            outBytes.Add(Address);
            outBytes.Add(Register);
            outBytes.Add(TxCount);
            outBytes.Add(RxCount);
            outBytes.AddRange(Payload.SelectMany(BitConverter.GetBytes).ToArray());
            // The CRC is computed over the header and payload bytes collected so far and appended
            // as four more bytes.
            outBytes.AddRange(BitConverter.GetBytes(Crc32.Calculate(outBytes, 0u)));
            return outBytes;
        }
        /// <summary>
        /// Unlike GetTxBytes, adds no CRC word.
        /// </summary>
        public List<uint> GetTxUint()
        {
            var outBytes = new List<uint>();
            uint firstVal = 0;
            firstVal |= ((uint)RxCount) << 24;
            firstVal |= ((uint)TxCount) << 16;
            firstVal |= ((uint)Register) << 8;
            firstVal |= ((uint)Address);

            outBytes.Add(firstVal);
            outBytes.AddRange(Payload);
            return outBytes;
        }
    }
}
