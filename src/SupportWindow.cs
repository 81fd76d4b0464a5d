using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace JavaLauncher
{
	/// <summary>
	/// Shows this run's log, read-only and selectable, so that the user can copy it for support.
	/// </summary>
	public class SupportWindow : Window
	{
		private static log4net.ILog LOGGER = log4net.LogManager.GetLogger(typeof(SupportWindow));

		public SupportWindow()
		{
			this.Title = "Support";
			this.Width = 640;
			this.Height = 400;
			this.Content = new TextBox
			{
				Text = ReadLog(),
				IsReadOnly = true,
				FontFamily = new FontFamily("Consolas"),
				HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
				VerticalScrollBarVisibility = ScrollBarVisibility.Auto
			};
			this.Closing += SupportWindow_Closing;
		}

		/// <summary>
		/// Hidden instead of closed, so that MainWindow can show the same instance again. Closing
		/// the owner closes this window without raising Closing.
		/// </summary>
		private void SupportWindow_Closing(object sender, CancelEventArgs e)
		{
			e.Cancel = true;
			this.Hide();
		}

		/// <summary>
		/// The log stays open for writing while the app runs, so it is read with sharing.
		/// </summary>
		private static string ReadLog()
		{
			try
			{
				using (FileStream stream = new FileStream(AppStarter.LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				using (StreamReader reader = new StreamReader(stream))
				{
					return reader.ReadToEnd();
				}
			}
			catch (IOException e)
			{
				LOGGER.Error("Cannot read the log", e);
				return AppStarter.LogFile + ": " + e.Message;
			}
		}
	}
}
