using System;
using System.Collections.Generic;
using System.Text;

namespace xDefrag.Helpers
{
    /// <summary>
    /// Splits a command line into its arguments as Windows does, the program's own path first.
    /// </summary>
    public class Comandline
    {
        /// <summary>
        /// Spaces outside quotes end an argument. A quote opens or closes a group. Backslashes are
        /// plain unless they stand before a quote: each pair gives one backslash, and an odd one
        /// left over makes the quote a plain quote, so "C:\" gives C:".
        /// </summary>
        public string[] ParseCommandLine(string commandLine)
        {
            List<string> arguments = new List<string>();
            StringBuilder argument = new StringBuilder();
            bool inArgument = false;
            bool quoted = false;
            int backslashes = 0;

            foreach (char c in commandLine)
            {
                if (c == '\\')
                {
                    backslashes++;
                    inArgument = true;
                    continue;
                }

                if (c == '"')
                {
                    argument.Append('\\', backslashes / 2);
                    if (backslashes % 2 == 1)
                    {
                        argument.Append('"');
                    }
                    else
                    {
                        quoted = !quoted;
                    }
                    backslashes = 0;
                    inArgument = true;
                    continue;
                }

                argument.Append('\\', backslashes);
                backslashes = 0;

                if (Char.IsWhiteSpace(c) && !quoted)
                {
                    if (inArgument)
                    {
                        arguments.Add(argument.ToString());
                    }
                    argument.Length = 0;
                    inArgument = false;
                }
                else
                {
                    argument.Append(c);
                    inArgument = true;
                }
            }

            argument.Append('\\', backslashes);
            if (inArgument)
            {
                arguments.Add(argument.ToString());
            }

            return arguments.ToArray();
        }
    }
}
