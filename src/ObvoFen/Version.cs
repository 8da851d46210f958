/*
 * Keeps a version as text. VersionInt and VersionHash parse that text again on every read, and
 * assigning VersionInt stores its decimal text.
 */
using UnityEngine;

namespace ObvoFen
{
	public class Version
	{
		private string version = string.Empty;

		public Version() { }

		public string VersionString
		{
			set { version = value; }
			get { return version; }
		}

		public Hash128 VersionHash
		{
			get { return Hash128.Parse(version); }
		}

		public int VersionInt
		{
			set { version = value.ToString(); }
			get { return int.Parse(version); }
		}
	}
}
