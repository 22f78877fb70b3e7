/*
 * Cursor into an execution's log that round-trips as a short string: "L{seq1},{seq2}" for legacy
 * logs, "S{seq1}" for scoped logs and "U" otherwise.
 */
using System;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Executions
{
    internal readonly struct ExecutionLogToken
    {
        public ExecutionLogToken(Mode mode, int seq1 = 0, int seq2 = 0)
        {
            this.seq1 = seq1;
            this.seq2 = seq2;
            this.mode = mode;
        }

        public int seq1 { get; }
        public int seq2 { get; }
        public Mode mode { get; }

        /// <summary>
        /// Blank input, an unrecognized first letter (including "U") and a legacy form without
        /// exactly two comma parts all yield default, whose mode is Unknown. Non-numeric digits
        /// make int.Parse throw. Example: "L12,7" gives Legacy with seq1 12 and seq2 7.
        /// </summary>
        public static ExecutionLogToken Parse(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return default;

            if (s[0] == 'L')
            {
                var parts = s.Substring(1).Split(',');
                if (parts.Length != 2)
                    return default;

                return new ExecutionLogToken(ExecutionLogToken.Mode.Legacy, int.Parse(parts[0]), int.Parse(parts[1]));
            }
            else if (s[0] == 'S')
            {
                return new ExecutionLogToken(ExecutionLogToken.Mode.Scoped, int.Parse(s.Substring(1)));
            }
            else
            {
                return default;
            }
        }

        public override string ToString()
        {
            if (this.mode == Mode.Legacy)
            {
                return "L" + this.seq1 + "," + this.seq2;
            }
            else if (this.mode == Mode.Scoped)
            {
                // seq2 is not written, so a scoped token parses back with seq2 zero.
                return "S" + this.seq1;
            }
            else
            {
                return "U";
            }
        }

        public enum Mode
        {
            /// <summary>
            /// Unknown is the first member, so a default token has this mode.
            /// </summary>
            Unknown,
            Legacy,
            Scoped
        }
    }
}
