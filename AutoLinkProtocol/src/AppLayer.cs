/*
 * Serves as the application layer over one device's LinkLayer. Commands go down to the link layer,
 * and validated replies come back through its event, are parsed here, and are raised again with
 * the device index. Connect opens the link and sends the protocol-version query. When that reply
 * arrives, the supported command list is built for the reported version, and only then does
 * Execute accept other commands. ShutDown closes the link and empties the list so the next Connect
 * rebuilds it, and link-layer timeouts are passed on unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using AutoLinkProtocol.Commands;
using AutoLinkProtocol.Exceptions;

using log4net;

namespace AutoLinkProtocol
{
    public sealed class AppLayer
    {
        #region Fields

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Created in the constructor and used for the object's whole life; ComPort and ToString
        /// read through it.
        /// </summary>
        private LinkLayer linkLayer = null;

        /// <summary>
        /// Device position given to the link layer and attached to every raised event, so one
        /// handler can serve several devices.
        /// </summary>
        public readonly int index = -1;
        /// <summary>
        /// Empty until the protocol-version reply is handled, and Execute rejects every command
        /// while it is empty.
        /// </summary>
        private List<Commands.Command> cmdList = new List<Commands.Command>();
        /// <summary>
        /// Stamped on every command in Execute; stays V1 until a protocol-version reply replaces
        /// it.
        /// </summary>
        private Commands.ProtocolVersion VersionID = ProtocolVersion.V1;

        #endregion

        #region Events

        public event ALCommandHandler OnALCommandHandler;
        public event ALTimeOutHandler OnALTimeOutHandler;

        #endregion

        #region Properties

        public List<Commands.Command> CmdList
        {
            get
            {
                return cmdList;
            }
        }

        public string ComPort
        {
            get
            {
                return linkLayer.ComPort;
            }
        }

        #endregion

        #region Constructors

        public AppLayer(int index)
        {
            this.index = index;
            linkLayer = new LinkLayer(index);

            // Both handlers run on whichever thread ran the link-layer Execute, which can be the
            // caller's thread or a timer thread for retries and life checks.
            linkLayer.OnLLCommandHandler += new LLCommandHandler(OnLLCommandHandler);
            linkLayer.OnTimeOutHandler += new LLTimeOutHandler(linkLayer_OnTimeOutHandler);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs for each reply the link layer accepted; a parse failure propagates back into
        /// LinkLayer.Execute and its caller, and no AppLayer event is raised.
        /// </summary>
        private void OnLLCommandHandler(Command cmd)
        {
            try
            {
                cmd.ParseResponse();
                logger.Info("AppLayer OK");

                switch (cmd.ID)
                {
                    case Cmds.GET_PROTOCOL:

                        // Only the first protocol reply after construction or ShutDown sets the
                        // version; later ones leave the version and list alone.
                        if (cmdList.Count == 0)
                        {
                            VersionID = cmd.VersionID;
                            // For example, a reported version 1 keeps the commands whose
                            // SupportedVersion has bit 1 set.
                            cmdList = CmdFactory.CmdList((int)VersionID);
                        }

                        break;
                    default:
                        break;
                }

                if (OnALCommandHandler != null)
                {
                    this.OnALCommandHandler(cmd, index);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void linkLayer_OnTimeOutHandler(int index, string descr)
        {
            if (OnALTimeOutHandler != null)
            {
                this.OnALTimeOutHandler(index, descr);
            }
        }

        #endregion

        #region Public Methods

        public void Execute(Commands.Command command)
        {
            try
            {
                // The command's ID must occur exactly once in the list, so while the list is empty
                // every call throws ALCmdNotSupported.
                if (cmdList.Where(item => item.ID == command.ID).Count() == 1)
                {
                    command.VersionID = VersionID;
                    linkLayer.Execute(command);
                }
                else
                {
                    throw new ALCmdNotSupported("Unsupported command or at the time unavailable", (int)command.ID);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void Connect(uint baudRate)
        {
            this.linkLayer.Open(baudRate);
            // Sent straight to the link layer because the empty list would make Execute reject it;
            // its reply reaches OnLLCommandHandler, which builds the list.
            this.linkLayer.Execute(new Commands.List.CmdGetProtocolVersion());
        }

        public void ShutDown()
        {
            linkLayer.Close();
            // Clearing lets the next protocol reply rebuild the list, possibly for another
            // version.
            cmdList.Clear();
        }

        #endregion

        public override string ToString()
        {
            return string.Format("Index: {0} SerialNumber: {1}", index, linkLayer.SerialNumber);
        }
    }
}
