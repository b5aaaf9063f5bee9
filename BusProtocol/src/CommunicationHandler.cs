/*
 * Sends framed messages over a serial port and waits for one reply, letting only one caller at a
 * time through a one-slot semaphore. Send writes a frame through SendFrame, which places the
 * frame's bytes between a master or slave start byte and a stop byte and escapes control bytes. It
 * then races ReceiveFrame against a 100 ms delay. ReceiveFrame runs a three-state parser over
 * incoming bytes, undoes escapes and builds a MessageFrame when the stop byte arrives. On a
 * timeout, Send closes the port, reopens it with the name and baud rate saved by the last Connect,
 * and tries again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using BusProtocol.Material;
using BusProtocol.ValueTypes;
using BusProtocol.Util;
using System.IO.Ports;

namespace BusProtocol
{
    public class CommunicationHandler
    {
        /// <summary>
        /// Saved by Connect so Send can reopen the same port after a timeout; these stay empty and
        /// zero until the first Connect.
        /// </summary>
        private string _portName = string.Empty;
        private int _baudRate = 0;
        /// <summary>
        /// True only while Send is reconnecting; in that window a failing read makes ReceiveFrame
        /// return null instead of throwing.
        /// </summary>
        private bool _reconnecting = false;
        /// <summary>
        /// Initial count of one, so only one write-and-reply exchange is on the line at a time and
        /// replies cannot go to the wrong caller.
        /// </summary>
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1);

        /// <summary>
        /// Passed to every received MessageFrame; when true, a frame whose CRC check fails is still
        /// built, with CrcValid false.
        /// </summary>
        public bool IgnoreCrc { get; set; } = true;

        /// <summary>
        /// False after Disconnect, which sets the port to null.
        /// </summary>
        public bool Connected => _port?.IsOpen ?? false;

        /// <summary>
        /// Replaced by Connect and set to null by Disconnect, so code that reads it must allow for
        /// both.
        /// </summary>
        private SerialPort _port = new SerialPort();

        //Frame spec:
        private const int MessageEscape = 0x06;
        /// <summary>
        /// An escaped byte goes out as MessageEscape followed by the byte plus this offset; for
        /// example, data byte 0x03 is sent as 0x06 0x23.
        /// </summary>
        private const int MessageEscapeOffset = 0x20;
        private const int MasterStartByte = 0x02;
        private const int SlaveStartByte = 0x04;
        private const int StopByte = 0x03;
        /// <summary>
        /// Highest byte accepted after an escape; with the 0x20 offset the receiver decodes
        /// 0x20..0x3F back to 0x00..0x1F.
        /// </summary>
        private const int MaxEscapeByte = 0x3F;

        /// <summary>
        /// Size of one read chunk; a frame may span several reads because the parser state carries
        /// over between them.
        /// </summary>
        private const int BufSize = 0x200;

        /// <summary>
        /// Returns the first complete frame received after the write. A timeout leads to a
        /// reconnect and a resend of the same message, with no limit on attempts, and the lock is
        /// held through the reconnect delays.
        /// </summary>
        public async Task<MessageFrame> Send(MessageFrame msg)
        {
            await _lock.WaitAsync();
            try
            {
                while (true)
                {
                    try
                    {
                        //Send message
                        await SendFrame(msg);

                        //Receive response with timeout
                        var res = await ExecuteWithTimeout(
                            ReceiveFrame(),
                            TimeSpan.FromMilliseconds(100)
                        );
                        return res;
                    }
                    catch (TimeoutException)
                    {
                        // Handle timeout by re-establishing the serial connection
                        _reconnecting = true;
                        // Disposing the port makes the pending read of the timed-out ReceiveFrame
                        // fail; because _reconnecting is set, that read returns null instead of
                        // throwing.
                        Disconnect();
                        await Task.Delay(1000); // Wait a bit before reconnecting
                        // The result is ignored; if reopening fails, _port is left closed, and on
                        // the next pass SendFrame throws "Port not open." because _reconnecting
                        // has been cleared by then.
                        Connect(_portName, _baudRate); // Reconnect using the saved port and baud rate
                        await Task.Delay(1000);
                        _reconnecting = false;
                    }
                    catch (Exception ex)
                    {
                        // Rethrows with the original stack trace, which ends the loop; the finally
                        // block still releases the lock.
                        ExceptionDispatchInfo.Capture(ex).Throw();
                    }
                }
            }
            finally
            {
                _lock.Release();
            }
        }

        /// <summary>
        /// On timeout the given task is not cancelled and keeps running. When the task wins, Result
        /// is already complete; if that task faulted, Result throws its error wrapped in an
        /// AggregateException.
        /// </summary>
        public async Task<T> ExecuteWithTimeout<T>(Task<T> task, TimeSpan timeout)
        {
            var del = Task.Delay(timeout);
            var finished = await Task.WhenAny(task, del);
            if (finished == del)
            {
                throw new TimeoutException("Operation timed out.");
            }
            return task.Result;
        }

        /// <summary>
        /// Returns false and changes nothing if a port is already open; otherwise it saves the
        /// settings even if Open then fails, and reports whether Open succeeded.
        /// </summary>
        public bool Connect(string portname, int baudrate)
        {
            if (_port != null && _port.IsOpen)
                return false;
            _portName = portname;  // Save the port name
            _baudRate = baudrate;  // Save the baud rate
            _port = new SerialPort(portname, baudrate);
            try
            {
                _port.Open();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Also works when _port is already null, because the null-conditional calls skip it.
        /// </summary>
        public void Disconnect()
        {
            _port?.Close();
            _port?.Dispose();
            _port = null;
        }

        /// <summary>
        /// Bytes before a start byte are thrown away. Bytes that follow the stop byte in the same
        /// read chunk are dropped when the method returns, because the buffer is local.
        /// </summary>
        private async Task<MessageFrame> ReceiveFrame()
        {
            var rxBuf = new byte[BufSize];
            int rxBytes = 0;
            var state = RxStates.Idle;
            var rxByteList = new List<byte>();
            bool masterFrame = false;
            while (true)
            {
                try
                {
                    // A read of zero bytes just leads to another read.
                    rxBytes = await _port.BaseStream.ReadAsync(rxBuf, 0, rxBuf.Length);
                }
                catch (Exception e)
                {
                    if (_reconnecting)
                        return null;
                    throw new IOException("Receiving failed.", e);
                }

                if (rxBytes > 0)
                {
                    for (int i = 0; i < rxBytes; i++)
                    {
                        var c = rxBuf[i];
                        switch (state)
                        {
                            case RxStates.Idle:
                                if (c == MasterStartByte || c == SlaveStartByte)
                                {
                                    // The start byte records the frame's direction; start and stop
                                    // bytes never enter rxByteList.
                                    masterFrame = (c == MasterStartByte);
                                    state = RxStates.Reading;
                                    rxByteList.Clear();
                                }
                                break;
                            case RxStates.Reading:
                                if (c == StopByte)
                                {
                                    // The list holds only the unescaped bytes between start and
                                    // stop; MessageFrame throws FormatException if the length is
                                    // not a multiple of 4 or the word count does not match.
                                    MessageFrame newFrame = new MessageFrame(rxByteList, masterFrame, IgnoreCrc);
                                    return newFrame;
                                }
                                else if (c == MessageEscape)
                                {
                                    state = RxStates.ReadingEscaped;
                                }
                                else
                                {
                                    if (c == MasterStartByte || c == SlaveStartByte)
                                    {
                                        // A bare start byte inside a frame means framing was lost;
                                        // the whole receive fails rather than resyncing on the new
                                        // frame.
                                        throw new FormatException("Received Start byte within frame");
                                    }
                                    rxByteList.Add(c);
                                }
                                break;
                            case RxStates.ReadingEscaped:
                                // For example, 0x06 0x22 decodes to 0x02, while 0x06 0x10 is
                                // rejected.
                                if (c < MessageEscapeOffset || c > MaxEscapeByte)
                                {
                                    throw new FormatException("Illegal byte to escape received");
                                }
                                rxByteList.Add((byte)(c - MessageEscapeOffset));
                                state = RxStates.Reading;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The wire form is the start byte, then the escaped GetTxBytes output (header, payload and
        /// CRC), then the stop byte; for example, address 0x02 goes out as 0x06 0x22.
        /// </summary>
        private async Task SendFrame(MessageFrame msg)
        {
            if (!_port.IsOpen)
            {
                if (_reconnecting)
                    return;
                else
                    throw new IOException("Port not open.");
            }

            var messageBytes = new List<byte>();

            if (msg.IsMasterFrame)
            {
                messageBytes.Add(MasterStartByte);
            }
            else
            {
                messageBytes.Add(SlaveStartByte);
            }
            foreach (var b in msg.GetTxBytes())
            {
                // Only these four control bytes are escaped, and they land at 0x22..0x26, inside
                // the range the receiver accepts. Other bytes below 0x20 pass through unchanged.
                if (b == MasterStartByte || b == SlaveStartByte || b == MessageEscape || b == StopByte)
                {
                    messageBytes.Add(MessageEscape);
                    messageBytes.Add((byte)(b + MessageEscapeOffset));
                }
                else
                {
                    messageBytes.Add(b);
                }
            }
            messageBytes.Add(StopByte);

            try
            {
                // The whole frame goes out in one write, followed by a flush.
                await _port.BaseStream.WriteAsync(messageBytes.ToArray(), 0, messageBytes.Count);
                await _port.BaseStream.FlushAsync();
            }
            catch (Exception e)
            {
                throw new IOException("Sending failed.", e);
            }

        }
    }
}
