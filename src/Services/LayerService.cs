using Rhino;
using Rhino.DocObjects;
using System;
using System.Drawing;

namespace TelraVik.Services
{
    /// <summary>
    /// Service for managing TelraVik layers with hierarchy under telraVik parent layer
    /// </summary>
    public static class LayerService
    {
        /// <summary>
        /// Root of every layer this service creates; layers outside it are mirrored under it rather
        /// than used directly.
        /// </summary>
        private const string TELRAVIK_PARENT_LAYER = "telraVik";

        /// <summary>
        /// Creates or gets a layer under the telraVik parent layer hierarchy
        /// </summary>
        public static Layer CreateOrGetLayer(RhinoDoc doc, string layerName, Layer parentLayer = null)
        {
            // First ensure telraVik parent layer exists
            var telraVikParent = EnsureTelraVikParentLayer(doc);
            
            // Determine the actual parent - either the provided parent (if it's under telraVik) or telraVik
            Layer actualParent;
            // A null parent places the new layer directly under telraVik.
            if (parentLayer == null)
            {
                actualParent = telraVikParent;
            }
            else
            {
                // Check if the provided parent is under telraVik, if not, place it under telraVik
                actualParent = EnsureLayerUnderTelraVik(doc, parentLayer, telraVikParent);
            }
            
            // Build the full layer name based on final parent
            var fullLayerName = actualParent != null ? $"{actualParent.FullPath}::{layerName}" : layerName;
            
            // Check if layer already exists with this full path
            var existingLayerIndex = doc.Layers.FindByFullPath(fullLayerName, -1);
            // Reusing an existing layer by full path keeps repeated calls idempotent, e.g. calling
            // twice for "levels" returns the same layer.
            if (existingLayerIndex >= 0)
            {
                return doc.Layers[existingLayerIndex];
            }
            
            // Create new layer
            var newLayer = new Layer();
            newLayer.Name = layerName;
            newLayer.ParentLayerId = actualParent?.Id ?? Guid.Empty;
            
            var layerIndex = doc.Layers.Add(newLayer);
            // Layers.Add returns a negative index when the table rejects the layer, such as an
            // invalid name; the caller then gets null.
            if (layerIndex < 0)
                return null;
            
            return doc.Layers[layerIndex];
        }

        /// <summary>
        /// Ensures the telraVik parent layer exists
        /// </summary>
        private static Layer EnsureTelraVikParentLayer(RhinoDoc doc)
        {
            // Check if telraVik layer already exists
            var existingIndex = doc.Layers.FindByFullPath(TELRAVIK_PARENT_LAYER, -1);
            // Any existing top-level "telraVik" layer is reused as is, keeping whatever colour it
            // already has.
            if (existingIndex >= 0)
            {
                return doc.Layers[existingIndex];
            }
            
            // Create telraVik parent layer
            var telraVikLayer = new Layer();
            telraVikLayer.Name = TELRAVIK_PARENT_LAYER;
            telraVikLayer.Color = Color.FromArgb(100, 150, 200);
            
            var layerIndex = doc.Layers.Add(telraVikLayer);
            if (layerIndex < 0)
                return null;
            
            return doc.Layers[layerIndex];
        }

        /// <summary>
        /// Ensures that a layer is under the telraVik parent hierarchy
        /// </summary>
        private static Layer EnsureLayerUnderTelraVik(RhinoDoc doc, Layer layer, Layer telraVikParent)
        {
            // Check if layer is already under telraVik
            if (IsLayerUnderParent(doc, layer, telraVikParent))
            {
                return layer;
            }
            
            // Layer is not under telraVik, so create/get a copy under telraVik
            var telraVikLayerName = telraVikParent.FullPath + "::" + layer.Name;
            var existingIndex = doc.Layers.FindByFullPath(telraVikLayerName, -1);
            if (existingIndex >= 0)
            {
                return doc.Layers[existingIndex];
            }
            
            // Create new layer under telraVik with same properties
            var newLayer = new Layer();
            newLayer.Name = layer.Name;
            newLayer.ParentLayerId = telraVikParent.Id;
            newLayer.Color = layer.Color;
            newLayer.LinetypeIndex = layer.LinetypeIndex;
            newLayer.IsVisible = layer.IsVisible;
            newLayer.IsLocked = layer.IsLocked;
            
            var layerIndex = doc.Layers.Add(newLayer);
            if (layerIndex < 0)
                return null;
            
            return doc.Layers[layerIndex];
        }

        /// <summary>
        /// Checks if a layer is under a specific parent layer
        /// </summary>
        private static bool IsLayerUnderParent(RhinoDoc doc, Layer layer, Layer parentLayer)
        {
            var currentLayer = layer;
            // Walks up parent IDs until a layer has no parent; a parent ID that no longer resolves
            // ends the walk with false.
            while (currentLayer != null && currentLayer.ParentLayerId != Guid.Empty)
            {
                var parent = doc.Layers.FindId(currentLayer.ParentLayerId);
                if (parent != null && parent.Id == parentLayer.Id)
                    return true;
                currentLayer = parent;
            }
            return false;
        }
    }
}
