// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: ArchivableDictionary (user dictionaries).
using Rhino.Geometry;

namespace Rhino.Collections
{
    /// <summary>A string-keyed dictionary of values, nested dictionaries included.</summary>
    public class ArchivableDictionary : Dictionary<string, object>
    {
        public bool Set(string key, Point3d val)
        {
            this[key] = val;
            return true;
        }

        public bool Set(string key, ArchivableDictionary val)
        {
            this[key] = val;
            return true;
        }

        /// <summary>The nested dictionary under key, or null.</summary>
        public ArchivableDictionary GetDictionary(string key) => TryGetValue(key, out var value) ? value as ArchivableDictionary : null;

        public bool TryGetPoint3d(string key, out Point3d value)
        {
            var found = TryGetValue(key, out var v) && v is Point3d;
            value = found ? (Point3d)v : Point3d.Unset;
            return found;
        }

        /// <summary>A deep copy: nested dictionaries are copied too.</summary>
        public ArchivableDictionary Clone()
        {
            var copy = new ArchivableDictionary();
            foreach (var (key, value) in this)
            {
                copy[key] = value is ArchivableDictionary d ? d.Clone() : value;
            }
            return copy;
        }
    }
}
