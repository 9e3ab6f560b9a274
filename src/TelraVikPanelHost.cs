/*
 * Wraps TelraVikPanel in a panel that implements Rhino's IPanel so it can be hosted as a dockable
 * panel. If building the inner panel throws, the constructor shows a red label instead. The shown,
 * hidden and closing notifications take no action.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.UI;
using System;
using System.Runtime.InteropServices;

namespace TelraVik
{
    [System.Runtime.InteropServices.Guid("8f4c0b3e-5d7a-4e8f-9c2a-1b3c4d5e6f7a")]
    public class TelraVikPanelHost : Panel, IPanel
    {
        private TelraVikPanel _panel;
        
        /// <summary>
        /// Read from the class's Guid attribute through Type.GUID, so changing that attribute
        /// changes the panel id.
        /// </summary>
        public static Guid PanelId => typeof(TelraVikPanelHost).GUID;
        
        public TelraVikPanelHost()
        {
            try
            {
                // TelraVikPanel handles its own build errors, so this catch only runs for failures
                // outside that handler.
                _panel = new TelraVikPanel();
                Content = _panel;
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine("TelraVikPanelHost error: " + ex.Message);
                Content = new Label { Text = "Panel failed to load", TextColor = Colors.Red };
            }
        }
        
        public void PanelShown(uint documentSerialNumber, ShowPanelReason reason)
        {
        }
        
        public void PanelHidden(uint documentSerialNumber, ShowPanelReason reason)
        {
        }
        
        public void PanelClosing(uint documentSerialNumber, bool onCloseDocument)
        {
        }
    }
}
