/*
 * Tests JavaManager against the TestWorld server. A runtime is installed from the served archive,
 * validated with both settings of the validate task's flag, and removed. An archive whose checksum
 * does not match installs nothing. Each manager is built over a runtime folder and fetched update
 * metadata, and Refresh is called before any task is requested by name. The last test passes null
 * metadata and checks that an exception thrown by a Refreshing subscriber reaches Refreshed and
 * leaves the manager not refreshing.
 */
using JavaLauncher.DTO;
using JavaLauncher.Exception;
using JavaLauncher.Task;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using Xunit;

namespace JavaLauncher.Tests
{
    public class JavaManagerTests
    {
        [Fact]
        public void InstallCheckAndRemoveARuntime()
        {
            using (TestWorld world = new TestWorld().Serve())
            {
                JavaManager manager = new JavaManager(new DirectoryInfo(world.JreDir), world.Fetch());
                manager.Refresh();
                JavaInstallTask install = manager.GetInstallTask("win64");
                string succeeded = null;
                // Succeeded reports the name of the runtime it installed.
                install.Succeeded += (sender, e) => succeeded = e.Name;

                JavaInstallTaskResult result = install.Execute();

                Assert.True(result.Success);
                Assert.Equal("win64", succeeded);
                string dir = Path.Combine(world.JreDir, "win64");
                Assert.Equal("runtime classes", File.ReadAllText(Path.Combine(dir, "lib", "rt.txt")));
                Assert.True(File.Exists(Path.Combine(dir, "meta.json")));
                // Besides the archive entries, the install writes meta.json and the digest file
                // into the runtime folder.
                Assert.True(File.Exists(Path.Combine(dir, JavaIntegrityCheckTask.DigestFile)));
                Assert.True(manager.GetByName("win64").IsInstalled());
                Assert.Equal("17.0.1", manager.GetByName("win64").Local.version);
                // update.json lists win86 too, but only win64 was installed.
                Assert.False(manager.GetByName("win86").IsInstalled());

                // Same size, other content: only the full check sees it.
                File.WriteAllText(Path.Combine(dir, "release"), "JAVA_VERSION=18");
                // "JAVA_VERSION=18" is as long as "JAVA_VERSION=17". With true the task passes,
                // and with false it lists release, so false selects the full check.
                Assert.True(manager.GetValidateTask("win64", true).Execute().Intact);
                Assert.Equal(new[] { "release" }, manager.GetValidateTask("win64", false).Execute().FailedFiles);
                // "changed" is 7 bytes against 15 for "runtime classes", so even the flag-true
                // check catches it. Paths are reported relative to the runtime folder with forward
                // slashes.
                File.WriteAllText(Path.Combine(dir, "lib", "rt.txt"), "changed");
                Assert.Equal(new[] { "lib/rt.txt" }, manager.GetValidateTask("win64", true).Execute().FailedFiles);

                manager.GetRemoveTask("win64").Execute();
                Assert.False(Directory.Exists(dir));
                Assert.False(manager.GetByName("win64").IsInstalled());
                // Removing a runtime that is no longer installed throws CannotUninstallJre.
                AppException missing = Assert.Throws<AppException>(() => manager.GetRemoveTask("win64").Execute());
                Assert.Equal("CannotUninstallJre", missing.LocaleKey);

                // Saved over a longer meta.json, the new one replaces it as a whole.
                FileInfo meta = new FileInfo(Path.Combine(world.Dir, "meta.json"));
                new LocalJavaMeta { name = "win64", version = "16.0.2-older" }.Save(meta);
                // The second save is shorter. Bytes left over from the first would break the JSON
                // parse below or keep the old value.
                new LocalJavaMeta { name = "win64", version = "17" }.Save(meta);
                Assert.Equal("17", (string)JObject.Parse(File.ReadAllText(meta.FullName))["version"]);
            }
        }

        [Fact]
        public void ArchiveWithAnotherChecksumInstallsNothing()
        {
            using (TestWorld world = new TestWorld())
            {
                // The published checksum is that of a one-byte array, so it cannot match the
                // served jre.zip.
                world.Publish(App.VERSION.ToString(), TestWorld.Sha256(new byte[] { 1 }));
                world.Serve();
                JavaManager manager = new JavaManager(new DirectoryInfo(world.JreDir), world.Fetch());
                manager.Refresh();

                AppException e = Assert.Throws<AppException>(() => manager.GetInstallTask("win64").Execute());

                Assert.Equal("CannotDownloadJre", e.LocaleKey);
                Assert.Equal("win64", e.AppendMessage);
                // The failed check leaves no win64 folder.
                Assert.False(Directory.Exists(Path.Combine(world.JreDir, "win64")));
            }
        }

        [Fact]
        public void AFailingRefreshingSubscriberEndsTheRefresh()
        {
            JavaManager manager = new JavaManager(new DirectoryInfo(Path.GetTempPath()), null);
            // The subscriber throws before Refresh does any work of its own.
            manager.Refreshing += (sender, e) => { throw new InvalidOperationException("subscriber"); };
            System.Exception error = null;
            manager.Refreshed += (sender, e) => error = e.Error;

            manager.Refresh();

            Assert.Equal("subscriber", error.Message);
            // The refresh must be marked finished even though it ended with an error.
            Assert.False(manager.IsRefreshing());
        }
    }
}
