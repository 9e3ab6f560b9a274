// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: Rhino.UI (panels, the Eto main window, the save-file dialog).
using Rhino.PlugIns;

namespace Rhino.UI
{
    /// <summary>How many instances a panel has: one per document (the only kind the plug-in registers).</summary>
    public enum PanelType
    {
        PerDoc = 0
    }

    /// <summary>Why a panel was shown or hidden.</summary>
    public enum ShowPanelReason
    {
        Show = 0,
        Hide = 1
    }

    /// <summary>Notifications a panel gets from the host.</summary>
    public interface IPanel
    {
        void PanelShown(uint documentSerialNumber, ShowPanelReason reason);

        void PanelHidden(uint documentSerialNumber, ShowPanelReason reason);

        void PanelClosing(uint documentSerialNumber, bool onCloseDocument);
    }

    /// <summary>The registered panel types by id (the type's Guid); opening one creates it the first time.</summary>
    public static class Panels
    {
        private static readonly Dictionary<Guid, Type> types = new();
        private static readonly Dictionary<Guid, object> created = new();
        private static readonly HashSet<Guid> visible = new();

        public static void RegisterPanel(PlugIn plugin, Type type, string caption, Eto.Drawing.Icon icon, PanelType panelType) =>
            types[type.GUID] = type;

        public static bool IsPanelVisible(Guid panelId) => visible.Contains(panelId);

        /// <summary>Creates the panel if needed, shows it and tells it so; an unregistered id does nothing.</summary>
        public static void OpenPanel(Guid panelId)
        {
            if (!types.TryGetValue(panelId, out var type) || !visible.Add(panelId))
            {
                return;
            }
            if (!created.TryGetValue(panelId, out var panel))
            {
                created[panelId] = panel = Activator.CreateInstance(type);
            }
            (panel as IPanel)?.PanelShown(0, ShowPanelReason.Show);
        }

        /// <summary>Hides the panel (it is kept for the next opening) and tells it so.</summary>
        public static void ClosePanel(Guid panelId)
        {
            if (visible.Remove(panelId))
            {
                (created[panelId] as IPanel)?.PanelHidden(0, ShowPanelReason.Hide);
            }
        }

        /// <summary>The panel's instance, or null when it was never opened.</summary>
        public static object GetPanel(Guid panelId) => created.GetValueOrDefault(panelId);

        /// <summary>Forgets every panel (a new host session).</summary>
        internal static void Clear()
        {
            types.Clear();
            created.Clear();
            visible.Clear();
        }
    }

    /// <summary>Rhino's Eto application window.</summary>
    public static class RhinoEtoApp
    {
        /// <summary>The main window dialogs are shown over; none here, so they have no owner.</summary>
        public static Eto.Forms.Window MainWindow => null;
    }

    /// <summary>
    /// The save-file dialog: the macro's next token is the file name; <c>_Enter</c> keeps the suggested one,
    /// <c>_Cancel</c> or no token left cancels.
    /// </summary>
    public class SaveFileDialog
    {
        public string Filter { get; set; }

        public string FileName { get; set; }

        public string Title { get; set; }

        public bool ShowSaveDialog()
        {
            var token = RhinoApp.NextToken();
            RhinoApp.WriteLine($"{Title}: {token ?? "_Cancel"}");
            if (token == null || RhinoApp.IsKeyword(token, "_Cancel"))
            {
                return false;
            }
            if (!RhinoApp.IsKeyword(token, "_Enter"))
            {
                FileName = token;
            }
            return true;
        }
    }
}
