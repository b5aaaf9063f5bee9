// Stand-in for the bed's M3 controller, a device that can't be had here. It keeps 256 register
// words, all 0 at start, and answers each master frame on the serial port named on its command
// line (115200 baud): a frame's payload is written to the registers from Register on, and the
// reply carries the RxCount register words from Register on.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using BusProtocol.Material;

namespace Bed
{
    public class Controller
    {
        private const byte MasterStartByte = 0x02;
        private const byte StopByte = 0x03;
        private const byte SlaveStartByte = 0x04;
        private const byte MessageEscape = 0x06;
        private const byte MessageEscapeOffset = 0x20;

        private readonly uint[] _registers = new uint[256];

        public static void Main(string[] args)
        {
            using (var port = new SerialPort(args[0], 115200))
            {
                port.Open();
                new Controller().Serve(port.BaseStream);
            }
        }

        /// <summary>
        /// Answers frames until the stream ends; a frame that does not parse gets no reply.
        /// </summary>
        public void Serve(Stream stream)
        {
            var frame = new List<byte>();
            bool inFrame = false;
            bool escaped = false;
            var buffer = new byte[512];
            int count;
            while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                foreach (byte c in buffer.Take(count))
                {
                    if (c == MasterStartByte)
                    {
                        frame.Clear();
                        inFrame = true;
                        escaped = false;
                    }
                    else if (!inFrame)
                    {
                        continue;
                    }
                    else if (c == StopByte)
                    {
                        inFrame = false;
                        var reply = Answer(frame);
                        if (reply != null)
                        {
                            stream.Write(reply, 0, reply.Length);
                            stream.Flush();
                        }
                    }
                    else if (c == MessageEscape)
                    {
                        escaped = true;
                    }
                    else
                    {
                        frame.Add((byte)(escaped ? c - MessageEscapeOffset : c));
                        escaped = false;
                    }
                }
            }
        }

        private byte[] Answer(List<byte> data)
        {
            MessageFrame request;
            try
            {
                request = new MessageFrame(data, true, ignoreCrc: false);
            }
            catch (FormatException)
            {
                return null;
            }

            for (int i = 0; i < request.TxCount; i++)
            {
                _registers[(request.Register + i) % _registers.Length] = request.Payload[i];
            }
            var payload = Enumerable.Range(request.Register, request.RxCount)
                .Select(r => _registers[r % _registers.Length]).ToList();
            var reply = new MessageFrame(request.Address, request.Register, 0, payload) { IsMasterFrame = false };

            var bytes = new List<byte> { SlaveStartByte };
            foreach (var b in reply.GetTxBytes())
            {
                if (b == MasterStartByte || b == StopByte || b == SlaveStartByte || b == MessageEscape)
                {
                    bytes.Add(MessageEscape);
                    bytes.Add((byte)(b + MessageEscapeOffset));
                }
                else
                {
                    bytes.Add(b);
                }
            }
            bytes.Add(StopByte);
            return bytes.ToArray();
        }
    }
}
