// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: command-line prompts (Rhino.Input, Rhino.Input.Custom) answered by the macro's tokens.
using System.Globalization;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;

namespace Rhino.Input
{
    /// <summary>What a prompt got.</summary>
    public enum GetResult
    {
        Cancel,
        Nothing,
        Option,
        Number,
        Point,
        String,
        Object
    }

    /// <summary>One-call prompts.</summary>
    public static class RhinoGet
    {
        /// <summary>Asks for a number; <c>_Enter</c> keeps the value passed in.</summary>
        public static Result GetNumber(string prompt, bool acceptNothing, ref double outputNumber)
        {
            var get = new GetNumber();
            get.SetCommandPrompt(prompt);
            get.SetDefault(outputNumber);
            if (get.Get() != GetResult.Number)
            {
                return get.CommandResult();
            }
            outputNumber = get.Number();
            return Result.Success;
        }

        /// <summary>Asks for two opposite corners; gives the rectangle's four corners, in order, at the first corner's height.</summary>
        public static Result GetRectangle(out Point3d[] corners)
        {
            corners = null;
            var get = new GetPoint();
            get.SetCommandPrompt("First corner of rectangle");
            if (get.Get() != GetResult.Point)
            {
                return Result.Cancel;
            }
            var a = get.Point();
            get.SetCommandPrompt("Other corner of rectangle");
            if (get.Get() != GetResult.Point)
            {
                return Result.Cancel;
            }
            var b = get.Point();
            corners = new[] { a, new Point3d(b.X, a.Y, a.Z), new Point3d(b.X, b.Y, a.Z), new Point3d(a.X, b.Y, a.Z) };
            return Result.Success;
        }
    }
}

namespace Rhino.Input.Custom
{
    /// <summary>An option of a prompt: its number (from 1) and English name.</summary>
    public class CommandLineOption
    {
        internal CommandLineOption(int index, string englishName, OptionDouble number)
        {
            Index = index;
            EnglishName = englishName;
            Number = number;
        }

        public int Index { get; }

        public string EnglishName { get; }

        internal OptionDouble Number { get; }
    }

    /// <summary>The value of a number option and its limits.</summary>
    public class OptionDouble
    {
        public OptionDouble(double initialValue, double lowerLimit, double upperLimit)
        {
            CurrentValue = initialValue;
            LowerLimit = lowerLimit;
            UpperLimit = upperLimit;
        }

        public double CurrentValue { get; set; }

        internal double LowerLimit { get; }

        internal double UpperLimit { get; }
    }

    /// <summary>
    /// Base of the prompts. Each reads the macro's next tokens: <c>_Cancel</c> or no token left cancels,
    /// <c>_Enter</c> gives the default or Nothing, an option's name (a leading <c>_</c> allowed, any case) picks it
    /// (a number option takes its value from the next token), anything else goes to the prompt itself.
    /// </summary>
    public abstract class GetBaseClass
    {
        private readonly List<CommandLineOption> options = new();
        private string prompt = "";
        private CommandLineOption option;
        private GetResult result = GetResult.Cancel;

        public void SetCommandPrompt(string prompt) => this.prompt = prompt;

        /// <summary>Kept for the callers: <c>_Enter</c> gives Nothing at every prompt without a default.</summary>
        public void AcceptNothing(bool enable)
        {
        }

        public int AddOption(string englishOption) => Add(englishOption, null);

        public int AddOptionDouble(string englishName, ref OptionDouble numberValue) => Add(englishName, numberValue);

        /// <summary>The picked option's index, or -1.</summary>
        public int OptionIndex() => option?.Index ?? -1;

        public CommandLineOption Option() => option;

        public Result CommandResult() => result switch
        {
            GetResult.Cancel => Result.Cancel,
            GetResult.Nothing => Result.Nothing,
            _ => Result.Success
        };

        private int Add(string englishName, OptionDouble number)
        {
            options.Add(new CommandLineOption(options.Count + 1, englishName, number));
            return options.Count;
        }

        /// <summary>
        /// Reads tokens until one ends the prompt. <paramref name="take"/> gets each token that is not a keyword or
        /// an option and returns the result, or null to read the next token (refused, or more may follow).
        /// </summary>
        protected GetResult Read(Func<string, GetResult?> take)
        {
            option = null;
            var shown = prompt + (options.Count > 0 ? " ( " + string.Join(" ", options.Select(Describe)) + " )" : "");
            while (true)
            {
                var token = RhinoApp.NextToken();
                RhinoApp.WriteLine($"{shown}: {token ?? "_Cancel"}");
                if (token == null || RhinoApp.IsKeyword(token, "_Cancel"))
                {
                    return result = GetResult.Cancel;
                }
                if (RhinoApp.IsKeyword(token, "_Enter"))
                {
                    return result = OnEnter();
                }
                var picked = options.Find(o => string.Equals(o.EnglishName, token.TrimStart('_'), StringComparison.OrdinalIgnoreCase));
                if (picked != null)
                {
                    if (picked.Number == null || TakeOptionValue(picked))
                    {
                        option = picked;
                        return result = GetResult.Option;
                    }
                    continue;
                }
                var taken = take(token);
                if (taken != null)
                {
                    return result = taken.Value;
                }
            }
        }

        private static string Describe(CommandLineOption o) =>
            o.Number == null ? o.EnglishName : $"{o.EnglishName}={o.Number.CurrentValue.ToString(CultureInfo.InvariantCulture)}";

        private bool TakeOptionValue(CommandLineOption picked)
        {
            var token = RhinoApp.NextToken();
            var number = picked.Number;
            if (!RhinoApp.TryNumber(token, out double value) || value < number.LowerLimit || value > number.UpperLimit)
            {
                RhinoApp.WriteLine($"{picked.EnglishName}: {token} refused, the value must be from {number.LowerLimit} to {number.UpperLimit}.");
                return false;
            }
            number.CurrentValue = value;
            return true;
        }

        /// <summary>What <c>_Enter</c> gives: Nothing, or the prompt's default.</summary>
        protected virtual GetResult OnEnter() => GetResult.Nothing;

        /// <summary>Prints why a token was refused; returns null so that the next token is read.</summary>
        protected static GetResult? Refuse(string token, string why)
        {
            RhinoApp.WriteLine($"{token}: {why}.");
            return null;
        }
    }

    /// <summary>Asks for one of the options.</summary>
    public class GetOption : GetBaseClass
    {
        public GetResult Get() => Read(token => Refuse(token, "not an option here"));
    }

    /// <summary>
    /// Asks for a number within optional limits; a value outside them is refused. The limits are inclusive: every
    /// caller passes strictlyGreaterThan / strictlyLessThan false.
    /// </summary>
    public class GetNumber : GetBaseClass
    {
        private double number;
        private double? defaultNumber;
        private double lower = double.NegativeInfinity;
        private double upper = double.PositiveInfinity;

        public void SetLowerLimit(double lowerLimit, bool strictlyGreaterThan) => lower = lowerLimit;

        public void SetUpperLimit(double upperLimit, bool strictlyLessThan) => upper = upperLimit;

        public GetResult Get() => Read(token =>
        {
            if (!RhinoApp.TryNumber(token, out double value) || Integers && value != Math.Round(value))
            {
                return Refuse(token, Integers ? "not a whole number" : "not a number");
            }
            if (value < lower || value > upper)
            {
                return Refuse(token, $"out of range ({lower} to {upper})");
            }
            number = value;
            return GetResult.Number;
        });

        public double Number() => number;

        /// <summary>The number <c>_Enter</c> gives.</summary>
        internal void SetDefault(double value) => defaultNumber = value;

        /// <summary>True when only whole numbers are taken.</summary>
        private protected virtual bool Integers => false;

        protected override GetResult OnEnter()
        {
            if (defaultNumber == null)
            {
                return GetResult.Nothing;
            }
            number = defaultNumber.Value;
            return GetResult.Number;
        }
    }

    /// <summary>Asks for a whole number within optional limits.</summary>
    public class GetInteger : GetNumber
    {
        public new int Number() => (int)base.Number();

        private protected override bool Integers => true;
    }

    /// <summary>Asks for any text; <c>_Enter</c> gives the default string when there is one.</summary>
    public class GetString : GetBaseClass
    {
        private string text;
        private string defaultString;

        public void SetDefaultString(string defaultValue) => defaultString = defaultValue;

        public GetResult Get() => Read(token =>
        {
            text = token;
            return GetResult.String;
        });

        public string StringResult() => text;

        protected override GetResult OnEnter()
        {
            text = defaultString;
            return defaultString == null ? GetResult.Nothing : GetResult.String;
        }
    }

    /// <summary>Asks for a point typed as <c>x,y</c> or <c>x,y,z</c>.</summary>
    public class GetPoint : GetBaseClass
    {
        private Point3d point;

        /// <summary>Dynamic drawing while the mouse moves; there is no mouse here, so it is never raised.</summary>
        public event EventHandler<GetPointDrawEventArgs> DynamicDraw
        {
            add
            {
            }
            remove
            {
            }
        }

        /// <summary>Only the rubber band from this point uses it; nothing is drawn here.</summary>
        public void SetBasePoint(Point3d basePoint, bool showDistanceInStatusBar)
        {
        }

        public GetResult Get() => Read(token =>
        {
            var xyz = token.Split(',').Select(part => RhinoApp.TryNumber(part, out double value) ? value : double.NaN).ToArray();
            if (xyz.Length < 2 || xyz.Length > 3 || xyz.Any(double.IsNaN))
            {
                return Refuse(token, "not a point (x,y or x,y,z)");
            }
            point = new Point3d(xyz[0], xyz[1], xyz.Length > 2 ? xyz[2] : 0);
            return GetResult.Point;
        });

        public Point3d Point() => point;
    }

    /// <summary>What a dynamic-draw handler gets; never made here (see <see cref="GetPoint.DynamicDraw"/>).</summary>
    public class GetPointDrawEventArgs : EventArgs
    {
        private GetPointDrawEventArgs()
        {
        }

        public DisplayPipeline Display { get; }

        public Point3d CurrentPoint { get; }
    }

    /// <summary>
    /// Asks for objects: the selected objects are taken at once (they stay selected); when none is selected, each
    /// token picks the objects of that name, until <c>_Enter</c>.
    /// </summary>
    public class GetObject : GetBaseClass
    {
        private readonly List<ObjRef> picked = new();

        public ObjectType GeometryFilter { get; set; } = ObjectType.AnyObject;

        public bool SubObjectSelect { get; set; }

        public bool GroupSelect { get; set; }

        public bool DeselectAllBeforePostSelect { get; set; } = true;

        public int ObjectCount => picked.Count;

        /// <summary>Kept for the callers: preselection is always on, as every caller asks.</summary>
        public void EnablePreSelect(bool enable, bool ignoreUnacceptablePreselectedObjects)
        {
        }

        public GetResult GetMultiple(int minimumNumber, int maximumNumber)
        {
            picked.Clear();
            var doc = RhinoDoc.ActiveDoc;
            picked.AddRange(doc.Objects.GetSelectedObjects(false, false).Where(Accepts).Select(o => new ObjRef(o)));
            if (picked.Count > 0)
            {
                return GetResult.Object;
            }
            return Read(token =>
            {
                var named = doc.Objects.Where(o => o.Name == token && Accepts(o)).ToList();
                picked.AddRange(named.Select(o => new ObjRef(o)));
                return named.Count > 0 ? null : Refuse(token, "no object has this name");
            });
        }

        public ObjRef Object(int index) => picked[index];

        public ObjRef[] Objects() => picked.ToArray();

        protected override GetResult OnEnter() => picked.Count > 0 ? GetResult.Object : GetResult.Nothing;

        private bool Accepts(RhinoObject obj) => (obj.ObjectType & GeometryFilter) != 0;
    }
}
