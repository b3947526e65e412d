/*
 * Drives the phone through main-screen scripts and checks the printed screens. Each test builds a
 * data folder in one of two ways: Trial replays the first-run taps, or a fresh folder is started
 * straight on the tabs. It then runs one script and splits the output into one chunk per screen
 * command. Screens drops the text before the first "SCREEN " marker, so index 0 is the first
 * screen command's print. The collection's ServersFixture runs the services start script before
 * the first test of the collection.
 */
using System;
using System.Linq;
using Xunit;

namespace Tests
{
    // The main screen (issue 6): drawers, locks, the home segment, back. Trial: the first run; no
    // trial: a new phone started on TabGroupActivity.
    [Collection("mainscreen")]
    public class MainScreenTests
    {
        /// <summary>
        /// Device options that start a run on TabGroupActivity; every run after the setup passes
        /// them.
        /// </summary>
        static readonly string[] Tabs = { "--activity", "TabGroupActivity" };

        /// <summary>
        /// Replays the first-run taps on a new data folder and returns the folder. The run's output
        /// is discarded, because later runs only need the state it leaves behind.
        /// </summary>
        static string Trial()
        {
            string data = Phone.NewData();
            Phone.Run(data, "tap campaintCloseButton; tap btnEnter; tap btn_next; tap btn_next; tap btn_next; back; tap btn_next; tap btn_next");
            return data;
        }

        static string[] Screens(string data, string script)
        {
            // Splitting on "SCREEN " puts the text printed before any screen at index 0, which
            // Skip(1) drops. A script with n screen commands therefore yields n entries; the
            // drawer test's 19 screen commands give s[0] to s[18].
            return Phone.Run(data, script, Tabs).Split("SCREEN ").Skip(1).ToArray();
        }

        [Fact]
        public void LeftDrawerEntriesOpenTheirScreensAndTheDrawerCloses()
        {
            string[] titles = { "Login", "Share with friends", "Get full access", "Team setting", "News setting", "Feedback", "Suggestion", "Coupon code", "About" };
            string[] screens = { "Login", "RecommendFriends", "Subscribe", "TeamSetting", "Setting", "Feedback", "Suggestion", "CouponCode", "About" };
            string script = "tap btnSettingsLayout; screen; back";
            // Each entry adds two screens: the opened activity and, after back, the tab group. The
            // drawer reports 10 rows, but only rows 1 to 9 are tapped and checked.
            for (int i = 1; i <= 9; i++)
            {
                script += $"; tap btnSettings; item left_drawer {i}; screen; back; screen";
            }

            string[] s = Screens(Trial(), script);

            Assert.Contains("DRAWER left_drawer open\nLIST left_drawer ListView rows=10", s[0]);
            for (int i = 0; i < 9; i++)
            {
                Assert.Matches($"ROW left_drawer {i + 1}: icon=\\[\\w+\\] title=\"{titles[i]}\"\n", s[0]);
                // Loop index i taps row i+1, whose screen is s[2i+1]; the following back must land
                // on the tabs with no drawer at s[2i+2]. For i=0, LoginActivity must be at s[1]
                // and the tabs at s[2].
                Assert.StartsWith(screens[i] + "Activity", s[2 * i + 1]);
                Assert.StartsWith("TabGroupActivity/", s[2 * i + 2]);
                Assert.DoesNotContain("DRAWER", s[2 * i + 2]);
            }
        }

        [Fact]
        public void RightDrawerCategoriesReloadTheTabsOpenPagesAndSubmenus()
        {
            // The seven screen commands give s[0] to s[6]: row 2's submenu, the top level via row
            // 0, the same via the header back button, row 7's web page, the list after row 3, its
            // Twitter tab, and the Facebook tab after picking submenu row 1.
            string[] s = Screens(Trial(), "tap imageGroup; item right_drawer 2; screen; item right_drawer 0; screen; item right_drawer 2; tap back_button; screen; "
                + "item right_drawer 7; screen; back; tap imageGroup; item right_drawer 3; screen; tab twitter; screen; "
                + "tap btnGroupLayout; item right_drawer 2; item right_drawer 1; tab facebook; screen");

            Assert.Contains("ROW right_drawer 0 header: back_button=\"Back\"\nROW right_drawer 1: icon=[ic_menu_caret] title=\"Red Lions\"", s[0]);
            Assert.Contains("ROW right_drawer 0 header: \nROW right_drawer 1: icon=[ic_menu_caret] title=\"Home\"\nROW right_drawer 2: title=\"Teams\"", s[1]);
            // Only the text up to the first END is compared, so the header back button must show
            // the same top-level drawer that picking row 0 showed.
            Assert.Equal(s[1].Split("END")[0], s[2].Split("END")[0]);
            Assert.StartsWith("WebViewActivity", s[3]);
            Assert.Contains("VIEW tv_titleActivity TextView \"Club shop\"", s[3]);
            Assert.Contains("url=https://shop.teamfeed.example", s[3]);
            // Only listView rows that carry a title are checked, so every titled news row must
            // belong to the chosen category.
            var rows = s[4].Split('\n').Where(l => l.StartsWith("ROW listView") && l.Contains("title=")).ToList();
            Assert.NotEmpty(rows);
            Assert.All(rows, r => Assert.Contains("transfer news", r));
            Assert.DoesNotContain("DRAWER", s[4]);
            Assert.Contains("VIEW titile_text_view TextView \"Transfers > Twitter\"", s[5]);
            Assert.Contains("description=\"transfer news #30\"", s[5]);
            Assert.DoesNotContain("interview", s[5]);
            Assert.Contains("VIEW titile_text_view TextView \"Red Lions > Facebook\"", s[6]);
        }

        [Fact]
        public void LockedCategoriesOpenDuringTheTrialElseLeadToSubscribe()
        {
            // This folder is started directly on the tabs and never passes the first run, so it
            // has no trial; the output of this run is ignored.
            string noTrial = Phone.NewData();
            Phone.Run(noTrial, "screen", Tabs);

            // Both folders get the same drawer steps, so row 5 opens the category when there is a
            // trial and leads to SubscribeActivity when there is not.
            string[] trial = Screens(Trial(), "tap imageGroup; screen; item right_drawer 5; tab twitter; screen");
            string[] locked = Screens(noTrial, "tap imageGroup; screen; item right_drawer 5; screen");

            Assert.Contains("ROW right_drawer 5: icon=[ic_menu_caret] title=\"Interviews\"\nROW right_drawer 6: icon=[ic_menu_caret] title=\"Youth\"", trial[0]);
            Assert.Contains("VIEW titile_text_view TextView \"Interviews > Twitter\"", trial[1]);
            Assert.Contains("ROW right_drawer 5: icon=[ic_menu_lock] title=\"Interviews\"\nROW right_drawer 6: icon=[ic_menu_lock] title=\"Youth\"", locked[0]);
            Assert.StartsWith("SubscribeActivity", locked[1]);
        }

        [Fact]
        public void SegmentSwitchesFavouritesAndOtherNewsAndKeepsTheChoice()
        {
            string data = Trial();
            string[] s = Screens(data, "screen; tap btnOtherNews; screen");
            // A separate run on the same folder shows whether the segment choice was stored.
            // Substring(7) removes the leading "SCREEN ", so the text starts with the activity
            // path, like s[1] does.
            string later = Phone.LastScreen(Phone.Run(data, "screen", Tabs)).Substring(7);

            Assert.StartsWith("TabGroupActivity/HomeGroupActivity/HomeActivity", s[0]);
            Assert.Contains("VIEW btnFavorites Button \"Favorites\" selected\nVIEW btnOtherNews Button \"Other news\"\n", s[0]);
            foreach (string other in new[] { s[1], later })
            {
                Assert.StartsWith("TabGroupActivity/HomeGroupActivity/NewsActivity", other);
                Assert.Contains("VIEW btnFavorites Button \"Favorites\"\nVIEW btnOtherNews Button \"Other news\" selected\n", other);
                Assert.Contains("avatar=[https://img.test.example/src-4.png]", other);
            }
            // src-1 rows appear under Favorites and src-4 rows only under Other news, so the
            // avatars tell the two lists apart.
            Assert.Contains("src-1.png", s[0]);
            Assert.DoesNotContain("src-4.png", s[0]);
        }

        [Fact]
        public void BackClosesAnOpenDrawerFirst()
        {
            // Each back must only close the drawer just opened, so both prints still start on
            // HomeActivity and show no DRAWER line.
            string[] s = Screens(Trial(), "tap btnSettings; back; screen; tap imageGroup; back; screen");

            Assert.All(s, screen => Assert.StartsWith("TabGroupActivity/HomeGroupActivity/HomeActivity", screen));
            Assert.All(s, screen => Assert.DoesNotContain("DRAWER", screen));
        }
    }

    /// <summary>
    /// Ties the collection name to ServersFixture, so xUnit builds one fixture before the first
    /// test of this collection.
    /// </summary>
    [CollectionDefinition("mainscreen")]
    public class MainScreenCollection : ICollectionFixture<ServersFixture>
    {
    }
}
