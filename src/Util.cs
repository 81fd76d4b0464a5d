/*
 * Static helpers for files, streams, exceptions and random ordering used across the launcher. It
 * also provides the running executable's path and SHA-256, each computed on first request and then
 * cached in a static field.
 */
using log4net;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Principal;

namespace JavaLauncher
{
	public static class Util
	{
		public static ILog LOGGER;

		private static Random random;

		private static string CurrentExe;

		private static string currentExeSha256;

		private static int IsAdmin;

		static Util()
		{
			LOGGER = LogManager.GetLogger(typeof(Util));
			random = new Random();
			IsAdmin = 0;
		}

		public static void CopyTo(Stream input, Stream output)
		{
			byte[] buffer = new byte[16384];
			while (true)
			{
				// Copies until Read reports 0; the output stream is neither flushed nor closed
				// here.
				int count = input.Read(buffer, 0, buffer.Length);
				if (count <= 0)
				{
					break;
				}
				output.Write(buffer, 0, count);
			}
		}

		public static bool DirExists(DirectoryInfo dir)
		{
			return Directory.Exists(dir.FullName);
		}

		public static bool FileExists(FileInfo file)
		{
			return File.Exists(file.FullName);
		}

		public static string GetCurrentExe()
		{
			if (CurrentExe == null)
			{
				CurrentExe = Process.GetCurrentProcess().MainModule.FileName;
				Util.LOGGER.Debug("current exe: " + CurrentExe);
			}
			return CurrentExe;
		}

		public static string GetCurrentExeSha256()
		{
			// The running exe is hashed once, and later calls return the cached value.
			if (currentExeSha256 == null)
			{
				currentExeSha256 = Sha256Hash.ComputeSha256Hash(new FileInfo(Util.GetCurrentExe()));
				Util.LOGGER.Debug("current exe sha256: " + currentExeSha256);
			}
			return currentExeSha256;
		}

		public static bool Is64BitProcess()
		{
			// Pointer size is 8 bytes only in a 64-bit process.
			return IntPtr.Size == 8;
		}

		public static bool IsDirectoryEmpty(DirectoryInfo dir)
		{
			// A missing directory is treated as empty, which is how UnZipper accepts an output
			// path that does not exist yet.
			if (!Util.DirExists(dir))
			{
				return true;
			}
			// Only checks whether a first entry exists, and files and subdirectories both count.
			return !Directory.GetFileSystemEntries(dir.FullName).GetEnumerator().MoveNext();
		}

		public static bool IsWritable(string path)
		{
			try
			{
				// Any failure, including a missing file, counts as not writable.
				Util.TryWrite(path);
				return true;
			}
			catch
			{
				return false;
			}
		}

		public static void MkDir(FileInfo fileInfo)
		{
			DirectoryInfo directoryInfo = fileInfo.Directory;
			// A path with no parent, such as a root, or one whose parent already exists needs
			// nothing.
			if (directoryInfo == null || Util.DirExists(directoryInfo))
			{
				return;
			}
			Util.LOGGER.Debug("Making dir: " + directoryInfo.FullName);
			directoryInfo.Create();
		}

		public static System.Exception PreserveStackTrace(System.Exception e)
		{
			StreamingContext streamingContext = new StreamingContext(StreamingContextStates.CrossAppDomain);
			ObjectManager objectManager = new ObjectManager(null, streamingContext);
			SerializationInfo serializationInfo = new SerializationInfo(e.GetType(), new FormatterConverter());
			e.GetObjectData(serializationInfo, streamingContext);
			objectManager.RegisterObject(e, 1L, serializationInfo);
			objectManager.DoFixups();
			return e;
		}

		public static T[] RandomizeArray<T>(T[] array)
		{
			int length = array.Length;
			T[] copy = new T[length];
			array.CopyTo(copy, 0);
			// Fisher-Yates shuffle on the copy. With 3 items it swaps a random slot from 0 to 2
			// into slot 2, then one from 0 to 1 into slot 1. The input array is left as it was.
			while (length > 1)
			{
				int index = random.Next(length);
				length--;
				T item = copy[length];
				copy[length] = copy[index];
				copy[index] = item;
			}
			return copy;
		}

		public static string RandomString(int length)
		{
            return "";
		}

		public static string ToString(System.Exception e)
		{
			if (e == null)
			{
				return "(Null Exception)";
			}
			// Yields the type's full name, then a colon and the message, for example
			// System.IO.IOException followed by its message.
			return string.Concat(e.GetType(), (e.Message != null ? ": " + e.Message : ""));
		}

		public static void TryWrite(string path)
		{
			// A missing file throws instead of being created by OpenWrite.
			if (!File.Exists(path))
			{
				throw new FileNotFoundException(null, path);
			}
			try
			{
				// Opens the file for writing and closes it at once, writing no bytes, only to
				// prove access.
				File.OpenWrite(path).Close();
			}
			catch (System.Exception exception)
			{
				Util.LOGGER.Debug("Cannot write into " + path, exception);
				// Rethrown after logging, so the caller sees the original exception.
				throw;
			}
		}
	}
}
