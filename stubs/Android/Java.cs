// Stand-in for Mono.Android's Java bindings (Java.Lang, Java.IO, Java.Net, Java.Security,
// Java.Util, Java.Interop's Export) and the org.json classes (Org.Json): only the members the app
// and the other stand-ins call.
using System;
using System.Text.Json;

namespace Java.Lang
{
    // Every bound Java object. A string stored where a Java object is expected (View.Tag) becomes
    // a Java string, and converts back to a string explicitly.
    public class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public static implicit operator Object(string value)
        {
            return value == null ? null : new JavaString(value);
        }

        public static explicit operator string(Object value)
        {
            return value == null ? null : value.ToString();
        }
    }

    sealed class JavaString : Object, ICharSequence
    {
        readonly string value;

        public JavaString(string value)
        {
            this.value = value;
        }

        public override string ToString()
        {
            return value;
        }

        public override bool Equals(object obj)
        {
            return obj is JavaString s && s.value == value;
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {
        }
    }

    public interface ICharSequence
    {
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        readonly string path;

        public File(string path)
        {
            this.path = path;
        }

        public string AbsolutePath
        {
            get { return System.IO.Path.GetFullPath(path); }
        }
    }
}

namespace Java.Interop
{
    // Exports a managed method to Java under the given name.
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
        /// <summary>
        /// The name is neither stored nor used, so marking a method has no effect in this stub.
        /// </summary>
        public ExportAttribute(string name)
        {
        }
    }
}

// Namespaces the app imports without using a type of theirs; a type keeps each one in the metadata.
namespace Java.Net
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Java.Security
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Java.Util
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Org.Json
{
    public class JSONException : Java.Lang.Exception
    {
        public JSONException(string message) : base(message)
        {
        }
    }

    public class JSONObject : Java.Lang.Object
    {
        readonly JsonElement element;

        public JSONObject(string json)
        {
            try
            {
                element = JsonDocument.Parse(json).RootElement;
            }
            catch (JsonException e)
            {
                throw new JSONException(e.Message);
            }
            if (element.ValueKind != JsonValueKind.Object)
            {
                throw new JSONException("Value is not a JSONObject");
            }
        }

        JSONObject(JsonElement element)
        {
            this.element = element;
        }

        public bool Has(string name)
        {
            return element.TryGetProperty(name, out _);
        }

        public Java.Lang.Object Get(string name)
        {
            if (!element.TryGetProperty(name, out JsonElement value) || value.ValueKind == JsonValueKind.Null)
            {
                throw new JSONException("No value for " + name);
            }
            if (value.ValueKind == JsonValueKind.Object)
            {
                return new JSONObject(value);
            }
            // Numbers, booleans and arrays come back as Java strings of their raw JSON text,
            // unlike org.json, which returns Integer, Boolean or JSONArray objects.
            return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
        }

        public JSONObject GetJSONObject(string name)
        {
            var value = Get(name) as JSONObject;
            if (value == null)
            {
                throw new JSONException("Value of " + name + " is not a JSONObject");
            }
            return value;
        }

        public JSONObject OptJSONObject(string name)
        {
            return element.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.Object ? new JSONObject(value) : null;
        }

        public override string ToString()
        {
            return element.GetRawText();
        }
    }
}
