/*
 * Empty event data that marks the start of a JavaManager refresh.
 */
using System;

namespace JavaLauncher
{
	public class JavaManagerRefreshing : EventArgs
	{
		public JavaManagerRefreshing()
		{
		}
	}
}
