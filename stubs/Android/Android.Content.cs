// Stand-in for Android.Content (see README): context, intents and shared preferences,
// which persist in the app's Personal folder ($HOME/Documents).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Android.App;

namespace Android.Content
{
	public class Context : Java.Lang.Object
	{
		public const string ConnectivityService = "connectivity";

		public Resources Resources { get; } = new Resources();
		public PM.PackageManager PackageManager { get; } = new PM.PackageManager();
		public string PackageName => PackageManager.GetPackageInfo(null, 0).PackageName;
		public AssetManager Assets { get; } = new AssetManager();

		/// <summary>
		/// This stub ignores mode and builds a new object from the JSON file on each call; Android
		/// hands every caller the same instance for a name.
		/// </summary>
		public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) { return new SharedPreferences(name); }
		public string GetString(int resId) { return Device.StringValue(Device.NameOf(resId)); }
		public Java.Lang.Object GetSystemService(string name) { return name == ConnectivityService ? new Android.Net.ConnectivityManager() : null; }
		public void StartActivity(Intent intent) { Device.StartActivity(intent); }
	}

	public class Resources
	{
		public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
	}

	public class AssetManager
	{
		public Stream Open(string fileName) { return File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName)); }
	}

	public enum FileCreationMode { Private = 0 }

	[Flags]
	public enum ActivityFlags { GrantReadUriPermission = 1, NewTask = 268435456 }

	public class Intent
	{
		public const string ActionView = "android.intent.action.VIEW";

		internal readonly Type Component;
		internal readonly string Action;
		internal string Data;
		internal ActivityFlags Flags;
		private readonly Dictionary<string, object> extras = new Dictionary<string, object>();

		public Intent(Context packageContext, Type type) { Component = type; }
		public Intent(string action) { Action = action; }

		public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
		public Intent PutExtra(string name, bool value) { extras[name] = value; return this; }
		public string GetStringExtra(string name) { return extras.TryGetValue(name, out var value) ? value as string : null; }
		public bool GetBooleanExtra(string name, bool defaultValue) { return extras.TryGetValue(name, out var value) ? (bool)value : defaultValue; }
		public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data + " " + type; return this; }
		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
	}

	public interface ISharedPreferences
	{
		string GetString(string key, string defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutString(string key, string value);
		bool Commit();
	}

	internal class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
	{
		private readonly string file;
		private readonly Dictionary<string, string> values = new Dictionary<string, string>();

		internal SharedPreferences(string name)
		{
			file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "shared_prefs", name + ".json");
			if (File.Exists(file)) { values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)); }
		}

		public string GetString(string key, string defValue) { return values.TryGetValue(key, out var value) ? value : defValue; }
		/// <summary>
		/// Here the editor is the preferences object itself, so PutString shows in GetString before
		/// Commit, unlike Android, whose edits wait for commit.
		/// </summary>
		public ISharedPreferencesEditor Edit() { return this; }
		public ISharedPreferencesEditor PutString(string key, string value) { values[key] = value; return this; }

		public bool Commit()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, JsonSerializer.Serialize(values));
			return true;
		}
	}
}
