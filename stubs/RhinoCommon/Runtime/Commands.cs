// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: commands (Command, Result, RunMode) and the host's command list.
namespace Rhino.Commands
{
    /// <summary>How a command ended.</summary>
    public enum Result
    {
        Success = 0,
        Cancel = 1,
        Nothing = 2,
        Failure = 3
    }

    /// <summary>How a command was started.</summary>
    public enum RunMode
    {
        Interactive = 0
    }

    /// <summary>A command, run from the command line by its English name.</summary>
    public abstract class Command
    {
        private static readonly List<Command> registered = new();

        public abstract string EnglishName { get; }

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        internal Result Run(RhinoDoc doc) => RunCommand(doc, RunMode.Interactive);

        /// <summary>Makes the command known to the command line; a later one of the same name wins.</summary>
        internal static void Register(Command command) => registered.Add(command);

        /// <summary>Forgets every command (a new host session).</summary>
        internal static void Clear() => registered.Clear();

        /// <summary>The command with this English name (any case), or null.</summary>
        internal static Command Find(string englishName) =>
            registered.LastOrDefault(c => string.Equals(c.EnglishName, englishName, StringComparison.OrdinalIgnoreCase));
    }
}
