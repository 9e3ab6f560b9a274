/*
 * Builds and parses level clipping-plane names of the form level_type_viewtype_ClippingPlane. It
 * also derives the expected clipping-plane name from a named view whose first underscore segment
 * is rcp or floorPlan. For named views, viewports and section lines, it produces unused names by
 * counting upward until a lookup against the document finds no case-insensitive match. Section
 * names are found through MetadataService.GetSectionLineMetadata on each document object.
 */
using System;
using System.Linq;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;

namespace TelraVik.Services
{
    internal static class NamingService
    {
        internal static string MakeClippingPlaneName(string levelName, string levelType, bool isRcp)
        {
            string viewTypePart = isRcp ? "RCP" : "FloorPlan";
            // Example: ("L1", "SSL", false) gives "L1_SSL_FloorPlan_ClippingPlane".
            return $"{levelName}_{levelType}_{viewTypePart}_ClippingPlane";
        }

        internal static bool TryParseClippingPlaneName(string name, out string levelName, out string levelType, out bool isRcp)
        {
            levelName = null;
            levelType = null;
            isRcp = false;

            if (string.IsNullOrWhiteSpace(name))
                return false;

            // RemoveEmptyEntries drops empty segments, so doubled or edge underscores in a level
            // name do not survive a round trip: "A__B" comes back as "A_B".
            var parts = name.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
            // At least one level-name segment is needed, plus the type, view-type and suffix
            // segments.
            if (parts.Length < 4)
                return false;

            var last = parts[parts.Length - 1];
            var viewType = parts[parts.Length - 2];
            // The level type is taken as exactly one segment, so any underscores before it belong
            // to the level name. Example: "Level_2_SSL_RCP_ClippingPlane" gives levelName
            // "Level_2", levelType "SSL", isRcp true.
            var levelTypePart = parts[parts.Length - 3];

            if (!string.Equals(last, "ClippingPlane", StringComparison.OrdinalIgnoreCase))
                return false;

            isRcp = string.Equals(viewType, "RCP", StringComparison.OrdinalIgnoreCase);
            if (!isRcp)
            {
                // Besides RCP, only FloorPlan is accepted
                if (!string.Equals(viewType, "FloorPlan", StringComparison.OrdinalIgnoreCase))
                    return false;
            }

            levelType = levelTypePart;
            // The level name is rebuilt from every segment ahead of the last three.
            levelName = string.Join("_", parts, 0, parts.Length - 3);
            return !string.IsNullOrWhiteSpace(levelName);
        }

        internal static bool TryGetExpectedClippingPlaneNameFromView(string namedView, out string expectedName, out string levelName, out string levelType, out bool isRcp)
        {
            expectedName = null;
            levelName = null;
            levelType = null;
            isRcp = false;

            if (string.IsNullOrWhiteSpace(namedView))
                return false;

            var parts = namedView.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2)
                return false;

            var viewTypePart = parts[0];
            // The view type is matched case-insensitively, and the level type is fixed by it: rcp
            // maps to Ceiling, and floorPlan maps to SSL.
            isRcp = string.Equals(viewTypePart, "rcp", StringComparison.OrdinalIgnoreCase);
            var isFloorPlan = string.Equals(viewTypePart, "floorPlan", StringComparison.OrdinalIgnoreCase);
            if (!isRcp && !isFloorPlan)
                return false;

            levelType = isRcp ? "Ceiling" : "SSL";
            // Example: "floorPlan_Level_2" gives levelName "Level_2" and expectedName
            // "Level_2_SSL_FloorPlan_ClippingPlane".
            levelName = string.Join("_", parts, 1, parts.Length - 1);
            expectedName = MakeClippingPlaneName(levelName, levelType, isRcp);
            return true;
        }

        internal static string GenerateUniqueViewName(RhinoDoc doc, string viewType, string levelName)
        {
            var baseName = viewType + "_" + levelName;

            if (!IsNamedViewNameTaken(doc, baseName))
                return baseName;

            // The bare base name counts as the first, so suffixes start at _02. D2 pads to at
            // least two digits, giving "_02" up to "_99" and then "_100".
            int counter = 2;
            while (true)
            {
                string candidateName = $"{baseName}_{counter:D2}";
                // Every candidate rescans all named views, so the cost grows with the number of
                // suffixes already taken.
                if (!IsNamedViewNameTaken(doc, candidateName))
                    return candidateName;
                counter++;
            }
        }

        private static bool IsNamedViewNameTaken(RhinoDoc doc, string name)
        {
            return doc.NamedViews.Any(nv =>
                string.Equals(nv.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        internal static string GenerateUniqueViewportName(RhinoDoc doc, string viewType, string levelName)
        {
            var baseName = viewType + "_" + levelName;

            if (!IsViewportNameTaken(doc, baseName))
                return baseName;

            int counter = 2;
            while (true)
            {
                string candidateName = $"{baseName}_{counter:D2}";
                if (!IsViewportNameTaken(doc, candidateName))
                    return candidateName;
                counter++;
            }
        }

        private static bool IsViewportNameTaken(RhinoDoc doc, string name)
        {
            // Views without an active viewport are skipped rather than compared.
            return doc.Views.Any(view =>
                view?.ActiveViewport != null &&
                string.Equals(view.ActiveViewport.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        internal static string GenerateUniqueSectionName(RhinoDoc doc)
        {
            // Section numbering starts at 01 and returns the lowest free number. If "Section 01"
            // and "Section 03" exist, this returns "Section 02".
            int counter = 1;
            while (true)
            {
                string candidateName = $"Section {counter:D2}";
                if (!IsSectionNameTaken(doc, candidateName))
                    return candidateName;
                counter++;
            }
        }

        private static bool IsSectionNameTaken(RhinoDoc doc, string sectionName)
        {
            foreach (var obj in doc.Objects)
            {
                // A null result means the object carries no section-line metadata, and the object
                // is ignored.
                var metadata = MetadataService.GetSectionLineMetadata(obj);
                if (metadata != null &&
                    string.Equals(metadata.SectionName, sectionName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
