// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: plug-ins (PlugIn, LoadReturnCode) and the host's start (Rhino.Runtime.Host) for the example and the tests.
using System.Reflection;
using Dialog = Eto.Forms.Dialog;
using Rhino.Commands;
using Rhino.PlugIns;
using Rhino.UI;

namespace Rhino.PlugIns
{
    /// <summary>What a plug-in's OnLoad reports.</summary>
    public enum LoadReturnCode
    {
        Success = 1,
        ErrorShowDialog = 0
    }

    /// <summary>A plug-in: created by the host, which then calls <see cref="OnLoad"/>.</summary>
    public abstract class PlugIn
    {
        protected virtual LoadReturnCode OnLoad(ref string errorMessage) => LoadReturnCode.Success;

        /// <summary>Called when the host closes; the stand-in host never closes.</summary>
        protected virtual void OnShutdown()
        {
        }

        internal LoadReturnCode Load(ref string errorMessage) => OnLoad(ref errorMessage);
    }
}

namespace Rhino.Runtime
{
    /// <summary>
    /// The stand-in host's own entry points (not RhinoCommon's): start a session with a new document, load a
    /// plug-in as Rhino does, and let a test drive modal dialogs itself.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// When set, a modal Eto dialog calls this instead of taking macro tokens; the dialog is closed afterwards
        /// if the hook did not close it (e.g. click <c>dialog.DefaultButton</c> after setting its controls).
        /// </summary>
        public static Action<Dialog> DialogHook { get; set; }

        /// <summary>
        /// Starts a host session: the Eto platform and application (once), no commands but the built-in ones, no
        /// panels, no pending Idle handlers, and a new empty document (model and page units metres) as ActiveDoc.
        /// </summary>
        public static RhinoDoc Start()
        {
            EtoPlatform.Start();
            Command.Clear();
            Panels.Clear();
            RhinoApp.Reset();
            BuiltInCommands.Register();
            return RhinoDoc.CreateHeadless(null);
        }

        /// <summary>Loads the plug-in in the assembly file at this path (see <see cref="LoadPlugIn(Assembly)"/>).</summary>
        public static PlugIn LoadPlugIn(string assemblyPath) => LoadPlugIn(Assembly.LoadFrom(assemblyPath));

        /// <summary>
        /// As Rhino does: creates the assembly's PlugIn subclass, calls OnLoad, then creates every Command subclass.
        /// Throws when OnLoad fails.
        /// </summary>
        public static PlugIn LoadPlugIn(Assembly assembly)
        {
            var types = assembly.GetTypes().Where(t => !t.IsAbstract).ToList();
            var plugIn = (PlugIn)Activator.CreateInstance(types.Single(t => t.IsSubclassOf(typeof(PlugIn))));
            string errorMessage = null;
            if (plugIn.Load(ref errorMessage) != LoadReturnCode.Success)
            {
                throw new InvalidOperationException(errorMessage);
            }
            foreach (var type in types.Where(t => t.IsSubclassOf(typeof(Command))))
            {
                Command.Register((Command)Activator.CreateInstance(type));
            }
            return plugIn;
        }
    }
}
