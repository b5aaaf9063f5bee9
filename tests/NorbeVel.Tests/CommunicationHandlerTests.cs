/*
 * Runs CommunicationHandler against Bed.Controller over a pseudo-terminal pair that socat creates,
 * so framing, escaping and CRC are exercised end to end. BedLink is the class fixture, built once
 * for the test class: it starts socat, reads the two pty names from its stderr, serves one
 * controller on the first and leaves the second as ProgramPort. Each test connects its own handler
 * to ProgramPort and disconnects it when done. The controller's registers are shared by all tests
 * of the class.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BusProtocol;
using BusProtocol.Material;
using Xunit;

namespace NorbeVel.Tests
{
    /// <summary>
    /// A socat pty pair with the bed's stand-in on one end; the tests take the other.
    /// </summary>
    public class BedLink : IDisposable
    {
        private readonly Process _socat;
        private readonly SerialPort _bedPort;

        public string ProgramPort { get; }

        public BedLink()
        {
            // "-d -d" makes socat log each pty name on stderr; raw,echo=0 passes bytes unchanged
            // and does not echo them back.
            _socat = Process.Start(new ProcessStartInfo("socat", "-d -d pty,raw,echo=0 pty,raw,echo=0")
            {
                RedirectStandardError = true,
            });
            var ptys = new List<string>();
            string line;
            // Reading stops at the transfer-loop line or at the end of stderr; in either case the
            // count check below demands both names.
            while ((line = _socat.StandardError.ReadLine()) != null && !line.Contains("starting data transfer loop"))
            {
                var match = Regex.Match(line, @"PTY is (\S+)");
                if (match.Success)
                {
                    ptys.Add(match.Groups[1].Value);
                }
            }
            Assert.Equal(2, ptys.Count);

            _bedPort = new SerialPort(ptys[0], 115200);
            _bedPort.Open();
            // The controller serves on a pool thread for the fixture's lifetime, answering from
            // one register set.
            Task.Run(() => new Bed.Controller().Serve(_bedPort.BaseStream));
            ProgramPort = ptys[1];

            // The process's first exchange pays for JIT and can pass the handler's 100 ms reply
            // timeout, whose resend leaves a second reply behind: one exchange is made here, and
            // what is left on the link is read away before the tests.
            var warmUp = new CommunicationHandler();
            warmUp.Connect(ProgramPort, 115200);
            warmUp.Send(new MessageFrame(0xAF, 0, 1, new List<uint>())).Wait();
            warmUp.Disconnect();
            // Reading goes on until 500 ms pass with no byte; the TimeoutException that then
            // follows is the loop's only exit.
            using (var drain = new SerialPort(ProgramPort, 115200) { ReadTimeout = 500 })
            {
                drain.Open();
                try
                {
                    while (true)
                    {
                        drain.ReadByte();
                    }
                }
                catch (TimeoutException)
                {
                }
            }
        }

        public void Dispose()
        {
            _bedPort.Close();
            _socat.Kill();
        }
    }

    public class CommunicationHandlerTests : IClassFixture<BedLink>
    {
        private readonly BedLink _link;

        public CommunicationHandlerTests(BedLink link)
        {
            _link = link;
        }

        [Fact]
        public void ConnectRefusesAMissingPortAndASecondOpen()
        {
            var handler = new CommunicationHandler();
            Assert.False(handler.Connect("/dev/no-such-port", 115200));

            Assert.True(handler.Connect(_link.ProgramPort, 115200));
            // A second Connect on a handler that is already open returns false and leaves it
            // connected.
            Assert.False(handler.Connect(_link.ProgramPort, 115200));
            Assert.True(handler.Connected);
            handler.Disconnect();
        }

        [Fact]
        public async Task WhatIsWrittenIsReadBackWithControlBytesEscaped()
        {
            var handler = new CommunicationHandler();
            Assert.True(handler.Connect(_link.ProgramPort, 115200));
            try
            {
                // Reads 132 words from register 31 on; the reply's TxCount is its payload count.
                var block = await handler.Send(new MessageFrame(0xAF, 31, 132, new List<uint>()));
                Assert.Equal(132, block.Payload.Count);
                Assert.Equal(132, block.TxCount);

                // The bytes of these words are 0x02, 0x03, 0x04 and 0x06, the start, stop,
                // slave-start and escape bytes, so every byte is escaped in both directions.
                var words = new List<uint> { 0x06040302, 0x02030406 };
                // RxCount 0 makes this frame a pure write; the next frame reads the same two
                // registers back.
                await handler.Send(new MessageFrame(0xAF, 0x03, 0, words));
                var read = await handler.Send(new MessageFrame(0xAF, 0x03, 2, new List<uint>()));

                Assert.Equal(words, read.Payload);
                Assert.True(read.CrcValid);
                Assert.False(read.IsMasterFrame);
                Assert.Equal(new byte[] { 0xAF, 0x03 }, new[] { read.Address, read.Register });
            }
            finally
            {
                handler.Disconnect();
            }
        }

        [Fact]
        public async Task SendWithoutConnectThrowsIOException()
        {
            var handler = new CommunicationHandler();
            // With no port open, the Send task faults with IOException.
            await Assert.ThrowsAsync<IOException>(() => handler.Send(new MessageFrame(0xAF, 0, 1, new List<uint>())));
        }
    }
}
