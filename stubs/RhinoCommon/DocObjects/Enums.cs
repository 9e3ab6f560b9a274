// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: document-object enums and the small Font and HistoryRecord types.
namespace Rhino.DocObjects
{
    /// <summary>Kinds of document object, usable as a filter.</summary>
    [Flags]
    public enum ObjectType : uint
    {
        None = 0,
        Curve = 0x4,
        Brep = 0x10,
        Annotation = 0x200,
        TextDot = 0x2000,
        Detail = 0x8000,
        ClipPlane = 0x20000000,
        AnyObject = 0xFFFFFFFF
    }

    /// <summary>Where an object's colour comes from.</summary>
    public enum ObjectColorSource
    {
        ColorFromLayer = 0,
        ColorFromObject = 1
    }

    /// <summary>Where an object's linetype comes from.</summary>
    public enum ObjectLinetypeSource
    {
        LinetypeFromLayer = 0,
        LinetypeFromObject = 1
    }

    /// <summary>Whether an object lives in the model or on a layout page.</summary>
    public enum ActiveSpace
    {
        ModelSpace = 1,
        PageSpace = 2
    }

    /// <summary>Whether an object is hidden or locked.</summary>
    public enum ObjectMode
    {
        Normal = 0,
        Hidden = 1,
        Locked = 2
    }

    /// <summary>Where text lines up horizontally with its plane's origin.</summary>
    public enum TextHorizontalAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2
    }

    /// <summary>A font by family name.</summary>
    public class Font
    {
        public Font(string familyName)
        {
            FamilyName = familyName;
        }

        public string FamilyName { get; }
    }

    /// <summary>Construction history for a new object; the stand-in records none.</summary>
    public class HistoryRecord
    {
    }
}
