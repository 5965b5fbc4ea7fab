/*
 * Announces a firmware upgrade by sending the UpTimestamp, FwLength and FwCrc taken from the
 * attached DataFwUpgrade. The reply is only checked for its group count, and Parse returns the
 * same Data object that supplied the request.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using AutoLinkProtocol.Exceptions;
using CommonData;

#endregion // Using directives

namespace AutoLinkProtocol.Commands.List
{
    #region CmdUpgradeFirmware

    public class CmdUpgradeFirmware : Command
    {

        #region Properties

        public override int SupportedVersion
        {
            get
            {
                return (int)ProtocolVersion.V1;
            }
        }

		public override Cmds ID
        {
            get
            {
                return Cmds.FW_UPGRADE;
            }
        }

        public override string CmdPayload
        {
            get
            {
                // Data must be a DataFwUpgrade; any other type throws InvalidCastException.
                DataFwUpgrade payload = (DataFwUpgrade)Data;
                // FW_UPGRADE is fifth in Cmds, so the request starts with "4/". The fields follow
                // joined by '/' in the order timestamp, length, CRC, and each value is inserted
                // verbatim.
                return String.Format("{0}/{1}/{2}/{3}",
                                        (int)ID,
                                        payload.UpTimestamp,
                                        payload.FwLength,
                                        payload.FwCrc);
            }
        }

        public override string PatternResponsePayload
        {
            get
            {
                return RegExPatterns.UPGRADE_FIRMWARE;
            }
        }

        public override String Description
        {
            get { return "UpgradeFirmware"; }
        }

        #endregion // Properties


        #region Methods

        protected override IData Parse(Match match)
        {
            if (match.Groups.Count != RegExPatterns.UPGRADE_FIRMWARE_NUM_FIELDS + 1)
                throw new ALWellFormedException(GetType().Name, (int)ID);

            return Data;
        }

        #endregion // Methods
  
    }
    #endregion // CmdUpgradeFirmware

}
