/*
 * Delete-events command for version 1 only, built like the clear-events command but with its own
 * ID and pattern. A good reply yields a DataDelete with ResetCounter true, which is the only
 * difference in result.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CommonData;
using AutoLinkProtocol.Exceptions;

namespace AutoLinkProtocol.Commands.List
{
    public class CmdDeleteEvents : Command
    {
        protected override IData Parse(Match match)
        {
            // Groups.Count is the whole match plus the pattern's groups, 1 + 2 = 3 for
            // DELETE_EVENTS.
            if (match.Groups.Count != RegExPatterns.DELETE_EVENTS_NUM_FIELDS + 1)
            {
                throw new ALWellFormedException(this.GetType().Name, (int)this.ID);
            }

            return new DataDelete() {ResetCounter = true};
        }

        public override int SupportedVersion { get { return 1; } }
        public override Cmds ID { get { return Cmds.DELETE_EVENTS; } }
        public override string CmdPayload { get { return string.Format("{0}", (int)ID); } }
        public override string PatternResponsePayload { get { return RegExPatterns.DELETE_EVENTS; } }
        public override string Description { get { return "CmdDeleteEvents"; } }
    }
}
