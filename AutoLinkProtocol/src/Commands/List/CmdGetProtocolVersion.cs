/*
 * Asks which protocol version the device speaks and maps the reported digit onto ProtocolVersion.
 * Parse records the result in the inherited VersionID member and also returns it as text in a
 * DataProtocolVersion, so calling Parse changes the command's state as well as producing data.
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
    #region CmdGetProtocolVersion

    public class CmdGetProtocolVersion : Command
    {

        #region Properties

        public override int SupportedVersion
        {
            get
            {
                // The flags combine to 1 | 2 | 4 | 1 = 7, because LAST equals V1; the V4 bit (8)
                // is not part of this mask.
                return
                    (int)ProtocolVersion.V1 |
                    (int)ProtocolVersion.V2 |
                    (int)ProtocolVersion.V3 |
                    (int)ProtocolVersion.LAST;
            }
        }

        public override Cmds ID
        {
            get
            {
                return Cmds.GET_PROTOCOL;
            }
        }

        public override string CmdPayload
        {
            get
            {
                // GET_PROTOCOL is first in Cmds, so the request is "0".
                return String.Format("{0}", (int)ID);
            }
        }

        public override string PatternResponsePayload
        {
            get
            {
                return RegExPatterns.PROTOCOL_VERSION;
            }
        }

        public override String Description
        {
            get { return "GetProtocolVersion"; }
        }

        #endregion // Properties


        #region Methods

        protected override IData Parse(Match match)
        {
            if (match.Groups.Count != RegExPatterns.PROTOCOL_VERSION_NUM_FIELDS + 1)
                throw new ALWellFormedException(GetType().Name, (int)ID);

            // Group 3 must be exactly one of the strings "1" to "4". Values such as "01", "0" or
            // "5" fall to the default case and raise ALProtocolNotSupported with the raw text.
            switch (match.Groups[3].Value)
            {
                case "1":
                    VersionID = ProtocolVersion.V1;
                    break;
                 case "2":
                    VersionID = ProtocolVersion.V2;
                    break;
                 case "3":
                    VersionID = ProtocolVersion.V3;
                    break;
                 case "4":
                    VersionID = ProtocolVersion.V4;
                    break;                
                default:
                    throw new ALProtocolNotSupported(GetType().Name, match.Groups[3].Value);
           }

            // The returned VersionID field is the string form of the enum value just assigned
            // above.
            return new DataProtocolVersion
            {
                VersionID = VersionID.ToString()
            };
            
        }

        #endregion // Methods
  
    }
    #endregion // CmdGetProtocolVersion

}
