using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CommonData;
using AutoLinkProtocol.Exceptions;

namespace AutoLinkProtocol.Commands.List
{
    public class CmdGetEvents : Command
    {
        /// <summary>
        /// Expects 5 groups: the match, the number, the result, the count and the '/timestamp' tail.
        /// </summary>
        protected override IData Parse(Match match)
        {
            if (match.Groups.Count != RegExPatterns.EVENTS_NUM_FIELDS + 1)
            {
                throw new ALWellFormedException(this.GetType().Name, (int)this.ID);
            }

            DataEvent dev = new DataEvent();
            dev.NumOfEvents = int.Parse(match.Groups[3].Value);
            // Group 4 holds every '/timestamp' of the reply, since its class also matches '/'.
            dev.Events = match.Groups[4].Value.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);


            return dev;

        }
        public override int SupportedVersion { get { return 1; } }
        public override Cmds ID { get { return Cmds.GET_EVENTS; } }
        public override string CmdPayload { get { return string.Format("{0}", (int)ID); } }
        public override string PatternResponsePayload { get { return RegExPatterns.READ_EVENTS; } }
        public override string Description { get { return "CmdGetEvents"; } }
    }
}
