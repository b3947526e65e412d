/*
 * Runs the launch flow: the daily campaign kept as rows in Parse's AppData class, the welcome
 * screen, the first run and the trial start. Each test first deletes every AppData row, so the
 * campaign shown depends only on the row that test posts, if any. Results are read from the
 * phone's printed screens and from its stored preferences.
 */
using System;
using System.Net.Http;
using System.Text.Json.Nodes;
using Xunit;

namespace Tests
{
    // Launch, daily campaign and first run. The campaign rows are shared, so these run in one
    // collection with the core library's campaign test.
    [Collection("servers")]
    public class LaunchTests
    {
        static void DeleteCampaigns()
        {
            // Every row in the query's results is deleted by its objectId.
            foreach (var row in JsonNode.Parse(Phone.Parse(HttpMethod.Get, "classes/AppData"))["results"].AsArray())
            {
                Phone.Parse(HttpMethod.Delete, "classes/AppData/" + row["objectId"]);
            }
        }

        [Fact]
        public void FirstLaunchShowsTheCampaignThenWelcomeAndStartsTheTrial()
        {
            DeleteCampaigns();
            // The random suffix proves the title shown comes from this run's row.
            string title = "Derby day " + Guid.NewGuid().ToString("N").Substring(0, 6);
            Phone.Parse(HttpMethod.Post, "classes/AppData", "{\"dailyCampaignTitle\":\"" + title + "\",\"dailyCampaignURL\":\"https://campaign.test.example/derby\"}");
            string data = Phone.NewData();

            string output = Phone.Run(data, "screen; tap campaintCloseButton; screen");

            Assert.Contains("VIEW campaintTitle TextView \"" + title + "\"", output);
            Assert.Contains("url=https://campaign.test.example/derby", output);
            Assert.StartsWith("SCREEN WelcomeActivity", Phone.LastScreen(output));
            // The expiry is stored in Unix seconds; the range allows for up to 120 seconds of test
            // time between the trial start and the expected value, seven days from now.
            long expiry = Phone.PrefLong(data, "free_trial_expiry_date");
            long expected = DateTimeOffset.UtcNow.AddDays(7).ToUnixTimeSeconds();
            Assert.InRange(expiry, expected - 120, expected);
        }

        [Fact]
        public void WithoutACampaignTheSplashGoesOnAtOnce()
        {
            DeleteCampaigns();
            string output = Phone.Run(Phone.NewData(), "screen");

            Assert.DoesNotContain("campaintTitle", output);
            Assert.StartsWith("SCREEN WelcomeActivity", Phone.LastScreen(output));
        }

        [Fact]
        public void FirstRunLeadsThroughLoginTeamAndNewsSettingsToTheTabsAndRegistersOnce()
        {
            DeleteCampaigns();
            string data = Phone.NewData();

            // back on RegisterActivity returns to the step before, and two more taps reach the
            // tabs.
            string output = Phone.Run(data, "tap btnEnter; screen; tap btn_next; screen; tap btn_next; screen; tap btn_next; screen; back; tap btn_next; tap btn_next; screen");

            string[] screens = output.Split("SCREEN ");
            Assert.StartsWith("LoginActivity", screens[1]);
            Assert.StartsWith("TeamSettingActivity", screens[2]);
            Assert.StartsWith("SettingActivity", screens[3]);
            Assert.StartsWith("RegisterActivity", screens[4]);
            Assert.StartsWith("TabGroupActivity", screens[5]);
            Assert.Contains("TABS current=home tags=home,twitter,facebook,instagram,video", screens[5]);
            // A split giving 2 parts means RegisterActivity started exactly once despite the back.
            Assert.Equal(2, output.Split("ACTIVITY: RegisterActivity").Length);
        }

        [Fact]
        public void ALaterLaunchTheSameDaySkipsTheCampaignUnlessAMessageOpensIt()
        {
            DeleteCampaigns();
            Phone.Parse(HttpMethod.Post, "classes/AppData", "{\"dailyCampaignTitle\":\"Cup final\",\"dailyCampaignURL\":\"https://campaign.test.example/cup\"}");
            string data = Phone.NewData();
            // This first launch shows the day's campaign and closes it.
            Phone.Run(data, "tap campaintCloseButton");

            // Waiting 5500 ms gives the splash time to move on.
            string later = Phone.Run(data, "screen; wait 5500");
            // The google.message_id extra starts the app as if a push message opened it.
            string message = Phone.Run(data, "screen", "--extra", "google.message_id=1");

            Assert.StartsWith("MainActivity", later.Split("SCREEN ")[1]);
            Assert.DoesNotContain("CampainActivity", later);
            // TabGroupActivity must start only after the first END, which follows the screen taken
            // at once.
            Assert.True(later.IndexOf("ACTIVITY: TabGroupActivity") > later.IndexOf("END"), later);
            Assert.Contains("VIEW campaintTitle TextView \"Cup final\"", message);
        }
    }
}
