using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace TelraVik.Services
{
    /// <summary>
    /// Centralized service for managing TelraVik metadata on Rhino objects.
    /// Provides a robust alternative to layer-based level discovery by storing
    /// all relevant information directly on the objects.
    /// </summary>
    public static class MetadataService
    {
        // UserString keys for level line metadata
        private const string KEY_LEVEL_NAME = "TelraVik:LevelName";
        /// <summary>
        /// These keys are shared by level lines, clipping planes and layers; an object tagged as
        /// both line and plane passes both readers.
        /// </summary>
        private const string KEY_LEVEL_TYPE = "TelraVik:LevelType"; // "SSL" or "Ceiling"

        // UserString keys for clipping plane metadata
        private const string KEY_VIEW_TYPE = "TelraVik:ViewType"; // "FloorPlan" or "RCP"
        private const string KEY_NAMED_VIEW = "TelraVik:NamedView";
        /// <summary>
        /// Distances are stored as fixed six-decimal strings; reading them back loses anything
        /// finer, e.g. 1.23456789 becomes 1.234568.
        /// </summary>
        private const string KEY_CUT_DISTANCE = "TelraVik:CutDistance";
        private const string KEY_VIEW_DEPTH = "TelraVik:ViewDepth";

        // UserString key for layer role
        private const string KEY_LAYER_ROLE = "TelraVik:Role";
        
        // UserString keys for section line metadata  
        private const string KEY_SECTION_NAME = "TelraVik:SectionName";
        private const string KEY_SECTION_DEPTH = "TelraVik:SectionDepth";
        private const string KEY_SECTION_INFINITE = "TelraVik:SectionInfinite";
        private const string KEY_SECTION_FLIPPED = "TelraVik:SectionFlipped";
        private const string KEY_LEVEL_HEIGHT = "TelraVik:LevelHeight";

        /// <summary>
        /// Tags a line object with level information.
        /// </summary>
        /// <param name="lineObj">The RhinoObject representing the line to tag.</param>
        /// <param name="levelName">The name of the level this line belongs to.</param>
        /// <param name="levelType">The type of the level (SSL or Ceiling).</param>
        /// <param name="height">The height of the level line.</param>
        public static void TagLevelLine(
            RhinoObject lineObj,
            string levelName,
            string levelType,
            double height
        )
        {
            // Objects without attributes are skipped silently; nothing signals that tagging did
            // not happen.
            if (lineObj?.Attributes == null)
                return;

            lineObj.Attributes.SetUserString(KEY_LEVEL_NAME, levelName);
            lineObj.Attributes.SetUserString(KEY_LEVEL_TYPE, levelType);
            // Numbers are written and read with the invariant culture, so a document reads the
            // same under any locale.
            lineObj.Attributes.SetUserString(KEY_LEVEL_HEIGHT, height.ToString("F6", CultureInfo.InvariantCulture));
            // CommitChanges writes the changed attributes back to the document object.
            lineObj.CommitChanges();
        }

        /// <summary>
        /// Gets level line metadata from a RhinoObject.
        /// </summary>
        /// <param name="obj">The RhinoObject to retrieve metadata from.</param>
        /// <returns>LevelLineMetadata if found, null otherwise.</returns>
        public static LevelLineMetadata GetLevelLineMetadata(RhinoObject obj)
        {
            if (obj?.Attributes == null)
                return null;

            string levelName = obj.Attributes.GetUserString(KEY_LEVEL_NAME);
            // The level name alone decides whether an object is a level line; an object with a
            // name but no type still counts.
            if (string.IsNullOrEmpty(levelName))
                return null;

            string levelType = obj.Attributes.GetUserString(KEY_LEVEL_TYPE);
            string heightStr = obj.Attributes.GetUserString(KEY_LEVEL_HEIGHT);
            // A missing or unparsable height leaves Height at 0, so zero cannot be told apart from
            // absent.
            double.TryParse(heightStr, NumberStyles.Float, CultureInfo.InvariantCulture, out double height);

            return new LevelLineMetadata
            {
                LevelName = levelName,
                LevelType = levelType,
                Height = height
            };
        }

        /// <summary>
        /// Finds all level line objects in the document.
        /// </summary>
        /// <param name="doc">The Rhino document to search.</param>
        /// <returns>A list of RhinoObjects that are tagged as level lines.</returns>
        public static List<RhinoObject> FindAllLevelLines(RhinoDoc doc)
        {
            var levelLines = new List<RhinoObject>();
            // Scans every document object on each call; TelraVikLevelDiscovery calls this once per
            // level.
            foreach (var obj in doc.Objects)
            {
                // Plan and RCP clipping planes carry the level keys too; they are not level lines.
                if (!(obj is ClippingPlaneObject) && GetLevelLineMetadata(obj) != null)
                {
                    levelLines.Add(obj);
                }
            }
            return levelLines;
        }

        /// <summary>
        /// Tags a clipping plane object with complete named view metadata.
        /// </summary>
        /// <param name="cpo">The ClippingPlaneObject to tag.</param>
        /// <param name="levelName">The name of the level this view belongs to.</param>
        /// <param name="levelType">The type of the level (SSL or Ceiling).</param>
        /// <param name="isRcp">True if this is an RCP view, false for FloorPlan.</param>
        /// <param name="namedViewName">The exact named view name from Rhino.</param>
        /// <param name="cutDistance">The cut distance for this view.</param>
        /// <param name="viewDepth">The view depth for this view.</param>
        public static void TagClippingPlane(
            ClippingPlaneObject cpo,
            string levelName,
            string levelType,
            bool isRcp,
            string namedViewName,
            double cutDistance,
            double viewDepth
        )
        {
            if (cpo?.Attributes == null)
                return;

            cpo.Attributes.SetUserString(KEY_LEVEL_NAME, levelName);
            cpo.Attributes.SetUserString(KEY_LEVEL_TYPE, levelType);
            cpo.Attributes.SetUserString(KEY_VIEW_TYPE, isRcp ? "RCP" : "FloorPlan");
            cpo.Attributes.SetUserString(KEY_NAMED_VIEW, namedViewName);
            cpo.Attributes.SetUserString(KEY_CUT_DISTANCE, cutDistance.ToString("F6", CultureInfo.InvariantCulture));
            cpo.Attributes.SetUserString(KEY_VIEW_DEPTH, viewDepth.ToString("F6", CultureInfo.InvariantCulture));
            cpo.CommitChanges();
        }

        /// <summary>
        /// Gets the metadata for a clipping plane object.
        /// </summary>
        public static ClippingPlaneMetadata GetClippingPlaneMetadata(ClippingPlaneObject cpo)
        {
            if (cpo?.Attributes == null)
                return null;

            string levelName = cpo.Attributes.GetUserString(KEY_LEVEL_NAME);
            if (string.IsNullOrEmpty(levelName))
                return null;

            string levelType = cpo.Attributes.GetUserString(KEY_LEVEL_TYPE);
            string viewType = cpo.Attributes.GetUserString(KEY_VIEW_TYPE);
            string namedView = cpo.Attributes.GetUserString(KEY_NAMED_VIEW);
            string cutDistanceStr = cpo.Attributes.GetUserString(KEY_CUT_DISTANCE);
            string viewDepthStr = cpo.Attributes.GetUserString(KEY_VIEW_DEPTH);

            // Missing or unparsable distances become 0 rather than causing a null result.
            double.TryParse(cutDistanceStr, NumberStyles.Float, CultureInfo.InvariantCulture, out double cutDistance);
            double.TryParse(viewDepthStr, NumberStyles.Float, CultureInfo.InvariantCulture, out double viewDepth);

            return new ClippingPlaneMetadata
            {
                LevelName = levelName,
                LevelType = levelType ?? "SSL",
                IsRcp = string.Equals(viewType, "RCP", System.StringComparison.OrdinalIgnoreCase),
                NamedViewName = namedView,
                CutDistance = cutDistance,
                ViewDepth = viewDepth
            };
        }

        /// <summary>
        /// Updates the cut distance and view depth for an existing clipping plane.
        /// This is needed when moving the control line and recalculating clipping planes.
        /// </summary>
        public static void UpdateClippingPlaneMetadata(ClippingPlaneObject cpo, double newCutDistance, double newViewDepth)
        {
            if (cpo?.Attributes == null)
                return;

            // Level name, type and named view are kept; only the two distances are rewritten.
            cpo.Attributes.SetUserString(KEY_CUT_DISTANCE, newCutDistance.ToString("F6", CultureInfo.InvariantCulture));
            cpo.Attributes.SetUserString(KEY_VIEW_DEPTH, newViewDepth.ToString("F6", CultureInfo.InvariantCulture));
            cpo.CommitChanges();
        }

        /// <summary>
        /// Finds a clipping plane by its named view name.
        /// </summary>
        public static ClippingPlaneObject FindClippingPlaneByNamedView(RhinoDoc doc, string namedViewName)
        {
            foreach (var obj in doc.Objects)
            {
                if (obj is ClippingPlaneObject cpo && cpo.Attributes != null)
                {
                    string storedNamedView = cpo.Attributes.GetUserString(KEY_NAMED_VIEW);
                    // Match is ordinal and case-sensitive, and the first match in enumeration
                    // order is returned when several planes share a view name.
                    if (string.Equals(storedNamedView, namedViewName, System.StringComparison.Ordinal))
                    {
                        return cpo;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Tags a layer with TelraVik role information.
        /// </summary>
        /// <param name="layer">The layer to tag.</param>
        /// <param name="role">The role of this layer (via LayerRoles constants).</param>
        /// <param name="levelName">Optional: The name of the level this layer belongs to.</param>
        public static void TagLayer(Layer layer, string role, string levelName = null)
        {
            // The role is written even if null or empty; the level name is written only when
            // supplied, so an earlier name is otherwise kept.
            if (layer == null)
                return;

            layer.SetUserString(KEY_LAYER_ROLE, role);

            if (!string.IsNullOrEmpty(levelName))
            {
                layer.SetUserString(KEY_LEVEL_NAME, levelName);
            }
        }

        /// <summary>
        /// Gets the TelraVik role from a layer.
        /// </summary>
        /// <param name="layer">The layer to check.</param>
        /// <returns>The role of the layer, or null if not tagged.</returns>
        public static string GetLayerRole(Layer layer)
        {
            return layer?.GetUserString(KEY_LAYER_ROLE);
        }

        /// <summary>
        /// Gets the level name from a layer.
        /// </summary>
        /// <param name="layer">The layer to check.</param>
        /// <returns>The name of the level, or null if not tagged.</returns>
        public static string GetLayerLevelName(Layer layer)
        {
            return layer?.GetUserString(KEY_LEVEL_NAME);
        }

        #region Section-specific methods

        /// <summary>
        /// Tags a section line object with section metadata.
        /// </summary>
        public static void TagSectionLine(RhinoObject lineObj, string sectionName, bool isFlipped = false)
        {
            if (lineObj?.Attributes == null)
                return;

            lineObj.Attributes.SetUserString(KEY_SECTION_NAME, sectionName);
            // bool.ToString writes "True" or "False", which bool.TryParse reads back regardless of
            // case.
            lineObj.Attributes.SetUserString(KEY_SECTION_FLIPPED, isFlipped.ToString());
            lineObj.CommitChanges();
        }

        /// <summary>
        /// Tags a section clipping plane object with metadata.
        /// </summary>
        public static void TagSectionClippingPlane(ClippingPlaneObject cpo, string sectionName, double viewDepth, bool isInfinite, bool isFlipped = false)
        {
            if (cpo?.Attributes == null)
                return;

            cpo.Attributes.SetUserString(KEY_SECTION_NAME, sectionName);
            cpo.Attributes.SetUserString(KEY_SECTION_DEPTH, viewDepth.ToString("F6", CultureInfo.InvariantCulture));
            cpo.Attributes.SetUserString(KEY_SECTION_INFINITE, isInfinite.ToString());
            cpo.Attributes.SetUserString(KEY_SECTION_FLIPPED, isFlipped.ToString());
            cpo.CommitChanges();
        }

        /// <summary>
        /// Gets section line metadata from a RhinoObject.
        /// </summary>
        public static SectionLineMetadata GetSectionLineMetadata(RhinoObject obj)
        {
            if (obj?.Attributes == null)
                return null;

            string sectionName = obj.Attributes.GetUserString(KEY_SECTION_NAME);
            if (string.IsNullOrEmpty(sectionName))
                return null;

            string flippedStr = obj.Attributes.GetUserString(KEY_SECTION_FLIPPED);
            // Missing or unreadable flags default to false.
            bool.TryParse(flippedStr, out bool isFlipped);

            return new SectionLineMetadata
            {
                SectionName = sectionName,
                IsFlipped = isFlipped
            };
        }

        /// <summary>
        /// Gets section clipping plane metadata from a ClippingPlaneObject.
        /// </summary>
        public static SectionClippingPlaneMetadata GetSectionClippingPlaneMetadata(ClippingPlaneObject cpo)
        {
            if (cpo?.Attributes == null)
                return null;

            string sectionName = cpo.Attributes.GetUserString(KEY_SECTION_NAME);
            // Objects without a section name are not sections, even if they carry level metadata.
            if (string.IsNullOrEmpty(sectionName))
                return null;

            string viewDepthStr = cpo.Attributes.GetUserString(KEY_SECTION_DEPTH);
            string infiniteStr = cpo.Attributes.GetUserString(KEY_SECTION_INFINITE);
            string flippedStr = cpo.Attributes.GetUserString(KEY_SECTION_FLIPPED);

            // Missing depth reads as 0 and missing infinite flag as false, so an untagged value
            // looks like a finite, zero-depth section.
            double.TryParse(viewDepthStr, NumberStyles.Float, CultureInfo.InvariantCulture, out double viewDepth);
            bool.TryParse(infiniteStr, out bool isInfinite);
            bool.TryParse(flippedStr, out bool isFlipped);

            return new SectionClippingPlaneMetadata
            {
                SectionName = sectionName,
                ViewDepth = viewDepth,
                IsInfinite = isInfinite,
                IsFlipped = isFlipped
            };
        }

        /// <summary>
        /// Finds a section clipping plane by name.
        /// </summary>
        public static ClippingPlaneObject FindSectionClippingPlane(RhinoDoc doc, string sectionName)
        {
            // The first clipping plane with a case-sensitive name match is returned; later
            // duplicates are never seen.
            foreach (var obj in doc.Objects.Where(o => o is ClippingPlaneObject))
            {
                var cpo = obj as ClippingPlaneObject;
                var metadata = GetSectionClippingPlaneMetadata(cpo);
                
                if (metadata != null && 
                    string.Equals(metadata.SectionName, sectionName, System.StringComparison.Ordinal))
                {
                    return cpo;
                }
            }
            return null;
        }

        #endregion
    }

    /// <summary>
    /// Metadata for a clipping plane object.
    /// </summary>
    public class ClippingPlaneMetadata
    {
        public string LevelName { get; set; }
        public string LevelType { get; set; }
        public bool IsRcp { get; set; }
        public string NamedViewName { get; set; }
        public double CutDistance { get; set; }
        public double ViewDepth { get; set; }
    }

    /// <summary>
    /// Metadata for a section line object.
    /// </summary>
    public class SectionLineMetadata
    {
        public string SectionName { get; set; }
        public bool IsFlipped { get; set; }
    }

    /// <summary>
    /// Metadata for a section clipping plane object.
    /// </summary>
    public class SectionClippingPlaneMetadata
    {
        public string SectionName { get; set; }
        public double ViewDepth { get; set; }
        public bool IsInfinite { get; set; }
        public bool IsFlipped { get; set; }
    }

    /// <summary>
    /// Metadata for a level line object.
    /// </summary>
    public class LevelLineMetadata
    {
        public string LevelName { get; set; }
        public string LevelType { get; set; }
        public double Height { get; set; }
    }
}
