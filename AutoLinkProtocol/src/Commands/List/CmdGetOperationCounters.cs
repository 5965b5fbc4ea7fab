/*
 * Requests the operation counters and copies the 34 captured fields of the reply into a
 * DataCounters object. CmdPayload is just the command number. Parse first checks the group count,
 * then checks that group 1 echoes this command's number, before mapping groups 3 to 36 to
 * properties in a fixed order. All values stay strings, and no range or numeric checks are made on
 * them.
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
    #region CmdGetOperationCounters

    public class CmdGetOperationCounters : Command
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
                return Cmds.READ_COUNTERS;
            }
        }

        public override string CmdPayload
        {
            get
            {
                // READ_COUNTERS is at position 13 in Cmds, so the request is the string "13".
                return String.Format("{0}", (int)ID);
            }
        }

        public override string PatternResponsePayload
        {
            get
            {
                return RegExPatterns.READ_COUNTERS;
            }
        }

        public override String Description
        {
            get { return "CmdGetOperationCounters"; }
        }

        #endregion // Properties


        #region Methods

        protected override IData Parse(Match match)
        {
            // Group 0 is the whole match, so a well-formed reply has READ_COUNTERS_NUM_FIELDS + 1
            // groups; otherwise ALWellFormedException is thrown.
            if (match.Groups.Count != RegExPatterns.READ_COUNTERS_NUM_FIELDS + 1)
                throw new ALWellFormedException(GetType().Name, (int)ID);

            // Group 1 must hold this command's number, "13". A different number raises
            // ALCmdIDMismacht, and a non-numeric group makes int.Parse throw FormatException
            // first.
            if (int.Parse(match.Groups[1].Value) != (int)ID)
                throw new ALCmdIDMismacht(GetType().Name, (int)ID);

            // Group 2 is not read. Groups 3 to 11 fill the nine properties from NumOfOvercurrents
            // to MaxDetectedTemperature. Groups 12 to 36 fill the 25 OpTimeAtTemp_ properties in
            // ascending order of their suffix, from m40 up to p80, so shifting one group in the
            // pattern shifts every later property.
            return new DataCounters
            {
                NumOfOvercurrents = match.Groups[3].Value,
                NumOfInrushDetected = match.Groups[4].Value,
                NumOfDeadlines = match.Groups[5].Value,
                NumOfTripsSucceeded = match.Groups[6].Value,
                NumOfTripsFailedNoEnergy = match.Groups[7].Value,
                NumOfTripsFailedCoilBroken = match.Groups[8].Value,
                TotalOperatingTime = match.Groups[9].Value,
                MinDetectedTemperature = match.Groups[10].Value,
                MaxDetectedTemperature = match.Groups[11].Value,
                OpTimeAtTemp_m40 = match.Groups[12].Value,
                OpTimeAtTemp_m35 = match.Groups[13].Value,
                OpTimeAtTemp_m30 = match.Groups[14].Value,
                OpTimeAtTemp_m25 = match.Groups[15].Value,
                OpTimeAtTemp_m20 = match.Groups[16].Value,
                OpTimeAtTemp_m15 = match.Groups[17].Value,
                OpTimeAtTemp_m10 = match.Groups[18].Value,
                OpTimeAtTemp_m05 = match.Groups[19].Value,
                OpTimeAtTemp_p00 = match.Groups[20].Value,
                OpTimeAtTemp_p05 = match.Groups[21].Value,
                OpTimeAtTemp_p10 = match.Groups[22].Value,
                OpTimeAtTemp_p15 = match.Groups[23].Value,
                OpTimeAtTemp_p20 = match.Groups[24].Value,
                OpTimeAtTemp_p25 = match.Groups[25].Value,
                OpTimeAtTemp_p30 = match.Groups[26].Value,
                OpTimeAtTemp_p35 = match.Groups[27].Value,
                OpTimeAtTemp_p40 = match.Groups[28].Value,
                OpTimeAtTemp_p45 = match.Groups[29].Value,
                OpTimeAtTemp_p50 = match.Groups[30].Value,
                OpTimeAtTemp_p55 = match.Groups[31].Value,
                OpTimeAtTemp_p60 = match.Groups[32].Value,
                OpTimeAtTemp_p65 = match.Groups[33].Value,
                OpTimeAtTemp_p70 = match.Groups[34].Value,
                OpTimeAtTemp_p75 = match.Groups[35].Value,
                OpTimeAtTemp_p80 = match.Groups[36].Value

            };
        }

        #endregion // Methods
  
    }
    #endregion // CmdGetOperationCounters

}
