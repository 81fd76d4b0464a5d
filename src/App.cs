using JavaLauncher.DTO;
using JavaLauncher.Exception;
using JavaLauncher.Semver;
using JavaLauncher.Task;
using log4net;
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace JavaLauncher
{
	/// <summary>
	/// The whole run that MainWindow shows: update information, self-update, Java runtime,
	/// launcher file, then the launcher itself. Every outcome ends in State, never in a throw.
	/// </summary>
	public class App
	{
		private static ILog LOGGER;

		public static readonly SemVersion VERSION;

		private readonly IAppUserInterface ui;

		private volatile AppState state;

		private volatile ICancellable running;

		private volatile bool stopped;

		/// <summary>
		/// The latest state; safe to read from another thread.
		/// </summary>
		public AppState State
		{
			get { return this.state; }
		}

		public string MLauncherVersion
		{
			get;
			private set;
		}

		public string LauncherNameVersion
		{
			get;
			private set;
		}

		static App()
		{
			App.LOGGER = LogManager.GetLogger(typeof(App));
			App.VERSION = SemVersion.Parse(typeof(App).Assembly.GetName().Version.ToString(3), true);
		}

		public App(IAppUserInterface ui)
		{
			if (ui == null)
			{
				throw new ArgumentNullException("ui");
			}
			this.ui = ui;
		}

		/// <summary>
		/// Runs the whole run on the calling thread, with the options that AppStarter parsed.
		/// </summary>
		public void Start()
		{
			try
			{
				this.Run(AppStarter.Options);
			}
			catch (AppInterruptor e)
			{
				this.SetState(e.KeyMessage, null, 0, e);
			}
			catch (AppException e)
			{
				this.SetState(e.LocaleKey, e.AppendMessage, 0, e);
			}
			catch (DownloadException e)
			{
				this.SetState("DownloadError", e.Message, 0, e);
			}
			catch (System.Exception e)
			{
				this.SetState("Error", null, 0, e);
			}
		}

		/// <summary>
		/// Cancels what is running, so that Start ends in "Cancelled".
		/// </summary>
		public void Stop()
		{
			LOGGER.Info("Stopping");
			this.stopped = true;
			ICancellable cancellable = this.running;
			if (cancellable != null)
			{
				cancellable.Cancel();
			}
		}

		private void Run(AppOptions options)
		{
			this.Step("Init");
			this.Step("FetchingUpdateInfo");
			UpdateMeta updateMeta = App.FetchUpdateInfo();
			if (this.Update(options, updateMeta))
			{
				this.SetState("RestartRequired", null, 100);
				return;
			}
			string executable = this.PrepareJava(options, updateMeta);
			FileInfo launcher = this.PrepareLauncher(options, updateMeta);
			this.Step("LaunchingLauncher");
			this.Launch(executable, launcher);
			this.SetState("Success", null, 100);
		}

		/// <summary>
		/// Null when the update server cannot be reached or its answer is invalid: the run goes on
		/// without update information.
		/// </summary>
		private static UpdateMeta FetchUpdateInfo()
		{
			try
			{
				return UpdateMeta.Fetch(new Uri(ConfigurationManager.AppSettings["UpdateUrl"]), Path.Combine(Path.GetTempPath(), "mlbootstrap-update.json"));
			}
			catch (System.Exception e)
			{
				LOGGER.Warn("Going on without update information", e);
				return null;
			}
		}

		/// <summary>
		/// The self-update: true when another instance has been started to go on with it. Run
		/// normally, the exe starts a copy of itself in a temp folder; run as that copy
		/// (--sourceExe), it replaces the source with the new exe and starts it (--oldExe).
		/// </summary>
		private bool Update(AppOptions options, UpdateMeta updateMeta)
		{
			if (updateMeta == null || updateMeta.bootstrap_win.version.CompareTo(App.VERSION) <= 0)
			{
				return false;
			}
			if (options.SkipUpdate && updateMeta.bootstrap_win.version.Major == App.VERSION.Major)
			{
				LOGGER.Info("Minor update skipped: " + updateMeta.bootstrap_win.version);
				return false;
			}
			this.Step("Updating");
			string currentExe = Util.GetCurrentExe();
			if (options.SourceExe == null)
			{
				string dir = AppStarter.GetHashedDir(Util.GetCurrentExeSha256());
				string copy = Path.Combine(dir, Path.GetFileName(currentExe));
				Directory.CreateDirectory(dir);
				File.Copy(currentExe, copy, true);
				// The copy reads the update server's address from its own config file.
				if (File.Exists(currentExe + ".config"))
				{
					File.Copy(currentExe + ".config", copy + ".config", true);
				}
				App.Restart(options, copy, "--sourceExe", currentExe, false);
				return true;
			}
			if (!Sha256Hash.CompareSha256(Sha256Hash.ComputeSha256Hash(new FileInfo(options.SourceExe)), Util.GetCurrentExeSha256()))
			{
				throw new AppException("SourceExeMismatch", options.SourceExe, "the source exe is not the one this copy was made from");
			}
			// Asked here, after the source has exited: Windows refuses to write a running exe.
			if (!Util.IsWritable(options.SourceExe))
			{
				App.Restart(options, currentExe, "--sourceExe", options.SourceExe, true);
				return true;
			}
			FileInfo download = new FileInfo(Path.GetTempFileName());
			this.Download(updateMeta.bootstrap_win, download, "Updating", "bootstrap");
			File.Copy(download.FullName, options.SourceExe, true);
			download.Delete();
			App.Restart(options, options.SourceExe, "--oldExe", Util.GetCurrentExeSha256(), false);
			return true;
		}

		private static void Restart(AppOptions options, string exe, string key, string value, bool asAdmin)
		{
			ProcessStarter starter = new ProcessStarter(exe);
			starter.AddArgument(key, value);
			options.PassArgumentsToStarter(starter);
			starter.AsAdmin = asAdmin;
			ProcessStartInfo info = starter.Build();
			// The path as it is: a quoted FileName does not start under Mono.
			info.FileName = exe;
			LOGGER.Info("Restarting: " + starter.GetString(true));
			Process.Start(info);
		}

		/// <summary>
		/// Returns the runtime's executable; a runtime that is missing, fails the fast check or
		/// differs from the update information's version is installed anew.
		/// </summary>
		private string PrepareJava(AppOptions options, UpdateMeta updateMeta)
		{
			this.Step("ValidatingJava");
			JavaManager manager = new JavaManager(new DirectoryInfo(options.JreDir ?? "jre"), updateMeta);
			manager.Refresh();
			string name = options.Jre;
			if (name == null && updateMeta != null)
			{
				name = (Util.Is64BitProcess() ? updateMeta.java.win64 : updateMeta.java.win86).name;
			}
			else if (name == null)
			{
				JavaMetaSync installed = manager.List.FirstOrDefault(j => j.IsInstalled());
				if (installed == null)
				{
					throw new AppException("NoAvailableJre", "no runtime installed and none to install");
				}
				name = installed.Name;
			}
			JavaMetaSync java = manager.GetByName(name);
			if (java == null)
			{
				throw new AppException("NoJreNamed", name, "no runtime of this name");
			}
			if (java.IsInstalled())
			{
				bool intact = manager.GetValidateTask(name, true).Execute().Intact;
				if (intact && (!java.HasRemote() || java.Remote.version == java.Local.version))
				{
					return Path.Combine(manager.Dir.FullName, name, java.Local.executable);
				}
				if (!java.HasRemote())
				{
					throw new AppException("NoAvailableJre", name, "the installed runtime is damaged and none is to install");
				}
				manager.GetRemoveTask(name).Execute();
			}
			JavaInstallTask task = manager.GetInstallTask(name);
			task.ProgressChanged += (sender, e) => this.SetState("DownloadingJava", name, e.ProgressPercentage);
			this.running = task;
			this.Step("DownloadingJava");
			JavaInstallTaskResult result;
			try
			{
				result = task.Execute();
			}
			finally
			{
				this.running = null;
			}
			if (!result.Success)
			{
				throw new AppException("CannotInstallJre", name, "failed files: " + string.Join(", ", result.CheckTaskResult.FailedFiles));
			}
			return Path.Combine(manager.Dir.FullName, name, result.LocalJavaMeta.executable);
		}

		/// <summary>
		/// Downloads the launcher file when it is missing or differs from the update information's.
		/// </summary>
		private FileInfo PrepareLauncher(AppOptions options, UpdateMeta updateMeta)
		{
			this.Step("ValidatingLauncher");
			FileInfo launcher = new FileInfo(options.MLauncherFile ?? "mlauncher.jar");
			if (!options.SkipMLauncherUpdate && updateMeta != null)
			{
				this.MLauncherVersion = updateMeta.launcher.version.ToString();
				if (!Util.FileExists(launcher) || !Sha256Hash.CompareSha256(Sha256Hash.ComputeSha256Hash(launcher), updateMeta.launcher.checksum))
				{
					this.Step("DownloadingLauncher");
					Util.MkDir(launcher);
					this.Download(updateMeta.launcher, launcher, "DownloadingLauncher", "mlauncher");
				}
			}
			if (!Util.FileExists(launcher))
			{
				throw new AppException("CannotFindLauncher", launcher.FullName, "no launcher file and none to download");
			}
			return launcher;
		}

		/// <exception cref="DownloadException">when no URL gives the file</exception>
		private void Download(UpdateFileMeta meta, FileInfo file, string message, string what)
		{
			FileDownloaderCompleted result = FileDownloader.DownloadAny(meta.url, meta.checksum, file, downloader =>
			{
				this.running = downloader;
				downloader.ProgressChanged += (sender, e) => this.SetState(message, what, e.ProgressPercentage);
			});
			this.running = null;
			if (this.stopped || result.Cancelled)
			{
				throw new AppInterruptedException();
			}
			if (!result.Completed)
			{
				throw new DownloadException(what);
			}
		}

		/// <summary>
		/// Runs the launcher and shows its events until it takes over (DISPOSE), leaving it
		/// running, or exits.
		/// </summary>
		private void Launch(string executable, FileInfo launcher)
		{
			ProcessStarter starter = new ProcessStarter(executable);
			starter.AddArgument("-jar", launcher.FullName);
			ProcessStartInfo info = starter.Build();
			// The path as it is: a quoted FileName does not start under Mono.
			info.FileName = executable;
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.CreateNoWindow = true;
			LOGGER.Info("Launching: " + starter.GetString(true));
			using (Process process = Process.Start(info))
			{
				string line;
				while ((line = process.StandardOutput.ReadLine()) != null)
				{
					if (this.HandleLine(line))
					{
						return;
					}
				}
				process.WaitForExit();
				if (process.ExitCode != 0)
				{
					throw new AppException("LauncherFailed", process.ExitCode.ToString(), "the launcher exited with " + process.ExitCode);
				}
			}
		}

		/// <summary>
		/// Shows one line of the launcher's output; true on DISPOSE. A line that holds no event
		/// goes to the log.
		/// </summary>
		private bool HandleLine(string line)
		{
			MLauncherEvent launcherEvent = null;
			if (line.TrimStart().StartsWith("{"))
			{
				try
				{
					launcherEvent = JsonConvert.DeserializeObject<MLauncherEvent>(line);
				}
				catch (System.Exception e)
				{
					LOGGER.Warn("Not an event: " + line, e);
				}
			}
			if (launcherEvent == null)
			{
				LOGGER.Info("[launcher] " + line);
				return false;
			}
			switch (launcherEvent.type)
			{
				case MLauncherEventType.VERSION:
					this.MLauncherVersion = ((MLauncherVersionEvent)launcherEvent).launcherVersion;
					this.LauncherNameVersion = "MLauncher " + this.MLauncherVersion + " (bootstrapper " + App.VERSION + ")";
					break;
				case MLauncherEventType.TASK:
					MLauncherTaskEvent task = (MLauncherTaskEvent)launcherEvent;
					this.SetState("BootstrapTask", task.localizedTaskName, task.progress < 0 ? -1 : (int)(task.progress * 100));
					break;
				case MLauncherEventType.ALERT:
					MLauncherAlertEvent alert = (MLauncherAlertEvent)launcherEvent;
					if (alert.alertType == MLauncherAlertType.MESSAGE)
					{
						this.ui.ShowMessage(alert.message, alert.appendMessage);
					}
					else if (alert.alertType == MLauncherAlertType.WARNING)
					{
						this.ui.ShowWarning(alert.message, alert.appendMessage);
					}
					else
					{
						this.ui.ShowError(alert.message, alert.appendMessage);
					}
					break;
				case MLauncherEventType.DISPOSE:
					LOGGER.Info("The launcher has taken over");
					return true;
			}
			return false;
		}

		/// <summary>
		/// The next step of the run, unless Stop was called.
		/// </summary>
		private void Step(string message)
		{
			if (this.stopped)
			{
				throw new AppInterruptedException();
			}
			this.SetState(message, null, -1);
		}

		private void SetState(string message, string appendMessage, int progress, System.Exception error = null)
		{
			if (error != null)
			{
				LOGGER.Error("Ended in " + message, error);
			}
			AppState next = new AppState(message, appendMessage, progress, this.running != null, error);
			next.Instance = this;
			this.state = next;
		}
	}
}
