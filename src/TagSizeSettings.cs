/*
 * Holds a single tag text size value, with no default or range check.
 */
namespace TelraVik
{
    public class TagSizeSettings
    {
        public double TextSize { get; set; }
    }
}
