using System;
using Semver;

namespace JavaLauncher.Semver
{
	/// <summary>
	/// A semantic version; parsing and precedence come from the Semver package.
	/// </summary>
	public class SemVersion : IComparable<SemVersion>
	{
		private readonly global::Semver.SemVersion version;

		private SemVersion(global::Semver.SemVersion version)
		{
			this.version = version;
		}

		public int Major
		{
			get { return (int)this.version.Major; }
		}

		/// <summary>
		/// Strict takes only "major.minor.patch" with its optional parts; otherwise a leading "v",
		/// a missing minor or patch and leading zeros are accepted too.
		/// </summary>
		public static SemVersion Parse(string version, bool strict)
		{
			return new SemVersion(global::Semver.SemVersion.Parse(version, strict ? SemVersionStyles.Strict : SemVersionStyles.Any, 1024));
		}

		/// <summary>
		/// Compares by precedence: build metadata is left out.
		/// </summary>
		public int CompareTo(SemVersion other)
		{
			return this.version.ComparePrecedenceTo(other.version);
		}

		public override string ToString()
		{
			return this.version.ToString();
		}
	}
}
