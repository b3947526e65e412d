/*
 * Runs the stub device under dotnet as a child process and returns everything it printed. It also
 * reads back what the app stored in a data folder. Each data folder is a new temp directory that
 * carries the app's state between runs, so tests chain several runs on one folder to check
 * persistence. Parse sends REST calls to the local parse-server started by ServersFixture.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    // Runs the phone (stubs/Device) as a user would: a child process with its own data folder, fed a
    // command script; returns what it printed.
    public static class Phone
    {
        /// <summary>
        /// The configuration name is taken from the parent of the test binaries' folder, e.g. Debug
        /// in bin/Debug/&lt;tfm&gt;, so the device is loaded from the same configuration as the
        /// tests.
        /// </summary>
        static readonly string DeviceDll = Path.Combine(ServersFixture.RepoRoot, "stubs", "Device", "bin",
            new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net10.0", "Device.dll");

        public static string NewData()
        {
            // A GUID in N format gives each folder a unique name, so runs from different tests do
            // not share app state.
            string dir = Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Run(string data, string script, params string[] options)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = data
            };
            start.ArgumentList.Add(DeviceDll);
            start.ArgumentList.Add("--data");
            start.ArgumentList.Add(data);
            foreach (string option in options)
            {
                start.ArgumentList.Add(option);
            }
            using (var process = Process.Start(start))
            {
                // Both streams start reading before the script is written, so the device cannot
                // stall on a full output pipe while the test is still writing to it or waiting for
                // it.
                var output = process.StandardOutput.ReadToEndAsync();
                var errors = process.StandardError.ReadToEndAsync();
                // Each "; " becomes a newline, so each command is one input line; a trailing quit
                // ends the session, and closing stdin marks the end of input. For example,
                // "screen; back" is sent as screen, back, quit.
                process.StandardInput.Write(script.Replace("; ", "\n") + "\nquit\n");
                process.StandardInput.Close();
                // After 240 seconds the whole process tree is killed; the output read so far is
                // still returned, so the assertions fail on it instead of the test hanging.
                if (!process.WaitForExit(240000))
                {
                    process.Kill(true);
                }
                // Stderr is appended after stdout, so DoesNotContain checks also see error text.
                return output.Result + errors.Result;
            }
        }

        // The lines of the last `screen` print.
        public static string LastScreen(string output)
        {
            // Returns the text from the last "SCREEN " up to, but not including, the next END;
            // output with no screen gives an empty string.
            int at = output.LastIndexOf("SCREEN ");
            return at < 0 ? "" : output.Substring(at, output.IndexOf("END", at) - at);
        }

        // The default SharedPreferences of the app in a data folder.
        public static string Prefs(string data)
        {
            // Concatenates every file under shared_prefs, so a key stored in any prefs file is
            // found.
            return string.Concat(Directory.GetFiles(Path.Combine(data, "shared_prefs")).Select(File.ReadAllText));
        }

        public static long PrefLong(string data, string name)
        {
            string prefs = Prefs(data);
            // The match starts at name=", which is 6 characters; the name and the 9 characters of
            // " value=" follow. Adding name.Length + 15 therefore lands on the first character of
            // the value, which ends at the next quote. For name "x" found at 0, the value starts
            // at 16.
            int at = prefs.IndexOf("name=\"" + name + "\" value=\"");
            Assert.True(at >= 0, name + " not stored");
            at += name.Length + 15;
            return long.Parse(prefs.Substring(at, prefs.IndexOf('"', at) - at));
        }

        /// <summary>
        /// One client shared by every Parse call.
        /// </summary>
        static readonly HttpClient Http = new HttpClient();

        // A REST call to parse-server with the master key (tests only).
        public static string Parse(HttpMethod method, string path, string json = null)
        {
            // Sends requests to the local parse-server with application id and master key headers;
            // any non-success status fails the test with the response body as the message.
            var request = new HttpRequestMessage(method, "http://127.0.0.1:1337/parse/" + path);
            request.Headers.Add("X-Parse-Application-Id", "lorvetec-app");
            request.Headers.Add("X-Parse-Master-Key", "lorvetec-master-key");
            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }
            var response = Http.Send(request);
            // .Result blocks on the body, so the whole call is synchronous.
            string body = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, body);
            return body;
        }
    }
}
