namespace TelraVik
{
    /// <summary>
    /// Represents a TelraVik level selection with determined level type and height for view suggestion
    /// Used to suggest views at calculated camera height
    /// </summary>
    public class TelraVikLevelSelection
    {
        /// <summary>
        /// The TelraVik level that was found and selected
        /// </summary>
        public TelraVikLevel Level { get; set; }

        /// <summary>
        /// Formatted display string for the level including name, level type, and height
        /// Example: "000_SSL (1.20m)"
        /// </summary>
        public string DisplayName => $"{Level.Name}_{LevelType} ({Height:F2}m)";

        /// <summary>
        /// Level type in lowercase for view suggestions
        /// "ssl" or "cl" for use in view naming
        /// </summary>
        public string LevelTypeForViewSuggestion => LevelType.ToLower();

        /// <summary>
        /// The determined level type ("SSL" or "CL")
        /// </summary>
        public string LevelType { get; set; }

        /// <summary>
        /// The calculated camera height in drawing units for view creation
        /// This is the height at which the orthographic camera will be positioned
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// Creates a new production level selection with all required data
        /// </summary>
        /// <param name="level">Production level</param>
        /// <param name="levelType">Determined level type ("SSL" or "CL")</param>
        /// <param name="height">Calculated camera height for view creation</param>
        public TelraVikLevelSelection(TelraVikLevel level, string levelType, double height)
        {
            Level = level;
            LevelType = levelType;
            Height = height;
        }
    }
}
