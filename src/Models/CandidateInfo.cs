using Rhino.Geometry;

namespace TelraVik.Models
{
    /// <summary>
    /// A position the cleanup may move a tag to
    /// </summary>
    public class CandidateInfo
    {
        public Point3d Position { get; set; }

        /// <summary>
        /// True when the position lies along the tag's own axis, so no tail line is drawn to it
        /// </summary>
        public bool IsAlignmentBased { get; set; }
    }
}
