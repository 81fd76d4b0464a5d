/*
 * Test fixtures. TestWorld builds a temp folder, a table of served files and an update.json that
 * points back at that server. RecordingUI captures what App shows. The constructor fills Files,
 * and Publish rewrites update.json. Serve starts a background thread that answers each request
 * path from Files. Run sets AppStarter.Options by reflection and then runs App.Start. Tests may
 * change Files or SlowFile while the server runs, and Dispose stops the listener and deletes the
 * folder.
 */
using ICSharpCode.SharpZipLib.Zip;
using JavaLauncher.DTO;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Xunit;

// AppStarter.Options is one static value, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JavaLauncher.Tests
{
    /// <summary>
    /// A temp folder and the update server of the tests' App.config, an HttpListener on
    /// 127.0.0.1 that serves update.json, a runtime archive (jre.zip) and a launcher file. The
    /// runtime's executable is a script that runs the launcher file as a shell script.
    /// </summary>
    internal sealed class TestWorld : IDisposable
    {
        /// <summary>
        /// Read from App.config. Serve listens on its authority, and every URL in update.json is
        /// resolved against it.
        /// </summary>
        public static readonly Uri UpdateUrl = new Uri(ConfigurationManager.AppSettings["UpdateUrl"]);

        /// <summary>
        /// A new GUID per world, so separate worlds do not share files.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "jltest-" + Guid.NewGuid().ToString("N"));
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly byte[] Launcher;
        /// <summary>
        /// A path the server delays by 3 seconds before answering; null delays nothing.
        /// </summary>
        public string SlowFile;
        private HttpListener listener;

        /// <summary>
        /// The default script prints only a DISPOSE event and exits with 0.
        /// </summary>
        public TestWorld(string launcherScript = "printf '%s\\n' '{\"type\":\"DISPOSE\"}'")
        {
            Directory.CreateDirectory(Dir);
            string runner = Path.Combine(Dir, "java.sh");
            // The script ignores its first argument (-jar) and runs the second one, the launcher
            // file, with /bin/sh.
            File.WriteAllText(runner, "#!/bin/sh\n# -jar FILE\nexec /bin/sh \"$2\"\n");
            // Waits for chmod to finish so the script is executable before any run can start it.
            Process.Start("chmod", "+x " + runner).WaitForExit();
            Launcher = Encoding.UTF8.GetBytes(launcherScript + "\n");
            Files["mlauncher.jar"] = Launcher;
            Files["jre.zip"] = Zip(new Dictionary<string, string> { { "release", "JAVA_VERSION=17" }, { "lib/rt.txt", "runtime classes" } });
            Publish(App.VERSION.ToString(), Sha256(Files["jre.zip"]));
        }

        public string JreDir
        {
            get { return Path.Combine(Dir, "jre"); }
        }

        /// <summary>
        /// Writes update.json with the bootstrap version and the runtime archive's checksum.
        /// </summary>
        public void Publish(string bootstrapVersion, string jreChecksum)
        {
            Func<string, JArray> url = name => new JArray(new Uri(UpdateUrl, name).AbsoluteUri);
            // Both runtimes, win64 and win86, share one archive URL and checksum, and their
            // executable is java.sh in Dir.
            Func<string, JObject> java = name => new JObject {
                { "metaVersion", 1 }, { "name", name }, { "version", "17.0.1" }, { "displayVersion", "17" },
                { "vendor", "test" }, { "platform", "linux" }, { "executable", Path.Combine(Dir, "java.sh") },
                { "url", url("jre.zip") }, { "checksum", jreChecksum } };
            JObject update = new JObject {
                { "bootstrap_win", new JObject { { "version", bootstrapVersion }, { "checksum", Sha256(Launcher) }, { "url", url("boot.exe") } } },
                { "launcher", new JObject { { "version", "2.0.0" }, { "checksum", Sha256(Launcher) }, { "url", url("mlauncher.jar") } } },
                { "java", new JArray(java("win64"), java("win86")) } };
            Files["update.json"] = Encoding.UTF8.GetBytes(update.ToString());
        }

        public TestWorld Serve()
        {
            listener = new HttpListener();
            // Listens on the scheme, host and port of UpdateUrl with a trailing slash, which
            // covers every path under it.
            listener.Prefixes.Add(UpdateUrl.GetLeftPart(UriPartial.Authority) + "/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try
                    {
                        // GetContext throws once Dispose closes the listener, and that ends the
                        // thread.
                        context = listener.GetContext();
                    }
                    catch (System.Exception)
                    {
                        return;
                    }
                    byte[] body;
                    // The request path without its leading slash is the key into Files; for
                    // example, /jre.zip becomes jre.zip.
                    string name = context.Request.Url.AbsolutePath.TrimStart('/');
                    try
                    {
                        if (name == SlowFile)
                        {
                            Thread.Sleep(3000);
                        }
                        if (Files.TryGetValue(name, out body))
                        {
                            context.Response.ContentLength64 = body.Length;
                            context.Response.OutputStream.Write(body, 0, body.Length);
                        }
                        else
                        {
                            // Names missing from Files, including ones that tests removed, get an
                            // empty 404 response.
                            context.Response.StatusCode = 404;
                        }
                        context.Response.Close();
                    }
                    catch (System.Exception)
                    {
                        // The client has gone, as a cancelled download does.
                    }
                }
            }) { IsBackground = true }.Start();
            return this;
        }

        public UpdateMeta Fetch()
        {
            return UpdateMeta.Fetch(UpdateUrl, Path.Combine(Dir, "update.json"));
        }

        /// <summary>
        /// Runs App.Start as MainWindow does, with these options set as AppStarter.Main sets them.
        /// </summary>
        public App Run(RecordingUI ui, params string[] args)
        {
            AppOptions options = new AppOptions();
            // --jreDir and --mlauncher point into this world, and the caller's arguments follow
            // them.
            CommandLine.Parser.Default.ParseArguments(new[] { "--jreDir", JreDir, "--mlauncher", Path.Combine(Dir, "mlauncher.jar") }.Concat(args).ToArray(), options);
            // Sets the static AppStarter.Options by reflection. This shared value is why the
            // assembly disables parallel test runs.
            typeof(AppStarter).GetProperty("Options").SetValue(null, options, null);
            App app = new App(ui);
            // Set before Start so that Record can read App.State while the run is showing
            // messages.
            ui.App = app;
            app.Start();
            return app;
        }

        public static string Sha256(byte[] data)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                // Lowercase hex without dashes, 64 characters long.
                return BitConverter.ToString(sha256.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
            }
        }

        private static byte[] Zip(Dictionary<string, string> entries)
        {
            MemoryStream memory = new MemoryStream();
            // Disposing the ZipOutputStream writes the end of the archive, so ToArray has to come
            // after the using block.
            using (ZipOutputStream zip = new ZipOutputStream(memory))
            {
                foreach (KeyValuePair<string, string> entry in entries)
                {
                    zip.PutNextEntry(new ZipEntry(entry.Key));
                    byte[] data = Encoding.UTF8.GetBytes(entry.Value);
                    zip.Write(data, 0, data.Length);
                }
            }
            return memory.ToArray();
        }

        public void Dispose()
        {
            // listener stays null when Serve was never called.
            if (listener != null)
            {
                listener.Close();
            }
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// Records each message with the state that the App showed at that moment.
    /// </summary>
    internal class RecordingUI : IAppUserInterface
    {
        public readonly List<string> Shown = new List<string>();
        public App App;

        /// <summary>
        /// Every question gets false and every save dialog gets null.
        /// </summary>
        public bool AskQuestion(string question, string appendMessage)
        {
            return false;
        }

        public string AskToSaveFile(string filenameNoExtension, string extension, string filter, string directory)
        {
            return null;
        }

        public void OpenUrl(string url)
        {
        }

        public void ShowError(string message, string appendMessage)
        {
            Record("error", message, appendMessage);
        }

        public void ShowMessage(string message, string appendMessage)
        {
            Record("message", message, appendMessage);
        }

        public void ShowWarning(string message, string appendMessage)
        {
            Record("warning", message, appendMessage);
        }

        private void Record(string kind, string message, string appendMessage)
        {
            // Gives "kind: message (append) during stateMessage: stateAppend", the format of the
            // expected warning line in AppTests.
            Shown.Add(kind + ": " + message + " (" + appendMessage + ") during " + App.State.Message + ": " + App.State.AppendMessage);
        }
    }
}
