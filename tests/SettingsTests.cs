/*
 * Checks the news-source and favourite-team settings screens by scripting the device and reading
 * both the printed screens and the stored preferences. NoTrial prepares a folder that has already
 * started once on the tabs. NewsSetting and TeamSetting are script prefixes that open left drawer
 * entries 5 and 4; their trailing "; " lets commands be appended directly. Unlike the other
 * classes, Screens here keeps the text before the first screen at index 0, so s[1] is the first
 * screen command's print. It also fails the test if the output contains "TRACE:".
 */
using System;
using System.Linq;
using Xunit;

namespace Tests
{
    // Settings: news sources (the whitelist of the home list) and the favourite team, during the
    // first run and later from the left drawer of the main screen.
    [Collection("settings")]
    public class SettingsTests
    {
        static readonly string[] Main = { "--activity", "TabGroupActivity" };
        const string NewsSetting = "tap btnSettings; item left_drawer 5; ";
        const string TeamSetting = "tap btnSettings; item left_drawer 4; ";

        // A phone past its registration screen, with no trial and nothing chosen yet.
        static string NoTrial()
        {
            string data = Phone.NewData();
            Phone.Run(data, "screen", Main);
            return data;
        }

        static string[] Screens(string data, string script)
        {
            string output = Phone.Run(data, script, Main);
            // Any TRACE: line in the output fails the test before any screen is examined.
            Assert.DoesNotContain("TRACE:", output);
            return output.Split("SCREEN ");
        }

        // The avatars of the home list's news rows.
        static string[] Sources(string screen)
        {
            // Takes the five characters that start after the slash in "/src-" in each titled news
            // row, so ".../src-3.png" gives "src-3". It then removes duplicates and sorts, so the
            // comparison ignores order and repeats.
            return screen.Split('\n').Where(l => l.StartsWith("ROW listView") && l.Contains("title="))
                .Select(l => l.Substring(l.IndexOf("/src-") + 1, 5)).Distinct().OrderBy(id => id).ToArray();
        }

        [Fact]
        public void NewsSourcesToggleKeepTheLastOneAndTheHomeFollowsThem()
        {
            string data = NoTrial();
            // s[1] is the source list before any tap, s[2] is the list after the four taps, and
            // s[3] is the home after back. The second run (later[1]) must show the same sources,
            // which shows the choice was stored.
            string[] s = Screens(data, NewsSetting + "screen; rowtap listView 0 container; rowtap listView 1 container; rowtap listView 2 container; "
                + "rowtap listView 4 container; screen; back; screen");
            string[] later = Screens(data, "screen");

            Assert.StartsWith("SettingActivity", s[1]);
            Assert.Contains("ROW listView 0: avatar=[https://img.test.example/src-1.png] name=\"Lions Daily\" image=[checkbox_on]", s[1]);
            Assert.Contains("ROW listView 3: avatar=[https://img.test.example/src-4.png] name=\"City Sports Wire\" image=[checkbox_off]", s[1]);
            Assert.Contains("name=\"Lions Daily\" image=[checkbox_off]", s[2]);
            Assert.Contains("name=\"Eagle Eye Sports\" image=[checkbox_last_on]", s[2]);
            Assert.Contains("name=\"League Insider\" image=[checkbox_on]", s[2]);
            Assert.StartsWith("TabGroupActivity/HomeGroupActivity/HomeActivity", s[3]);
            Assert.Equal(new[] { "src-3", "src-5" }, Sources(s[3]));
            Assert.Equal(new[] { "src-3", "src-5" }, Sources(later[1]));
        }

        [Fact]
        public void TheFirstTeamIsTheDefaultATapMovesTheMarkAndFeedsFollowAfterARestart()
        {
            string data = NoTrial();
            // s[1] is the team list with its default mark, s[2] is the list after tapping row 2,
            // and s[3] is the home after back. later[1] is the home in a new run and later[2] is
            // the reopened team list.
            string[] s = Screens(data, TeamSetting + "screen; rowtap team_setting_list_view 2 team_setting_adapter_container; screen; back; screen");
            string[] later = Screens(data, "screen; " + TeamSetting + "screen");

            Assert.Contains("team_setting_adapter_title=\"Red Lions\" team_setting_adapter_image=[selected_tag_stateful]", s[1]);
            Assert.Contains("team_setting_adapter_title=\"Blue Sharks\" team_setting_adapter_image=[normal_tag_stateful]", s[1]);
            Assert.Contains("team_setting_adapter_title=\"Red Lions\" team_setting_adapter_image=[normal_tag_stateful]", s[2]);
            Assert.Contains("team_setting_adapter_title=\"Green Eagles\" team_setting_adapter_image=[selected_tag_stateful]", s[2]);
            foreach (string home in new[] { s[3], later[1] })
            {
                Assert.StartsWith("TabGroupActivity/HomeGroupActivity/HomeActivity", home);
                Assert.Contains("title=\"Green Eagles and Red Lions: interview (youth) #43\"", home);
                Assert.DoesNotContain("title=\"Red Lions and Blue Sharks", home);
            }
            Assert.Contains("team_setting_adapter_title=\"Green Eagles\" team_setting_adapter_image=[selected_tag_stateful]", later[2]);
            // The stored favourite_team_id is checked in the preferences directly, in addition to
            // what the screens show.
            Assert.Contains("<string name=\"favorite_team_id\">team-3</string>", Phone.Prefs(data));
        }

        [Fact]
        public void FirstRunScreensShowBackAndNextAndLaterBackReturnsToTheMainScreen()
        {
            // Run without options, so the device follows the first-run flow. s[1] to s[4] are the
            // team screen, the news screen, the team screen after back, and the login screen after
            // a second back.
            string output = Phone.Run(Phone.NewData(), "tap campaintCloseButton; tap btnEnter; tap btn_next; screen; tap btn_next; screen; tap btn_back; screen; tap btn_back; screen");
            string[] s = output.Split("SCREEN ");
            Assert.StartsWith("TeamSettingActivity", s[1]);
            Assert.StartsWith("SettingActivity", s[2]);
            Assert.All(new[] { s[1], s[2] }, t => Assert.Contains("VIEW btn_back ImageButton\nVIEW tv_titleActivity", t));
            Assert.All(new[] { s[1], s[2] }, t => Assert.Contains("VIEW btn_next ImageButton", t));
            Assert.StartsWith("TeamSettingActivity", s[3]);
            Assert.StartsWith("LoginActivity", s[4]);

            // When opened later from the drawer, both screens have no btn_ views, and back returns
            // to the home.
            s = Screens(NoTrial(), NewsSetting + "screen; back; screen; " + TeamSetting + "screen; back; screen");
            Assert.StartsWith("SettingActivity", s[1]);
            Assert.StartsWith("TeamSettingActivity", s[3]);
            Assert.All(new[] { s[1], s[3] }, t => Assert.DoesNotContain("btn_", t));
            Assert.All(new[] { s[2], s[4] }, t => Assert.StartsWith("TabGroupActivity/HomeGroupActivity/HomeActivity", t));
        }
    }

    [CollectionDefinition("settings")]
    public class SettingsCollection : ICollectionFixture<ServersFixture>
    {
    }
}
