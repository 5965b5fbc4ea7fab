/*
 * Wraps the FTDI USB driver for one device. Scan counts attached devices into a static count,
 * GetDeviceInfo reads one entry of the driver's device list, and Open opens by serial number and
 * sets the baud rate. WriteData sends a frame and collects text until a reply ends. Scan must run
 * before GetDeviceInfo, which sizes its list from the shared count. The static isAlive flag is
 * shared by all instances, so a ShutDown on any one ends the read loop of every one.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;

using FTD2XX_NET;
using AutoLinkProtocol.Exceptions;
using AutoLinkProtocol.Commands;

namespace AutoLinkProtocol
{
    public sealed class FTDIManager
    {
        #region Fields

        /// <summary>
        /// Static, so every instance sees the count from the last Scan; it is zero until Scan runs.
        /// </summary>
        private static uint deviceCount = 0;
        private FTDI api;
        private FTDI.FT_STATUS ftStatus;
        private FTD2XX_NET.FTDI.FT232R_EEPROM_STRUCTURE ftEEData = new FTDI.FT232R_EEPROM_STRUCTURE();
        /// <summary>
        /// Cleared by ShutDown and LinkLayer.Close and set again by Open; WriteData checks it on
        /// each poll.
        /// </summary>
        public static bool isAlive = true;

        #endregion

        #region Constructors

        public FTDIManager()
        {
            this.api = new FTDI();
        }
        #endregion

        #region Properties

        public static void Scan()
        {
            FTDI api = new FTDI();
            // Fills the static count through the ref argument.
            FTDI.FT_STATUS status = api.GetNumberOfDevices(ref deviceCount);

            if (status != FTDI.FT_STATUS.FT_OK)
            {
                throw new LLFatalException(status.ToString());
            }

            // Zero devices is fatal here, so later index lookups never run against an empty list.
            if (deviceCount == 0)
            {
                throw new LLFatalException("Not devices found. Please connect the AutoLink(s) device(s) to the USB port or hub");
            }

            api.Close();
        }

        public static int NumberOfDevices
        {
            get { return (int)deviceCount; }
        }

        public string ComPort
        {
            get
            {
                string comPort=string.Empty;
                ftStatus = api.GetCOMPort(out comPort);
                return comPort;
            }
        }
        #endregion

        #region Methods Public

        internal FTDI.FT_DEVICE_INFO_NODE GetDeviceInfo(int index)
        {
            // The array is sized by the last Scan, so an index at or past that count throws at the
            // array access.
            FTDI.FT_DEVICE_INFO_NODE[] ftDeviceList = new FTDI.FT_DEVICE_INFO_NODE[deviceCount];
            ftStatus = api.GetDeviceList(ftDeviceList);

            if (ftStatus != FTDI.FT_STATUS.FT_OK)
            {
                throw new LLFatalException(ftStatus.ToString());
            }
            else
            {
                return ftDeviceList[index];
            }
        }

        internal Frame WriteData(string ascii, int len)
        {
            UInt32 wrLen = 0;
            UInt32 availableBytes = 0;
            UInt32 recLen = 0;

            String str = String.Empty;
            StringBuilder sb = new StringBuilder();

            ftStatus = api.Write(ascii, len, ref wrLen);

            // A partial write counts as fatal, as does any driver error.
            if ((ftStatus != FTDI.FT_STATUS.FT_OK) || (wrLen != len))
            {
                throw new FTFatalException(ftStatus.ToString());               
            }

            // Polls the receive queue, appending whatever text has arrived and sleeping 10 ms when
            // nothing has. There is no time limit here: only a received '\r' or isAlive turning
            // false ends the loop.
            do
            {
                ftStatus = api.GetRxBytesAvailable(ref availableBytes);

                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    throw new FTFatalException(ftStatus.ToString());
                }

                if (availableBytes > 0)
                {
                    ftStatus = api.Read(out str, availableBytes, ref recLen);

                    if (ftStatus != FTDI.FT_STATUS.FT_OK)
                    {
                        throw new FTFatalException(ftStatus.ToString());
                    }

                    sb.Append(str);
                }
                else
                {
                    Thread.Sleep(10);
                }

            }
            while ((!sb.ToString().Contains(Frame.END)) && (isAlive));

            // If isAlive was cleared, the frame holds whatever partial text arrived, possibly
            // none; LinkLayer skips validation for an empty reply.
            return new Frame(sb.ToString());
        }

        internal void Open(string sn, UInt32 baudRate)
        {
            ftStatus = api.OpenBySerialNumber(sn);

            if (ftStatus != FTDI.FT_STATUS.FT_OK)
            {
                throw new FTFatalException(ftStatus.ToString());
            }

            ftStatus = api.SetBaudRate(baudRate);

            if (ftStatus != FTDI.FT_STATUS.FT_OK)
            {
                throw new FTFatalException(ftStatus.ToString());
            }

            // Re-arms the shared flag that an earlier ShutDown or Close cleared.
            isAlive = true;
        }
    
        public void ShutDown()
        {
            try
            {
                // Cleared first so a read loop running on another thread stops; errors from
                // closing are ignored.
                isAlive = false;
                api.Close();
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
