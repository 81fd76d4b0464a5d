using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace JavaLauncher
{
	/// <summary>
	/// SHA-256 hashes as 64 hex digits; two hashes are the same in any letter case.
	/// </summary>
	public static class Sha256Hash
	{
		public static bool IsSha256Hash(string hash)
		{
			return hash != null && Regex.IsMatch(hash, "^[0-9a-fA-F]{64}\\z");
		}

		public static string ComputeSha256Hash(FileInfo file)
		{
			using (SHA256 sha256 = SHA256.Create())
			using (FileStream stream = file.OpenRead())
			{
				return BitConverter.ToString(sha256.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
			}
		}

		public static bool CompareSha256(string a, string b)
		{
			return a != null && b != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}
	}
}
