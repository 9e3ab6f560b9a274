// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: linetypes and the linetype table.
namespace Rhino.DocObjects
{
    /// <summary>A dash pattern: segment lengths, positive for dashes and negative for gaps.</summary>
    public class Linetype
    {
        private double[] segments = Array.Empty<double>();

        public string Name { get; set; }
        public Guid Id { get; internal set; }
        public int Index { get; internal set; } = -1;

        /// <summary>Segment lengths are model distances rather than scaled to the view.</summary>
        public bool AlwaysModelDistances { get; set; }

        public int SegmentCount => segments.Length;

        /// <summary>Sets the pattern; false when it is empty or holds a zero length.</summary>
        public bool SetSegments(IEnumerable<double> segments)
        {
            var all = segments.ToArray();
            if (all.Length == 0 || all.Contains(0))
            {
                return false;
            }
            this.segments = all;
            return true;
        }

        public void GetSegment(int index, out double length, out bool isSolid)
        {
            length = Math.Abs(segments[index]);
            isSolid = segments[index] > 0;
        }

        internal Linetype Copy() => (Linetype)MemberwiseClone();
    }
}

namespace Rhino.DocObjects.Tables
{
    /// <summary>The document's linetypes by index.</summary>
    public class LinetypeTable
    {
        private readonly List<Linetype> linetypes = new();

        public int Count => linetypes.Count;

        public Linetype this[int index] => linetypes[index];

        /// <summary>Adds a copy with a new id; returns its index, or -1 for an empty or used name.</summary>
        public int Add(Linetype linetype)
        {
            if (string.IsNullOrEmpty(linetype.Name) || Find(linetype.Name) >= 0)
            {
                return -1;
            }
            var entry = linetype.Copy();
            entry.Id = Guid.NewGuid();
            entry.Index = linetypes.Count;
            linetypes.Add(entry);
            return entry.Index;
        }

        /// <summary>The index of the linetype with this name (any case), or -1.</summary>
        public int Find(string name) => FindName(name)?.Index ?? -1;

        /// <summary>The index of the linetype with this id, or -1.</summary>
        public int Find(Guid id, bool ignoreDeletedLinetypes) => linetypes.Find(l => l.Id == id)?.Index ?? -1;

        public Linetype FindName(string name) => linetypes.Find(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));
    }
}
