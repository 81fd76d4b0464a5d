using JavaLauncher.Exception;
using System;
using System.IO;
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
            using (TestWorld world = new TestWorld(Launcher).Serve())
            {
                RecordingUI ui = new RecordingUI();
                App app = world.Run(ui);

                Assert.Equal("Success", app.State.Message);
                Assert.Null(app.State.Error);
                Assert.True(File.Exists(Path.Combine(world.JreDir, "win64", "meta.json")));
                Assert.Equal(world.Launcher, File.ReadAllBytes(Path.Combine(world.Dir, "mlauncher.jar")));
                Assert.Equal(new[] { "warning: Low memory (512 MB) during BootstrapTask: Loading assets" }, ui.Shown);
                Assert.Equal("2.0.1", app.MLauncherVersion);

                // A second run finds everything in place and downloads nothing.
                world.Files.Remove("jre.zip");
                world.Files.Remove("mlauncher.jar");
                Assert.Equal("Success", world.Run(new RecordingUI()).State.Message);
            }
        }

        [Fact]
        public void ErrorRunsEndInTheirStates()
        {
            using (TestWorld world = new TestWorld("exit 1").Serve())
            {
                AssertEnds("NoJreNamed", "nosuch", world.Run(new RecordingUI(), "--jre", "nosuch"));
                AssertEnds("LauncherFailed", "1", world.Run(new RecordingUI()));
            }
            using (TestWorld world = new TestWorld())
            {
                AssertEnds("NoAvailableJre", null, world.Run(new RecordingUI()));
            }
        }

        [Fact]
        public void SkipUpdateSkipsAMinorUpdate()
        {
            using (TestWorld world = new TestWorld())
            {
                Version version = typeof(App).Assembly.GetName().Version;
                world.Publish(version.Major + "." + (version.Minor + 1) + ".0", TestWorld.Sha256(world.Files["jre.zip"]));
                world.Serve();

                Assert.Equal("Success", world.Run(new RecordingUI(), "--skipUpdate").State.Message);
                // As the copy that updates the exe, a source that is not this exe is refused.
                string other = Path.Combine(world.Dir, "java.sh");
                AssertEnds("SourceExeMismatch", other, world.Run(new RecordingUI(), "--sourceExe", other));
            }
        }

        private static void AssertEnds(string message, string appendMessage, App app)
        {
            Assert.Equal(message, app.State.Message);
            Assert.Equal(appendMessage, app.State.AppendMessage);
            Assert.Equal(message, Assert.IsType<AppException>(app.State.Error).LocaleKey);
        }
    }
}
