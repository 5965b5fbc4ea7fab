/*
 * Writes a full configuration to the device as one slash-separated request built from the attached
 * DataConfiguration. Its twelve fields go out in the same order CmdReadConfiguration reads them
 * from groups 3 to 14, so a configuration that was read can be sent back unchanged. Parse checks
 * only the reply's group count and returns the Data that was sent.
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
    #region CmdWriteConfiguration

    public class CmdWriteConfiguration : Command
    {

        #region Properties

        public override int SupportedVersion
        {
            get
            {
                // The mask is 1 | 2 = 3, so this command is marked for both V1 and V2.
                return (int)ProtocolVersion.V1 | (int)ProtocolVersion.V2;
            }
        }

		public override Cmds ID
        {
            get
            {
                return Cmds.WRITE_CONFIGURATION;
            }
        }

        public override string CmdPayload
        {
            get
            {
                // Data must be a DataConfiguration. The values are not range-checked here, unlike
                // when they are read.
                DataConfiguration conf = (DataConfiguration)Data;

                // WRITE_CONFIGURATION is eighth in Cmds, so the payload starts with "7/". A '/'
                // inside any field would add an extra separator to the payload.
                return String.Format("{0}/{1}/{2}/{3}/{4}/{5}/{6}/{7}/{8}/{9}/{10}/{11}/{12}",
                                        (int)ID, conf.ConfNameAndRev,
                                        conf.ConfTimestamp, conf.RFChannel,
                                        conf.NetworkPin, conf.DeviceID,
                                        conf.PresetCurrent, conf.PresetCount,
                                        conf.ResetTime, conf.ZeroCurrent,
                                        conf.LineFrequency, conf.InRushDetectionLevel,
                                        conf.DeviceType);
            }
        }

        public override string PatternResponsePayload
        {
            get
            {
                return RegExPatterns.WRITE_CONFIGURATION;
            }
        }

        public override String Description
        {
            get { return "WriteConfiguration"; }
        }

        #endregion // Properties


        #region Methods

        protected override IData Parse(Match match)
        {
            if (match.Groups.Count != RegExPatterns.WRITE_CONFIGURATION_NUM_FIELDS + 1)
                throw new ALWellFormedException(GetType().Name, (int)ID);

            return Data;
        }

        #endregion // Methods
  
    }
    #endregion // CmdWriteConfiguration

}
