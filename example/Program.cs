// The start of TelraVik on the Rhino host stand-in: Rhino's part and no more. Creates the host and a new document
// (model and page units metres), loads the plug-in from its built assembly, runs each argument (else each line of
// standard input) as a macro, then prints what the document holds.
using System.Globalization;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime;

// Starts the host with a new document, loads the plug-in from the executable's folder, and runs
// each command-line argument as a macro, or each non-blank line of standard input if there are
// none. It then prints the layers, objects with their user strings, groups, named views, layouts
// with their details, and document strings. Macros run in order against the one document, so each
// sees what the earlier ones made, and printing waits until all have run. The invariant culture
// makes every "0.###" number print with a dot on any machine.
CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
var doc = Host.Start();
// The path is resolved against the executable's folder, so the working directory does not matter.
Host.LoadPlugIn(Path.Combine(AppContext.BaseDirectory, "TelraVik.dll"));

// RunScript raises RhinoApp.Idle after each macro, which runs what a command posted for the next Idle.
foreach (var macro in args.Length > 0 ? args : StandardInputLines())
{
    // The result is ignored, so a macro that fails or is cancelled does not stop the macros after
    // it.
    RhinoApp.RunScript(macro, true);
}
PrintDocument(doc);

static IEnumerable<string> StandardInputLines()
{
    // Reading stops at end of input, when ReadLine gives null. Because the lines are yielded
    // lazily, each line runs before the next one is read.
    for (var line = Console.ReadLine(); line != null; line = Console.ReadLine())
    {
        if (!string.IsNullOrWhiteSpace(line))
        {
            yield return line;
        }
    }
}

static void PrintDocument(RhinoDoc doc)
{
    Console.WriteLine("=== Document ===");
    Console.WriteLine("Layers:");
    foreach (var layer in doc.Layers)
    {
        // Visible layers print only their path. Hidden ones get a suffix.
        Console.WriteLine($"  {layer.FullPath}{(layer.IsVisible ? "" : " (hidden)")}");
    }
    Console.WriteLine("Objects:");
    foreach (var obj in doc.Objects)
    {
        // The layer is found through the object's layer index. The geometry text comes from
        // Describe.
        Console.WriteLine($"  {Short(obj)} {obj.ObjectType} \"{obj.Attributes.Name}\" on {doc.Layers[obj.Attributes.LayerIndex].FullPath}: {Describe(obj.Geometry)}");
        var userStrings = obj.Attributes.GetUserStrings();
        // The user strings come back as a key/value collection and are listed under their object,
        // one per key.
        foreach (string key in userStrings)
        {
            Console.WriteLine($"      {key} = {userStrings[key]}");
        }
    }
    Console.WriteLine("Groups:");
    for (int i = 0; i < doc.Groups.Count; i++)
    {
        // Group slots can be null and are skipped. The index i is still the one GroupMembers
        // expects.
        if (doc.Groups[i] != null)
        {
            Console.WriteLine($"  {doc.Groups[i].Name}: {string.Join(", ", doc.Groups.GroupMembers(i).Select(Short))}");
        }
    }
    Console.WriteLine("Named views:");
    for (int i = 0; i < doc.NamedViews.Count; i++)
    {
        Console.WriteLine($"  {doc.NamedViews[i].Name}");
    }
    Console.WriteLine("Layouts:");
    foreach (var page in doc.Views.GetPageViews())
    {
        // The page size is printed in page units, to at most three decimals.
        Console.WriteLine($"  {page.PageName} {page.PageWidth:0.###} x {page.PageHeight:0.###}");
        foreach (var detail in page.GetDetailViews())
        {
            var box = detail.Geometry.GetBoundingBox(true);
            // If the detail viewport has no display mode, the null-conditional prints nothing
            // there.
            Console.WriteLine($"    detail {Short(detail)} \"{detail.Attributes.Name}\" {P(box.Min)} to {P(box.Max)}, {detail.Viewport.DisplayMode?.EnglishName}");
        }
    }
    Console.WriteLine("Document strings:");
    for (int i = 0; i < doc.Strings.Count; i++)
    {
        Console.WriteLine($"  {doc.Strings.GetKey(i)} = {doc.Strings.GetValue(i)}");
    }
}

// A GUID's default string starts with eight hex digits, which are enough to tell objects apart in
// the listing.
static string Short(RhinoObject obj) => obj.Id.ToString()[..8];

static string P(Point3d p) => $"({p.X:0.###},{p.Y:0.###},{p.Z:0.###})";

static string V(Vector3d v) => $"({v.X:0.###},{v.Y:0.###},{v.Z:0.###})";

// The cases are tried in order. LineCurve must come before Curve, or lines would print as generic
// curves. Any geometry not matched prints its bounding box, and a clipping plane with depth
// disabled prints "infinite".
static string Describe(GeometryBase geometry) => geometry switch
{
    LineCurve line => $"line {P(line.Line.From)} to {P(line.Line.To)}",
    Curve curve => $"curve {P(curve.PointAtStart)} to {P(curve.PointAtEnd)}",
    TextDot dot => $"dot \"{dot.Text}\" at {P(dot.Point)}",
    TextEntity text => $"text \"{text.PlainText.Replace("\n", "\\n")}\" at {P(text.Plane.Origin)}, height {text.TextHeight:0.###}",
    ClippingPlaneSurface clip => $"clipping plane at {P(clip.Plane.Origin)} normal {V(clip.Plane.Normal)}, "
        + $"depth {(clip.PlaneDepthEnabled ? clip.PlaneDepth.ToString("0.###") : "infinite")}, clips {clip.ViewportIds().Length} viewport(s)",
    _ => $"box {P(geometry.GetBoundingBox(true).Min)} to {P(geometry.GetBoundingBox(true).Max)}"
};
