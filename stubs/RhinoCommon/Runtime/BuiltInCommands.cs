// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: the few built-in Rhino commands (Box, Move, SetUserText, SelAll, SelNone, SelLast, -NamedView, -ImportLayout).
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Rhino.Runtime
{
    /// <summary>
    /// Rhino's own commands that the plug-in's macros call (-NamedView _Restore, -ImportLayout) and that give the
    /// jobs their input, each a short plain version.
    /// </summary>
    internal sealed class BuiltInCommands : Command
    {
        private readonly string name;
        private readonly Func<RhinoDoc, Result> run;

        private BuiltInCommands(string name, Func<RhinoDoc, Result> run)
        {
            this.name = name;
            this.run = run;
        }

        public override string EnglishName => name;

        protected override Result RunCommand(RhinoDoc doc, RunMode mode) => run(doc);

        internal static void Register()
        {
            Register(new BuiltInCommands("Box", Box));
            Register(new BuiltInCommands("Move", Move));
            Register(new BuiltInCommands("SetUserText", SetUserText));
            Register(new BuiltInCommands("SelAll", doc => Select(doc.Objects.Where(o => IsSelectable(doc, o)))));
            Register(new BuiltInCommands("SelNone", doc => doc.Objects.UnselectAll() > 0 ? Result.Success : Result.Nothing));
            Register(new BuiltInCommands("SelLast", doc => Select(doc.Objects.TakeLast(1))));
            Register(new BuiltInCommands("NamedView", NamedView));
            Register(new BuiltInCommands("ImportLayout", ImportLayout));
        }

        /// <summary>Box: a corner, the opposite corner of the base, the height; a second corner at another height is the diagonal's end, and no height is asked.</summary>
        private static Result Box(RhinoDoc doc)
        {
            var getPoint = new GetPoint();
            getPoint.SetCommandPrompt("First corner of base");
            if (getPoint.Get() != GetResult.Point)
            {
                return Result.Cancel;
            }
            var a = getPoint.Point();
            getPoint.SetCommandPrompt("Other corner of base");
            if (getPoint.Get() != GetResult.Point)
            {
                return Result.Cancel;
            }
            var b = getPoint.Point();
            if (b.Z == a.Z)
            {
                var getHeight = new GetNumber();
                getHeight.SetCommandPrompt("Height");
                if (getHeight.Get() != GetResult.Number)
                {
                    return Result.Cancel;
                }
                b.Z += getHeight.Number();
            }
            doc.Objects.AddBrep(Brep.CreateFromBox(new BoundingBox(new[] { a, b }).GetCorners()));
            return Result.Success;
        }

        /// <summary>Move: the objects, the point to move from, the point to move to.</summary>
        private static Result Move(RhinoDoc doc)
        {
            var objects = GetObjects("Select objects to move");
            if (objects == null)
            {
                return Result.Cancel;
            }
            var getPoint = new GetPoint();
            getPoint.SetCommandPrompt("Point to move from");
            if (getPoint.Get() != GetResult.Point)
            {
                return Result.Cancel;
            }
            var from = getPoint.Point();
            getPoint.SetCommandPrompt("Point to move to");
            if (getPoint.Get() != GetResult.Point)
            {
                return Result.Cancel;
            }
            var xform = Transform.Translation(getPoint.Point() - from);
            foreach (var objRef in objects)
            {
                doc.Objects.Transform(objRef.Object(), xform, true);
            }
            return Result.Success;
        }

        /// <summary>SetUserText: the objects, the key, the value.</summary>
        private static Result SetUserText(RhinoDoc doc)
        {
            var objects = GetObjects("Select objects to assign user text to");
            var key = objects == null ? null : GetText("Key");
            var value = key == null ? null : GetText("Value");
            if (value == null)
            {
                return Result.Cancel;
            }
            foreach (var obj in objects.Select(r => r.Object()))
            {
                obj.Attributes.SetUserString(key, value);
                obj.CommitChanges();
            }
            return Result.Success;
        }

        /// <summary>-NamedView _Restore: restores the named view into the active viewport (a detail's when one is active).</summary>
        private static Result NamedView(RhinoDoc doc)
        {
            var getOption = new GetOption();
            getOption.SetCommandPrompt("Named view option");
            getOption.AddOption("Restore");
            var viewName = getOption.Get() == GetResult.Option ? GetText("Name of view to restore") : null;
            if (viewName == null)
            {
                return Result.Cancel;
            }
            int index = doc.NamedViews.FindByName(viewName);
            if (index < 0)
            {
                RhinoApp.WriteLine($"Named view \"{viewName}\" not found.");
                return Result.Failure;
            }
            return doc.NamedViews.Restore(index, doc.Views.ActiveView.ActiveViewport) ? Result.Success : Result.Failure;
        }

        /// <summary>
        /// -ImportLayout: the template file. The templates are blank placeholders, so this adds a layout named after
        /// the file, A3 landscape in page units, and makes it the active view.
        /// </summary>
        private static Result ImportLayout(RhinoDoc doc)
        {
            var file = GetText("Name of the file to import layouts from");
            if (file == null)
            {
                return Result.Cancel;
            }
            if (!File.Exists(file))
            {
                RhinoApp.WriteLine($"File not found: {file}");
                return Result.Failure;
            }
            var millimetres = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.PageUnitSystem);
            doc.Views.AddPageView(Path.GetFileNameWithoutExtension(file), 420 * millimetres, 297 * millimetres);
            return Result.Success;
        }

        private static Result Select(IEnumerable<RhinoObject> objects)
        {
            int count = objects.Count(o => o.Select(true) > 0);
            return count > 0 ? Result.Success : Result.Nothing;
        }

        /// <summary>Objects SelAll takes: not hidden or locked, on a visible layer.</summary>
        private static bool IsSelectable(RhinoDoc doc, RhinoObject obj) =>
            !obj.IsHidden && !obj.IsLocked && doc.Layers.FindIndex(obj.Attributes.LayerIndex)?.IsVisible != false;

        private static ObjRef[] GetObjects(string prompt)
        {
            var getObject = new GetObject();
            getObject.SetCommandPrompt(prompt);
            return getObject.GetMultiple(1, 0) == GetResult.Object ? getObject.Objects() : null;
        }

        private static string GetText(string prompt)
        {
            var getString = new GetString();
            getString.SetCommandPrompt(prompt);
            return getString.Get() == GetResult.String ? getString.StringResult() : null;
        }
    }
}
