namespace TelraVik.Models
{
    /// <summary>
    /// Counts reported at the end of a tag cleanup
    /// </summary>
    public class CleanupResult
    {
        public int MovedCount { get; set; }
        public int AlignedCount { get; set; }
        public int UnchangedCount { get; set; }
    }
}
