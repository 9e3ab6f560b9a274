using Rhino.DocObjects;
 
namespace TelraVik
{
    /// <summary>
    /// Represents a floor level in the TelraVik production documentation system
    /// Stores level identification and point heights for view setup
    /// </summary>
    public class TelraVikLevel
    {
        /// <summary>
        /// Display name of the level
        /// Can range from a concrete labels like "000" to abstract lables like "Mech_1"
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Height of the finished floor level (SSL) in drawing units
        /// </summary>
        public double LevelHeight { get; set; }

        /// <summary>
        /// Height of the ceiling level (CL) in drawing units
        /// </summary>
        public double CeilingHeight { get; set; }

        /// <summary>
        /// GUID of the line on the "_SSL" layer
        /// These will be the starting points when a view is made on the finished floor level
        /// </summary>
        public System.Guid FloorLineId { get; set; }
        
        /// <summary>
        /// GUID of the line on the "_CL" layer
        /// These will be the starting points when a view is made on the ceiling level
        /// </summary>
        public System.Guid CeilingLineId { get; set; }

        /// <summary>
        /// Rhino layer reference for this level's line objects (e.g., "000_LEVEL")
        /// Contains all level geometry including finished floor level (SSL) and ceiling level (CL) lines
        /// </summary>
        public Layer LevelLayer { get; set; }
        
        /// <summary>
        /// Rhino layer reference for finished floor level (SSL) lines (e.g., "000_SSL") 
        /// Level text objects are placed on the same layer
        /// </summary>
        public Layer FloorLayer { get; set; }
        
        /// <summary>
        /// Rhino layer reference for ceiling level (CL) lines (e.g., "000_CL")
        /// Level text objects are placed on the same layer
        /// </summary>
        public Layer CeilingLayer { get; set; }
        
        /// <summary>
        /// Rhino layer reference for floor clipping planes (e.g., "000_SSL_CPLANE")
        /// Contains clipping plane objects that cut at the finished floor level height
        /// </summary>
        public Layer FloorClippingLayer { get; set; }
        
        /// <summary>
        /// Rhino layer reference for ceiling clipping planes (e.g., "000_CL_CPLANE")
        /// Contains clipping plane objects that cut at the ceiling level height
        /// </summary>
        public Layer CeilingClippingLayer { get; set; }
        
        /// <summary>
        /// Backwards compatibility property - returns floor clipping layer
        /// </summary>
        public Layer ClippingLayer => FloorClippingLayer;

        /// <summary>
        /// Creates a new production level with all required data
        /// </summary>
        /// <param name="name">Display name of the level</param>
        /// <param name="levelHeight">Finished Floor Level (SSL) height in drawing units</param>
        /// <param name="ceilingHeight">Ceiling Level (CL) height in drawing units</param>
        public TelraVikLevel(string name, double levelHeight, double ceilingHeight)
        {
            Name = name;
            LevelHeight = levelHeight;
            CeilingHeight = ceilingHeight;
            FloorLineId = System.Guid.Empty;
            CeilingLineId = System.Guid.Empty;
            LevelLayer = null;
            FloorLayer = null;
            CeilingLayer = null;
            FloorClippingLayer = null;
            CeilingClippingLayer = null;
        }

        /// <summary>
        /// Gets the appropriate clipping layer based on level type
        /// </summary>
        /// <param name="levelType">"SSL" or "CL"</param>
        /// <returns>The corresponding clipping layer</returns>
        public Layer GetClippingLayer(string levelType)
        {
            return levelType.Equals("SSL", System.StringComparison.OrdinalIgnoreCase) ? FloorClippingLayer : CeilingClippingLayer;
        }
    }
}
