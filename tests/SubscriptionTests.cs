/*
 * Checks the subscribe screen, the trial expiry, purchases and coupon codes by combining device
 * runs with reads of the stored preferences and the parse-server. Trial and NoTrial prepare data
 * folders as in the other test classes. Expiry reads free_trial_expiry_date, stored in Unix
 * seconds, as a local time. A purchase exists only when the device calls MakePurchase inside its
 * own process through --run. The coupon tests first create a Coupon_code row with a master-key
 * REST call, then run the device against it.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text.Json.Nodes;
using Xamarin.InAppBilling;
using Xunit;

namespace Tests
{
    // Subscription, free trial and coupon code (issue 10). The trial comes from the first run; no
    // trial is a new phone started on TabGroupActivity; a purchase only from MakePurchase, run
    // inside the phone's process (the Device's --run option).
    [Collection("subscription")]
    public class SubscriptionTests
    {
        static readonly string[] Tabs = { "--activity", "TabGroupActivity" };

        /// <summary>
        /// Public and static so the device can call it through --run; it adds a yearly subscription
        /// purchase to the billing stub's TestPurchases list in that process.
        /// </summary>
        public static void MakePurchase()
        {
            InAppBillingServiceConnection.TestPurchases.Add(new Purchase { ProductId = "yearly_subscription", Type = ItemType.Subscription });
        }

        static string Trial()
        {
            string data = Phone.NewData();
            Phone.Run(data, "tap campaintCloseButton; tap btnEnter; tap btn_next; tap btn_next; tap btn_next; back; tap btn_next; tap btn_next");
            return data;
        }

        static string NoTrial()
        {
            string data = Phone.NewData();
            Phone.Run(data, "screen", Tabs);
            return data;
        }

        static DateTime Expiry(string data)
        {
            // PrefLong fails the test if the key is missing; the seconds are converted to the
            // local time zone so the date can be compared with what the phone shows.
            return DateTimeOffset.FromUnixTimeSeconds(Phone.PrefLong(data, "free_trial_expiry_date")).LocalDateTime;
        }

        [Fact]
        public void SubscribeScreenAsksTheStoreWhichCompletesNoPurchase()
        {
            string data = Trial();
            string trial = Phone.Run(data, "tap btnSettings; item left_drawer 3; screen", Tabs);
            // In this no-trial run, both buy taps must reach the store, and the recommend and
            // coupon buttons open their screens. The drawer shows locks, and the final buy is made
            // after going offline. The whole output must contain exactly one "No product found"
            // toast.
            string output = Phone.Run(NoTrial(), "tap btnSettings; item left_drawer 3; screen; tap buyYearlyButton; tap buyMonthlyButton; tap recommendToFriendsButton; screen; back; "
                + "tap couponCodeButton; screen; back; back; tap imageGroup; screen; offline; tap btnSettings; item left_drawer 3; tap buyYearlyButton", Tabs);

            // ToShortDateString uses the test process's current culture for the expected date
            // text.
            Assert.Contains("VIEW trialExpired TextView \"Your free trial ends on " + Expiry(data).ToShortDateString() + "\"", trial);
            string[] s = output.Split("SCREEN ");
            Assert.Contains("VIEW buyYearlyButton Button", s[1]);
            Assert.DoesNotContain("trialExpired", s[1]);
            Assert.Contains("BILLING: buy yearly_subscription", output);
            Assert.Contains("BILLING: buy quarterly_subscription", output);
            Assert.StartsWith("RecommendFriendsActivity", s[2]);
            Assert.StartsWith("CouponCodeActivity", s[3]);
            Assert.Contains("icon=[ic_menu_lock] title=\"Interviews\"", s[4]);
            Assert.Single(output.Split('\n'), line => line.StartsWith("TOAST: No product found"));
        }

        [Fact]
        public void AStoreErrorTellsOfTheGooglePlayAccountAndOkClosesTheScreen()
        {
            string data = NoTrial();
            // An empty no-play-account file in the data folder is the setup for the Google Play
            // account dialog that s[1] must show.
            File.WriteAllText(Path.Combine(data, "no-play-account"), "");

            string output = Phone.Run(data, "tap btnSettings; item left_drawer 3; screen; dialog OK; screen", Tabs);

            string[] s = output.Split("SCREEN ");
            Assert.Contains("DIALOG AlertDialog title=\"Information\" message=\"To purchase subscriptions you will need to be logged in on your device with a Google Play account.\" positive=\"OK\"", s[1]);
            Assert.DoesNotContain("trialExpired", s[1]);
            Assert.StartsWith("TabGroupActivity/", s[2]);
        }

        [Fact]
        public void APurchaseUnlocksAllHidesTheCouponAndStopsTheAds()
        {
            string data = NoTrial();
            string free = Phone.Run(data, "tap btnSettings; screen; tap imageGroup; screen; tab twitter; screen", Tabs);
            // --run gives the test assembly's path and the type-qualified method name, joined by a
            // colon, so the device can call MakePurchase in its own process.
            string paid = Phone.Run(data, "tap btnSettings; screen; tap imageGroup; screen; item right_drawer 5; tab twitter; scroll list end; screen", "--activity", "TabGroupActivity",
                "--run", typeof(SubscriptionTests).Assembly.Location + ":Tests.SubscriptionTests.MakePurchase");

            Assert.Contains("title=\"Coupon code\"", free);
            Assert.Contains("icon=[ic_menu_lock]", free);
            Assert.Contains("Sponsored", free);
            string[] s = paid.Split("SCREEN ");
            Assert.DoesNotContain("Coupon code", s[1]);
            Assert.DoesNotContain("ic_menu_lock", s[2]);
            Assert.Contains("VIEW titile_text_view TextView \"Interviews > Twitter\"", s[3]);
            // Even after scrolling to the end of the list, no footer row appears.
            Assert.DoesNotContain(" footer:", s[3]);
            Assert.DoesNotContain("Sponsored", paid);
            Assert.DoesNotContain("SubscribeActivity", paid);
        }

        [Fact]
        public void ACouponExtendsTheTrialOnceThenIsInvalid()
        {
            // A random code per test means a row left by earlier runs cannot match.
            string code = "C" + Guid.NewGuid().ToString("N").Substring(0, 10);
            Phone.Parse(HttpMethod.Post, "classes/Coupon_code", "{\"codeValue\":\"" + code + "\",\"extraPeriod\":10,\"active\":true}");
            string data = Trial();
            DateTime trial = Expiry(data);
            // Both runs use the same script. The first extends the trial by the row's extraPeriod
            // of 10 days; the second must report the code as invalid and clear the field.
            string verify = $"tap btnSettings; item left_drawer 8; type edtCouponCode {code}; tap btnVerifyCouponCode; screen; dialog OK; screen";

            string first = Phone.Run(data, verify, Tabs);
            string again = Phone.Run(data, verify, Tabs);

            // A window instead of exactly 10 days tolerates an hour's shift between the two local
            // times, such as across a daylight-saving change.
            Assert.InRange((Expiry(data) - trial).TotalDays, 9.5, 10.5);
            // The expected date is the old expiry plus 10 days, written with the full month name,
            // a two-digit day and the year.
            Assert.Contains("message=\"Valid code! Your free trial now ends on " + trial.AddDays(10).ToString("MMMMM dd, yyyy") + "\"", first);
            Assert.StartsWith("TabGroupActivity/", first.Split("SCREEN ")[2]);
            Assert.Contains("message=\"Invalid coupon code.\"", again);
            Assert.Contains("VIEW edtCouponCode EditText \"\"", Phone.LastScreen(again));
            // Reads the coupon row back by codeValue; its active flag must be false after the
            // first use.
            var row = JsonNode.Parse(Phone.Parse(HttpMethod.Get, "classes/Coupon_code?where=" + Uri.EscapeDataString("{\"codeValue\":\"" + code + "\"}")))["results"][0];
            Assert.False((bool)row["active"]);
        }

        // With the trial over (here: never given, so the stored end is 0), the message names that end
        // plus the coupon's days, not a date in year 1.
        [Fact]
        public void ACouponAfterTheTrialShowsTheStoredNewEnd()
        {
            string code = "C" + Guid.NewGuid().ToString("N").Substring(0, 10);
            Phone.Parse(HttpMethod.Post, "classes/Coupon_code", "{\"codeValue\":\"" + code + "\",\"extraPeriod\":30,\"active\":true}");
            string data = NoTrial();

            string output = Phone.Run(data, $"tap btnSettings; item left_drawer 8; type edtCouponCode {code}; tap btnVerifyCouponCode; screen", Tabs);

            // A stored end of 0 seconds is the Unix epoch; in local time plus 30 days it gives the
            // expected text, so the message must build on the stored value.
            DateTime end = DateTime.UnixEpoch.ToLocalTime().AddDays(30);
            Assert.Contains("Your free trial now ends on " + end.ToString("MMMMM dd, yyyy") + "\"", output);
        }
    }

    [CollectionDefinition("subscription")]
    public class SubscriptionCollection : ICollectionFixture<ServersFixture>
    {
    }
}
