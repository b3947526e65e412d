// Stand-in for the Parse .NET SDK's ParseObject: a row of a parse-server class, read and saved
// through the REST API (GetQuery, indexer, Get<T>, SaveAsync).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseObject
    {
        internal readonly Dictionary<string, object> data = new Dictionary<string, object>();
        internal readonly HashSet<string> dirtyKeys = new HashSet<string>();

        public ParseObject(string className)
        {
            ClassName = className;
        }

        internal string ClassName { get; private set; }

        internal string ObjectId { get; set; }

        public object this[string key]
        {
            get { return data[key]; }
            set
            {
                data[key] = value;
                dirtyKeys.Add(key);
            }
        }

        public T Get<T>(string key)
        {
            object value = data[key];
            if (value is T typed)
            {
                return typed;
            }
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        public static ParseQuery<ParseObject> GetQuery(string className)
        {
            return new ParseQuery<ParseObject>(className);
        }

        public virtual async Task SaveAsync()
        {
            var body = new JsonObject();
            foreach (string key in dirtyKeys)
            {
                body[key] = ParseRest.Encode(data[key]);
            }
            string path = ParseRest.ClassPath(ClassName);
            JsonObject answer = ObjectId == null
                ? await ParseRest.RequestAsync(HttpMethod.Post, path, body, ParseUser.CurrentSessionToken)
                : await ParseRest.RequestAsync(HttpMethod.Put, path + "/" + ObjectId, body, ParseUser.CurrentSessionToken);
            dirtyKeys.Clear();
            MergeFromServer(answer);
        }

        // Takes the fields of a server answer; objectId and timestamps are kept apart from the data.
        internal virtual void MergeFromServer(JsonObject json)
        {
            foreach (var pair in json)
            {
                switch (pair.Key)
                {
                    case "objectId":
                        ObjectId = (string)pair.Value;
                        break;
                    case "createdAt":
                    case "updatedAt":
                    case "className":
                        break;
                    default:
                        data[pair.Key] = ParseRest.Decode(pair.Value);
                        break;
                }
            }
        }

        internal static ParseObject Create(string className)
        {
            return className == "_User" ? new ParseUser() : new ParseObject(className);
        }
    }
}
