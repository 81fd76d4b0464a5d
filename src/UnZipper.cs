/*
 * Extracts a zip archive entry by entry into a directory that is empty or does not exist yet,
 * streaming each file's bytes to disk. An optional listener is told the name of each file after it
 * is written. Every entry path goes through ResolveEntryPath, which refuses names that resolve
 * outside the output directory.
 */
using ICSharpCode.SharpZipLib.Zip;
using log4net;
using System;
using System.IO;
namespace JavaLauncher
{
	public class UnZipper
	{

		/// <summary>
		/// Receives the archive entry name, not the full output path.
		/// </summary>
		public delegate void UnZipperListener(string message);

		private static ILog LOGGER;

		static UnZipper()
		{
			LOGGER = LogManager.GetLogger(typeof(UnZipper));
		}

		public UnZipper()
		{
		}

		public static void Extract(FileInfo input, DirectoryInfo output)
		{
			UnZipper.Extract(input, output, null);
		}

		public static void Extract(FileInfo input, DirectoryInfo output, UnZipper.UnZipperListener listener)
		{
			if (input == null)
			{
				throw new ArgumentNullException("input");
			}
			if (output == null)
			{
				throw new ArgumentNullException("output");
			}
			UnZipper.LOGGER.Debug("Unzipping: " + input.FullName + " -> " + output.FullName);
			if (!Util.FileExists(input))
			{
				throw new FileNotFoundException(input.ToString());
			}
			// A missing directory counts as empty and is created just below, while an existing
			// non-empty one is refused.
			if (!Util.IsDirectoryEmpty(output))
			{
				throw new InvalidOperationException("directory not empty");
			}
			output.Create();
			// The trailing separator matters for the prefix check in ResolveEntryPath.
			string baseDir = output.FullName + Path.DirectorySeparatorChar;
			using (ZipInputStream zipInputStream = new ZipInputStream(input.OpenRead()))
			{
				while (true)
				{
					ZipEntry zipEntry = zipInputStream.GetNextEntry();
					if (zipEntry == null)
					{
						break;
					}
					// An entry such as bin/java.exe creates bin first; a directory-only entry has
					// an empty file name and writes nothing further.
					string directoryName = Path.GetDirectoryName(zipEntry.Name);
					string fileName = Path.GetFileName(zipEntry.Name);
					if (directoryName.Length > 0)
					{
						Directory.CreateDirectory(UnZipper.ResolveEntryPath(baseDir, directoryName));
					}
					if (fileName != string.Empty)
					{
						string entryPath = UnZipper.ResolveEntryPath(baseDir, zipEntry.Name);
						UnZipper.LOGGER.Debug("Unpacking: " + entryPath);
						using (FileStream fileStream = File.Create(entryPath))
						{
							int count;
							byte[] buffer = new byte[2048];
							while (true)
							{
								// Each read returns bytes of the current entry only, and 0 at its
								// end.
								count = zipInputStream.Read(buffer, 0, buffer.Length);
								if (count <= 0)
								{
									break;
								}
								fileStream.Write(buffer, 0, count);
							}
						}
						if (listener != null)
						{
							// Called after the file is closed, once per file entry; directory
							// entries do not trigger it.
							listener(zipEntry.Name);
						}
					}
				}
			}
			UnZipper.LOGGER.Debug("Unzipping done");
		}

		private static string ResolveEntryPath(string baseDir, string entryName)
		{
			string path = Path.GetFullPath(Path.Combine(baseDir, entryName));
			// Example: output C:\x\out gives baseDir C:\x\out\, and an entry ../out2/a resolves to
			// C:\x\out2\a, which lacks that prefix and is refused; without the trailing separator
			// it would pass. The comparison ignores case.
			if (!path.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
			{
				throw new InvalidDataException("entry outside output directory: " + entryName);
			}
			return path;
		}
	}
}
