/*
 * Opens the feedback, suggestion, recommend and about screens from the left drawer of a new phone
 * and checks what the device prints: intents, share records, toasts, dialogs and screens.
 * FromDrawer gives each test its own data folder with two runs, the first with an empty script,
 * and returns only the second run's output. The suggestion test also reads the feed server's list
 * of suggestions to find its own entry.
 */
using System;
using System.Net.Http;
using Xunit;

namespace Tests
{
    // Feedback, suggestions, sharing and about (issue 11), each opened from the left drawer.
    [Collection("sharing")]
    public class SharingTests
    {
        const string Link = "https://play.google.com/store/apps/details?id=com.lorvetec.app";
        /// <summary>
        /// The C# "\\n" is a backslash followed by n in the expected text, matching how the device
        /// prints line breaks inside intent extras.
        /// </summary>
        const string Text = "Follow your team with the Team Feed app.\\n" + Link;

        // Opens the app once (registration offered), then again on the tabs and taps drawer entry N.
        static string FromDrawer(int entry, string script)
        {
            string data = Phone.NewData();
            // This run's output is not used; only the state it leaves in the folder carries over
            // to the second run.
            Phone.Run(data, "", "--activity", "TabGroupActivity");
            // entry is the left drawer row number; these tests use 6 for feedback, 7 for
            // suggestions, 2 for recommend and 9 for about.
            return Phone.Run(data, "tap btnSettings; item left_drawer " + entry + "; " + script, "--activity", "TabGroupActivity");
        }

        [Fact]
        public void FeedbackOpensTheStoreAndAnEmail()
        {
            string output = FromDrawer(6, "tap btn_feedback_review; tap btn_feedback_email");

            Assert.Contains("INTENT: action=android.intent.action.VIEW data=market://details?id=com.lorvetec.app", output);
            Assert.Contains("INTENT: action=android.intent.action.SENDTO data=mailto:appsupport@company.example extras={android.intent.extra.EMAIL=[appsupport@company.example], "
                + "android.intent.extra.SUBJECT=Feedback-Team Feed, android.intent.extra.TEXT=Team Feed \\nVersion: 1.0 \\nBuild: 1}", output);
        }

        [Fact]
        public void ASuggestionNeedsAFieldThenReachesTheFeedServer()
        {
            // A random host makes the stored suggestion unique, so the listing check cannot match
            // an entry left by an earlier run.
            string site = "https://" + Guid.NewGuid().ToString("N") + ".example";

            // Submitting with every field empty shows the fill-in dialog (screens[1]). After two
            // fields are filled, the thank-you dialog follows (screens[2]), and closing it leaves
            // both fields cleared (screens[3]).
            string output = FromDrawer(7, "tap btn_submit; screen; dialog positive; type txt_website_url " + site
                + "; type txt_youtube yt; tap btn_submit; screen; dialog positive; screen");

            string[] screens = output.Split("SCREEN ");
            Assert.Contains("DIALOG AlertDialog title=\"Suggestions\" message=\"Please fill in at least one field.\"", screens[1]);
            Assert.Contains("DIALOG AlertDialog title=\"Thank you\" message=\"Your suggestion has been sent.\"", screens[2]);
            Assert.Contains("VIEW txt_website_url EditText \"\"", screens[3]);
            Assert.Contains("VIEW txt_youtube EditText \"\"", screens[3]);
            // Lists the suggestions stored on the local feed server, using its API key header. The
            // body must contain a record with this test's website and youtube values and empty
            // facebook and twitter fields.
            var request = new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1:5080/teamfeed/suggestions");
            request.Headers.Add("X-Api-Key", "lorvetec-feed-key");
            string listed = new HttpClient().Send(request).Content.ReadAsStringAsync().Result;
            Assert.Contains("{\"website\":\"" + site + "\",\"facebook\":\"\",\"twitter\":\"\",\"youtube\":\"yt\"}", listed);
        }

        [Fact]
        public void RecommendSharesOnFacebookTwitterWhatsAppAndSms()
        {
            string output = FromDrawer(2, "tap btnShareFacebook; tap btnShareTwitter; tap btnShareWhatApp; tap btnShareSms");

            Assert.Contains("FB-SHARE: link title=Team Feed; url=" + Link + "; description=Follow your team with the Team Feed app.", output);
            Assert.Contains("INTENT: action=android.intent.action.CHOOSER extras={android.intent.extra.INTENT=(action=android.intent.action.SEND type=text/plain extras={android.intent.extra.TEXT="
                + Text + "}), android.intent.extra.TITLE=Choose one}", output);
            // On this device the WhatsApp tap only prints the not-installed toast.
            Assert.Contains("TOAST: WhatsApp was not installed", output);
            Assert.Contains("INTENT: action=android.intent.action.CHOOSER extras={android.intent.extra.INTENT=(action=android.intent.action.VIEW type=vnd.android-dir/mms-sms extras={sms_body="
                + Text + "}), android.intent.extra.TITLE=Share with}", output);
        }

        [Fact]
        public void AboutOpensItsLinksInTheWebScreen()
        {
            // The back between the two taps returns to About, so the second tap opens the ad
            // choices page; screens[3] is that second page.
            string output = FromDrawer(9, "screen; tap txtAbout; screen; back; tap txtAdchoice; screen");

            string[] screens = output.Split("SCREEN ");
            Assert.Contains("VIEW txtAbout TextView \"Visit www.teamfeed.example for more info.\"", screens[1]);
            Assert.Contains("VIEW txtAdchoice TextView \"Learn about Ad Choices adverts here.\"", screens[1]);
            Assert.StartsWith("WebViewActivity", screens[2]);
            Assert.Contains("VIEW tv_titleActivity TextView \"Team Feed\"", screens[2]);
            Assert.Contains("url=https://www.teamfeed.example/about", screens[2]);
            Assert.Contains("VIEW tv_titleActivity TextView \"Team Feed\"", screens[3]);
            Assert.Contains("url=https://m.facebook.com/ads/ad_choices", screens[3]);
        }
    }

    [CollectionDefinition("sharing")]
    public class SharingCollection : ICollectionFixture<ServersFixture>
    {
    }
}
