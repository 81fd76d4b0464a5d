using System.Windows;

namespace JavaLauncher
{
	/// <summary>
	/// The WPF application that AppStarter.Main runs; it shows MainWindow until the application
	/// shuts down.
	/// </summary>
	public class AppWpf : Application
	{
		public static void Main()
		{
			new AppWpf().Run(new MainWindow());
		}
	}
}
