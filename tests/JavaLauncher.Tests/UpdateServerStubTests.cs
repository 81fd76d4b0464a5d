using JavaLauncher.DTO;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace JavaLauncher.Tests
{
    public class UpdateServerStubTests
    {
        [Fact]
        public void StandInServesAManifestThatFetchAccepts()
        {
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", ".."));
            string dir = Path.Combine(Path.GetTempPath(), "jltest-" + Guid.NewGuid().ToString("N"));
            ProcessStartInfo info = new ProcessStartInfo("bash", Path.Combine(root, "stubs", "update-server", "serve.sh") + " " + dir);
            info.UseShellExecute = false;
            info.EnvironmentVariables["PORT"] = "18182";
            using (Process server = Process.Start(info))
            {
                try
                {
                    UpdateMeta meta = null;
                    for (int i = 0; meta == null && i < 120; i++)
                    {
                        Thread.Sleep(500);
                        try
                        {
                            meta = UpdateMeta.Fetch(new Uri("http://127.0.0.1:18182/update.json"), Path.Combine(dir, "fetched.json"));
                        }
                        catch (System.Exception)
                        {
                            Assert.False(server.HasExited);
                        }
                    }
                    Assert.NotNull(meta);
                    Assert.Equal(App.VERSION.ToString(), meta.bootstrap_win.version.ToString());
                    Assert.Equal(Sha256Hash.ComputeSha256Hash(new FileInfo(Path.Combine(dir, "mlauncher.jar"))), meta.launcher.checksum);
                }
                finally
                {
                    server.Kill();
                    Directory.Delete(dir, true);
                }
            }
        }
    }
}
