/*
 * Locates the repository root from the test binaries and runs the stubs/services script with start
 * when each fixture instance is built. If the script does not exit with 0 within ten minutes, the
 * constructor throws and the collection's tests fail.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    // Starts the local servers once (stubs/services start) for the tests of the "servers" collection.
    public class ServersFixture
    {
        public static readonly string RepoRoot = FindRepoRoot();

        public ServersFixture()
        {
            var start = new ProcessStartInfo("bash", "\"" + Path.Combine(RepoRoot, "stubs", "services") + "\" start");
            using (var process = Process.Start(start))
            {
                // 600000 ms is ten minutes; a timeout or a non-zero exit throws, with a pointer to
                // the .data folder under the root.
                if (!process.WaitForExit(600000) || process.ExitCode != 0)
                {
                    throw new InvalidOperationException("stubs/services start failed; see " + Path.Combine(RepoRoot, ".data"));
                }
            }
        }

        static string FindRepoRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the binaries folder until it reaches a directory that holds
            // stubs/services.
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "services")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }
    }

    [CollectionDefinition("servers")]
    public class ServersCollection : ICollectionFixture<ServersFixture>
    {
    }
}
