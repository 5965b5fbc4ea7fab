/*
 * Sends the bare LIFE_CHECK command number and accepts a reply only if its match has the expected
 * group count. No reply fields are read: Parse hands back the command's existing Data object
 * unchanged, so the caller gets whatever was attached before sending.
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
    #region CmdLifeCheck

    public class CmdLifeCheck : Command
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
                return Cmds.LIFE_CHECK;
            }
        }

        public override string CmdPayload
        {
            get
            {
                // LIFE_CHECK is sixth in Cmds, so the request is "5".
                return String.Format("{0}", (int)ID);
            }
        }

        public override string PatternResponsePayload
        {
            get
            {
                return RegExPatterns.LIFE_CHECK;
            }
        }

        public override String Description
        {
            get { return "LifeCheck"; }
        }

        #endregion // Properties


        #region Methods

        protected override IData Parse(Match match)
        {
            if (match.Groups.Count != RegExPatterns.LIFE_CHECK_NUM_FIELDS + 1)
                throw new ALWellFormedException(GetType().Name, (int)ID);

            return Data;
        }

        #endregion // Methods
  
    }
    #endregion // CmdLifeCheck

}
