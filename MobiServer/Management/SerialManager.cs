/*
 * Drives an X10 controller over a serial port with a handshake. A sender writes START_BIT and
 * waits for the background reader to see ACK or NAK, then sends the command. The reader also turns
 * controller reports into X10EventArgs on serialReadHandler. readyState and readyEvent pass the
 * answer from the reader thread to the waiting sender, and sendLock lets only one exchange run at
 * a time. Open must be called before any command can get an answer.
 */
using System;
using System.IO.Ports;
using System.Threading;

using MobiServer.Devices.X10.Data;

namespace MobiServer.Management
{
    /// <summary>
    /// Speaks to the X10 controller on a serial port. A command goes out after the controller
    /// answers START_BIT with ACK; the controller's reports are read on a background thread and
    /// raised on serialReadHandler.
    /// </summary>
    public class SerialManager
    {
        // How long the controller has to answer START_BIT, in milliseconds.
        private const int READY_TIMEOUT = 1000;

        /// <summary>
        /// A plain delegate field, called on the reader thread, so its subscribers run off the UI
        /// thread.
        /// </summary>
        public MobiServer.Devices.X10.Data.ReadHandler serialReadHandler;
        public event MessageHandler messageHandler;

        private SerialPort serialPort;
        /// <summary>
        /// Written by the reader thread and read by the sender once readyEvent wakes it or its wait
        /// times out.
        /// </summary>
        private Commands.ReadyStates readyState;
        private AutoResetEvent readyEvent = new AutoResetEvent(false);
        /// <summary>
        /// Holds one handshake at a time, so an ACK or NAK is matched to the one sender waiting for
        /// it.
        /// </summary>
        private object sendLock = new object();

        public SerialManager(SerialPort serialPort, Message message)
        {
            this.serialPort = serialPort;
            messageHandler += new MessageHandler(message.OnMessageEvent);

            // The code tables are filled here, before any command or report looks a code up in
            // them.
            HouseCodes.InitHashtable();
            UnitCodes.InitHashtable();
            RepeatCounts.InitHashtable();
        }

        /// <summary>
        /// If the port cannot open, the error reads as "COM4: reason" and no reader starts; a later
        /// Write on the closed port then throws and ends in OnSerialWriteEvent's catch.
        /// </summary>
        public void Open()
        {
            try
            {
                serialPort.Open();
            }
            catch (Exception ex)
            {
                PrintError("{0}: {1}", serialPort.PortName, ex.Message);
                return;
            }
            // Reports are read on a thread of their own: Mono raises no DataReceived.
            serialPort.ReadTimeout = 100;
            // With a 100 ms read timeout, an idle port makes ReadByte throw TimeoutException
            // often, so the loop rechecks IsOpen and ends soon after the port closes.
            Thread thread = new Thread(ReadPort);
            thread.IsBackground = true;
            thread.Start();
        }

        public void OnSerialWriteEvent(object sender, X10EventArgs e)
        {
            lock (sendLock)
            {
                try
                {
                    // Error and a reset event come before START_BIT, so an answer left from an
                    // earlier exchange cannot count; if nothing arrives within READY_TIMEOUT,
                    // WaitOne returns false, readyState stays Error and the default branch reports
                    // it.
                    readyState = Commands.ReadyStates.Error;
                    readyEvent.Reset();
                    serialPort.Write(new byte[] { Commands.START_BIT }, 0, 1);
                    readyEvent.WaitOne(READY_TIMEOUT);

                    switch (readyState)
                    {
                        case Commands.ReadyStates.ACK:
                            // Five bytes in this order: START_COMMAND, the house, unit and repeat
                            // codes translated through their tables, and the function code as
                            // given.
                            byte[] command = { Commands.START_COMMAND, HouseCodes.GetBinary(e.HouseCode), UnitCodes.GetBinary(e.UnitCode), e.FunctionCode, RepeatCounts.GetBinary(e.RepeatCount) };
                            serialPort.Write(command, 0, command.Length);
                            break;
                        case Commands.ReadyStates.NAK:
                            PrintError("X10 {0}{1}: the controller is not ready (NAK)", e.HouseCode, e.UnitCode);
                            break;
                        default:
                            PrintError("X10 {0}{1}: no answer from the controller", e.HouseCode, e.UnitCode);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Write failures and failed table lookups both end here as error messages.
                    PrintError(ex.Message);
                }
            }
        }

        private void ReadPort()
        {
            while (serialPort.IsOpen)
            {
                try
                {
                    // Bytes other than ACK, NAK and the two report starts fall through the switch
                    // unused.
                    byte b = ReadByte();
                    switch (b)
                    {
                        case Commands.ACK:
                            readyState = Commands.ReadyStates.ACK;
                            readyEvent.Set();
                            break;
                        case Commands.NAK:
                            readyState = Commands.ReadyStates.NAK;
                            readyEvent.Set();
                            break;
                        case Commands.COMMAND_RECEIVED:
                        case Commands.COMMAND_EXTERNAL:
                            // A report is its start byte followed by three more: house, unit and
                            // function code.
                            char houseCode = HouseCodes.GetChar(ReadByte());
                            int unitCode = UnitCodes.GetNumber(ReadByte());
                            byte functionCode = ReadByte();
                            if (serialReadHandler != null)
                            {
                                serialReadHandler(this, new X10EventArgs(houseCode, unitCode, functionCode));
                            }
                            break;
                    }
                    // The CR that ends an answer or a report is passed over.
                }
                catch (TimeoutException)
                {
                }
                catch (Exception ex)
                {
                    // Closing the port also ends a pending read with an exception; only errors
                    // seen while the port is still open are shown.
                    if (serialPort.IsOpen)
                    {
                        PrintError(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Received 0x00 bytes are dropped.
        /// </summary>
        private byte ReadByte()
        {
            // SerialPort.ReadByte returns an int; the loop reads past 0x00 bytes and may throw
            // TimeoutException like a plain read.
            int b;
            do
            {
                b = serialPort.ReadByte();
            } while (b == 0x00);
            return (byte)b;
        }

        private void PrintError(string m, params object[] args)
        {
            // The text is built with string.Format, so "{0}: {1}" with "COM4" and "Access denied"
            // becomes "COM4: Access denied".
            MessageEventArgs evt = new MessageEventArgs(string.Format(m, args), States.Error);
            if (messageHandler != null)
            {
                messageHandler(this, evt);
            }
        }
    }
}
