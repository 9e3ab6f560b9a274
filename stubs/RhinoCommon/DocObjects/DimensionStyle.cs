// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: dimension styles and their table.
namespace Rhino.DocObjects
{
    /// <summary>An annotation style; the stand-in keeps its name and font.</summary>
    public class DimensionStyle
    {
        public string Name { get; set; }
        public Guid Id { get; internal set; }
        public Font Font { get; set; } = new Font("Arial");
    }
}

namespace Rhino.DocObjects.Tables
{
    /// <summary>The document's dimension styles; starts with "Default".</summary>
    public class DimStyleTable
    {
        private readonly List<DimensionStyle> styles = new() { new DimensionStyle { Name = "Default", Id = Guid.NewGuid() } };

        public DimensionStyle FindName(string name) => styles.Find(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>Copies the style's settings into the table's style with that id; false when there is none.</summary>
        public bool Modify(DimensionStyle newSettings, Guid dimstyleId, bool quiet)
        {
            var style = styles.Find(s => s.Id == dimstyleId);
            if (style == null)
            {
                return false;
            }
            style.Name = newSettings.Name;
            style.Font = newSettings.Font;
            return true;
        }
    }
}
