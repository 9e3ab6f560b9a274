using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;

namespace TelraVik.Models
{
    /// <summary>
    /// The detail picked on the active layout, or why none was
    /// </summary>
    public class DetailSelectionResult
    {
        public bool Success { get; set; }
        public Result Result { get; set; }
        public RhinoPageView PageView { get; set; }
        public DetailViewObject Detail { get; set; }
    }
}
