/*
 * Stores product and serial numbers in the device by sending them after the command number. Once
 * the reply's group count matches, Parse returns the attached data unchanged.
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
    #region CmdWriteFactoryInfo

    public class CmdWriteFactoryInfo : Command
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
                return Cmds.WRITE_FACTORY_INFO;
            }
        }

        public override string CmdPayload
        {
            get
            {
                // Data must be a DataFactoryInfo; another type throws InvalidCastException.
                DataFactoryInfo payload = (DataFactoryInfo)Data;
                // WRITE_FACTORY_INFO is third in Cmds, so product "P1" and serial "S9" give
                // "2/P1/S9". This order matches the groups CmdReadFactoryInfo reads.
                return String.Format("{0}/{1}/{2}",
                                        (int)ID, payload.ProductNumber, payload.SerialNumber);
            }
        }

        public override string PatternResponsePayload
        {
            get
            {
                return RegExPatterns.WRITE_FACTORY_INFO;
            }
        }

        public override String Description
        {
            get { return "WriteFactoryInfo"; }
        }

        #endregion // Properties


        #region Methods

        protected override IData Parse(Match match)
        {
            if (match.Groups.Count != RegExPatterns.WRITE_FACTORY_INFO_NUM_FIELDS + 1)
                throw new ALWellFormedException(GetType().Name, (int)ID);

            return Data;
        }

        #endregion // Methods
  
    }
    #endregion // CmdWriteFactoryInfo

}
