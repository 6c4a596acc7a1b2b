/*
 * Splits a command line into arguments by whitespace outside double quotes, dropping the quotes
 * themselves. After the program's path, arguments matching the flag pattern are flags, and the
 * first argument that is not a flag becomes Argument.
 */
namespace WpfTools
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Splits a whole command line (the program's path first) into arguments, honouring quotes.
    /// A flag is -name or /name; the first other argument after the program's path is Argument.
    /// </summary>
    public class CommandLineParser
    {
        /// <summary>
        /// The name after "-" or "/" may hold only word characters, so "-x=1" is not a flag and can
        /// become Argument.
        /// </summary>
        private static readonly Regex flag = new Regex(@"^[-/](\w+)$");

        private readonly List<string> args = new List<string>();

        public string Argument { get; private set; }

        public CommandLineParser(string commandLine)
        {
            var arg = new StringBuilder();
            bool quoted = false, started = false;
            foreach (char c in commandLine ?? "")
            {
                // A quote toggles quoting and marks the argument as started, so "" gives an empty
                // argument and a"b c" gives "ab c".
                if (c == '"')
                {
                    quoted = !quoted;
                    started = true;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (started)
                    {
                        args.Add(arg.ToString());
                    }
                    arg.Clear();
                    started = false;
                }
                else
                {
                    arg.Append(c);
                    started = true;
                }
            }
            if (started)
            {
                args.Add(arg.ToString());
            }
            Argument = args.Skip(1).FirstOrDefault(a => !flag.IsMatch(a));
        }

        public bool HasFlag(string name)
        {
            // Names compare case-insensitively, so "/Verbose" matches HasFlag("verbose").
            return args.Skip(1).Any(a => flag.IsMatch(a) && string.Equals(flag.Match(a).Groups[1].Value, name, System.StringComparison.OrdinalIgnoreCase));
        }
    }
}
