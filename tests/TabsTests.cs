/*
 * Tests the four list tabs, the web page screen and the offline refresh. The whole class shares
 * one trial folder and one no-trial folder through Lazy fields, so each setup runs once. ListTab
 * runs the same refresh-and-scroll script on a tab with the trial folder and checks rows, ads, the
 * featured row and older posts. It then checks that the no-trial folder shows the subscribe footer
 * instead of older posts, and returns the trial screens for tab-specific checks. Because the
 * folders are reused, later runs see whatever earlier runs left in them.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    // The Twitter, Instagram, Facebook and video tabs and the web page screen, with a trial (the
    // first run as a user does it) and without one (TabGroupActivity started on a new phone).
    [Collection("tabs")]
    public class TabsTests
    {
        static readonly string[] Tabs = { "--activity", "TabGroupActivity" };

        static readonly Lazy<string> Trial = new Lazy<string>(() =>
        {
            string data = Phone.NewData();
            Phone.Run(data, "tap campaintCloseButton; tap btnEnter; tap btn_next; tap btn_next; tap btn_next; back; tap btn_next; tap btn_next");
            // Setup fails unless the stored trial expiry lies after the current time.
            Assert.True(Phone.PrefLong(data, "free_trial_expiry_date") > DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            return data;
        });

        static readonly Lazy<string> NoTrial = new Lazy<string>(() =>
        {
            string data = Phone.NewData();
            Phone.Run(data, "screen", Tabs);
            return data;
        });

        // A list tab: rows (first row, its image's height), featured row 2, three test ads; pull to
        // refresh then the end loads `older` during the trial, again after a second refresh, with the
        // ads in their places and each featured row once; without it the end shows the subscribe
        // footer. Returns the trial run's screens after `then` (the detail's commands).
        static string[] ListTab(string tab, string list, string firstRow, string featured, string older, string then)
        {
            // s[0] is the text before the first screen. s[1] is the first list, s[2] is the list
            // after two refresh-and-scroll cycles, s[3] is row 0's detail, and any further entries
            // come from then.
            string output = Phone.Run(Trial.Value, $"tab {tab}; screen; refresh {list}; scroll {list} end; refresh {list}; scroll {list} end; screen; item {list} 0; screen; {then}", Tabs);
            string[] s = output.Split("SCREEN ");
            // The first row must have an avatar, a quoted user name and a relative time such as
            // 5h, followed by firstRow, which is escaped for the regex.
            Assert.Matches($"ROW {list} 0: avatar=\\S+ userName=\"[^\"]+\" time=\"\\d+[dhms]\" {Regex.Escape(firstRow)}\n", s[1]);
            // Ad rows print a field named "-" holding the sponsored text, and the first list
            // screen must have exactly three of them.
            Assert.Equal(3, Regex.Matches(s[1], "-=\"Sponsored: Test Ad\"").Count);
            if (featured != null)
            {
                Assert.Matches($"ROW {list} 2: .*description=\"{featured}\"", s[1]);
                // s[^1], the last screen printed, must show the featured description exactly once,
                // even after more posts were loaded.
                Assert.Single(Regex.Matches(s[^1], $"description=\"{featured}\""));
            }
            Assert.Contains(older, s[2]);
            // For each of the first three chunks, joins the row numbers of the ad rows; ad rows 3,
            // 9 and 15 give "3 9 15", and s[0] gives an empty string. The ad positions after
            // loading more must start with those of the first list, so the earlier ads stay in
            // place.
            string[] ads = s.Take(3).Select(screen => string.Join(" ", Regex.Matches(screen, $"ROW {list} (\\d+): -=").Select(m => m.Groups[1].Value))).ToArray();
            Assert.StartsWith(ads[1], ads[2]);
            Assert.DoesNotContain(" footer:", s[2]);

            // The no-trial folder, scrolled to the end, must show the subscribe footer and none of
            // the older posts.
            string free = Phone.Run(NoTrial.Value, $"tab {tab}; scroll {list} end; screen", Tabs);
            Assert.Matches("footer: \\w+=\"Subscribe to see more\"", Phone.LastScreen(free));
            Assert.DoesNotContain(older, free);
            return s;
        }

        [Fact]
        public void TwitterTabListsTweetsPagesAndFlingsThroughTheirPages()
        {
            // s[3] is the first tweet's detail, s[4] the neighbouring tweet after swipe left, and
            // s[5] the list after swipe right and back.
            string[] s = ListTab("twitter", "list", "description=\"transfer news #30\" postImage=[https://img.test.example/tweet-30.jpg] height=520",
                "sponsor news #3", "description=\"match report #1\"", "swipe left; screen; swipe right; back; screen");

            Assert.StartsWith("TabGroupActivity/TwitterGroupActivity/TwitterDetailActivity", s[3]);
            Assert.Contains("VIEW title TextView \"Red Lions\"", s[3]);
            Assert.Contains("url=https://mobile.twitter.com/RedLions/status/tweet-30?screen_name=RedLions", s[3]);
            Assert.Contains("url=https://mobile.twitter.com/GreenEagles/status/tweet-28?screen_name=GreenEagles", s[4]);
            Assert.StartsWith("TabGroupActivity/TwitterGroupActivity/TwitterActivity", s[5]);
        }

        [Fact]
        public void InstagramTabListsPostsPagesAndFlingsThroughTheirPages()
        {
            string[] s = ListTab("instagram", "listView", "description=\"transfer news #30\" postImage=[https://img.test.example/ig-30.jpg] height=780",
                "sponsor photo #3", "description=\"match report #1\"", "swipe left; screen; back; screen");

            Assert.StartsWith("TabGroupActivity/InstagramGroupActivity/InstagramDetailActivity", s[3]);
            Assert.Contains("url=https://instagram.test.example/ig-30", s[3]);
            Assert.Contains("url=https://instagram.test.example/ig-29", s[4]);
            Assert.StartsWith("TabGroupActivity/InstagramGroupActivity/InstagramActivity", s[5]);
        }

        [Fact]
        public void FacebookTabListsThePostsAndOpensOneAsAWebPage()
        {
            string[] s = ListTab("facebook", "listView", "description=\"transfer news #30\" postImage=[https://img.test.example/fb-30.jpg] height=585",
                null, "description=\"match report #1\"", "back; screen");

            Assert.StartsWith("WebViewActivity", s[3]);
            Assert.Contains("VIEW tv_titleActivity TextView \"Red Lions\"", s[3]);
            Assert.Contains("VIEW webView VideoEnabledWebView url=https://facebook.test.example/fb-30", s[3]);
            Assert.StartsWith("TabGroupActivity/FacebookGroupActivity/FacebookActivity", s[4]);
        }

        [Fact]
        public void VideoTabListsTheVideosAndOpensOneAsAWebPage()
        {
            string[] s = ListTab("video", "listView", "description=\"Highlights\" postImage=[https://img.test.example/vid-30.jpg] height=438",
                null, "match report #1\"", "back; screen");

            Assert.StartsWith("WebViewActivity", s[3]);
            Assert.Contains("VIEW tv_titleActivity TextView \"Red Lions and Blue Sharks transfer news #30\"", s[3]);
            Assert.Contains("VIEW webView VideoEnabledWebView url=https://video.test.example/vid-30", s[3]);
            Assert.StartsWith("TabGroupActivity/VideoGroupActivity/VideoActivity", s[4]);
        }

        [Fact]
        public void WebPageShowsFullScreenVideoUntilBackOrItsEndThenBackLeaves()
        {
            // video start shows the full-screen layout (s[1]). Back leaves full screen but stays
            // on the page (s[2]), and video end also leaves it (s[3]). A further back returns to
            // the video list (s[4]).
            string output = Phone.Run(NoTrial.Value, "tab video; item listView 0; video start; screen; back; screen; video start; video end; screen; back; screen", Tabs);

            string[] s = output.Split("SCREEN ");
            Assert.Contains("VIEW videoLayout FrameLayout", s[1]);
            Assert.DoesNotContain("nonVideoLayout", s[1]);
            foreach (string page in new[] { s[2], s[3] })
            {
                Assert.StartsWith("WebViewActivity", page);
                Assert.Contains("VIEW webView VideoEnabledWebView url=https://video.test.example/vid-30", page);
                Assert.DoesNotContain("videoLayout", page);
            }
            Assert.StartsWith("TabGroupActivity/VideoGroupActivity/VideoActivity", s[4]);
        }

        [Fact]
        public void OfflineRefreshTellsOfTheNetworkAndKeepsTheList()
        {
            // With the network off, refresh shows a dialog with a Close button; after it is
            // closed, the rows loaded earlier are still listed.
            string output = Phone.Run(NoTrial.Value, "tab twitter; offline; refresh list; screen; dialog Close; screen", Tabs);

            string[] s = output.Split("SCREEN ");
            Assert.Matches("DIALOG AlertDialog message=\"[^\"]+\" positive=\"Close\"", s[1]);
            Assert.DoesNotContain("DIALOG", s[2]);
            Assert.Contains("description=\"transfer news #30\"", s[2]);
        }
    }

    [CollectionDefinition("tabs")]
    public class TabsCollection : ICollectionFixture<ServersFixture>
    {
    }
}
