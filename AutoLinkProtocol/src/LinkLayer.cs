/*
 * Runs the request and reply exchange for one device over FTDIManager. Execute stamps a checksum
 * on the command frame, sends it and blocks until a '\r'-terminated reply arrives. It then checks
 * the reply's shape, checksum and function code, resends on NACK, and passes an accepted payload
 * upward through OnLLCommandHandler. A one-shot 2 s timer per Execute resends from a timer thread
 * while no reply comes, and a 1 s keep-alive timer started by Open sends life checks after idle
 * time. elapsedTime, keepAlive, timeout and busy are shared between the caller's thread and these
 * timer threads.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Reflection;

using log4net;
using log4net.Config;

using FTD2XX_NET;

using AutoLinkProtocol.Commands;
using AutoLinkProtocol.Exceptions;

namespace AutoLinkProtocol
{
    public sealed class LinkLayer
    {
        #region Fields

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly FTDIManager manager;

        private FTDI.FT_DEVICE_INFO_NODE info;
        private Timer timerCmd = null;
        private Timer timerKeep = null;

        /// <summary>
        /// Counts consecutive NACKs; reset on an ACK and when the limit throws.
        /// </summary>
        private int nackRetryCounter = 0;
        /// <summary>
        /// Number of 2 s timeouts since the last completed write; reset whenever a WriteData call
        /// returns and when a command is given up.
        /// </summary>
        private volatile int elapsedTime = 0;
        private volatile int keepAlive = 0;

        /// <summary>
        /// Set when a command is given up and cleared by the next Execute.
        /// </summary>
        private volatile bool timeout = false;
        /// <summary>
        /// True while a WriteData call is waiting; the keep-alive timer sends nothing meanwhile.
        /// </summary>
        private volatile bool busy = false;

        private const int MAX_ELAPSED_TIME = 5;
        private const int MAX_NACK_RETRY = 5;
        /// <summary>
        /// Up to 10 reads of the device entry, 1 s apart, waiting for its serial number to appear.
        /// </summary>
        private const int MAX_OPEN_RETRY = 10;
        private int index = -1;

        #endregion

        #region Events

        public event LLCommandHandler OnLLCommandHandler;
        public event LLTimeOutHandler OnTimeOutHandler;

        #endregion

        #region Constructors
        public LinkLayer(int index)
        {
            this.manager = new FTDIManager();
            this.index = index;
        }
        #endregion

        #region Properties
        public string SerialNumber { get { return info.SerialNumber; } }
        public string ComPort { get { return manager.ComPort; } }

        #endregion

        #region Public Methods

        public void Open(uint baudRate)
        {
            try
            {
                // If all ten tries see no serial number, the loop still ends and the open is
                // attempted with the last value read.
                for (int i = 0; i < MAX_OPEN_RETRY; i++)
                {
                    this.info = manager.GetDeviceInfo(this.index);

                    logger.Info("Open: " + i);
                    if (!string.IsNullOrEmpty(info.SerialNumber))
                    {
                        break;
                    }
                    Thread.Sleep(1000);
                }

                this.manager.Open(this.info.SerialNumber, baudRate);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // Every failure, including a bad index or a driver error, reaches the caller as
                // this one exception; the detail goes only to the log.
                throw new LLFatalException("Connection Error");
            }
            logger.InfoFormat("{0} Opened", info.SerialNumber);

            TimerCallback tc = new TimerCallback(KeepAlive_Tick);
            // First tick after 5 s, then one every second; with no command traffic the fifth tick,
            // about 9 s after opening, sends the first life check.
            timerKeep = new Timer(tc, null, 5000, 1000);
        }

        private void KeepAlive_Tick(object obj)
        {
            // Execute resets keepAlive, so any command activity postpones the next life check, and
            // none is sent while a command waits for its reply.
            if (++keepAlive >= 5 && !busy)
            {
                try
                {
                    Execute(new AutoLinkProtocol.Commands.List.CmdLifeCheck());
                }
                catch (Exception ex)
                {
                    // A failed life check is reported as a timeout with the exception's message
                    // instead of escaping the timer callback.
                    if (OnTimeOutHandler != null)
                    {
                        this.OnTimeOutHandler(index, ex.Message);
                    }
                }
            }
        }

        public void Execute(Command cmd)
        {
            Frame response = null;

            keepAlive = 0;
            timeout = false;
            busy = true;

            TimerCallback tc = new TimerCallback(TimeOut_Tick);
            // One-shot: fires once, 2 s after sending, passing the command to TimeOut_Tick, unless
            // disposed first. timerCmd always holds the latest timer so TimeOut_Tick and Close can
            // dispose it.
            Timer timer = timerCmd = new Timer(tc, cmd, 2000, Timeout.Infinite);

            // The checksum skips the last three characters (Fcs digits and '\r'), so the old Fcs
            // in this formatting does not matter. For example, payload 5 as COMM gives '>C|5|',
            // whose XOR is 0x48, and the frame is sent as '>C|5|48\r'.
            cmd.Fcs = CalcFcs(cmd.ToString());
            logger.DebugFormat("Request: {0} - {1}", cmd.ToString(), cmd.Description);
            try
            {
                // Blocks until a '\r' arrives or isAlive is cleared; timer ticks may meanwhile
                // send retries from other threads.
                response = manager.WriteData(cmd.ToString(), cmd.ToString().Length);
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
                throw new LLFatalException("Connection Error");
            }
            finally
            {
                // Disposing ends this exchange's timeout, and the reset lets the next wait count
                // its timeouts from zero.
                timer.Dispose();

                this.elapsedTime = 0;
                busy = false;
            }
       
            // The firmware upgrade command skips reply validation, and so does a reply that comes
            // after its command timed out, until the next command starts.
            if (!String.IsNullOrEmpty(response.RawData) && !timeout && !(cmd is Commands.List.CmdUpgradeFirmware))
            {
                // Checks run in order: shape, then checksum, then function code; each failure
                // throws to the caller with the command ID.
                if (!IsWellFormed(response))
                {
                    throw new LLWellFormedException(string.Format("[{0}] in not well formed", response.RawData), (int)cmd.ID);
                }

                // The checksum is recomputed over the raw text up to and including the second '|'
                // and compared with the parsed hex byte.
                if (!CheckCrc(response))
                {
                    throw new LLCrcException("Crc Error", (int)cmd.ID);
                }

                // After IsWellFormed the code can only be 'A' or 'N', so any non-ACK here is a
                // NACK.
                if (!CheckFcode(response))
                {
                    // The 5 NACK retries count from the last ACK or the last give-up.
                    if (++nackRetryCounter < MAX_NACK_RETRY)
                    {
                        // The same command object is resent with the RETRY code through a nested
                        // Execute, which does its own checks and may raise OnLLCommandHandler
                        // itself.
                        cmd.FunCode = Frame.FCode.RETRY;
                        Execute(cmd);                       
                    }
                    else
                    {
                        nackRetryCounter = 0;
                        throw new LLNackException("Nack retries exceeded", (int)cmd.ID);
                    }
                }
                else
                {
                    logger.Info("LinkLayer OK ");
                    nackRetryCounter = 0;
                    // Only the text between the separators is handed on; Command.ParseResponse
                    // matches its patterns against it.
                    cmd.ResponsePayload = response.Payload;
                    if (OnLLCommandHandler != null)
                    {
                        this.OnLLCommandHandler(cmd);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread when a sent command has had no completed reply for 2 s.
        /// </summary>
        private void TimeOut_Tick(object obj)
        {
            Command cmd = (Command)obj;

            // Ticks 1 to 4 each resend the command with the RETRY code through a nested Execute,
            // which arms a fresh 2 s timer; the fifth tick without a completed write gives up.
            if (++elapsedTime < MAX_ELAPSED_TIME)
            {
                logger.InfoFormat("Elapsed time {0} for Command: {1}", elapsedTime,cmd.Description);
                cmd.FunCode = Frame.FCode.RETRY;
                try
                {
                    // Errors from the resend are reported as timeouts, because this timer thread
                    // has no caller to throw to.
                    Execute(cmd);
                }
                catch (Exception ex)
                {
                    if (OnTimeOutHandler != null)
                    {
                        this.OnTimeOutHandler(index, ex.Message);
                    }
                }
            }
            else
            {
                // Disposes the latest command timer; the timeout flag set next is what Execute
                // tests once a pending WriteData finally returns.
                timerCmd.Dispose();
                logger.InfoFormat("TIMEOUT for Command: {0}", cmd.Description);
                this.timeout = true;
                this.elapsedTime = 0;
                if (OnTimeOutHandler != null)
                {
                    this.OnTimeOutHandler(index, cmd.Description);
                }
            }
        }

        private bool IsWellFormed(Frame frame)
        {
            Match match = Regex.Match(frame.RawData, RegExPatterns.ASCII_DATA_FRAME);

            // The frame pattern has three groups, so a successful match always has four.
            if (!match.Success || match.Groups.Count != 4)
            {
                return false;
            }
            else
            {
                // The pattern allows only 'A' or 'N' here, so the cast yields ACK or NACK.
                frame.FunCode = (Frame.FCode)match.Groups[1].Value[0];
                frame.Payload = match.Groups[2].Value;
                frame.Fcs = Convert.ToByte(match.Groups[3].Value, 16);
            }
            return true;
        }

        private bool CheckCrc(Frame frame)
        {
            byte fcs = this.CalcFcs(frame.RawData);

            if (frame.Fcs != fcs)
            {
                return false;
            }
            return true;
        }

        private bool CheckFcode(Frame frame)
        {

            if (frame.FunCode != Frame.FCode.ACK)
            {
                return false;
            }
            return true;
        }

        private byte CalcFcs(String str)
        {
            uint crc = 0;
            // XOR of every character except the last three, which for a full frame are the two
            // checksum digits and '\r'; a string of three or fewer characters gives 0.
            for (int i = 0; i < str.Length - 3; i++)
            {
                crc ^= str[i];
            }

            // Received frames passed IsWellFormed, which limits them to printable ASCII, so their
            // XOR stays below 0x80 and fits a byte.
            return Convert.ToByte(crc);
        }

        #endregion

        /// <summary>
        /// Logs the device entry's fields and returns the default object text, not those details.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            logger.Info("Device Index: " + info.ID);
            logger.Info("Flags: " + String.Format("{0:x}", info.Flags));
            logger.Info("Type: " + info.Type.ToString());
            logger.Info("ID: " + String.Format("{0:x}", info.ID));
            logger.Info("Location ID: " + String.Format("{0:x}", info.LocId));
            logger.Info("Serial Number: " + info.SerialNumber.ToString());
            logger.Info("Description: " + info.Description.ToString());
            logger.Info("");

            return base.ToString();
        }

        /// <summary>
        /// Disposes both timers so no further ticks are scheduled, then clears the static isAlive,
        /// which ends any WriteData loop still waiting in any instance.
        /// </summary>
        internal void Close()
        {
            if (timerCmd != null)
            {
                timerCmd.Dispose();
                timerCmd = null;
            }

            if (timerKeep != null)
            {
                timerKeep.Dispose();
                timerKeep = null;
            }
            FTDIManager.isAlive = false;
            this.manager.ShutDown();
        }
    }
}
