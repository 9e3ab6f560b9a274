using Rhino.DocObjects;
using Rhino.Geometry;

namespace TelraVik.Models
{
    /// <summary>
    /// A page-space tag as the cleanup sees it: the text object, where it points and where it sits
    /// </summary>
    public class LabelItem
    {
        public TextObject TextObj { get; set; }

        /// <summary>
        /// The point the tag refers to, flattened to Z = 0
        /// </summary>
        public Point3d Anchor { get; set; }

        /// <summary>
        /// The text origin, flattened to Z = 0
        /// </summary>
        public Point3d CurrentPos { get; set; }

        /// <summary>
        /// Padded extent of the text, used for the overlap boxes
        /// </summary>
        public double Width { get; set; }
        public double Height { get; set; }

        public string TagCode { get; set; }
        public string SourceObjectId { get; set; }
        public bool IsAligned { get; set; }
    }
}
