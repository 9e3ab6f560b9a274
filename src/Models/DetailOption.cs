using Rhino.DocObjects;

namespace TelraVik.Models
{
    /// <summary>
    /// A detail offered in the picker under the name shown to the user
    /// </summary>
    public class DetailOption
    {
        public string DisplayName { get; set; }
        public DetailViewObject Detail { get; set; }
    }
}
