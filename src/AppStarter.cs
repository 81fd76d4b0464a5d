using CommandLine;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace JavaLauncher
{
	/// <summary>
	/// Entry point: parses options, enforces one instance through a named mutex, then runs the WPF
	/// app.
	/// </summary>
	public class AppStarter
	{
		public static readonly Mutex InstanceMutex;

		public static readonly string LogFile = Path.Combine(Path.GetTempPath(), "mlbootstrap.log");

		public static AppOptions Options
		{
			get;
			private set;
		}

		static AppStarter()
		{
			// Registered here, before Main needs any library type, so the copy of the exe that the
			// self-update runs alone loads them from its embedded resources.
			AppDomain.CurrentDomain.AssemblyResolve += AppStarter.OnResolveAssembly;
			// Created unowned: the WaitOne in Main takes it, and the ReleaseMutex there frees it,
			// so an instance that waits for this one gets it once this one has exited.
			AppStarter.InstanceMutex = new Mutex(false, "ml-bootstrap");
		}

		public AppStarter()
		{
		}

		private static void DebugInfo(string message)
		{
			if (AppStarter.Options.Debug)
			{
				MessageBox.Show(message);
			}
		}

		/// <summary>
		/// For example, hash "ab12" gives "&lt;temp&gt;mlbootstrapab12"; GetTempPath already ends
		/// with a separator.
		/// </summary>
		internal static string GetHashedDir(string hash)
		{
			return Path.GetTempPath() + "mlbootstrap" + hash;
		}

		[STAThread]
		public static void Main(string[] args)
		{
			AppStarter.Options = new AppOptions();
			AppStarter.DebugInfo("hi!");
			// The file is read first so that command-line arguments, parsed after, win on
			// conflict. It is split on single spaces, so quoted values with spaces are split
			// apart; the line break that ends the file is not part of the last value.
			if (File.Exists("ml.pbargs"))
			{
				AppStarter.DebugInfo("parsing ml.pbargs");
				Parser.Default.ParseArguments(File.ReadAllText("ml.pbargs").TrimEnd().Split(new char[] { ' ' }), AppStarter.Options);
			}
			AppStarter.DebugInfo("parsing arguments");
			Parser.Default.ParseArguments(args, AppStarter.Options);
            AppStarter.DebugInfo("Starting");
			// Waits up to 5 seconds for another instance to exit before giving up.
			if (!AppStarter.InstanceMutex.WaitOne(5000))
			{
				MessageBox.Show("ML bootstrapper is already running. Close it and try again.", "Only one instance allowed", MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}
			try
			{
				AppStarter.RemoveOldExeTemp();
				AppStarter.ConfigureLog();
				AppWpf.Main();
			}
			finally
			{
				// Released even if the app throws, so the next launch is not blocked.
				AppStarter.InstanceMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Loads a referenced assembly from an embedded resource named "&lt;Name&gt;.dll", or
		/// "&lt;culture&gt;\&lt;Name&gt;.dll" for satellite assemblies; returns null when none is
		/// embedded.
		/// </summary>
		private static Assembly OnResolveAssembly(object sender, ResolveEventArgs args)
		{
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			AssemblyName assemblyName = new AssemblyName(args.Name);
			string resourceName = string.Concat(assemblyName.Name, ".dll");
			if (!assemblyName.CultureInfo.Equals(CultureInfo.InvariantCulture))
			{
				resourceName = string.Format("{0}\\{1}", assemblyName.CultureInfo, resourceName);
			}
			using (Stream manifestResourceStream = executingAssembly.GetManifestResourceStream(resourceName))
			{
				if (manifestResourceStream != null)
				{
					byte[] bytes = new byte[checked((int)manifestResourceStream.Length)];
					manifestResourceStream.Read(bytes, 0, bytes.Length);
					return Assembly.Load(bytes);
				}
			}
			return null;
		}

		/// <summary>
		/// Writes this run's log to LogFile, which SupportWindow shows.
		/// </summary>
		private static void ConfigureLog()
		{
			FileAppender appender = new FileAppender();
			appender.File = AppStarter.LogFile;
			appender.AppendToFile = false;
			appender.Layout = new PatternLayout("%date %-5level %logger - %message%newline");
			appender.ActivateOptions();
			BasicConfigurator.Configure(appender);
		}

		private static void RemoveOldExeTemp()
		{
			if (AppStarter.Options.OldExe == null)
			{
				return;
			}
			AppStarter.DebugInfo("Removing old exe from temp");
			string hashedDir = AppStarter.GetHashedDir(AppStarter.Options.OldExe);
			if (!Directory.Exists(hashedDir))
			{
				AppStarter.DebugInfo(string.Concat("does not exist:", hashedDir));
				return;
			}
			// Up to 5 attempts 1 second apart, since files may still be held open briefly;
			// failures after the last try are ignored.
			for (int i = 0; i < 5; i++)
			{
				AppStarter.DebugInfo(string.Concat("exists, removing (", i, ")"));
				try
				{
					Directory.Delete(hashedDir, true);
				}
				catch (System.Exception exception)
				{
					AppStarter.DebugInfo(exception.Message);
					Thread.Sleep(1000);
					continue;
				}
				break;
			}
		}
	}
}
