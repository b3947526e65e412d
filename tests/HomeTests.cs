/*
 * Drives the home tab on simulated phones and checks the printed screens: list rows, ad rows,
 * footers and the article screen. NoTrial starts TabGroupActivity directly, so no trial begins,
 * while FirstRun and FirstRunEnd step through the first run as a user does, which starts one.
 * Screens splits output on "SCREEN ", so index 1 is the first screen and ^1 the last, and fails on
 * any TRACE line.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    // The home tab: favourite news, other news and the article screen, without a trial (the main
    // screen started on a new phone) and with one (the first run as a user does it).
    [Collection("home")]
    public class HomeTests
    {
        static readonly string[] Main = { "--activity", "TabGroupActivity" };
        /// <summary>
        /// The first run is split in two so a test can add a step on the team settings screen
        /// between the parts.
        /// </summary>
        const string FirstRun = "tap campaintCloseButton; tap btnEnter; tap btn_next; ";
        const string FirstRunEnd = "tap btn_next; tap btn_next; back; tap btn_next; tap btn_next; ";
        const string NoContent = "message=\"No content available.\"";
        const string NoConnection = "message=\"No internet connection. Please check your connection and try again.\"";

        // A phone past its registration screen, with no trial.
        static string NoTrial()
        {
            string data = Phone.NewData();
            Phone.Run(data, "screen", Main);
            return data;
        }

        static string[] Screens(string data, string script, params string[] options)
        {
            string output = Phone.Run(data, script, options);
            // A TRACE line marks a caught exception, and these tests expect none.
            Assert.DoesNotContain("TRACE:", output);
            return output.Split("SCREEN ");
        }

        [Fact]
        public void HomeListShowsFavouriteNewsWithBylineImagesAndAds()
        {
            string output = Phone.Run(NoTrial(), "screen; refresh listView; screen; refresh listView; screen", Main);
            string[] s = output.Split("SCREEN ");

            Assert.StartsWith("TabGroupActivity/HomeGroupActivity/HomeActivity", s[1]);
            // The timeline event appears once although the list was refreshed twice.
            Assert.Single(Regex.Matches(output, "TimelineName=Featured Articles"));
            Assert.Contains("LIST listView ListView rows=9 ", s[1]);
            Assert.Matches("ROW listView 0: image=\\[https://img.test.example/n45.jpg\\] .*title=\"Red Lions and Blue Sharks: transfer news #45\"", s[1]);
            Assert.Matches("avatar=\\[https://img.test.example/src-1.png\\] title=\"Red Lions & Blue Sharks: interview #39\" time=\"\\d+d by Lions Daily\" description=\"Q&A: the latest interview.\"", s[1]);
            Assert.DoesNotMatch("src-[456].png", s[1]);
            // The first refresh grows the list from 9 rows to 23.
            Assert.Contains("LIST listView ListView rows=23 ", s[2]);
            // Ad rows sit at 3, 11 and 19, eight rows apart.
            Assert.All(new[] { 3, 11, 19 }, n => Assert.Contains($"ROW listView {n}: -=\"Sponsored: Test Ad\"", s[2]));
            Assert.DoesNotMatch("club news #14\"[^\n]*image=", s[2]);
            // The text before END matches in both screens, so the second refresh gives the same
            // list.
            Assert.Equal(s[2].Split("END")[0], s[3].Split("END")[0]);
        }

        [Fact]
        public void PagingFillsTo20AndStopsAtTheSubscribeFooterUnlessInTrial()
        {
            // rowtap taps the subscribe button inside footer row 23.
            string[] s = Screens(NoTrial(), "scroll listView end; screen; rowtap listView 23 subscribe_suggestion_button; screen", Main);
            // 24 rows are the 23 news and ad rows plus the footer.
            Assert.Contains("LIST listView ListView rows=24 ", s[1]);
            Assert.Contains("ROW listView 22: avatar=[https://img.test.example/src-2.png] title=\"League: club news #2\"", s[1]);
            Assert.Contains("ROW listView 23 footer: subscribe_suggestion_button=\"Subscribe to see more\"", s[1]);
            Assert.StartsWith("SubscribeActivity", s[2]);

            s = Screens(Phone.NewData(), FirstRun + FirstRunEnd + "screen; scroll listView end; screen");
            // During the trial, scrolling to the end grows the list from 9 to 18 rows and adds no
            // footer.
            Assert.Contains("LIST listView ListView rows=9 ", s[^2]);
            Assert.Contains("LIST listView ListView rows=18 ", s[^1]);
            Assert.Contains("title=\"League: club news #2\"", s[^1]);
            Assert.DoesNotContain("footer", s[^1]);
        }

        [Fact]
        public void OtherNewsListsTheRestWithTheSameFooter()
        {
            string[] s = Screens(NoTrial(), "tap btnOtherNews; screen; refresh news_listview; refresh news_listview; scroll news_listview end; screen; tap btnFavorites; screen", Main);
            Assert.StartsWith("TabGroupActivity/HomeGroupActivity/NewsActivity", s[1]);
            Assert.Contains("ROW news_listview 0: avatar=[https://img.test.example/src-4.png] title=\"League: club news #42\"", s[1]);
            Assert.Contains("title=\"Green Eagles and Red Lions: interview #31\"", s[1]);
            Assert.DoesNotContain("transfer news #45", s[1]);
            Assert.Contains("ROW news_listview 3: -=\"Sponsored: Test Ad\"", s[2]);
            Assert.Contains("ROW news_listview 12 footer: subscribe_button=\"Subscribe to see more\"", s[2]);
            Assert.StartsWith("TabGroupActivity/HomeGroupActivity/HomeActivity", s[3]);

            // During the trial the end pages on, and again after another refresh.
            s = Screens(Phone.NewData(), FirstRun + FirstRunEnd + "tap btnOtherNews; refresh news_listview; scroll news_listview end; "
                + "refresh news_listview; scroll news_listview end; screen");
            Assert.Contains("title=\"Green Eagles and Red Lions: transfer news #1\"", s[^1]);
        }

        [Fact]
        public void ArticleOpensFlingsBothWaysAndBackReturnsToTheList()
        {
            string[] s = Screens(NoTrial(), "refresh listView; scroll listView 1; item listView 1; screen; swipe left; screen; swipe right; screen; back; screen", Main);
            Assert.StartsWith("TabGroupActivity/HomeGroupActivity/NewsDetailActivity", s[1]);
            Assert.Contains("VIEW tv_title TextView \"Blue Sharks and Green Eagles: match report #44\"", s[1]);
            Assert.Contains("url=https://src-2.test.example/n44", s[1]);
            Assert.Contains("url=https://src-3.test.example/n43", s[2]);
            Assert.Contains("url=https://src-2.test.example/n44", s[3]);
            Assert.StartsWith("TabGroupActivity/HomeGroupActivity/HomeActivity", s[4]);
            // first=1 shows the list kept its scroll position after back.
            Assert.Contains("LIST listView ListView rows=23 first=1", s[4]);
        }

        [Fact]
        public void OfflineGivesNoConnectionAndAnEmptyAnswerNoContent()
        {
            string data = NoTrial();
            // dialog Close dismisses the no-connection dialog; the right drawer then picks another
            // category while still offline.
            string[] s = Phone.Run(data, "offline; refresh listView; screen; dialog Close; tap imageGroup; item right_drawer 3; screen", Main).Split("SCREEN ");
            Assert.Contains(NoConnection, s[1]);
            Assert.StartsWith("TabGroupActivity/HomeGroupActivity title", s[2]);
            Assert.Contains(NoConnection, s[2]);

            // Youth (a locked category, open with a purchase) has no news.
            string paid = Phone.Run(data, "tap imageGroup; item right_drawer 6; screen", Main[0], Main[1],
                "--run", typeof(HomeTests).Assembly.Location + ":Tests.SubscriptionTests.MakePurchase");
            // Zero rows and the no-content message show an empty answer differs from the offline
            // case above.
            Assert.Contains("LIST listView ListView rows=0 ", paid);
            Assert.Contains(NoContent, Phone.LastScreen(paid));
        }

        [Fact]
        public void FavouriteTeamNarrowsEveryFeedToItsGroup()
        {
            // Tapping row 1 of the team list picks a favourite team between the two halves of the
            // first run.
            string[] s = Screens(Phone.NewData(), FirstRun + "rowtap team_setting_list_view 1 team_setting_adapter_container; " + FirstRunEnd
                + "scroll listView end; screen; tab twitter; screen");
            Assert.Contains("LIST listView ListView rows=16 ", s[1]);
            Assert.Contains("title=\"League: club news #2\"", s[1]);
            // The narrowed news list has none of this team pairing's items.
            Assert.DoesNotContain("Green Eagles and Red Lions", s[1]);
            Assert.Contains("match report #29", s[2]);
            Assert.DoesNotContain("interview (youth) #28", s[2]);
        }
    }

    [CollectionDefinition("home")]
    public class HomeCollection : ICollectionFixture<ServersFixture>
    {
    }
}
