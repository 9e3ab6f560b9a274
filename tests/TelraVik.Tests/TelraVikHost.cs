using System.Globalization;
using Rhino;
using Rhino.Runtime;
using Xunit;

// Eto's handler tables are not thread-safe, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelraVik.Tests
{
    /// <summary>
    /// Starts the host stand-in with a new document and the plug-in loaded as Rhino loads it, and runs
    /// macros as the command line does, keeping what they print.
    /// </summary>
    public sealed class TelraVikHost : IDisposable
    {
        private readonly StringWriter _output = new StringWriter();
        private readonly TextWriter _console = Console.Out;

        public RhinoDoc Doc { get; }

        public TelraVikHost()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Console.SetOut(_output);
            Doc = Host.Start();
            Host.LoadPlugIn(typeof(TelraVikPlugin).Assembly);
        }

        /// <summary>
        /// Everything the command line has printed so far
        /// </summary>
        public string Output => _output.ToString();

        /// <summary>
        /// Runs each macro in turn and returns what they printed
        /// </summary>
        public string Run(params string[] macros)
        {
            int start = _output.GetStringBuilder().Length;
            foreach (var macro in macros)
            {
                RhinoApp.RunScript(macro, true);
            }
            return Output.Substring(start);
        }

        public void Dispose()
        {
            Host.DialogHook = null;
            Console.SetOut(_console);
        }
    }
}
