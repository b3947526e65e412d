/*
 * Checks the analytics the app sends: Facebook and Google Analytics events printed by the phone,
 * the ANALYTICS lines that the Parse server writes to its log, the push token log and crash
 * traces. MainPhone runs the whole first run once on first use, and the list and crash tests
 * continue on that same data; other tests start from new data. Lines filters the phone's output
 * line by line with a regex. The last test calls the analytics singleton in-process, setting its
 * private session start through reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Runtime;
using com.lorvetec.app;
using Xunit;

namespace Tests
{
    [CollectionDefinition("analytics")]
    public class AnalyticsCollection : ICollectionFixture<ServersFixture>
    {
    }

    // Session, timeline and detail events, the push token and crash traces (issue 12).
    [Collection("analytics")]
    public class AnalyticsTests
    {
        // A phone past its first run; later launches go from the splash to the tabs.
        static readonly Lazy<string> MainPhone = new Lazy<string>(() =>
        {
            // Lazy builds this on the first MainPhone.Value; each test that uses it adds state to
            // the same directory.
            string data = Phone.NewData();
            Phone.Run(data, "tap campaintCloseButton; tap btnEnter; tap btn_next; tap btn_next; tap btn_next; back; tap btn_next; tap btn_next");
            return data;
        });

        static string ParseLog()
        {
            // The log is read whole and may hold lines from earlier tests, so the checks look for
            // text unique to the current run.
            return File.ReadAllText(Path.Combine(ServersFixture.RepoRoot, ".data", "parse-server.log"));
        }

        static string[] Lines(string output, string pattern)
        {
            // TrimEnd('\r') lets ^ and $ patterns work when output lines end in CRLF.
            return output.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => Regex.IsMatch(l, pattern)).ToArray();
        }

        [Fact]
        public void SessionsOpenAndEndWithTheLauncherNotBetweenScreens()
        {
            // Waiting 2000 ms before home makes the first session at least two seconds long;
            // resume must open a new one.
            string output = Phone.Run(Phone.NewData(), "tap campaintCloseButton; wait 2000; home; resume; tap btnEnter; tap btn_next");

            // The pattern only takes durations under a minute, in hh:mm:ss.ff form.
            string duration = Regex.Match(output, "SessionDuration=(00:00:\\d\\d\\.\\d\\d)\\}").Groups[1].Value;
            Assert.True(TimeSpan.Parse(duration) >= TimeSpan.FromSeconds(2), output);
            // Removing the tid and t=event fields keeps the expected lines free of the tracking
            // id; the exact sequence allows one open and end pair for the launcher visit and none
            // for screen changes.
            Assert.Equal(new[] { "FB-EVENT: AppOpened {}", "GA: ec=AppOpened ea=StartTime", "FB-EVENT: SessionEnded {SessionDuration=" + duration + "}",
                "GA: ec=SessionEnded ea=SessionDuration el=" + duration, "FB-EVENT: AppOpened {}", "GA: ec=AppOpened ea=StartTime" },
                Lines(output, "^(FB-EVENT|GA): .*(AppOpened|SessionEnded)").Select(l => Regex.Replace(l, "tid=\\S+ t=event ", "")));
            string log = ParseLog();
            int ended = log.LastIndexOf("ANALYTICS: SessionEnded {\"SessionDuration\":\"" + duration + "\"}");
            // The AppOpened sent on resume must come after the last SessionEnded with this
            // duration in the server log.
            Assert.True(ended >= 0 && log.IndexOf("ANALYTICS: AppOpened {}", ended) > ended, duration);
        }

        [Fact]
        public void ListScreensRecordTheirTimelineAndTappedItemsTheirDetail()
        {
            string output = Phone.Run(MainPhone.Value, "wait 6000; item listView 1; back; tab twitter; screen; item list 1; back; tab instagram");

            // Substring(38) drops "FB-EVENT: TimelineViews {TimelineName=", leaving the name;
            // Distinct allows one screen to record more than once.
            Assert.Equal(new[] { "Featured Articles", "Twitter", "Instagram" }, Lines(output, "^FB-EVENT: TimelineViews").Select(l => l.Substring(38).TrimEnd('}')).Distinct());
            Assert.Contains("GA: tid=UA-00000000-1 t=event ec=TimelineViews ea=TimelineName el=Twitter", output);
            string[] details = Lines(output, "^FB-EVENT: DetailViews");
            Assert.Equal(2, details.Length);
            Assert.Contains("ItemId=news-", details[0]);
            // The groups take socialId, url and the tweet's ItemId from the second detail event,
            // so they can be found with the row's user name in the server log.
            Match tweet = Regex.Match(details[1], "socialId=(.*), url=(.*), ItemId=(tweet-.*)\\}$");
            string name = Regex.Match(output, "ROW list 1: .*userName=\"([^\"]*)\"").Groups[1].Value;
            Assert.Contains("ANALYTICS: DetailViews {\"TimelineDetailName\":\"" + name + "\",\"socialId\":\"" + tweet.Groups[1] + "\",\"url\":\"" + tweet.Groups[2] + "\",\"ItemId\":\"" + tweet.Groups[3] + "\"}", ParseLog());
        }

        [Fact]
        public void TheFirstStartIssuesAPushTokenAndLogsIt()
        {
            string data = Phone.NewData();
            string first = Phone.Run(data, "");
            // Both runs use the same data, so only the first launch should refresh the token.
            string later = Phone.Run(data, "");

            Assert.Matches("LOG: D/MyFirebaseIIDService: Refreshed token: \\S+\n", first);
            Assert.DoesNotContain("Refreshed token", later);
        }

        [Fact]
        public void AFailingFeedRequestIsTracedAndTheAppGoesOn()
        {
            // Going offline before opening the Twitter tab makes its feed request fail.
            string output = Phone.Run(MainPhone.Value, "wait 6000; offline; tab twitter; online; tab home; screen");

            // The key is read from strings.xml, so the check follows that resource.
            string key = Regex.Match(File.ReadAllText(Path.Combine(ServersFixture.RepoRoot, "src", "Resources", "values", "strings.xml")), "\"hockeyapp_key\">([^<]*)").Groups[1].Value;
            Assert.Contains("LOG: I/HockeyApp: CrashManager registered for app " + key, output);
            // Each TRACE line names a file, and its text is read for the exception and stack.
            string[] traces = Lines(output, "^TRACE: ").Select(l => File.ReadAllText(l.Substring(7))).ToArray();
            Assert.Contains(traces, t => t.StartsWith("System.Net.Http.HttpRequestException") && t.Contains("TwitterActivity.OnCreate"));
            Assert.DoesNotContain("CRASH:", output);
            Assert.StartsWith("SCREEN TabGroupActivity/HomeGroupActivity/HomeActivity", Phone.LastScreen(output));
        }

        // The duration is DateTime.Now - sessionStart (private); only reflection reaches a session
        // longer than a day.
        [Fact]
        public async Task ASessionOverADayKeepsItsHoursInTheDuration()
        {
            // The App is built on a zero handle without ownership transfer, only to pass to
            // SessionEnd.
            var app = new App(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            // 100 to 9999 hours makes the session longer than a day, so the check proves the
            // duration shows total hours and not days.
            int hours = Random.Shared.Next(100, 10000), minutes = Random.Shared.Next(60);
            typeof(DRALARIAAnalytics).GetField("sessionStart", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(DRALARIAAnalytics.Instance, DateTime.Now - new TimeSpan(hours, minutes, 5));

            await DRALARIAAnalytics.Instance.SessionEnd(app);

            // Seconds of 05 or 06 allow for time passing between SetValue and SessionEnd; minutes
            // are padded to two digits, hours are not.
            Assert.Matches("ANALYTICS: SessionEnded \\{\"SessionDuration\":\"" + hours + ":" + minutes.ToString("00") + ":0[56]\\.\\d\\d\"\\}", ParseLog());
        }
    }
}
