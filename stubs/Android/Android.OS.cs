// Stand-in for Android.OS (see README): bundles, the device's storage under $HOME and its power.
using System.Collections.Generic;

namespace Android.OS
{
	public class Bundle
	{
		private readonly Dictionary<string, int> ints = new Dictionary<string, int>();

		public void PutInt(string key, int value) { ints[key] = value; }
		public int GetInt(string key) { return ints.GetValueOrDefault(key); }
	}

	public class FileUriExposedException : System.Exception
	{
		public FileUriExposedException(string message) : base(message) { }
	}

	public static class Environment
	{
		public const string DirectoryDownloads = "Download";

		public static Java.IO.File GetExternalStoragePublicDirectory(string type)
		{
			var folder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), type);
			System.IO.Directory.CreateDirectory(folder);
			return new Java.IO.File(folder);
		}
	}

	public static class Process
	{
		public static int MyPid() { return System.Environment.ProcessId; }

		/// <summary>
		/// This stub ignores pid and turns the stub device off; Android kills the process with that
		/// pid.
		/// </summary>
		public static void KillProcess(int pid) { Android.App.Device.TurnOff(); }
	}
}
