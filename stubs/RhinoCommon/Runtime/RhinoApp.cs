// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: the command line (RhinoApp: output, macros and their tokens, Idle).
using System.Globalization;
using System.Text.RegularExpressions;
using Rhino.Commands;

namespace Rhino
{
    /// <summary>The application's command line: output to standard output, macros, the Idle event.</summary>
    public static class RhinoApp
    {
        private static Queue<string> tokens = new();
        private static int depth;
        private static bool idling;

        /// <summary>Raised once after each macro run from outside a command.</summary>
        public static event EventHandler Idle;

        /// <summary>Writes a line to the command history (standard output).</summary>
        public static void WriteLine(string message) => Console.WriteLine(message);

        /// <summary>Lets pending window messages run; the stand-in has none.</summary>
        public static void Wait()
        {
        }

        /// <summary>
        /// Runs a macro as typed: tokens split at white space, double quotes group. A leading <c>!</c> is skipped,
        /// the first token names a command (leading <c>_</c> and <c>-</c> dropped, any case), and the other tokens
        /// answer that command's prompts in order; tokens left over are dropped. A macro run from inside a command
        /// runs at once. Returns false for an unknown command and for a result other than Success or Nothing.
        /// </summary>
        public static bool RunScript(string script, bool echo)
        {
            if (echo)
            {
                WriteLine("Command: " + script);
            }
            var outer = tokens;
            tokens = new Queue<string>(Regex.Matches(script, "\"([^\"]*)\"|\\S+")
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value));
            depth++;
            bool ok;
            try
            {
                ok = RunCommand();
            }
            finally
            {
                depth--;
                tokens = outer;
            }
            if (depth == 0 && !idling)
            {
                idling = true;
                try
                {
                    Idle?.Invoke(null, EventArgs.Empty);
                }
                finally
                {
                    idling = false;
                }
            }
            return ok;
        }

        private static bool RunCommand()
        {
            var name = NextToken()?.TrimStart('!');
            if (name == "")
            {
                name = NextToken();
            }
            if (name == null)
            {
                return false;
            }
            name = name.TrimStart('_', '-');
            var command = Command.Find(name);
            if (command == null)
            {
                WriteLine($"Unknown command: {name}");
                return false;
            }
            try
            {
                var result = command.Run(RhinoDoc.ActiveDoc);
                return result == Result.Success || result == Result.Nothing;
            }
            catch (Exception ex)
            {
                WriteLine($"Command {command.EnglishName} failed: {ex}");
                return false;
            }
        }

        /// <summary>The macro's next token, or null when it has run out.</summary>
        internal static string NextToken() => tokens.Count > 0 ? tokens.Dequeue() : null;

        /// <summary>True when the token is the given keyword, such as <c>_Enter</c> or <c>_Cancel</c> (any case).</summary>
        internal static bool IsKeyword(string token, string keyword) => string.Equals(token, keyword, StringComparison.OrdinalIgnoreCase);

        /// <summary>Reads a token as a number, with a decimal point whatever the culture.</summary>
        internal static bool TryNumber(string token, out double value) =>
            double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        /// <summary>Forgets pending tokens and Idle handlers (a new host session).</summary>
        internal static void Reset()
        {
            tokens.Clear();
            Idle = null;
        }
    }
}
