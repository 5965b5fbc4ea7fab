/*
 * Sends the LED command with the Status carried in the attached DataStatusLed. When the reply has
 * the expected group count, Parse returns that same Data object rather than reading anything from
 * the reply.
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
    #region CmdSetStatusLed

    public class CmdSetStatusLed : Command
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
                return Cmds.SET_LED;
            }
        }

        public override string CmdPayload
        {
            get
            {
                // Data must be a DataStatusLed before CmdPayload is read. Another type throws
                // InvalidCastException, and a null Data throws NullReferenceException when Status
                // is accessed.
                DataStatusLed payload = (DataStatusLed)Data;
                // SET_LED is position 12 in Cmds, so a Status of 1 produces "12/1".
                return String.Format("{0}/{1}", (int)ID, payload.Status);
            }
        }

        public override string PatternResponsePayload
        {
            get
            {
                return RegExPatterns.STATUS_LED;
            }
        }

        public override String Description
        {
            get { return "SetStatusLed"; }
        }

        #endregion // Properties


        #region Methods

        protected override IData Parse(Match match)
        {
            if (match.Groups.Count != RegExPatterns.STATUS_LED_NUM_FIELDS + 1)
                throw new ALWellFormedException(GetType().Name, (int)ID);

            return Data;
        }

        #endregion // Methods
  
    }
    #endregion // CmdSetStatusLed

}
