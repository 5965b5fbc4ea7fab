/*
 * Builds the request that asks for the number of stored events. Parse turns a regex Match of the
 * reply into a DataNumberOfEvents once the group count fits
 * RegExPatterns.NUMBER_EVENTS_NUM_FIELDS.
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
    #region CmdGetNumberOfEvents

    public class CmdGetNumberOfEvents : Command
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
                return Cmds.GET_NUMBER_EVENTS;
            }
        }

        public override string CmdPayload
        {
            get
            {
                // The request is only the command's numeric enum value; GET_NUMBER_EVENTS is ninth
                // in Cmds, so this yields "8".
                return String.Format("{0}", (int)ID);
            }
        }

        public override string PatternResponsePayload
        {
            get
            {
                return RegExPatterns.NUMBER_OF_EVENTS;
            }
        }

        public override String Description
        {
            get { return "GetNumberOfEvents"; }
        }

        #endregion // Properties


        #region Methods

        protected override IData Parse(Match match)
        {
            // Groups.Count includes group 0, the whole match, hence the + 1; any other count
            // raises ALWellFormedException carrying the class name and numeric ID.
            if (match.Groups.Count != RegExPatterns.NUMBER_EVENTS_NUM_FIELDS + 1)
                throw new ALWellFormedException(GetType().Name, (int)ID);

            // Only group 3 is read, and the count is kept as the raw string without any numeric
            // parsing.
            return new DataNumberOfEvents
            {
                NumberOfEvents = match.Groups[3].Value
            };

        }

        #endregion // Methods
    }
    #endregion // CmdGetNumberOfEvents

}
