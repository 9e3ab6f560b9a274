using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TelraVik.Services
{
    /// <summary>
    /// Shared service for discovering and reconstructing TelraVik level information from stored metadata
    /// Used by both Detail Editor and Layout Editor to ensure consistent level discovery
    /// </summary>
    public static class TelraVikLevelDiscovery
    {
        /// <summary>
        /// Finds all stored TelraVik levels and reconstructs their structure with metadata support
        /// This is the single source of truth for level discovery across all TelraVik tools
        /// </summary>
        public static List<TelraVikLevel> FindAllLevels(RhinoDoc doc)
        {
            // Levels whose layers cannot be resolved are skipped, so the returned list can be
            // shorter than the stored entry count and is empty rather than null when nothing is
            // stored.
            var levels = new List<TelraVikLevel>();

            RhinoApp.WriteLine("TelraVikLevelDiscovery: Getting stored levels and updating with metadata...");

            // Try to get stored levels first
            string storedLevelsData = doc.Strings.GetValue("TelraVikLevels");
            // A missing or empty "TelraVikLevels" document string means no levels were ever
            // stored; the method returns the empty list without touching layers.
            if (string.IsNullOrEmpty(storedLevelsData))
            {
                RhinoApp.WriteLine("No stored TelraVik levels found. Please run telraVikCreatelevels first.");
                return levels;
            }

            // Parse stored levels
            string[] levelDataItems = storedLevelsData.Split(';');
            // Entries are separated by ';' and fields by ':', e.g. "L1:0:2.7;L2:3.2:2.7" yields
            // two levels; a trailing ';' produces an empty entry that the length check below
            // skips.
            foreach (string item in levelDataItems)
            {
                string[] parts = item.Split(':');
                // Entries with fewer than three fields, or with a height that is not an invariant
                // number, are ignored silently; extra fields beyond the third are ignored too.
                if (parts.Length >= 3 &&
                    double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double height) &&
                    double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double ceilingHeight))
                {
                    string levelName = parts[0];

                    // Reconstruct level structure
                    var level = CreateLevelWithLayers(doc, levelName, height, ceilingHeight);
                    // A null result means part of the level/floor/ceiling/clipping layer chain is
                    // missing; the level is then dropped instead of returned half-built.
                    if (level != null)
                    {
                        // Update line IDs from metadata
                        UpdateLineIdsFromMetadata(doc, level);

                        // Line IDs are filled in before the level is added, so callers never see a
                        // level from this method without the metadata pass having run.
                        levels.Add(level);
                        RhinoApp.WriteLine($"Found level: {level.Name}");
                    }
                    else
                    {
                        RhinoApp.WriteLine($"Warning: Could not reconstruct level structure for: {levelName}");
                    }
                }
            }

            RhinoApp.WriteLine($"TelraVikLevelDiscovery: Found {levels.Count} levels");

            return levels;
        }

        /// <summary>
        /// Reconstructs a TelraVikLevel structure from stored data
        /// </summary>
        private static TelraVikLevel CreateLevelWithLayers(
            RhinoDoc doc,
            string levelName,
            double levelHeight,
            double ceilingHeight
        )
        {
            // Find existing layer structure for this level
            RhinoApp.WriteLine(
                $"CreateLevelWithLayers: Reconstructing '{levelName}'"
            );

            // Find parent layer
            Layer parentLayer = FindLevelsParentLayer(doc);
            // Every level depends on the shared "levels" parent; without it no level can be
            // rebuilt and each stored entry returns null.
            if (parentLayer == null)
            {
                RhinoApp.WriteLine(
                    "CreateLevelWithLayers: Could not find 'levels' parent layer under telraVik"
                );
                return null;
            }

            var levelLayer = FindSubLayer(doc, parentLayer, levelName);

            if (levelLayer == null)
            {
                RhinoApp.WriteLine(
                    $"CreateLevelWithLayers: Could not find level layer: {levelName}"
                );
                return null;
            }

            var floorLayer = FindSubLayer(doc, levelLayer, "floor");
            var ceilingLayer = FindSubLayer(doc, levelLayer, "ceiling");

            // Both floor and ceiling layers are required; a level with only one of them is
            // rejected.
            if (floorLayer == null)
            {
                RhinoApp.WriteLine(
                    $"CreateLevelWithLayers: Could not find floor layer for: {levelName}"
                );
                return null;
            }

            if (ceilingLayer == null)
            {
                RhinoApp.WriteLine(
                    $"CreateLevelWithLayers: Could not find ceiling layer for: {levelName}"
                );
                return null;
            }

            var floorClippingLayer = FindSubLayer(doc, floorLayer, "clipping");
            var ceilingClippingLayer = FindSubLayer(doc, ceilingLayer, "clipping");

            // The clipping sublayers are the deepest required layers; the debug dump lists what
            // children actually exist to show why the lookup failed.
            if (floorClippingLayer == null)
            {
                RhinoApp.WriteLine(
                    $"CreateLevelWithLayers: Could not find floor clipping layer for: {levelName}"
                );
                DebugLayerStructure(doc, floorLayer, "floor");
                return null;
            }

            if (ceilingClippingLayer == null)
            {
                RhinoApp.WriteLine(
                    $"CreateLevelWithLayers: Could not find ceiling clipping layer for: {levelName}"
                );
                DebugLayerStructure(doc, ceilingLayer, "ceiling");
                return null;
            }

            RhinoApp.WriteLine(
                $"CreateLevelWithLayers: Successfully reconstructed all layers for: {levelName}"
            );

            // Create and return level
            var level = new TelraVikLevel(levelName, levelHeight, ceilingHeight)
            {
                LevelLayer = levelLayer,
                FloorLayer = floorLayer,
                CeilingLayer = ceilingLayer,
                FloorClippingLayer = floorClippingLayer,
                CeilingClippingLayer = ceilingClippingLayer,
            };

            return level;
        }

        /// <summary>
        /// Debug method to list all child layers of a parent layer
        /// </summary>
        private static void DebugLayerStructure(
            RhinoDoc doc,
            Layer parentLayer,
            string parentType
        )
        {
            RhinoApp.WriteLine(
                $"DebugLayerStructure: Inspecting {parentType} layer '{parentLayer.Name}' (ID: {parentLayer.Id})"
            );

            // Lists direct children only, matched by parent ID, so misnamed or misplaced clipping
            // layers show up in the output.
            for (int i = 0; i < doc.Layers.Count; i++)
            {
                var layer = doc.Layers[i];
                if (layer.ParentLayerId == parentLayer.Id)
                {
                    RhinoApp.WriteLine($"  Child layer found: '{layer.Name}' (Index: {i})");
                }
            }

            // Test both paths
            string shortPath = parentLayer.Name + "::clipping";
            // Two candidate paths are probed and logged only for diagnosis; neither result is used
            // to recover the layer.
            string nestedPath = "telraVik::levels::" + parentLayer.FullPath + "::clipping";

            RhinoApp.WriteLine($"  Trying path1: '{shortPath}'");
            int shortPathIndex = doc.Layers.FindByFullPath(shortPath, -1);
            RhinoApp.WriteLine($"  Result1: {shortPathIndex}");

            RhinoApp.WriteLine($"  Trying path2: '{nestedPath}'");
            int nestedPathIndex = doc.Layers.FindByFullPath(nestedPath, -1);
            RhinoApp.WriteLine($"  Result2: {nestedPathIndex}");
        }

        /// <summary>
        /// Updates the level's line IDs from the level line metadata
        /// </summary>
        private static void UpdateLineIdsFromMetadata(RhinoDoc doc, TelraVikLevel level)
        {
            // All level lines in the document are scanned once per level, so discovery cost grows
            // with levels times objects.
            var levelLines = MetadataService.FindAllLevelLines(doc);

            foreach (var lineObj in levelLines)
            {
                var metadata = MetadataService.GetLevelLineMetadata(lineObj);
                // Lines are matched by stored level name with ordinal equality, so a renamed level
                // no longer picks up its old lines.
                if (metadata != null && metadata.LevelName == level.Name)
                {
                    // Only "SSL" and "Ceiling" are recognised types; if several lines share a
                    // level and type, the last one enumerated wins.
                    if (metadata.LevelType == "SSL")
                    {
                        level.FloorLineId = lineObj.Id;
                    }
                    else if (
                        metadata.LevelType == "Ceiling"
                    )
                    {
                        level.CeilingLineId = lineObj.Id;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the "levels" parent layer under telraVik
        /// </summary>
        private static Layer FindLevelsParentLayer(RhinoDoc doc)
        {
            // Try to find the levels layer using the full path first in case it exists at telraVik::levels
            int levelsLayerIndex = doc.Layers.FindByFullPath("telraVik::levels", -1);
            // The nested path under telraVik is preferred; a top-level "levels" layer is used only
            // when the nested one is absent.
            if (levelsLayerIndex >= 0)
            {
                return doc.Layers[levelsLayerIndex];
            }

            // If levelsLayerIndex is still negative, try to find the levels layer at the top level
            levelsLayerIndex = doc.Layers.FindByFullPath(
                "levels",
                -1
            );
            if (levelsLayerIndex < 0)
            {
                return null;
            }

            return doc.Layers[levelsLayerIndex];
        }

        /// <summary>
        /// Finds a sub-layer by name under a parent layer
        /// </summary>
        private static Layer FindSubLayer(RhinoDoc doc, Layer parentLayer, string subLayerName)
        {
            // Guards callers that pass the result of an earlier failed lookup.
            if (parentLayer == null)
                return null;

            // First, try to find the child layer directly by iterating all layers and checking parentLayer
            for (int i = 0; i < doc.Layers.Count; i++)
            {
                var layer = doc.Layers[i];
                // Name matching ignores case, so "Floor" and "floor" both satisfy the lookup; the
                // first matching child by layer index wins.
                if (
                    layer.ParentLayerId == parentLayer.Id
                    && string.Equals(
                        layer.Name,
                        subLayerName,
                        StringComparison.OrdinalIgnoreCase
                    )
                )
                {
                    RhinoApp.WriteLine(
                        $"FindSubLayer: Found direct child '{subLayerName}' under '{parentLayer.Name}' at index {i}"
                    );
                    return layer;
                }
            }

            // If direct child search failed, try the full path approach as fallback
            var fallbackPath = parentLayer.FullPath + "::" + subLayerName;
            RhinoApp.WriteLine($"FindSubLayer: Trying full path approach: '{fallbackPath}'");
            var fallbackIndex = doc.Layers.FindByFullPath(fallbackPath, -1);
            if (fallbackIndex >= 0)
            {
                RhinoApp.WriteLine(
                    $"FindSubLayer: Found layer '{subLayerName}' via full path at index {fallbackIndex}"
                );
                return doc.Layers[fallbackIndex];
            }

            RhinoApp.WriteLine(
                $"FindSubLayer: Could not find '{subLayerName}' under '{parentLayer.Name}' (ID: {parentLayer.Id})"
            );

            // Debug: List all potential child layers
            for (int i = 0; i < doc.Layers.Count; i++)
            {
                var layer = doc.Layers[i];
                if (layer.ParentLayerId == parentLayer.Id)
                {
                    RhinoApp.WriteLine($"  Available child: '{layer.Name}' (Index: {i})");
                }
            }

            // Null here propagates up and causes the whole level to be skipped.
            return null;
        }
    }
}
