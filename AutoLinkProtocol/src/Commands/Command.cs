/*
 * Base for every protocol command: a COMM frame whose payload is regenerated from CmdPayload each
 * time it is formatted. After the link layer stores a reply in ResponsePayload, ParseResponse
 * first rejects protocol-error replies. It then matches the subclass pattern and checks the echoed
 * ID and result code. Finally it hands the match to the subclass Parse and stores the result in
 * Data.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

using AutoLinkProtocol.Exceptions;
using CommonData;

namespace AutoLinkProtocol.Commands
{
    public abstract class Command : Frame
    {
        #region  Abstract Properties

        /// <summary>
        /// Bit mask read by CmdFactory; a command is offered for a version only if all that
        /// version's bits are set here.
        /// </summary>
        public abstract int SupportedVersion { get; }
        public abstract Cmds ID { get; }
        public abstract string CmdPayload { get; }
        public abstract string PatternResponsePayload { get; }
        public abstract string Description { get; }

        #endregion

        #region Properties

        public AppCode ResponseCode { get; set; }
        public String ResponsePayload { get; set; }
        /// <summary>
        /// Set by AppLayer.Execute before the command is sent.
        /// </summary>
        public ProtocolVersion VersionID { get; set; }
        public IData Data { get; set; }

        #endregion

        #region Constructors

        public Command() : base(Frame.FCode.COMM)
        { }

        protected abstract IData Parse(Match match);

        private void CheckProtocolError(Match match)
        {
            if (match.Success)
            {
                throw new ALProtocolException(string.Format("Code Protocol Exception: {0}", match.Groups[0].Value));
            }
        }
        private void CheckConsistency(Match match)
        {
            // Groups.Count follows the pattern, not the input, so a count below 3 means the
            // pattern lacks the ID group (1) and the result group (2).
            if (!match.Success || match.Groups.Count < 3)
            {
                throw new ALWellFormedException(String.Format("An error occurred in {0} command", this.Description), (int)this.ID);
            }

            if (int.Parse(match.Groups[1].Value) != (int)this.ID)
            {
                throw new ALCmdIDMismacht(match.Groups[0].Value, (int)this.ID);
            }

            int val = int.Parse(match.Groups[2].Value);
            // ResponseCode is stored before the check, so it stays readable after the exception is
            // thrown.
            this.ResponseCode = (AppCode)val;

            if (this.ResponseCode != AppCode.OK)
            {
                throw new ALResponseCodeException(string.Format("{0} Response Code: {1} ID: {2}", this.Description, ResponseCode, this.ID), (int)this.ID);
            }
        }
        
        public void ParseResponse()
        {
            try
            {
                // A reply such as 255/2 counts as a protocol error for any command and is rejected
                // before the command's own pattern is tried.
                Match decodeMatch = Regex.Match(ResponsePayload, RegExPatterns.PROTOCOL_ERROR);

                CheckProtocolError(decodeMatch);

                decodeMatch = Regex.Match(ResponsePayload, this.PatternResponsePayload);

                CheckConsistency(decodeMatch);

                this.Data = Parse(decodeMatch);
            }
            catch (ALCmdIDMismacht ex)
            {
                throw ex;
            }
            catch (ALResponseCodeException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }


        }
        #endregion
        public override string ToString()
        {
            // Payload is refreshed on every call so the frame always carries the current
            // CmdPayload; the link layer formats commands only through this method.
            this.Payload = this.CmdPayload;
            return base.ToString();
        }
    }

}
