namespace TelraVik.Models
{
    /// <summary>
    /// Settings of the tag cleanup, in page units (the prompts show millimetres)
    /// </summary>
    public class TagCleanupOptions
    {
        /// <summary>
        /// How far from its anchor a tag may be moved; the prompt allows 5 to 100 mm
        /// </summary>
        public double SearchDistance { get; set; } = 0.02;

        /// <summary>
        /// Padding around each tag and nudge distance; the prompt allows 0.5 to 20 mm
        /// </summary>
        public double MinSpacing { get; set; } = 0.002;

        /// <summary>
        /// How far apart in Y anchors may be and still share a row; it has no prompt
        /// </summary>
        public double RowTolerance { get; set; } = 0.005;

        /// <summary>
        /// Weight of staying on the row against distance from the anchor, 0 to 1
        /// </summary>
        public double AlignmentWeight { get; set; } = 0.5;
    }
}
