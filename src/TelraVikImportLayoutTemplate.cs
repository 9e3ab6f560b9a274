/*
 * Lets the user pick a page size from A0 to A3 and imports the matching layout template file from
 * a Resources folder beside the plugin assembly. The import is run as a command-line macro that is
 * posted to the next idle moment, so it starts only after this command has returned.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace TelraVik
{
    public class TelraVikImportLayoutTemplate : Command
    {
        public TelraVikImportLayoutTemplate()
        {
            Instance = this;
        }

        public static TelraVikImportLayoutTemplate Instance { get; private set; }

        public override string EnglishName => "telraVikImportLayoutTemplate";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var pageSizes = new List<string> { "A0", "A1", "A2", "A3" };
            var pageSizeDialog = new PickerDialogBase("Select Layout Template", "Page Size:", pageSizes, "A0");
            var selectedPageSize = pageSizeDialog.ShowModal();
            // An empty or null choice means the dialog was dismissed.
            if (string.IsNullOrEmpty(selectedPageSize)) return Result.Cancel;

            int pageNumber = GetPageNumber(selectedPageSize);
            var assemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var templatePath = Path.Combine(assemblyLocation, "Resources", "LayoutTemplate_" + selectedPageSize + ".3dm");
            // Nothing is posted when the file is missing.
            if (!File.Exists(templatePath)) { RhinoApp.WriteLine("Layout template file not found: " + templatePath); return Result.Failure; }
            // The leading "!" cancels any running command, and the page number selects the layout
            // to import.
            PostMacroOnIdle($"! -ImportLayout \"{templatePath}\" _{pageNumber} _Enter");
            return Result.Success;
        }

        /// <summary>
        /// A0 to A3 map to 1 to 4; any other text falls back to 1.
        /// </summary>
        private static int GetPageNumber(string pageSize)
        {
            if (pageSize == "A0") return 1;
            if (pageSize == "A1") return 2;
            if (pageSize == "A2") return 3;
            if (pageSize == "A3") return 4;
            return 1;
        }

        private static void PostMacroOnIdle(string macro)
        {
            EventHandler handler = null;
            handler = (s, e) =>
            {
                // The handler detaches itself first, so the macro runs exactly once.
                RhinoApp.Idle -= handler;
                RhinoApp.WriteLine("Running: " + macro);
                var ok = RhinoApp.RunScript(macro, true);
                RhinoApp.WriteLine($"RunScript returned: {ok}");
            };
            RhinoApp.Idle += handler;
        }
    }
}
