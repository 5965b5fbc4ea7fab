/*
 * Asks for the installed firmware's identity and splits the reported type string into a kind and a
 * version. Parse classifies group 3 by its first four characters as APPL, BOOT or the OLD
 * fallback. It then copies the timestamp, length and CRC from groups 4 to 6 unchanged.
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
    #region CmdReadFwVersion

    public class CmdReadFwVersion : Command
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
                return Cmds.READ_FW_VERSION;
            }
        }

        public override string CmdPayload
        {
            get
            {
                // READ_FW_VERSION is fourth in Cmds, so the request is "3".
                return String.Format("{0}", (int)ID);
            }
        }

        public override string PatternResponsePayload
        {
            get
            {
                return RegExPatterns.READ_FW_VERSION;
            }
        }

        public override String Description
        {
            get { return "ReadFwVersion"; }
        }

        #endregion // Properties


        #region Methods

        protected override IData Parse(Match match)
        {
            if (match.Groups.Count != RegExPatterns.READ_FW_VERSION_NUM_FIELDS + 1)
                throw new ALWellFormedException(GetType().Name, (int)ID);

            DataFwVersion data = new DataFwVersion();
            string FwType = String.Empty;
            string FwVersion = String.Empty;
            Global.EnFwType EnFwType;


            // A value under five characters cannot hold a four-letter prefix plus a separator, so
            // it is treated as old-style and kept whole as FwType; this also keeps Substring(5)
            // from throwing.
            if(String.IsNullOrEmpty(match.Groups[3].Value) || match.Groups[3].Value.Length < 5)
            {
                FwType = match.Groups[3].Value;
                FwVersion = "OLD VERSION";
                EnFwType = Global.EnFwType.OLD;
            }
            else{
            // Only the first four characters choose the branch, and the character at index 4 is
            // skipped as a separator. For example, "BOOT_0105" gives FwType "BOOT" and FwVersion
            // "0105", while "APPLX" gives an empty FwVersion.
            switch(match.Groups[3].Value.Substring(0,4))
            {
                case "APPL":
                    FwType = "APPL";
                    FwVersion = match.Groups[3].Value.Substring(5);
                    EnFwType = Global.EnFwType.APPL;
                    break;
                case "BOOT":
                    FwType = "BOOT";
                    FwVersion = match.Groups[3].Value.Substring(5);
                    EnFwType = Global.EnFwType.BOOT;
                    break;
                default:
                    // Any other prefix is handled like a short value: the whole text becomes
                    // FwType and FwVersion is set to "OLD VERSION".
                    FwType = match.Groups[3].Value;
                    FwVersion = "OLD VERSION";
                    EnFwType = Global.EnFwType.OLD;
                    break;
            }
            }

            data.EnFwType = EnFwType;
            data.FwType = FwType;
            data.FwVersion = FwVersion;
            data.FwUpTimeStamp = match.Groups[4].Value;
            data.FwLength = match.Groups[5].Value;
            data.FwCrc = match.Groups[6].Value;

            return data;

        }

        #endregion // Methods
  
    }
    #endregion // CmdReadFwVersion

}
