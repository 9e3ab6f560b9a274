/*
 * Toggles the TelraVik panel: closes it when visible, otherwise opens it, echoing the new state to
 * the command line.
 */
using Rhino;
using Rhino.UI;
using Rhino.Commands;
 
using Rhino.DocObjects;
using Rhino.Geometry;
using TelraVik.Services;
using TelraVik.Models;



namespace TelraVik
{

    public class TelraVikTogglePanel : Command
    {
        public TelraVikTogglePanel() { Instance = this; }
        public static TelraVikTogglePanel Instance { get; private set; }

        public override string EnglishName => "telraVik";
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var id = TelraVikPanelHost.PanelId;
            // The host's panel id is used for both the visibility check and the open or close
            // call, and the command reports Success either way.
            if (Panels.IsPanelVisible(id))
            {
                Panels.ClosePanel(id);
                RhinoApp.WriteLine("TelraVik panel hidden");
            }
            else
            {
                Panels.OpenPanel(id);
                RhinoApp.WriteLine("TelraVik panel shown");
            }
            return Result.Success;
        }
    }
}
