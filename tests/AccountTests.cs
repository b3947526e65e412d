/*
 * Drives the app on a simulated phone through login, sign-up, Facebook login and logout, then
 * checks both the phone's printed output and the user records on the Parse backend. Each test
 * starts from a data directory made by Phone.NewData. Users are created, changed and read through
 * Phone.Parse REST calls, and User returns the first match of a where query. The Facebook tests
 * first clear or delete the one Facebook-linked user, so the later checks can only pass on values
 * the app wrote during that run.
 */
using System;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    // Accounts (issue 5): log in, create an account, Facebook, log out, on the phone against Parse.
    [Collection("accounts")]
    public class AccountTests
    {
        /// <summary>
        /// "acc" plus the first 10 hex digits of a new GUID gives names that differ between runs on
        /// the shared backend, so "already exists" only comes from the user the test made for it.
        /// </summary>
        static string Name()
        {
            return "acc" + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        // A phone whose app was opened once (registration offered), so it starts on the tabs.
        static string Returning()
        {
            string data = Phone.NewData();
            // The empty script only launches the app once; the returned directory keeps what that
            // launch stored.
            Run(data, "");
            return data;
        }

        /// <summary>
        /// Every script in this class starts at TabGroupActivity instead of the launcher's
        /// activity.
        /// </summary>
        static string Run(string data, string script)
        {
            return Phone.Run(data, script, "--activity", "TabGroupActivity");
        }

        static JsonNode User(string where)
        {
            // The where clause is a JSON query that EscapeDataString encodes for the URL; an empty
            // results array gives null rather than an exception.
            var users = JsonNode.Parse(Phone.Parse(HttpMethod.Get, "users?where=" + Uri.EscapeDataString(where)))["results"].AsArray();
            return users.Count > 0 ? users[0] : null;
        }

        static JsonNode FacebookUser()
        {
            return User("{\"authData.facebook.id\":\"10000000001\"}");
        }

        [Fact]
        public void LogInFromTheDrawer()
        {
            string name = Name();
            // The user is made directly on the backend with password pw1, so the script only tests
            // logging in.
            Phone.Parse(HttpMethod.Post, "users", "{\"username\":\"" + name + "\",\"password\":\"pw1\"}");

            // The first login tap has empty fields, the second a wrong password and the third the
            // right one; after back, settings are opened again so the drawer shows the state after
            // login.
            string output = Run(Returning(), "tap btnSettings; item left_drawer 1; tap btn_login; type txt_user_name " + name
                + "; type txt_password bad; tap btn_login; type txt_password pw1; tap btn_login; screen; back; tap btnSettings; screen");

            Assert.Contains("TOAST: Please enter all details to login.", output);
            Assert.Contains("TOAST: Error: Invalid username/password.", output);
            // Index 1 of the split is the text after the first screen command, which is the screen
            // reached right after the good login.
            Assert.StartsWith("TeamSettingActivity", output.Split("SCREEN ")[1]);
            // The drawer's row 1 now reads Logout, which shows the login held after leaving and
            // reopening settings.
            Assert.Contains("ROW left_drawer 1: icon=[ic_menu_login] title=\"Logout\"", Phone.LastScreen(output));
        }

        [Fact]
        public void CreateAnAccountChecksEachFieldThenSignsUp()
        {
            string taken = Name(), name = Name();
            Phone.Parse(HttpMethod.Post, "users", "{\"username\":\"" + taken + "\",\"password\":\"pw\"}");

            // Each tap on btn_register comes after one more field is filled or corrected, so each
            // tap should raise the next validation toast; tapping txt_dob opens the date dialog
            // that the date command sets.
            string output = Run(Phone.NewData(), "tap btn_register; type password pw2; tap btn_register; type txt_email bad; tap btn_register;"
                + " type txt_firstname A; tap btn_register; type txt_firstname Ann; tap btn_register; type txt_lastname B; tap btn_register;"
                + " type txt_lastname Bee; tap btn_register; tap txt_dob; screen; date 1990-05-17; screen; type txt_username " + taken + "; tap btn_register;"
                + " type txt_email " + name + "@test.example; tap btn_register; type txt_username " + name + "; tap btn_register; screen");

            string[] toasts =
            {
                "Please enter password to register.", "Please enter email to register.", "Please enter first name to register.",
                "Invalid First name.", "Please enter  last name to register.", "Invalid Last name.", "Please enter  date of birth to register.",
                "Invalid email address.\\nThe username " + taken + " already exists.", "The username " + taken + " already exists."
            };
            // at moves forward, so each toast must come after the one before it; a missing toast
            // makes IndexOf return -1 and the message prints the toast and the whole output.
            int at = 0;
            foreach (string toast in toasts)
            {
                at = output.IndexOf("TOAST: " + toast, at);
                Assert.True(at >= 0, toast + "\n" + output);
            }
            Assert.Contains("DIALOG DatePickerDialog", output);
            // The expected text uses the test machine's culture for the short date.
            Assert.Contains("VIEW txt_dob EditText \"" + new DateTime(1990, 5, 17).ToShortDateString() + "\"", output);
            Assert.StartsWith("SCREEN TeamSettingActivity", Phone.LastScreen(output));
            JsonNode user = User("{\"username\":\"" + name + "\"}");
            Assert.Equal("Ann", (string)user["firstName"]);
            Assert.Equal("Bee", (string)user["lastName"]);
            // Parse keeps a date as an object with __type Date and an iso string; StartsWith
            // ignores the time part.
            Assert.Equal("Date", (string)user["dateOfBirth"]["__type"]);
            Assert.StartsWith("1990-05-17", (string)user["dateOfBirth"]["iso"]);
        }

        [Fact]
        public void LogInWithFacebookSavesTheProfile()
        {
            JsonNode before = FacebookUser();
            if (before != null)
            {
                // Only the profile fields are removed with Parse's Delete op, so the login reuses
                // the existing account and the checks below prove the app wrote them again.
                Phone.Parse(HttpMethod.Put, "users/" + before["objectId"], "{\"email\":{\"__op\":\"Delete\"},\"firstName\":{\"__op\":\"Delete\"},"
                    + "\"lastName\":{\"__op\":\"Delete\"},\"ageFrom\":{\"__op\":\"Delete\"},\"ageTo\":{\"__op\":\"Delete\"}}");
            }

            string output = Run(Returning(), "tap btnSettings; item left_drawer 1; tap btn_fbLogin; screen");

            Assert.StartsWith("SCREEN TeamSettingActivity", Phone.LastScreen(output));
            JsonNode user = FacebookUser();
            Assert.Equal("tess.fan@test.example", (string)user["email"]);
            Assert.Equal("Tess", (string)user["firstName"]);
            Assert.Equal("Fan", (string)user["lastName"]);
            Assert.Equal("21", (string)user["ageFrom"]);
            Assert.Equal("30", (string)user["ageTo"]);
        }

        [Fact]
        public void SignUpWithFacebookFromRegister()
        {
            JsonNode before = FacebookUser();
            if (before != null)
            {
                // Here the whole user is deleted, so the Facebook login must create a new one.
                Phone.Parse(HttpMethod.Delete, "users/" + before["objectId"]);
            }

            string output = Run(Phone.NewData(), "tap login_button; screen");

            Assert.StartsWith("SCREEN TeamSettingActivity", Phone.LastScreen(output));
            // ?. turns a missing user into a null value for Equal to report instead of throwing.
            Assert.Equal("tess.fan@test.example", (string)FacebookUser()?["email"]);

            // The tabs and the login screen opened again before: only the open ones hear the sign-up.
            output = Run(Phone.NewData(), "back; tap btn_next; tap btn_next; tap btnSettings; item left_drawer 1; back;"
                + " tap btnSettings; item left_drawer 1; tap btn_create_account; tap login_button");
            // Exactly one match of each line means one handler in each screen ran for the sign-up.
            Assert.Single(Regex.Matches(output, "Register Signup finished"));
            Assert.Single(Regex.Matches(output, "Signup finished handle in Login"));
        }

        [Fact]
        public void LogOutNeedsAConnectionThenLeavesParseAndFacebook()
        {
            // The script logs in with Facebook, goes offline to tap the logout row, then goes
            // online and taps it again.
            string output = Run(Returning(), "tap btnSettings; item left_drawer 1; tap btn_fbLogin; back;"
                + " tap btnSettings; offline; item left_drawer 1; screen; online; item left_drawer 1; tap btnSettings; screen");

            Assert.Contains("TOAST: Team Feed: Please check that you have an internet connection and try again.", output);
            // The output before the first END holds the screen taken while offline, where the row
            // still reads Logout.
            Assert.Contains("title=\"Logout\"", output.Substring(0, output.IndexOf("END")));
            Assert.Contains("ROW left_drawer 1: icon=[ic_menu_login] title=\"Login\"", Phone.LastScreen(output));
        }
    }

    /// <summary>
    /// Tests in one collection share one ServersFixture and run one after another, so they don't
    /// change the backend's users at the same time.
    /// </summary>
    [CollectionDefinition("accounts")]
    public class AccountCollection : ICollectionFixture<ServersFixture>
    {
    }
}
