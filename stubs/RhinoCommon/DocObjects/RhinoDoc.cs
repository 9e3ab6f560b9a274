// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: the document core (tables, units, tolerance) and its string table.
using Rhino.DocObjects.Tables;

namespace Rhino
{
    /// <summary>A model document: its tables, units and tolerance. Views and named views live in the display part.</summary>
    public partial class RhinoDoc
    {
        private RhinoDoc()
        {
            Objects = new ObjectTable(this);
            Groups = new GroupTable(this);
        }

        /// <summary>The document commands work on; set by <see cref="CreateHeadless"/>.</summary>
        public static RhinoDoc ActiveDoc { get; set; }

        /// <summary>Creates a new empty document (one "Default" layer, metres) and makes it the active one.</summary>
        public static RhinoDoc CreateHeadless(string file3dmTemplatePath)
        {
            ActiveDoc = new RhinoDoc();
            return ActiveDoc;
        }

        public ObjectTable Objects { get; }
        public LayerTable Layers { get; } = new LayerTable();
        public LinetypeTable Linetypes { get; } = new LinetypeTable();
        public DimStyleTable DimStyles { get; } = new DimStyleTable();
        public GroupTable Groups { get; }
        public StringTable Strings { get; } = new StringTable();
        public UnitSystem ModelUnitSystem { get; } = UnitSystem.Meters;
        public UnitSystem PageUnitSystem { get; set; } = UnitSystem.Meters;
        public double ModelAbsoluteTolerance { get; } = 0.001;
    }
}

namespace Rhino.DocObjects.Tables
{
    /// <summary>Document strings (key/value text), in the order they were first set.</summary>
    public class StringTable
    {
        private readonly List<KeyValuePair<string, string>> entries = new();

        public int Count => entries.Count;

        /// <summary>Sets (or with a null value removes) a string; returns the previous value.</summary>
        public string SetString(string key, string value)
        {
            int i = entries.FindIndex(e => e.Key == key);
            string previous = i >= 0 ? entries[i].Value : null;
            if (i >= 0)
            {
                entries.RemoveAt(i);
            }
            if (value != null)
            {
                entries.Insert(i >= 0 ? i : entries.Count, new(key, value));
            }
            return previous;
        }

        /// <summary>The value of a key, or null.</summary>
        public string GetValue(string key) => entries.Find(e => e.Key == key).Value;

        public string GetKey(int i) => entries[i].Key;

        public string GetValue(int i) => entries[i].Value;
    }
}
