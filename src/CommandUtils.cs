using System.Text.RegularExpressions;

namespace JavaLauncher
{
	/// <summary>
	/// Escaping for a Windows command line, where backslashes are literal except before a double
	/// quote.
	/// </summary>
	public static class CommandUtils
	{
		/// <summary>
		/// Escapes the double quotes, and the backslashes before them, so that the value reads back
		/// as it is, also inside the quotes that ProcessStarter puts around it.
		/// </summary>
		public static string EncodeArgText(string value)
		{
			return CommandUtils.EscapeBackSlashes(value).Replace("\"", "\\\"");
		}

		/// <summary>
		/// Doubles each run of backslashes that stands before a double quote or at the end, where a
		/// closing quote would follow.
		/// </summary>
		public static string EscapeBackSlashes(string value)
		{
			return Regex.Replace(value, "(\\\\+)(?=\"|\\z)", "$1$1");
		}
	}
}
