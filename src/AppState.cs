namespace JavaLauncher
{
	/// <summary>
	/// One step of the run as the window shows it: Message is a translation key, or
	/// "BootstrapTask" with the launcher's own text in AppendMessage; a negative Progress shows the
	/// bar as indeterminate.
	/// </summary>
	public class AppState
	{
		public readonly string Message;

		public readonly string AppendMessage;

		public readonly int Progress;

		/// <summary>
		/// True while App.Stop has running work to cancel.
		/// </summary>
		public readonly bool Cancellable;

		public readonly System.Exception Error;

		public App Instance
		{
			get;
			internal set;
		}

		public AppState(string message, string appendMessage, int progress, bool cancellable, System.Exception error)
		{
			this.Message = message;
			this.AppendMessage = appendMessage;
			this.Progress = progress;
			this.Cancellable = cancellable;
			this.Error = error;
		}
	}
}
