/*
 * Keeps the list of Java runtimes found in local folders under Dir and in optional remote update
 * metadata, merged by name into JavaMetaSync entries. Refresh rebuilds that list under a
 * non-blocking monitor lock, raising Refreshing before the work and Refreshed after it, even when
 * it fails. GetByName reads the list under the same lock and throws if another thread holds it.
 * AcquireLock and ReleaseLock are open to the rest of the assembly, and each lock must be released
 * on the thread that took it, because Monitor tracks the owner.
 */
using JavaLauncher.DTO;
using JavaLauncher.Task;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;

namespace JavaLauncher
{
	public class JavaManager
	{
		private static ILog LOGGER;

		/// <summary>
		/// Monitor locks are reentrant, so the thread that holds this one can call GetByName from a
		/// Refreshed handler, while other threads fail to get it.
		/// </summary>
		private readonly object workLock = new object();

		public readonly DirectoryInfo Dir;

		public readonly JavaLauncher.DTO.UpdateMeta UpdateMeta;

		/// <summary>
		/// Live read-only view over list, so it reflects later refreshes, including the clear at
		/// the start of each one.
		/// </summary>
		public readonly ReadOnlyCollection<JavaMetaSync> List;

		/// <summary>
		/// Folders skipped during the last local scan, each followed by its reason.
		/// </summary>
		public readonly ReadOnlyCollection<string> IgnoredFolders;

		/// <summary>
		/// Volatile so that IsRefreshing can be read from another thread without taking the lock.
		/// </summary>
		private volatile bool refreshing;

		private List<JavaMetaSync> list = new List<JavaMetaSync>();

		private List<string> ignoredFolders = new List<string>();

		static JavaManager()
		{
			JavaManager.LOGGER = LogManager.GetLogger(typeof(JavaManager));
		}

		public JavaManager(DirectoryInfo directory, JavaLauncher.DTO.UpdateMeta updateMeta)
		{
			if (directory == null)
			{
				throw new ArgumentNullException("directory");
			}
			this.Dir = directory;
			// May be null; DoAppendRemote then adds nothing.
			this.UpdateMeta = updateMeta;
			this.List = this.list.AsReadOnly();
			this.IgnoredFolders = this.ignoredFolders.AsReadOnly();
		}

		protected internal void AcquireLock(string purpose)
		{
			// Unlike Refresh, callers here cannot go on without the lock, so failing to get it
			// throws instead of returning.
			if (!this.TryAcquireLock(purpose))
			{
				throw new InvalidOperationException("JavaManager is busy");
			}
		}

		private void DoAppendRemote(Dictionary<string, JavaMetaSync> dict)
		{
			JavaManager.LOGGER.Debug("Appending remote");
			if (this.UpdateMeta == null)
			{
				JavaManager.LOGGER.Debug("... skipped, no remote data");
				return;
			}
			foreach (KeyValuePair<string, RemoteJavaMeta> value in this.UpdateMeta.java.list)
			{
				RemoteJavaMeta remoteJavaMeta = value.Value;
				// A runtime present both locally and remotely keeps its local entry and gains the
				// remote data, while one found only remotely gets a new entry.
				if (!dict.ContainsKey(remoteJavaMeta.name))
				{
					JavaManager.LOGGER.Debug("Added: " + remoteJavaMeta.name);
					dict[remoteJavaMeta.name] = new JavaMetaSync(remoteJavaMeta);
				}
				else
				{
					JavaManager.LOGGER.Debug("Updated: " + remoteJavaMeta.name);
					dict[remoteJavaMeta.name].SetRemote(remoteJavaMeta);
				}
			}
			JavaManager.LOGGER.Debug("Done appending remote");
		}

		private void DoRefresh()
		{
			JavaManager.LOGGER.Debug("Clearing list");
			// Both lists are cleared first, and entries are copied in only at the end, so if any
			// later step throws, List stays empty.
			this.list.Clear();
			JavaManager.LOGGER.Debug("Clearing ignored folders");
			this.ignoredFolders.Clear();
			Dictionary<string, JavaMetaSync> dict = new Dictionary<string, JavaMetaSync>();
			// A missing directory is not an error; the list then holds remote entries only.
			if (Util.DirExists(this.Dir))
			{
				this.DoRefreshLocally(dict);
			}
			this.DoAppendRemote(dict);
			this.list.AddRange(dict.Values);
		}

		private void DoRefreshLocally(Dictionary<string, JavaMetaSync> dict)
		{
			JavaManager.LOGGER.Debug("Refreshing locally in " + this.Dir.FullName);
			DirectoryInfo[] directories = this.Dir.GetDirectories();
			for (int i = 0; i < directories.Length; i++)
			{
				DirectoryInfo directoryInfo = directories[i];
				string name = directoryInfo.Name;
				JavaManager.LOGGER.Debug("Directory: " + name);
				// Each subfolder must hold a meta.json; any folder without one is recorded in
				// ignoredFolders and left out.
				FileInfo fileInfo = new FileInfo(directoryInfo.FullName + Path.DirectorySeparatorChar + "meta.json");
				if (Util.FileExists(fileInfo))
				{
					JavaManager.LOGGER.Debug("Reading: " + fileInfo.FullName);
					LocalJavaMeta localJavaMeta;
					try
					{
						localJavaMeta = LocalJavaMeta.Load(fileInfo);
					}
					catch (System.Exception exception)
					{
						JavaManager.LOGGER.Debug(name + " skipped:", exception);
						this.ignoredFolders.Add(name + " (meta.json: " + Util.ToString(exception) + ")");
						// An unreadable meta.json skips only this folder, and the scan goes on.
						continue;
					}
					// The folder name must equal the name inside meta.json, case-sensitively: a
					// folder jre8 whose meta says jre8-x64 is recorded as "jre8 (name mismatch:
					// jre8-x64)".
					if (directoryInfo.Name.Equals(localJavaMeta.name))
					{
						JavaManager.LOGGER.Debug("Added: " + name);
						dict[localJavaMeta.name] = new JavaMetaSync(localJavaMeta);
					}
					else
					{
						JavaManager.LOGGER.Debug(name + " skipped due to name mismatch. Got: \"" + localJavaMeta.name + "\"");
						this.ignoredFolders.Add(string.Concat(name, " (name mismatch: ", localJavaMeta.name, ")"));
					}
				}
				else
				{
					JavaManager.LOGGER.Debug(name + " skipped: meta.json not found");
					this.ignoredFolders.Add(string.Concat(name, "(meta.json not found)"));
				}
			}
			JavaManager.LOGGER.Debug("Refreshed locally");
		}

		public JavaMetaSync GetByName(string name)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
			// Throws InvalidOperationException if another thread holds the lock, for example
			// during a refresh.
			this.AcquireLock(string.Concat("get by name", name));
			try
			{
				foreach (JavaMetaSync javaMetaSync in this.list)
				{
					// Exact, case-sensitive match; the first entry with that name is returned, and
					// null when none matches.
					if (!name.Equals(javaMetaSync.Name))
					{
						continue;
					}
					return javaMetaSync;
				}
			}
			finally
			{
				this.ReleaseLock();
			}
			return null;
		}

		public JavaInstallTask GetInstallTask(string name)
		{
			// The task receives the manager itself, and no lock is taken here.
			return new JavaInstallTask(this, name);
		}

		public JavaRemoveTask GetRemoveTask(string name)
		{
			return new JavaRemoveTask(this, name);
		}

		public JavaIntegrityCheckTask GetValidateTask(string name, bool fast)
		{
			return new JavaIntegrityCheckTask(this, name, fast);
		}

		public bool IsRefreshing()
		{
			return this.refreshing;
		}

		public void Refresh()
		{
			// A refresh running on another thread makes this call return at once, with no events.
			if (!this.TryAcquireLock("refresh"))
			{
				return;
			}
			JavaManager.LOGGER.Debug("Refreshing");
			// Errors are caught and passed to Refreshed instead of being thrown to the caller.
			System.Exception error = null;
			try
			{
				this.refreshing = true;
				EventHandler<JavaManagerRefreshing> eventHandler = this.Refreshing;
				if (eventHandler != null)
				{
					eventHandler(this, new JavaManagerRefreshing());
				}
				this.DoRefresh();
			}
			catch (System.Exception exception)
			{
				error = exception;
			}
			finally
			{
				// Done in finally, so listeners hear about failed refreshes too, with List as it
				// stands at that point.
				this.refreshing = false;
				EventHandler<JavaManagerRefreshed> refreshedHandler = this.Refreshed;
				if (refreshedHandler != null)
				{
					refreshedHandler(this, new JavaManagerRefreshed(this.List, error));
				}
				// Released after the Refreshed handlers return, so they still run under the lock.
				this.ReleaseLock();
			}
		}

		protected internal void ReleaseLock()
		{
			JavaManager.LOGGER.Debug(string.Concat("#", Thread.CurrentThread.ManagedThreadId, " released the lock"));
			// Monitor.Exit throws SynchronizationLockException if the current thread does not hold
			// the lock.
			Monitor.Exit(this.workLock);
		}

		private bool TryAcquireLock(string purpose)
		{
			JavaManager.LOGGER.Debug("#" + Thread.CurrentThread.ManagedThreadId + " tries to acquire the lock to " + purpose);
			// TryEnter without a timeout returns at once instead of waiting.
			if (Monitor.TryEnter(this.workLock))
			{
				JavaManager.LOGGER.Debug(string.Concat("#", Thread.CurrentThread.ManagedThreadId, " acquired the lock"));
				return true;
			}
			JavaManager.LOGGER.Debug(string.Concat("#", Thread.CurrentThread.ManagedThreadId, " failed to acquire the lock"));
			return false;
		}

		public event EventHandler<JavaManagerRefreshed> Refreshed;

		public event EventHandler<JavaManagerRefreshing> Refreshing;
	}
}
