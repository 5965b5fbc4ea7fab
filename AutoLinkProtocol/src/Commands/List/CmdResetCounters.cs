/*
 * Sends the counter-reset command. Once the reply has the expected group count, it returns a
 * DataDelete with ResetCounter set to true. No field of the reply is read; the flag only reports
 * that a well-formed answer came back.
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
    #region CmdResetCounters

    public class CmdResetCounters : Command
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
                return Cmds.RESET_COUNTERS;
            }
        }

        public override string CmdPayload
        {
            get
            {
                // RESET_COUNTERS is the last member of Cmds, so the request is "14".
                return String.Format("{0}", (int)ID);
            }
        }

        public override string PatternResponsePayload
        {
            get
            {
                return RegExPatterns.RESET_COUNTERS;
            }
        }

        public override String Description
        {
            get { return "CmdResetCounters"; }
        }

        #endregion // Properties


        #region Methods

        protected override IData Parse(Match match)
        {
            if (match.Groups.Count != RegExPatterns.RESET_COUNTERS_NUM_FIELDS + 1)
                throw new ALWellFormedException(GetType().Name, (int)ID);

            // A new DataDelete is built on each call, and the command's Data is not consulted.
            return new DataDelete
            {
                ResetCounter = true
            };
        }

        #endregion // Methods
  
    }
    #endregion // CmdResetCounters

}
