using System;

namespace TelraVik
{
    /// <summary>
    /// Result of a sync operation between level lines and clipping planes or level lines and level text
    /// </summary>
    public class SyncResult
    {
        /// <summary>
        /// Gets or sets the type of object synced ("Clipping plane" or "Level")
        /// Identifies whether clipping plane or level label were checked
        /// </summary>
        public string Type { get; set; }
        public string Name { get; set; }
        public bool Success { get; set; }
        public bool WasAdjusted { get; set; }
        /// <summary>
        /// Set only for clipping planes; the level label report never prints it.
        /// </summary>
        public double DistanceMoved { get; set; }
        public string ErrorMessage { get; set; }
    }
}
