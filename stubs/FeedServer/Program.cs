// Stand-in for the team's feed server (FEED_URL): answers LorveTec.Core.Services from feed-data.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

var builder = WebApplication.CreateBuilder(args);
if (builder.Configuration["urls"] == null)
{
    builder.WebHost.UseUrls("http://127.0.0.1:5080");
}
var app = builder.Build();

const string ApiKey = "lorvetec-feed-key";
JsonObject data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "feed-data.json"))).AsObject();
var suggestions = new List<JsonNode>();
// Field that identifies an item of each kind (the "before" value).
var idField = new Dictionary<string, string>
{
    { "news", "identifier" }, { "tweets", "identifier" }, { "instagram", "id" }, { "facebook", "id" }, { "videos", "id" }
};

app.Use(async (context, next) =>
{
    if (context.Request.Headers["X-Api-Key"] != ApiKey)
    {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return;
    }
    await next();
});

// "group=x" / "list=x" / "x" -> "x"; empty or "all" matches every item.
static bool Matches(JsonNode item, string value)
{
    value = value ?? "";
    if (value.StartsWith("group=")) value = value.Substring(6);
    if (value.StartsWith("list=")) value = value.Substring(5);
    if (value == "" || value == "all") return true;
    return new[] { "groups", "lists" }.Any(f => item[f] is JsonArray names && names.Any(n => (string)n == value));
}

static IResult Answer(IEnumerable<JsonNode> items)
{
    var options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    return Results.Text(JsonSerializer.Serialize(items ?? Enumerable.Empty<JsonNode>(), options), "application/json");
}

app.MapGet("/{subject}/{kind}", (string kind, string group, string filter, string before, string count) =>
{
    if (!idField.ContainsKey(kind)) return Results.NotFound();
    IEnumerable<JsonNode> items = data[kind].AsArray();
    if (!string.IsNullOrEmpty(before))
    {
        items = items.SkipWhile(i => (string)i[idField[kind]] != before).Skip(1);
    }
    int max = int.TryParse(count, out int n) ? n : 20;
    return Answer(items.Where(i => Matches(i, group) && Matches(i, filter)).Take(max));
});

app.MapGet("/{subject}/featured/{kind}", (string kind, string call) =>
    Answer(data["featured"][call ?? ""]?[kind]?.AsArray()));

app.MapGet("/{subject}/groups", (string call) => Answer(data["groups"][call ?? ""]?.AsArray()));

app.MapGet("/{subject}/socialobjects", (string call) => Answer(data["socialobjects"][call ?? ""]?.AsArray()));

app.MapPost("/{subject}/suggestions", (JsonObject suggestion) =>
{
    lock (suggestions) suggestions.Add(suggestion);
    return Results.Json(suggestion);
});

app.MapGet("/{subject}/suggestions", () =>
{
    lock (suggestions) return Answer(suggestions.ToList());
});

app.Run();
