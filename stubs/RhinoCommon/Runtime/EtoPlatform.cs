// Stand-in for the Rhino host (RhinoCommon), written for TelraVik: the Eto platform (one property-bag handler for every widget) and modal dialogs driven by macro tokens.
using DefaultValueAttribute = System.ComponentModel.DefaultValueAttribute;
using System.Reflection;
using Eto;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime;

namespace Rhino.UI
{
    /// <summary>
    /// The Eto platform of the stand-in host: every <c>Widget.IHandler</c> interface of Eto is served by
    /// <see cref="HandlerBag"/>, so widgets keep their properties and raise their change events without a GUI.
    /// </summary>
    internal sealed class EtoPlatform : Platform
    {
        private EtoPlatform()
        {
            foreach (var type in typeof(Platform).Assembly.GetTypes())
            {
                if (type.IsInterface && type.Name == "IHandler" && typeof(Widget.IHandler).IsAssignableFrom(type))
                {
                    Add(type, () => DispatchProxy.Create(type, typeof(HandlerBag)));
                }
            }
        }

        public override string ID => "RhinoStandIn";

        /// <summary>Makes this the current platform and creates the Eto application, once.</summary>
        internal static void Start()
        {
            if (Instance is not EtoPlatform)
            {
                Initialize(new EtoPlatform());
            }
            if (Application.Instance == null)
            {
                new Application(Instance);
            }
        }

        /// <summary>
        /// Drives a modal dialog: the test hook when one is set, else the next macro tokens go into the dialog's
        /// input controls in order (a DropDown entry by its text, a NumericStepper number, a CheckBox Yes/No;
        /// <c>_Enter</c> leaves a control as it is), then its DefaultButton is clicked. <c>_Cancel</c>, running
        /// out of tokens or a value a control cannot take clicks the AbortButton, or closes with no result.
        /// </summary>
        internal static void ShowModal(Dialog dialog)
        {
            if (Host.DialogHook != null)
            {
                Host.DialogHook(dialog);
                return;
            }
            var inputs = dialog.Children.Where(c => c is DropDown || c is NumericStepper || c is CheckBox).ToList();
            foreach (var control in inputs.Where(c => c.Enabled))
            {
                var token = RhinoApp.NextToken();
                RhinoApp.WriteLine($"{dialog.Title}: {token ?? "_Cancel"}");
                if (RhinoApp.IsKeyword(token, "_Enter"))
                {
                    continue;
                }
                bool cancel = token == null || RhinoApp.IsKeyword(token, "_Cancel");
                if (!cancel && !TrySet(control, token))
                {
                    RhinoApp.WriteLine($"{token}: not a value this {control.GetType().Name} takes.");
                    cancel = true;
                }
                if (cancel)
                {
                    dialog.AbortButton?.PerformClick();
                    return;
                }
            }
            dialog.DefaultButton?.PerformClick();
        }

        private static bool TrySet(Control control, string token)
        {
            switch (control)
            {
                case DropDown dropDown:
                    int index = dropDown.DataStore.Cast<object>().ToList()
                        .FindIndex(item => string.Equals(Convert.ToString(item), token, StringComparison.OrdinalIgnoreCase));
                    if (index < 0)
                    {
                        return false;
                    }
                    dropDown.SelectedIndex = index;
                    return true;
                case NumericStepper stepper:
                    if (!RhinoApp.TryNumber(token, out double value))
                    {
                        return false;
                    }
                    stepper.Value = value;
                    return true;
                default:
                    bool yes = token.Equals("Yes", StringComparison.OrdinalIgnoreCase);
                    if (!yes && !token.Equals("No", StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                    ((CheckBox)control).Checked = yes;
                    return true;
            }
        }
    }

    /// <summary>
    /// The handler of any Eto widget: a bag of property values. Unset properties give the widget property's
    /// <c>[DefaultValue]</c> (Enabled/Visible true, SelectedIndex -1, ...); a setter that changes a value calls the
    /// widget callback's <c>On&lt;Name&gt;Changed</c>; a Font records family, size and style; a dialog's ShowModal is
    /// driven by <see cref="EtoPlatform.ShowModal"/> and closed afterwards if nobody closed it.
    /// </summary>
    internal class HandlerBag : DispatchProxy
    {
        private static readonly Dictionary<string, object> Defaults = new()
        {
            ["Enabled"] = true,
            ["Visible"] = true,
            ["RecurseToChildren"] = true,
            ["SelectedIndex"] = -1,
            ["Checked"] = (bool?)false,
        };

        private readonly Dictionary<string, object> values = new();
        private bool closed;

        protected override object Invoke(MethodInfo method, object[] args)
        {
            var name = method.Name;
            if (name.StartsWith("get_"))
            {
                return Get(name[4..], method.ReturnType);
            }
            if (name.StartsWith("set_"))
            {
                Set(name[4..], args[0], method.GetParameters()[0].ParameterType);
                return null;
            }
            switch (name)
            {
                case "Create":
                    Record(method.GetParameters(), args);
                    break;
                case "Invoke":
                case "AsyncInvoke":
                    ((Action)args[0])();
                    break;
                case "Close":
                    closed = true;
                    break;
                case "ShowModal":
                    closed = false;
                    EtoPlatform.ShowModal((Dialog)values["Widget"]);
                    if (!closed)
                    {
                        ((Dialog)values["Widget"]).Close();
                    }
                    break;
            }
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }

        private object Get(string name, Type type)
        {
            if (values.TryGetValue(name, out var value))
            {
                return value;
            }
            if (name == "VisualControls")
            {
                return (values["Widget"] as Container)?.Controls ?? Enumerable.Empty<Control>();
            }
            if (Defaults.TryGetValue(name, out value))
            {
                return value;
            }
            var widget = values.GetValueOrDefault("Widget");
            var attribute = widget?.GetType().GetProperties().Where(p => p.Name == name)
                .Select(p => p.GetCustomAttribute<DefaultValueAttribute>()).FirstOrDefault(a => a != null);
            if (attribute?.Value != null && type.IsInstanceOfType(attribute.Value))
            {
                return attribute.Value;
            }
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        private void Set(string name, object value, Type type)
        {
            if (Equals(Get(name, type), value))
            {
                return;
            }
            values[name] = value;
            if (name == "DataStore")
            {
                Set("SelectedIndex", -1, typeof(int));
            }
            var callback = (values.GetValueOrDefault("Widget") as ICallbackSource)?.Callback;
            var changed = callback?.GetType().GetInterfaces().SelectMany(i => i.GetMethods())
                .FirstOrDefault(m => m.Name == "On" + name + "Changed" && m.GetParameters().Length == 2);
            changed?.Invoke(callback, new[] { values["Widget"], EventArgs.Empty });
        }

        /// <summary>Font and FontFamily creation: keeps the family, size and style the getters return.</summary>
        private void Record(ParameterInfo[] parameters, object[] args)
        {
            for (int i = 0; i < parameters.Length; i++)
            {
                switch (args[i])
                {
                    case null:
                        break;
                    case FontFamily family:
                        values["Family"] = family;
                        values["FamilyName"] = family.Name;
                        break;
                    case SystemFont systemFont:
                        values["FamilyName"] = "System";
                        values["FontStyle"] = systemFont == SystemFont.Bold ? FontStyle.Bold : FontStyle.None;
                        values["Size"] = 9f;
                        break;
                    case string familyName:
                        values["Name"] = familyName;
                        break;
                    case float size:
                        values["Size"] = size;
                        break;
                    case FontStyle style:
                        values["FontStyle"] = style;
                        break;
                }
            }
        }
    }
}
