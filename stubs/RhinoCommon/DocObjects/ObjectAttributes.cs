// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: object attributes (name, layer, colour, linetype, space, groups, user strings, user dictionary).
using System.Collections.Specialized;
using System.Drawing;
using Rhino.Collections;

namespace Rhino.DocObjects
{
    /// <summary>What a document object carries besides its geometry.</summary>
    public class ObjectAttributes
    {
        private Dictionary<string, string> userStrings = new();
        private List<int> groups = new();
        private ArchivableDictionary userDictionary;

        public string Name { get; set; }
        public int LayerIndex { get; set; }
        public ObjectColorSource ColorSource { get; set; }
        public Color ObjectColor { get; set; } = Color.Black;
        public ObjectLinetypeSource LinetypeSource { get; set; }
        public int LinetypeIndex { get; set; } = -1;
        public ObjectMode Mode { get; set; }

        /// <summary>Model or page space; a page-space object belongs to the page view of <see cref="ViewportId"/>.</summary>
        public ActiveSpace Space { get; set; } = ActiveSpace.ModelSpace;
        public Guid ViewportId { get; set; }

        /// <summary>Arbitrary keyed data stored with the object.</summary>
        public ArchivableDictionary UserDictionary => userDictionary ??= new ArchivableDictionary();

        /// <summary>Sets a user string; a null value removes the key.</summary>
        public bool SetUserString(string key, string value)
        {
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }
            if (value == null)
            {
                userStrings.Remove(key);
            }
            else
            {
                userStrings[key] = value;
            }
            return true;
        }

        /// <summary>The user string of a key, or null.</summary>
        public string GetUserString(string key) => userStrings.GetValueOrDefault(key);

        public NameValueCollection GetUserStrings()
        {
            var all = new NameValueCollection();
            foreach (var pair in userStrings)
            {
                all.Add(pair.Key, pair.Value);
            }
            return all;
        }

        public void AddToGroup(int groupIndex)
        {
            if (groupIndex >= 0 && !groups.Contains(groupIndex))
            {
                groups.Add(groupIndex);
            }
        }

        /// <summary>The indices of the groups the object belongs to, or null when none.</summary>
        public int[] GetGroupList() => groups.Count > 0 ? groups.ToArray() : null;

        internal void RemoveFromGroup(int groupIndex) => groups.Remove(groupIndex);

        /// <summary>A deep copy: user strings, groups and user dictionary are copied too.</summary>
        public ObjectAttributes Duplicate()
        {
            var copy = (ObjectAttributes)MemberwiseClone();
            copy.userStrings = new Dictionary<string, string>(userStrings);
            copy.groups = new List<int>(groups);
            copy.userDictionary = userDictionary?.Clone();
            return copy;
        }
    }
}
