/*
 * Calls Services from LorveTec.Core directly against the feed server and compares the answers with
 * the identifiers in the feed's data file. Fetch reduces a news or a tweets answer to its
 * identifiers, and Expected builds the same lists from feed-data.json by group or list membership.
 * One test runs its own HttpListener to count requests and show how the refresh flag decides
 * whether an earlier answer is reused.
 */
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
        /// <summary>
        /// The data file is parsed once, when the class is first used.
        /// </summary>
        static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(ServersFixture.RepoRoot, "stubs", "FeedServer", "feed-data.json")));

        // Identifiers of a Fetch call's answer: news, or tweets.
        static async Task<List<string>> Fetch(string kind, string group, string filter, string before = null, bool refresh = true, string url = Url)
        {
            if (kind == "news")
            {
                // "20" is the number of news items asked for in one page.
                return (await Services.FetchNews(url, Key, UA, Subject, group, filter, before, refresh, "20")).Select(i => i.identifier).ToList();
            }
            return (await Services.FetchTwiter(url, Key, UA, Subject, group, filter, before, refresh)).Select(i => i.identifier).ToList();
        }

        // Identifiers of the data file's news that are in a group or list (null: all).
        static List<string> Expected(string name)
        {
            // An item matches when the name is in its groups or lists array, and missing fields
            // are skipped; a null name keeps every item in file order.
            return Data["news"].AsArray()
                .Where(i => name == null || new[] { "groups", "lists" }.Any(f => i[f] != null && i[f].AsArray().Any(n => (string)n == name)))
                .Select(i => (string)i["identifier"]).ToList();
        }

        [Theory]
        [InlineData("group=teamfeed-red-lions", null, "teamfeed-red-lions")]
        [InlineData("group=all", "list=transfers", "transfers")]
        public async Task FetchSelectsByGroupAndFilter(string group, string filter, string name)
        {
            // One page holds 20 items; being fewer than all items proves the filter really narrows
            // the answer.
            List<string> expected = Expected(name).Take(20).ToList();
            Assert.NotEmpty(expected);
            Assert.True(expected.Count < Expected(null).Count);
            Assert.Equal(expected, await Fetch("news", group, filter));
        }

        [Fact]
        public async Task FetchPagesWithBeforeAndCount()
        {
            List<string> all = Expected(null);
            List<string> first = await Fetch("news", "group=all", null);
            // The last identifier of page one is passed as before, with refresh off, to get the
            // next page.
            List<string> second = await Fetch("news", "group=all", null, first.Last(), false);
            Assert.Equal(all.Take(20), first);
            Assert.Equal(all.Skip(20).Take(20), second);
            // A count of "3" after the second page should give the items at positions 40 to 42.
            var third = await Services.FetchNews(Url, Key, UA, Subject, "group=all", null, second.Last(), true, "3");
            Assert.Equal(all.Skip(40).Take(3), third.Select(n => n.identifier));
        }

        [Fact]
        public async Task ForceRefreshFalseReusesAnswerAndTrueAsksAgain()
        {
            // A feed that answers a new identifier to every request, and records the headers.
            var port = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system choose a free port; stopping the listener frees it for the
            // HttpListener.
            port.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            using (var feed = new HttpListener())
            {
                feed.Prefixes.Add(url);
                feed.Start();
                int requests = 0;
                var headers = new List<string>();
                // Serves requests in the background while listening; each answer carries a new
                // identifier, n1, n2 and so on, so an old identifier means no new request was
                // made.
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
                // With refresh off the first call requests n1 and the second reuses it; refresh on
                // asks again for n2, which off then reuses; another group makes a new request for
                // n3, giving 3 requests in all.
                Assert.Equal("n1", (await Fetch("tweets", "youth", null, null, false, url)).Single());
                Assert.Equal("n1", (await Fetch("tweets", "youth", null, null, false, url)).Single());
                Assert.Equal("n2", (await Fetch("tweets", "youth", null, null, true, url)).Single());
                Assert.Equal("n2", (await Fetch("tweets", "youth", null, null, false, url)).Single());
                Assert.Equal("n3", (await Fetch("tweets", "matchday", null, null, false, url)).Single());
                Assert.Equal(3, requests);
                // Every request carried the feed key and the user agent.
                Assert.All(headers, h => Assert.Equal(Key + " " + UA, h));
            }
        }

        [Fact]
        public async Task WrongFeedKeyThrows()
        {
            // A wrong key must make both kinds of call throw HttpRequestException.
            await Assert.ThrowsAsync<HttpRequestException>(() => Services.FetchNews(Url, "wrong-key", UA, Subject, "group=all", null, null, false, "20"));
            await Assert.ThrowsAsync<HttpRequestException>(() => Services.FetchSocialObject(Url, "wrong-key", UA, Subject, "teams"));
        }
    }
}
