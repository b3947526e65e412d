/*
 * Builds request addresses for the feed server and for Parse's REST API, sends them through one
 * shared HttpClient, and turns the JSON answers into the Models classes. Every public fetch method
 * goes through FetchKind or straight to Fetch, which reads and fills an in-memory cache of answer
 * texts keyed by request. The posting and Parse calls go to Send directly and skip the cache. Send
 * adds the key header and an optional User-Agent, throws on a failed status and returns the body.
 * Query builds every query string used here.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace LorveTec.Core
{
    // Calls of the team's feed server and of the Parse server's REST API.
    // A non-success status throws HttpRequestException.
    public static class Services
    {
        /// <summary>
        /// One client serves every call, so connections are reused across requests.
        /// </summary>
        static readonly HttpClient client = new HttpClient();
        /// <summary>
        /// IncludeFields is needed because the model classes use public fields, which
        /// System.Text.Json otherwise skips.
        /// </summary>
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        // Answers of earlier feed requests, by request (url, key, user agent).
        static readonly ConcurrentDictionary<string, string> cache = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Only news passes count; the other kinds pass null, which Query leaves out.
        /// </summary>
        public static Task<List<News>> FetchNews(string url, string apiKey, string userAgent, string subject, string group, string filter, string before, bool forceRefresh, string count)
        {
            return FetchKind<News>(url, apiKey, userAgent, subject, "news", group, filter, before, forceRefresh, count);
        }

        public static Task<List<Tweet>> FetchTwiter(string url, string apiKey, string userAgent, string subject, string group, string filter, string before, bool forceRefresh)
        {
            return FetchKind<Tweet>(url, apiKey, userAgent, subject, "tweets", group, filter, before, forceRefresh, null);
        }

        /// <summary>
        /// With the defaults, the newest page is requested and always fetched from the server.
        /// </summary>
        public static Task<List<Instagram>> FetchInstagram(string url, string apiKey, string userAgent, string subject, string group, string filter, string before = null, bool forceRefresh = true)
        {
            return FetchKind<Instagram>(url, apiKey, userAgent, subject, "instagram", group, filter, before, forceRefresh, null);
        }

        public static Task<List<Facebook>> FetchFacebook(string url, string apiKey, string userAgent, string subject, string group, string filter, string before, bool forceRefresh)
        {
            return FetchKind<Facebook>(url, apiKey, userAgent, subject, "facebook", group, filter, before, forceRefresh, null);
        }

        public static Task<List<Video>> FetchVideo(string url, string apiKey, string userAgent, string subject, string group, string filter, string before, bool forceRefresh)
        {
            return FetchKind<Video>(url, apiKey, userAgent, subject, "videos", group, filter, before, forceRefresh, null);
        }

        public static Task<List<Tweet>> FetchTwiterFeatured(string url, string apiKey, string userAgent, string subject, string apiCall)
        {
            // The address is url + subject + a fixed path + "?call=apiCall". Featured and
            // social-object calls always force a refresh, so they write the cache but never read
            // it.
            return Fetch<List<Tweet>>(url + subject + "/featured/tweets" + Query("call", apiCall), apiKey, userAgent, true);
        }

        public static Task<List<Instagram>> FetchInstagramFeatured(string url, string apiKey, string userAgent, string subject, string apiCall)
        {
            return Fetch<List<Instagram>>(url + subject + "/featured/instagram" + Query("call", apiCall), apiKey, userAgent, true);
        }

        public static Task<List<Group>> FetchListInGroup(string url, string apiKey, string userAgent, string subject, string apiCall, bool forceRefresh)
        {
            return Fetch<List<Group>>(url + subject + "/groups" + Query("call", apiCall), apiKey, userAgent, forceRefresh);
        }

        public static Task<List<SocialObject>> FetchSocialObject(string url, string apiKey, string userAgent, string subject, string apiCall)
        {
            return Fetch<List<SocialObject>>(url + subject + "/socialobjects" + Query("call", apiCall), apiKey, userAgent, true);
        }

        public static async Task PostSuggestion(string url, string apiKey, string userAgent, string subject, string website, string facebook, string twitter, string youtube)
        {
            // Null arguments serialize as JSON null rather than being left out.
            var body = JsonSerializer.Serialize(new Dictionary<string, string>
            {
                { "website", website }, { "facebook", facebook }, { "twitter", twitter }, { "youtube", youtube }
            });
            var request = new HttpRequestMessage(HttpMethod.Post, url + subject + "/suggestions");
            request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            // Only the status is checked; the answer body is read and dropped.
            await Send(request, userAgent, "X-Api-Key", apiKey);
        }

        // POST {parseUrl}events/{eventName} with {"dimensions": jsonData}.
        public static async Task TrackEventAsync(string eventName, string parseAppId, string parseRestKey, string jsonData, string parseUrl)
        {
            // jsonData must itself be valid JSON, or JsonNode.Parse throws before anything is
            // sent.
            var body = new JsonObject { ["dimensions"] = JsonNode.Parse(jsonData) };
            var request = new HttpRequestMessage(HttpMethod.Post, parseUrl + "events/" + Uri.EscapeDataString(eventName));
            request.Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json");
            request.Headers.Add("X-Parse-REST-API-Key", parseRestKey);
            // A null user agent makes Send add no User-Agent header. The REST key header is set
            // above and the application id header by Send.
            await Send(request, null, "X-Parse-Application-Id", parseAppId);
        }

        // The AppData rows, newest first.
        public static async Task<AppData> GetCampain(string parseUrl, string userAgent, string parseAppId, string parseRestKey)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, parseUrl + "classes/AppData?order=-createdAt");
            request.Headers.Add("X-Parse-REST-API-Key", parseRestKey);
            // An empty body or invalid JSON makes Deserialize throw.
            return JsonSerializer.Deserialize<AppData>(await Send(request, userAgent, "X-Parse-Application-Id", parseAppId), options);
        }

        static Task<List<T>> FetchKind<T>(string url, string apiKey, string userAgent, string subject, string kind, string group, string filter, string before, bool forceRefresh, string count)
        {
            // Example: group "all", filter null, before "123" and count null give
            // "?group=all&before=123".
            string query = Query("group", group, "filter", filter, "before", before, "count", count);
            // url is joined without a separator, so it must end in a slash.
            return Fetch<List<T>>(url + subject + "/" + kind + query, apiKey, userAgent, forceRefresh);
        }

        // "?name=value&..." from name, value pairs; empty values are left out.
        static string Query(params string[] pairs)
        {
            var query = new StringBuilder();
            // pairs holds a name at each even index, with its value right after it.
            for (int i = 0; i < pairs.Length; i += 2)
            {
                if (!string.IsNullOrEmpty(pairs[i + 1]))
                {
                    // The first kept pair opens with "?" and later ones with "&". Only values are
                    // escaped; names go in as given.
                    query.Append(query.Length == 0 ? "?" : "&").Append(pairs[i]).Append('=').Append(Uri.EscapeDataString(pairs[i + 1]));
                }
            }
            return query.ToString();
        }

        static async Task<T> Fetch<T>(string address, string apiKey, string userAgent, bool forceRefresh)
        {
            // The address, key and user agent are joined with newlines, so the same address
            // fetched with a different key or agent is cached apart.
            string key = address + "\n" + apiKey + "\n" + userAgent;
            string json;
            // A cached answer comes back later on the loop too, as a cache read does, never at once.
            await Task.Yield();
            // forceRefresh skips the lookup but still stores the new answer, so a later non-forced
            // call of the same request gets it.
            if (forceRefresh || !cache.TryGetValue(key, out json))
            {
                // If Send throws, the cache keeps whatever it already held for this key.
                json = await Send(new HttpRequestMessage(HttpMethod.Get, address), userAgent, "X-Api-Key", apiKey);
                cache[key] = json;
            }
            // The cached text is deserialized anew on each call, so every caller gets its own
            // objects.
            return JsonSerializer.Deserialize<T>(json, options);
        }

        static async Task<string> Send(HttpRequestMessage request, string userAgent, string keyHeader, string key)
        {
            // The request is disposed here, so callers must not reuse it.
            using (request)
            {
                request.Headers.Add(keyHeader, key);
                if (!string.IsNullOrEmpty(userAgent))
                {
                    // TryAddWithoutValidation keeps a user agent that does not parse as product
                    // tokens from throwing.
                    request.Headers.TryAddWithoutValidation("User-Agent", userAgent);
                }
                using (var response = await client.SendAsync(request))
                {
                    // A failing status throws before the body is read, so Fetch caches nothing for
                    // it.
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsStringAsync();
                }
            }
        }
    }
}
