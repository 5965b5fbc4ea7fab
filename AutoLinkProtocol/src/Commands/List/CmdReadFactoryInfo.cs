/*
 * Reads the product and serial numbers stored in the device. The request is just "1", which is
 * READ_FACTORY_INFO's position in Cmds. Parse copies two reply groups into a DataFactoryInfo as
 * plain strings, and CmdWriteFactoryInfo sends the same two fields in the same order.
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
    #region CmdReadFactoryInfo

    public class CmdReadFactoryInfo : Command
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
                return Cmds.READ_FACTORY_INFO;
            }
        }

        public override string CmdPayload
        {
            get
            {
                return String.Format("{0}", (int)ID);
            }
        }

        public override string PatternResponsePayload
        {
            get
            {
                return RegExPatterns.READ_FACTORY_INFO;
            }
        }

        public override String Description
        {
            get { return "ReadFactoryInfo"; }
        }

        #endregion // Properties


        #region Methods

        protected override IData Parse(Match match)
        {
          // Group 3 becomes ProductNumber and group 4 becomes SerialNumber, matching the order in
          // which CmdWriteFactoryInfo writes them.
          return new DataFactoryInfo
            {
                ProductNumber = match.Groups[3].Value,
                SerialNumber = match.Groups[4].Value
          };
        }

        #endregion // Methods
  
    }
    #endregion // CmdReadFactoryInfo

}
