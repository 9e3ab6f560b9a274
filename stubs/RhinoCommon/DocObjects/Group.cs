// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: groups and the group table.
namespace Rhino.DocObjects
{
    /// <summary>A named group; objects join it through their attributes.</summary>
    public class Group
    {
        public string Name { get; internal set; }
    }
}

namespace Rhino.DocObjects.Tables
{
    /// <summary>The document's groups. Indices stay fixed: a deleted group leaves a slot where the indexer gives null.</summary>
    public class GroupTable
    {
        private readonly RhinoDoc doc;
        private readonly List<Group> groups = new();

        internal GroupTable(RhinoDoc doc)
        {
            this.doc = doc;
        }

        /// <summary>The number of slots, deleted groups included.</summary>
        public int Count => groups.Count;

        public Group this[int index] => groups[index];

        /// <summary>Adds an empty group; returns its index, or -1 when the name is empty or used.</summary>
        public int Add(string groupName)
        {
            if (string.IsNullOrEmpty(groupName) || FindName(groupName) != null)
            {
                return -1;
            }
            groups.Add(new Group { Name = groupName });
            return groups.Count - 1;
        }

        /// <summary>Deletes the group and takes its objects out of it.</summary>
        public bool Delete(int groupIndex)
        {
            if (groupIndex < 0 || groupIndex >= groups.Count || groups[groupIndex] == null)
            {
                return false;
            }
            groups[groupIndex] = null;
            foreach (var obj in doc.Objects)
            {
                obj.Attributes.RemoveFromGroup(groupIndex);
            }
            return true;
        }

        public Group FindName(string groupName) => groups.Find(g => string.Equals(g?.Name, groupName, StringComparison.OrdinalIgnoreCase));

        /// <summary>The objects in a group, in creation order.</summary>
        public RhinoObject[] GroupMembers(int groupIndex) =>
            doc.Objects.Where(o => o.Attributes.GetGroupList()?.Contains(groupIndex) == true).ToArray();
    }
}
