/*
 * Reads the device configuration and validates it before handing it on. Parse checks the group
 * count and the echoed command number, then copies groups 3 to 14 into a DataConfiguration in the
 * same order CmdWriteConfiguration writes them. It then checks the fields one after another and
 * throws ALWellFormedException, naming the field and the bad value, at the first failure.
 * RFChannel and ZeroCurrent are copied without any check.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;
using AutoLinkProtocol.Exceptions;
using CommonData;

#endregion // Using directives

namespace AutoLinkProtocol.Commands.List
{
    #region CmdReadConfiguration

    public class CmdReadConfiguration : Command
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
                return Cmds.READ_CONFIGURATION;
            }
        }

        public override string CmdPayload
        {
            get
            {
                // READ_CONFIGURATION is seventh in Cmds, so the request is "6".
                return String.Format("{0}", (int)ID);
            }
        }

        public override string PatternResponsePayload
        {
            get
            {
                return RegExPatterns.READ_CONFIGURATION;
            }
       }

        public override String Description
        {
            get { return "ReadConfiguration"; }
        }

        #endregion // Properties


        #region Methods

        protected override IData Parse(Match match)
        {
            if (match.Groups.Count != RegExPatterns.READ_CONFIGURATION_NUM_FIELDS + 1)
                throw new ALWellFormedException(GetType().Name, (int)ID);

            // Group 1 must echo "6"; otherwise ALCmdIDMismacht is raised.
            if (int.Parse(match.Groups[1].Value) != (int)ID)
                throw new ALCmdIDMismacht(GetType().Name, (int)ID);

            DataConfiguration res = new DataConfiguration
            {
                ConfNameAndRev = match.Groups[3].Value,
                ConfTimestamp = match.Groups[4].Value,
                RFChannel = match.Groups[5].Value,
                NetworkPin = match.Groups[6].Value,
                DeviceID = match.Groups[7].Value,
                PresetCurrent = match.Groups[8].Value,
                PresetCount = match.Groups[9].Value,
                ResetTime = match.Groups[10].Value,
                ZeroCurrent = match.Groups[11].Value,
                LineFrequency = match.Groups[12].Value,
                InRushDetectionLevel = match.Groups[13].Value,
                DeviceType = match.Groups[14].Value,
            };

            // Accepts 1 to 16 printable ASCII characters from space to tilde, except '/' (0x2F)
            // and '|' (0x7C); '/' is the field separator in the write payload.
            if(!Regex.IsMatch(res.ConfNameAndRev, "^([\\x20-\\x2E\\x30-\\x7B\\x7D-\\x7E]{1,16})$"))
                throw new ALWellFormedException(String.Format("ConfNameAndRev Error {0}", res.ConfNameAndRev), (int)ID);

            try {
                // Seconds are accepted with or without up to three fractional digits, because FFF
                // allows none. The invariant culture keeps parsing independent of the host locale.
                // Only success matters here, since the parsed value is discarded.
                DateTime.ParseExact(res.ConfTimestamp, "yyyy-MM-dd HH:mm:ss.FFF", CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                throw new ALWellFormedException(String.Format("ConfTimestamp Error {0}", res.ConfTimestamp), (int)ID);
            }

            // Requires exactly four ASCII digits, and leading zeros are allowed, as in "0042".
            if (!Regex.IsMatch(res.NetworkPin, "^([0-9]{4})$"))
                throw new ALWellFormedException(String.Format("NetworkPin Error {0}", res.NetworkPin), (int)ID);

            if (!Regex.IsMatch(res.DeviceID, "^([1-3])$"))
                throw new ALWellFormedException(String.Format("DeviceID Error {0}", res.DeviceID), (int)ID);

            // The bounds are inclusive: "10" and "200" pass, while "9" and "201" fail. A non-digit
            // value makes int.Parse throw FormatException before the range test runs.
            if (int.Parse(res.PresetCurrent) < 10 || int.Parse(res.PresetCurrent) > 200)
                throw new ALWellFormedException(String.Format("PresetCurrent Error {0}", res.PresetCurrent), (int)ID);

            if (!Regex.IsMatch(res.PresetCount, "^([1-4])$"))
                throw new ALWellFormedException(String.Format("PresetCount Error {0}", res.PresetCount), (int)ID);

            // Inclusive range of 10 to 300, parsed the same way as PresetCurrent.
            if (int.Parse(res.ResetTime) < 10 || int.Parse(res.ResetTime) > 300)
                throw new ALWellFormedException(String.Format("ResetTime Error {0}", res.ResetTime), (int)ID);

            // Only the exact strings "50" or "60" are accepted.
            if (!Regex.IsMatch(res.LineFrequency, "^(50|60)$"))
                throw new ALWellFormedException(String.Format("LineFrequency Error {0}", res.LineFrequency), (int)ID);

            // Inclusive range of 10 to 40.
            if (int.Parse(res.InRushDetectionLevel) < 10 || int.Parse(res.InRushDetectionLevel) > 40)
                throw new ALWellFormedException(String.Format("InRushDetectionLevel Error {0}", res.InRushDetectionLevel), (int)ID);

            if (!Regex.IsMatch(res.DeviceType, "^([1-3])$"))
                throw new ALWellFormedException(String.Format("DeviceType Error {0}", res.DeviceType), (int)ID);

            return res;
        }

        #endregion // Methods
  
    }
    #endregion // CmdReadConfiguration

}
