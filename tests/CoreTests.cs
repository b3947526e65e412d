using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using LorveTec.Core;
using Xunit;

namespace Tests
{
    [Collection("servers")]
    public class CoreTests
    {
        const string Url = "http://127.0.0.1:5080/", Key = "lorvetec-feed-key", UA = "CoreTests/1.0", Subject = "teamfeed";
        const string ParseUrl = "http://127.0.0.1:1337/parse/", AppId = "lorvetec-app", RestKey = "lorvetec-rest-key";
        static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(ServersFixture.RepoRoot, "stubs", "FeedServer", "feed-data.json")));
        static readonly HttpClient Http = new HttpClient();

        // Identifiers of a Fetch call's answer, for each kind.
        static async Task<List<string>> Fetch(string kind, string group, string filter, string before = null, bool refresh = true, string url = Url)
        {
            switch (kind)
            {
                case "news": return (await Services.FetchNews(url, Key, UA, Subject, group, filter, before, refresh, "20")).Select(i => i.identifier).ToList();
                case "tweets": return (await Services.FetchTwiter(url, Key, UA, Subject, group, filter, before, refresh)).Select(i => i.identifier).ToList();
                case "instagram":
                    var instagram = before == null && refresh ? await Services.FetchInstagram(url, Key, UA, Subject, group, filter)
                        : await Services.FetchInstagram(url, Key, UA, Subject, group, filter, before, refresh);
                    return instagram.Select(i => i.id).ToList();
                case "facebook": return (await Services.FetchFacebook(url, Key, UA, Subject, group, filter, before, refresh)).Select(i => i.id).ToList();
                default: return (await Services.FetchVideo(url, Key, UA, Subject, group, filter, before, refresh)).Select(i => i.id).ToList();
            }
        }

        // Identifiers of the data file's items of a kind that are in a group or list (null: all).
        static List<string> Expected(string kind, string name)
        {
            string id = kind == "news" || kind == "tweets" ? "identifier" : "id";
            return Data[kind].AsArray()
                .Where(i => name == null || new[] { "groups", "lists" }.Any(f => i[f] != null && i[f].AsArray().Any(n => (string)n == name)))
                .Select(i => (string)i[id]).ToList();
        }

        [Theory]
        [InlineData("news", "group=teamfeed-red-lions", null, "teamfeed-red-lions")]
        [InlineData("news", "group=all", "list=transfers", "transfers")]
        [InlineData("tweets", "youth", null, "youth")]
        [InlineData("tweets", "group=all", "matchday", "matchday")]
        [InlineData("instagram", "group=teamfeed-blue-sharks", null, "teamfeed-blue-sharks")]
        [InlineData("instagram", "group=all", "interviews", "interviews")]
        [InlineData("facebook", "group=teamfeed-green-eagles", null, "teamfeed-green-eagles")]
        [InlineData("facebook", "group=all", "list=transfers", "transfers")]
        [InlineData("videos", "group=youth", null, "youth")]
        [InlineData("videos", "group=all", "matchday", "matchday")]
        public async Task FetchSelectsByGroupAndFilter(string kind, string group, string filter, string name)
        {
            List<string> expected = Expected(kind, name).Take(20).ToList();
            Assert.NotEmpty(expected);
            Assert.True(expected.Count < Expected(kind, null).Count);
            Assert.Equal(expected, await Fetch(kind, group, filter));
        }

        [Theory]
        [InlineData("news")]
        [InlineData("tweets")]
        [InlineData("instagram")]
        [InlineData("facebook")]
        [InlineData("videos")]
        public async Task FetchPagesWithBefore(string kind)
        {
            List<string> all = Expected(kind, null);
            List<string> first = await Fetch(kind, "group=all", null);
            List<string> second = await Fetch(kind, "group=all", null, first.Last(), false);
            Assert.Equal(all.Take(20), first);
            Assert.Equal(all.Skip(20).Take(20), second);
        }

        [Fact]
        public async Task FetchNewsCountCapsTheAnswer()
        {
            var news = await Services.FetchNews(Url, Key, UA, Subject, "group=all", null, "news-40", true, "3");
            Assert.Equal(new[] { "news-39", "news-38", "news-37" }, news.Select(n => n.identifier));
            News first = (await Services.FetchNews(Url, Key, UA, Subject, "group=all", null, null, true, "1"))[0];
            Assert.Equal((string)Data["news"][0]["published"], first.published);
            Assert.Equal((double)Data["news"][0]["pic_r"], first.pic_r);
        }

        [Fact]
        public async Task ForceRefreshFalseReusesAnswerAndTrueAsksAgain()
        {
            // A feed that answers a new identifier to every request, and records the headers.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            using (var feed = new HttpListener())
            {
                feed.Prefixes.Add(url);
                feed.Start();
                int requests = 0;
                var headers = new List<string>();
                _ = Task.Run(async () =>
                {
                    while (feed.IsListening)
                    {
                        var context = await feed.GetContextAsync();
                        headers.Add(context.Request.Headers["X-Api-Key"] + " " + context.Request.UserAgent);
                        byte[] body = Encoding.UTF8.GetBytes("[{\"identifier\":\"n" + ++requests + "\"}]");
                        context.Response.OutputStream.Write(body);
                        context.Response.Close();
                    }
                });
                Assert.Equal("n1", (await Fetch("tweets", "youth", null, null, false, url)).Single());
                Assert.Equal("n1", (await Fetch("tweets", "youth", null, null, false, url)).Single());
                Assert.Equal("n2", (await Fetch("tweets", "youth", null, null, true, url)).Single());
                Assert.Equal("n2", (await Fetch("tweets", "youth", null, null, false, url)).Single());
                Assert.Equal("n3", (await Fetch("tweets", "matchday", null, null, false, url)).Single());
                Assert.Equal(3, requests);
                Assert.All(headers, h => Assert.Equal(Key + " " + UA, h));
            }
        }

        [Fact]
        public async Task FeaturedListsComeFromTheDataFile()
        {
            JsonNode featured = Data["featured"]["featured"];
            var tweets = await Services.FetchTwiterFeatured(Url, Key, UA, Subject, "featured");
            var instagrams = await Services.FetchInstagramFeatured(Url, Key, UA, Subject, "featured");
            Assert.Equal(featured["tweets"].AsArray().Select(t => (string)t["identifier"]), tweets.Select(t => t.identifier));
            Assert.Equal(featured["instagram"].AsArray().Select(t => (string)t["id"]), instagrams.Select(t => t.id));
            Assert.All(tweets, t => Assert.False(string.IsNullOrEmpty(t.created_at)));
        }

        [Fact]
        public async Task GroupsAndSocialObjects()
        {
            var groups = await Services.FetchListInGroup(Url, Key, UA, Subject, "group=all", true);
            Assert.Equal(Data["groups"]["group=all"].AsArray().Select(g => (string)g["id"] + ":" + (string)g["name"]), groups.Select(g => g.id + ":" + g.name));
            var sources = await Services.FetchSocialObject(Url, Key, UA, Subject, "sources");
            Assert.Equal(new[] { "src-1", "src-2", "src-3", "src-4", "src-5", "src-6" }, sources.Select(s => s.id));
            Assert.All(sources, s => Assert.False(string.IsNullOrEmpty(s.name) || string.IsNullOrEmpty(s.avatar)));
            var teams = await Services.FetchSocialObject(Url, Key, UA, Subject, "teams");
            Assert.Equal(new[] { "Red Lions", "Blue Sharks", "Green Eagles" }, teams.Select(s => s.name));
        }

        [Fact]
        public async Task PostedSuggestionIsListed()
        {
            string website = "https://" + Guid.NewGuid().ToString("N") + ".test.example/";
            await Services.PostSuggestion(Url, Key, UA, Subject, website, "fb-page", "@handle", "yt-channel");
            var request = new HttpRequestMessage(HttpMethod.Get, Url + Subject + "/suggestions");
            request.Headers.Add("X-Api-Key", Key);
            var listed = JsonNode.Parse(await (await Http.SendAsync(request)).Content.ReadAsStringAsync()).AsArray();
            JsonNode mine = listed.Single(s => (string)s["website"] == website);
            Assert.Equal("fb-page|@handle|yt-channel", (string)mine["facebook"] + "|" + mine["twitter"] + "|" + mine["youtube"]);
        }

        [Fact]
        public async Task WrongFeedKeyThrows()
        {
            await Assert.ThrowsAsync<HttpRequestException>(() => Services.FetchNews(Url, "wrong-key", UA, Subject, "group=all", null, null, false, "20"));
            await Assert.ThrowsAsync<HttpRequestException>(() => Services.FetchSocialObject(Url, "wrong-key", UA, Subject, "teams"));
        }

        [Fact]
        public async Task TrackEventReachesParseServer()
        {
            string name = "CoreTest" + Guid.NewGuid().ToString("N");
            await Services.TrackEventAsync(name, AppId, RestKey, "{\"TimelineName\": \"News\"}", ParseUrl);
            string line = "ANALYTICS: " + name + " {\"TimelineName\":\"News\"}";
            string log = Path.Combine(ServersFixture.RepoRoot, ".data", "parse-server.log");
            for (int i = 0; i < 50 && !ReadShared(log).Contains(line); i++)
            {
                await Task.Delay(100);
            }
            Assert.Contains(line, ReadShared(log));
        }

        static string ReadShared(string path)
        {
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public async Task GetCampainAnswersTheNewestAppDataRow()
        {
            string title = "Campaign " + Guid.NewGuid().ToString("N");
            var request = new HttpRequestMessage(HttpMethod.Post, ParseUrl + "classes/AppData");
            request.Headers.Add("X-Parse-Application-Id", AppId);
            request.Headers.Add("X-Parse-Master-Key", "lorvetec-master-key");
            request.Content = new StringContent("{\"dailyCampaignTitle\":\"" + title + "\",\"dailyCampaignURL\":\"https://campaign.test.example/\"}", Encoding.UTF8, "application/json");
            (await Http.SendAsync(request)).EnsureSuccessStatusCode();

            AppData appData = await Services.GetCampain(ParseUrl, UA, AppId, RestKey);
            Assert.Equal(title, appData.results[0].dailyCampaignTitle);
            Assert.Equal("https://campaign.test.example/", appData.results[0].dailyCampaignURL);
        }

        [Fact]
        public void TimestampHelperGivesShortAges()
        {
            long fiveDaysAgo = DateTimeOffset.UtcNow.AddDays(-5).AddMinutes(-1).ToUnixTimeSeconds();
            Assert.Equal("5d", TimestampHelper.getTimeDiffrence(fiveDaysAgo.ToString()));
            Assert.Equal("3h", TimestampHelper.getTimeDiffrence(DateTime.UtcNow.AddHours(-3).AddMinutes(-2)));
            Assert.Equal("2m", TimestampHelper.getTimeDiffrence(DateTime.UtcNow.AddMinutes(-2).AddSeconds(-5)));
        }
    }
}
