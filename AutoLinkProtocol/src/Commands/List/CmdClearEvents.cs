/*
 * Clear-events command for version 1 only. It sends its numeric ID as the payload, and a reply
 * matching the clear-events pattern yields a DataDelete with ResetCounter false.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CommonData;
using AutoLinkProtocol.Exceptions;

namespace AutoLinkProtocol.Commands.List
{
    public class CmdClearEvents : Command
    {
        protected override IData Parse(Match match)
        {
            // The pattern has two groups, so Groups.Count is 3, which equals the field count plus
            // one.
            if (match.Groups.Count != RegExPatterns.CLEAR_EVENTS_NUM_FIELDS + 1)
            {
                throw new ALWellFormedException(this.GetType().Name, (int)this.ID);
            }

            return new DataDelete() { ResetCounter = false };
        }
        public override int SupportedVersion { get { return 1; } }
        public override Cmds ID { get { return Cmds.CLEAR_EVENTS; } }
        public override string CmdPayload { get { return string.Format("{0}", (int)ID); } }
        public override string PatternResponsePayload { get { return RegExPatterns.CLEAR_EVENTS; } }
        public override string Description { get { return "CmdClearEvents"; } }
    }
}
