using Rhino;
using System;

namespace TelraVik
{
    /// <summary>
    /// TelraVik plugin for architectural drawing automation
    /// </summary>
    public class TelraVikPlugin : Rhino.PlugIns.PlugIn
    {
        public TelraVikPlugin()
        {
            Instance = this;
        }

        /// <summary>
        /// The singleton instance of the TelraVik plugin
        /// </summary>
        public static TelraVikPlugin Instance { get; private set; }

        /// <summary>
        /// Called when the plugin is loaded
        /// </summary>
        /// <param name="errorMessage">Error message if loading fails</param>
        /// <returns>Load return code</returns>
        protected override Rhino.PlugIns.LoadReturnCode OnLoad(ref string errorMessage)
        {
            try
            {
                // Register the main dockable panel
                Rhino.UI.Panels.RegisterPanel(this, typeof(TelraVikPanelHost), "TelraVik", null, Rhino.UI.PanelType.PerDoc);
                
                RhinoApp.WriteLine("TelraVik plugin loaded successfully");
                return Rhino.PlugIns.LoadReturnCode.Success;
            }
            catch (Exception ex)
            {
                errorMessage = $"Failed to load TelraVik plugin: {ex.Message}";
                RhinoApp.WriteLine(errorMessage);
                return Rhino.PlugIns.LoadReturnCode.ErrorShowDialog;
            }
        }

        /// <summary>
        /// Called when the plugin is being unloaded
        /// </summary>
        protected override void OnShutdown()
        {
            try
            {
                RhinoApp.WriteLine("TelraVik plugin shutdown");
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine($"Error during TelraVik plugin shutdown: {ex.Message}");
            }
            
            // Logging errors are caught so that base.OnShutdown always runs.
            base.OnShutdown();
        }
    }
}
