namespace JavaLauncher
{
	/// <summary>
	/// Work that App.Stop can cancel while it runs.
	/// </summary>
	public interface ICancellable
	{
		void Cancel();
	}
}
