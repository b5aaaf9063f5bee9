// Stand-in for the bed's M3 controller, a device that can't be had here. It keeps 256 register
// words, all 0 at start, and answers each master frame on the serial port named on its command
// line (115200 baud): a frame's payload is written to the registers from Register on, and the
// reply carries the RxCount register words from Register on. It acts on three kinds of write:
// - a joystick or APM start or stop word written to register 31 (factory functions) sets or clears
//   bit 0 or bit 1 there instead of being stored;
// - the three factory-default words written from register 0 on put every register back to 0;
// - a frame written to register 17 (tunnel header) is answered as a direct frame, so every module
//   answers from this one set of registers, and the reply's words are left from register 17 on;
//   register 16 (tunnel status) stays Ready (0).
// The joystick and the axes are not simulated: their registers read 0 until written.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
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
        private const int TunnelHeader = 17;
        private const int FactoryFuncs = 31;

        private static readonly uint[] FactoryDefaults = { Word("fAct"), Word("oRyR"), Word("eSet") };

        private static readonly Dictionary<uint, Func<uint, uint>> FactoryCommands = new Dictionary<uint, Func<uint, uint>>
        {
            { Word("JoyC"), status => status | 1u },
            { Word("0jOY"), status => status & ~1u },
            { Word("ApmX"), status => status | 2u },
            { Word("0aPM"), status => status & ~2u },
        };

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

            var bytes = new List<byte> { SlaveStartByte };
            foreach (var b in Reply(request).GetTxBytes())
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

        private MessageFrame Reply(MessageFrame request)
        {
            if (request.Register == 0 && request.Payload.SequenceEqual(FactoryDefaults))
            {
                Array.Clear(_registers, 0, _registers.Length);
            }
            else if (request.Register == TunnelHeader && request.TxCount > 0)
            {
                Store(TunnelHeader, Reply(MessageFrame.FromUint(request.Payload)).GetTxUint());
            }
            else
            {
                Store(request.Register, request.Payload);
            }
            var payload = Enumerable.Range(request.Register, request.RxCount)
                .Select(r => _registers[r % _registers.Length]).ToList();
            return new MessageFrame(request.Address, request.Register, 0, payload) { IsMasterFrame = false };
        }

        private void Store(int register, List<uint> words)
        {
            for (int i = 0; i < words.Count; i++)
            {
                int r = (register + i) % _registers.Length;
                _registers[r] = r == FactoryFuncs && FactoryCommands.TryGetValue(words[i], out var command)
                    ? command(_registers[r])
                    : words[i];
            }
        }

        private static uint Word(string fourcc)
        {
            return BitConverter.ToUInt32(Encoding.ASCII.GetBytes(fourcc), 0);
        }
    }
}
