namespace JavaLauncher
{
	/// <summary>
	/// What the App asks of its window: questions, dialogs and messages to the user.
	/// </summary>
	public interface IAppUserInterface
	{
		bool AskQuestion(string question, string appendMessage);

		string AskToSaveFile(string filenameNoExtension, string extension, string filter, string directory);

		void OpenUrl(string url);

		void ShowError(string message, string appendMessage);

		void ShowMessage(string message, string appendMessage);

		void ShowWarning(string message, string appendMessage);
	}
}
