// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: layers and the layer table (parent::child full paths).
using System.Collections;
using System.Drawing;

namespace Rhino.DocObjects
{
    /// <summary>A layer. The instances a layer table hands out are its live entries.</summary>
    public class Layer
    {
        private Dictionary<string, string> userStrings = new();

        internal Tables.LayerTable Table { get; set; }

        public string Name { get; set; }
        public Guid Id { get; internal set; }
        public int Index { get; internal set; } = -1;
        public Guid ParentLayerId { get; set; }
        public Color Color { get; set; } = Color.Black;
        public int LinetypeIndex { get; set; } = -1;
        public bool IsVisible { get; set; } = true;
        public bool IsLocked { get; set; }
        public bool IsExpanded { get; set; } = true;

        /// <summary>The names from the top layer down, joined by "::" (just the name outside a table).</summary>
        public string FullPath => Table?.FindId(ParentLayerId) is Layer parent ? parent.FullPath + "::" + Name : Name;

        public bool SetUserString(string key, string value)
        {
            userStrings[key] = value;
            return true;
        }

        public string GetUserString(string key) => userStrings.GetValueOrDefault(key);

        internal Layer Copy()
        {
            var copy = (Layer)MemberwiseClone();
            copy.userStrings = new Dictionary<string, string>(userStrings);
            return copy;
        }
    }
}

namespace Rhino.DocObjects.Tables
{
    /// <summary>The document's layers by index; starts with "Default".</summary>
    public class LayerTable : IEnumerable<Layer>
    {
        private readonly List<Layer> layers = new();

        internal LayerTable()
        {
            Add(new Layer { Name = "Default" });
        }

        public int Count => layers.Count;

        public Layer this[int index] => layers[index];

        public IEnumerator<Layer> GetEnumerator() => layers.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Adds a copy of the layer under its parent (by ParentLayerId) with a new id; returns its index, or -1
        /// when the name is empty or holds "::", the parent is unknown, or the full path exists already.
        /// </summary>
        public int Add(Layer layer)
        {
            if (string.IsNullOrEmpty(layer.Name) || layer.Name.Contains("::") ||
                (layer.ParentLayerId != Guid.Empty && FindId(layer.ParentLayerId) == null))
            {
                return -1;
            }
            var entry = layer.Copy();
            entry.Table = this;
            if (FindByFullPath(entry.FullPath, -1) >= 0)
            {
                return -1;
            }
            entry.Id = Guid.NewGuid();
            entry.Index = layers.Count;
            layers.Add(entry);
            return entry.Index;
        }

        /// <summary>The index of the layer with this full path ("parent::child", any case), else notFoundReturnValue.</summary>
        public int FindByFullPath(string layerPath, int notFoundReturnValue)
        {
            var layer = layers.Find(l => string.Equals(l.FullPath, layerPath, StringComparison.OrdinalIgnoreCase));
            return layer?.Index ?? notFoundReturnValue;
        }

        public Layer FindId(Guid layerId) => layerId == Guid.Empty ? null : layers.Find(l => l.Id == layerId);

        /// <summary>The layer at an index, or null when there is none.</summary>
        public Layer FindIndex(int index) => index >= 0 && index < layers.Count ? layers[index] : null;
    }
}
