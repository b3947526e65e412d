// Stand-in for Mono.Android's resources (Android.Content.Res.Resources) and layout inflation:
// the app's Resources folder (copied beside its assembly by Resources.targets) read through the
// ids of its generated Resource class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Xml;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using PhoneRuntime;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        static readonly Dictionary<string, string> folders = new Dictionary<string, string>
        {
            { "Animation", "anim" }, { "Array", "array" }, { "Color", "color" }, { "Dimension", "dimen" },
            { "Drawable", "drawable" }, { "Id", "id" }, { "Integer", "integer" }, { "Layout", "layout" },
            { "Raw", "raw" }, { "String", "string" }
        };

        readonly string folder;
        readonly Dictionary<int, KeyValuePair<string, string>> names = new Dictionary<int, KeyValuePair<string, string>>();
        readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        readonly Dictionary<string, string> values = new Dictionary<string, string>();
        readonly Dictionary<string, string[]> arrays = new Dictionary<string, string[]>();

        internal Resources(string folder, Type resourceClass)
        {
            this.folder = folder;
            foreach (Type nested in resourceClass.GetNestedTypes())
            {
                if (!folders.TryGetValue(nested.Name, out string type))
                {
                    continue;
                }
                foreach (FieldInfo field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral))
                {
                    int id = (int)field.GetRawConstantValue();
                    names[id] = new KeyValuePair<string, string>(type, field.Name);
                    ids[type + "/" + field.Name] = id;
                }
            }
            foreach (FieldInfo field in typeof(Android.Resource.Id).GetFields())
            {
                names[(int)field.GetRawConstantValue()] = new KeyValuePair<string, string>("id", field.Name.ToLowerInvariant());
            }
            foreach (string file in Directory.GetFiles(Path.Combine(folder, "values"), "*.xml"))
            {
                var doc = new XmlDocument();
                doc.Load(file);
                foreach (XmlElement e in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
                {
                    string key = (e.Name.EndsWith("array") ? "array" : e.Name) + "/" + e.GetAttribute("name");
                    if (e.Name.EndsWith("array"))
                    {
                        arrays[key] = e.ChildNodes.OfType<XmlElement>().Select(i => Unescape(i.InnerText)).ToArray();
                    }
                    else
                    {
                        values[key] = Unescape(e.InnerText);
                    }
                }
            }
        }

        /// <summary>
        /// Fixed metrics for every run, a 1080-pixel-wide screen at density 3, where Android
        /// reports the metrics of the device the app runs on.
        /// </summary>
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics { WidthPixels = 1080, Density = 3f };

        public class NotFoundException : AndroidException
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }

        // Android's string escapes; a string in double quotes keeps its spaces.
        static string Unescape(string text)
        {
            text = text.Trim();
            if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"')
            {
                text = text.Substring(1, text.Length - 2);
            }
            return Regex.Replace(text, @"\\(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "t" ? "\t" : m.Groups[1].Value);
        }

        KeyValuePair<string, string> Entry(int id, string type)
        {
            if (!names.TryGetValue(id, out var entry) || (type != null && entry.Key != type))
            {
                throw new NotFoundException("Resource ID #0x" + id.ToString("x", CultureInfo.InvariantCulture));
            }
            return entry;
        }

        T Value<T>(Dictionary<string, T> table, int id, string type)
        {
            var entry = Entry(id, type);
            if (!table.TryGetValue(type + "/" + entry.Value, out T value))
            {
                throw new NotFoundException("Resource ID #0x" + id.ToString("x", CultureInfo.InvariantCulture));
            }
            return value;
        }

        // "@string/name" becomes the string; other text stays as it is.
        internal string ResolveText(string text)
        {
            int? id = text != null && text.StartsWith("@string/") ? IdOf(text) : null;
            return id.HasValue ? GetString(id.Value) : text;
        }

        public string GetString(int id)
        {
            return Value(values, id, "string");
        }

        public string[] GetStringArray(int id)
        {
            return Value(arrays, id, "array").Select(ResolveText).ToArray();
        }

        public TypedArray ObtainTypedArray(int id)
        {
            return new TypedArray(Value(arrays, id, "array"));
        }

        public Color GetColor(int id)
        {
            return Color.ParseColor(Value(values, id, "color"));
        }

        // Pixels: dp and sp count three pixels each on this phone.
        public float GetDimension(int id)
        {
            Match m = Regex.Match(Value(values, id, "dimen"), @"^(-?[\d.]+)\s*(\w*)$");
            float number = float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            // Any unit other than px is multiplied by the density, so 2sp, 2pt or 2in each give 2
            // * 3 = 6.0; Android also scales sp by the font scale and converts pt, in and mm from
            // the screen's dots per inch.
            return m.Groups[2].Value == "px" ? number : number * DisplayMetrics.Density;
        }

        public Stream OpenRawResource(int id)
        {
            var entry = Entry(id, null);
            return File.OpenRead(Directory.GetFiles(Path.Combine(folder, entry.Key), entry.Value + ".*").First());
        }

        internal XmlDocument Layout(int id)
        {
            var doc = new XmlDocument();
            doc.Load(Path.Combine(folder, "layout", Entry(id, "layout").Value + ".xml"));
            return doc;
        }

        // "@drawable/name", "@+id/name", "@android:id/name" to its id.
        internal int? IdOf(string reference)
        {
            Match m = Regex.Match(reference ?? "", @"^@\+?(android:)?(\w+)/(\w+)$");
            if (!m.Success)
            {
                return null;
            }
            if (m.Groups[1].Success)
            {
                FieldInfo field = typeof(Android.Resource.Id).GetFields().FirstOrDefault(f => string.Equals(f.Name, m.Groups[3].Value, StringComparison.OrdinalIgnoreCase));
                return field == null ? null : (int?)(int)field.GetRawConstantValue();
            }
            return ids.TryGetValue(m.Groups[2].Value + "/" + m.Groups[3].Value, out int id) ? id : (int?)null;
        }

        // The resource's name, as the phone's screen shows it.
        internal string NameOf(int id)
        {
            return names.TryGetValue(id, out var entry) ? entry.Value : "#" + id.ToString("x", CultureInfo.InvariantCulture);
        }
    }
}

namespace PhoneRuntime
{
    // Builds views from a layout file: Android widget names, or a class's full name in any
    // loaded assembly (case does not matter), with id, text, hint, visibility and src applied.
    static class Inflater
    {
        const string AndroidNs = "http://schemas.android.com/apk/res/android";
        /// <summary>
        /// Class names match here whatever their case, where Android's inflater needs the exact
        /// name.
        /// </summary>
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        sealed class AttributeSet : IAttributeSet
        {
        }

        internal static View Inflate(Context context, int layout)
        {
            return Create(context, Phone.Resources.Layout(layout).DocumentElement);
        }

        static string Attr(XmlElement e, string name)
        {
            XmlAttribute a = e.GetAttributeNode(name, AndroidNs);
            return a == null ? null : a.Value;
        }

        static View Create(Context context, XmlElement e)
        {
            Type type = Resolve(e.Name);
            View view;
            try
            {
                ConstructorInfo withAttrs = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
                // Falls back to a constructor taking only the context; Android's inflater needs
                // the (Context, IAttributeSet) constructor and fails without it.
                view = (View)(withAttrs != null ? withAttrs.Invoke(new object[] { context, new AttributeSet() }) : Activator.CreateInstance(type, context));
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
            Android.Content.Res.Resources res = Phone.Resources;
            string value = Attr(e, "id");
            if (value != null)
            {
                view.Id = res.IdOf(value) ?? View.NoId;
            }
            value = Attr(e, "visibility");
            if (value != null)
            {
                view.Visibility = value == "gone" ? ViewStates.Gone : value == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            }
            if (view is TextView text)
            {
                text.Text = res.ResolveText(Attr(e, "text")) ?? text.Text;
                text.Hint = res.ResolveText(Attr(e, "hint"));
            }
            if (view is ImageView image && Attr(e, "src") != null)
            {
                image.SetImageResource(res.IdOf(Attr(e, "src")) ?? 0);
            }
            // Every view gets wrap_content for width and height here, whatever its layout_width
            // and layout_height say.
            view.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            // XML children of an adapter view are skipped silently, where Android fails when
            // adding them.
            if (view is ViewGroup group && !(view is AdapterView))
            {
                foreach (XmlElement child in e.ChildNodes.OfType<XmlElement>())
                {
                    group.AddView(Create(context, child));
                }
            }
            return view;
        }

        static Type Resolve(string name)
        {
            if (types.TryGetValue(name, out Type type))
            {
                return type;
            }
            string[] candidates = name.Contains('.') ? new[] { name } : new[] { "Android.Widget." + name, "Android.Views." + name, "Android.Webkit." + name };
            type = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null).ToArray(); } })
                .FirstOrDefault(t => typeof(View).IsAssignableFrom(t) && candidates.Contains(t.FullName, StringComparer.OrdinalIgnoreCase));
            if (type == null)
            {
                throw new Java.Lang.Exception("Binary XML file: Error inflating class " + name);
            }
            return types[name] = type;
        }
    }
}
