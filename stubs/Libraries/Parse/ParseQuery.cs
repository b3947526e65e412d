// Stand-in for the Parse .NET SDK's ParseQuery<T>: equality constraints sent as the REST API's
// "where" parameter (WhereEqualTo chaining, FindAsync).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseQuery<T> where T : ParseObject
    {
        readonly string className;
        readonly Dictionary<string, object> where;

        internal ParseQuery(string className) : this(className, new Dictionary<string, object>())
        {
        }

        ParseQuery(string className, Dictionary<string, object> where)
        {
            this.className = className;
            this.where = where;
        }

        public ParseQuery<T> WhereEqualTo(string key, object value)
        {
            var copy = new Dictionary<string, object>(where);
            copy[key] = value;
            return new ParseQuery<T>(className, copy);
        }

        public async Task<IEnumerable<T>> FindAsync()
        {
            string path = ParseRest.ClassPath(className) + "?where=" + Uri.EscapeDataString(ParseRest.Encode(where).ToJsonString());
            JsonObject answer = await ParseRest.RequestAsync(HttpMethod.Get, path, null, ParseUser.CurrentSessionToken);
            var results = new List<T>();
            foreach (JsonNode node in (JsonArray)answer["results"] ?? new JsonArray())
            {
                ParseObject obj = ParseObject.Create(className);
                obj.MergeFromServer((JsonObject)node);
                results.Add((T)obj);
            }
            return results;
        }
    }
}
