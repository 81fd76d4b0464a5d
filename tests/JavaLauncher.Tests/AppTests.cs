/*
 * End-to-end tests that drive App through TestWorld. Each test builds a temp folder and a local
 * update server, runs App.Start with parsed options, and checks the final State (Message,
 * AppendMessage, Error) and the files left on disk. Runs inside one test share the same TestWorld,
 * so later runs find what earlier runs installed. A file removed from world.Files makes the server
 * answer 404 for it. One test runs App on a second thread and stops it mid-download, and another
 * drives FileDownloader directly.
 */
using JavaLauncher.Exception;
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace JavaLauncher.Tests
{
    public class AppTests
    {
        // Writes its events, then goes on running: the run must not wait for its exit code.
        private const string Launcher = @"cat <<'END'
{""type"":""VERSION"",""bootstrapVersion"":""1.0.0"",""launcherVersion"":""2.0.1""}
not an event
{""type"":""TASK"",""taskName"":""assets"",""localizedTaskName"":""Loading assets"",""progress"":0.5}
{""type"":""ALERT"",""alertType"":""WARNING"",""message"":""Low memory"",""appendMessage"":""512 MB""}
{""type"":""DISPOSE""}
END
sleep 1
exit 3";

        [Fact]
        public void WholeRunEndsInSuccess()
        {
            // The Launcher script has one non-JSON line among its events, and the run is still
            // expected to end in Success. Only the ALERT event reaches the UI, recorded together
            // with the task state that the TASK event set before it.
            using (TestWorld world = new TestWorld(Launcher).Serve())
            {
                RecordingUI ui = new RecordingUI();
                App app = world.Run(ui);

                Assert.Equal("Success", app.State.Message);
                Assert.Null(app.State.Error);
                Assert.True(File.Exists(Path.Combine(world.JreDir, "win64", "meta.json")));
                // Dir starts with only java.sh, so mlauncher.jar must have been downloaded, and
                // its bytes must equal the served launcher file.
                Assert.Equal(world.Launcher, File.ReadAllBytes(Path.Combine(world.Dir, "mlauncher.jar")));
                Assert.Equal(new[] { "warning: Low memory (512 MB) during BootstrapTask: Loading assets" }, ui.Shown);
                // The version comes from the VERSION event (2.0.1), not from the launcher entry of
                // update.json (2.0.0).
                Assert.Equal("2.0.1", app.MLauncherVersion);

                // A second run finds everything in place and downloads nothing.
                world.Files.Remove("jre.zip");
                world.Files.Remove("mlauncher.jar");
                // A download attempt would hit a 404 here, so Success shows that neither file was
                // needed again.
                Assert.Equal("Success", world.Run(new RecordingUI()).State.Message);
            }
        }

        [Fact]
        public void DamagedOrOutdatedRuntimeIsInstalledAgain()
        {
            using (TestWorld world = new TestWorld().Serve())
            {
                Assert.Equal("Success", world.Run(new RecordingUI()).State.Message);
                string release = Path.Combine(world.JreDir, "win64", "release");
                string meta = Path.Combine(world.JreDir, "win64", "meta.json");
                // The version recorded in meta.json is lowered to 16, so the next run must
                // reinstall and restore 17.0.1 from update.json.
                File.WriteAllText(meta, File.ReadAllText(meta).Replace("17.0.1", "16"));
                Assert.Equal("Success", world.Run(new RecordingUI()).State.Message);
                Assert.Contains("17.0.1", File.ReadAllText(meta));
                // Overwriting release with other content must make the next run detect the damage
                // and unpack the archive again.
                File.WriteAllText(release, "damaged");
                Assert.Equal("Success", world.Run(new RecordingUI()).State.Message);
                Assert.Equal("JAVA_VERSION=17", File.ReadAllText(release));

                // Without update information the installed runtime serves, unless it is damaged.
                world.Files.Remove("update.json");
                Assert.Equal("Success", world.Run(new RecordingUI()).State.Message);
                File.WriteAllText(release, "damaged");
                // With no update information and a damaged runtime, the run fails and names win64
                // in the append message.
                AssertEnds("NoAvailableJre", "win64", world.Run(new RecordingUI()));
            }
        }

        [Fact]
        public void StopCancelsTheRunningDownload()
        {
            using (TestWorld world = new TestWorld().Serve())
            {
                // The server waits 3 seconds before answering jre.zip, which leaves time to call
                // Stop while the state is DownloadingJava.
                world.SlowFile = "jre.zip";
                RecordingUI ui = new RecordingUI();
                Thread thread = new Thread(() => world.Run(ui));
                thread.Start();
                // Polls until the run on the other thread reaches DownloadingJava. TestWorld.Run
                // sets ui.App before calling Start, so the null checks only cover the first
                // moments.
                while (ui.App == null || ui.App.State == null || ui.App.State.Message != "DownloadingJava")
                {
                    Thread.Sleep(20);
                }
                App app = ui.App;
                app.Stop();
                thread.Join();

                Assert.Equal("Cancelled", app.State.Message);
                Assert.IsType<AppInterruptedException>(app.State.Error);
                // A cancelled download must leave no win64 folder behind.
                Assert.False(Directory.Exists(Path.Combine(world.JreDir, "win64")));
            }
        }

        [Fact]
        public void ErrorRunsEndInTheirStates()
        {
            using (TestWorld world = new TestWorld("exit 1").Serve())
            {
                string launcher = Path.Combine(world.Dir, "mlauncher.jar");
                // An unknown --jre name fails with NoJreNamed, and the name is the append message.
                AssertEnds("NoJreNamed", "nosuch", world.Run(new RecordingUI(), "--jre", "nosuch"));
                // With --skipMLauncherUpdate and no launcher on disk yet, the run fails with
                // CannotFindLauncher and the expected path.
                AssertEnds("CannotFindLauncher", launcher, world.Run(new RecordingUI(), "--skipMLauncherUpdate"));
                // This run downloads the launcher, whose script is "exit 1", so the state becomes
                // LauncherFailed with the exit code as text.
                AssertEnds("LauncherFailed", "1", world.Run(new RecordingUI()));

                // With the local copy deleted and a 404 from the server, the download fails with a
                // DownloadException whose message is the component name.
                File.Delete(launcher);
                world.Files.Remove("mlauncher.jar");
                App app = world.Run(new RecordingUI());
                Assert.Equal("DownloadError", app.State.Message);
                Assert.Equal("mlauncher", Assert.IsType<DownloadException>(app.State.Error).Message);
            }
            // Serve is not called, so nothing listens and no runtime can be fetched:
            // NoAvailableJre with a null append message.
            using (TestWorld world = new TestWorld())
            {
                AssertEnds("NoAvailableJre", null, world.Run(new RecordingUI()));
            }
        }

        [Fact]
        public void SelfUpdateOfTheExe()
        {
            using (TestWorld world = new TestWorld())
            {
                Version version = typeof(App).Assembly.GetName().Version;
                string jreChecksum = TestWorld.Sha256(world.Files["jre.zip"]);
                // Publishes a bootstrap one minor version newer than the running assembly. For
                // example, 1.4 becomes "1.5.0".
                world.Publish(version.Major + "." + (version.Minor + 1) + ".0", jreChecksum);
                world.Serve();

                // --skipUpdate lets a newer minor version pass, so the run ends in Success.
                Assert.Equal("Success", world.Run(new RecordingUI(), "--skipUpdate").State.Message);
                // As the copy that updates the exe, a source that is not this exe is refused.
                string other = Path.Combine(world.Dir, "java.sh");
                AssertEnds("SourceExeMismatch", other, world.Run(new RecordingUI(), "--sourceExe", other));

                // A new major is never skipped: the exe starts a copy of itself from a temp folder.
                world.Publish((version.Major + 1) + ".0.0", jreChecksum);
                App app = world.Run(new RecordingUI(), "--skipUpdate");
                Assert.Equal("RestartRequired", app.State.Message);
                Assert.Null(app.State.Error);
                // The temp copy's folder name ends in the SHA-256 of the running exe. The test
                // deletes the folder afterwards.
                string dir = Path.GetTempPath() + "mlbootstrap" + Util.GetCurrentExeSha256();
                Assert.True(File.Exists(Path.Combine(dir, Path.GetFileName(Util.GetCurrentExe()))));
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void DownloaderWithoutAHashDownloadsOnce()
        {
            // A null hash is given, so the downloader has no checksum to compare against the
            // served file.
            using (TestWorld world = new TestWorld().Serve())
            using (FileDownloader downloader = new FileDownloader(new Uri(TestWorld.UpdateUrl, "mlauncher.jar").AbsoluteUri, null, new FileInfo(Path.Combine(world.Dir, "copy.jar"))))
            {
                int completed = 0;
                downloader.Completed += (sender, e) => completed++;
                downloader.Start();
                while (downloader.Result == null)
                {
                    Thread.Sleep(20);
                }

                Assert.True(downloader.Join().Completed);
                // The pause gives time for a second Completed event to arrive, which would make
                // the count 2.
                Thread.Sleep(1000);
                Assert.Equal(1, completed);
            }
        }

        /// <summary>
        /// For runs that end in an error. IsType requires exactly AppException, not a subclass, and
        /// its LocaleKey must equal the state's message.
        /// </summary>
        private static void AssertEnds(string message, string appendMessage, App app)
        {
            Assert.Equal(message, app.State.Message);
            Assert.Equal(appendMessage, app.State.AppendMessage);
            Assert.Equal(message, Assert.IsType<AppException>(app.State.Error).LocaleKey);
        }
    }
}
