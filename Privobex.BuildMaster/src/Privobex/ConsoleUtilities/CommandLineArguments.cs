/*
 * Splits command-line tokens into at most one unprefixed action word and a dictionary of options
 * that start with / or -. Each token is matched against a single pattern, and a second unprefixed
 * token throws.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Privobex.ConsoleUtilities
{
    internal sealed class CommandLineArguments
    {
        /// <summary>
        /// The name stops at the first = or :, so "-out=a:b" gives name "out" and value "a:b",
        /// while "/verbose" gives an empty value.
        /// </summary>
        private static readonly Regex ArgumentRegex = new Regex(@"^(?<prefix>[/-])?(?<param>[^=:]+)([=:](?<value>.*))?$", RegexOptions.Compiled | RegexOptions.Singleline);

        private Dictionary<string, string> options = new Dictionary<string, string>();

        public CommandLineArguments(string[] args)
        {
            if (args == null)
                throw new ArgumentNullException();

            // Leaves ActionArgument null and Options empty.
            if (args.Length == 0)
                return; // no arguments

            string action = null;

            foreach (var arg in args)
            {
                var match = ArgumentRegex.Match(arg);
                var hasPrefix = match.Groups["prefix"].Success;
                var value = match.Groups["value"].Value;

                // Only an empty token, or one starting with = or :, fails to match.
                if (!match.Success)
                    throw new ArgumentException("Invalid argument: " + arg);

                if (!hasPrefix)
                {
                    if (action != null)
                        throw new ArgumentException("Invalid argument: " + arg + " (command " + action + " already specified)");

                    // The whole token is kept, including any =value part.
                    action = arg;
                }
                else
                {
                    // A repeated name keeps its last value, and names are compared
                    // case-sensitively.
                    this.options[match.Groups["param"].Value] = value;
                }
            }

            this.ActionArgument = action;
        }

        public string ActionArgument { get; private set; }
        public IDictionary<string, string> Options
        {
            get { return this.options; }
        }
    }
}
