// Stand-in for Android.Content.PM (see README): the installed app is the manifest in the output,
// signed with the device's debug certificate (debug.cert); an APK is a zip holding
// AndroidManifest.xml and META-INF/CERT.RSA.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;

namespace Android.Content.PM
{
	public enum ScreenOrientation { Portrait = 1 }

	[Flags]
	public enum ConfigChanges { Orientation = 128, KeyboardHidden = 32, ScreenLayout = 256 }

	public enum Permission { Denied = -1, Granted = 0 }

	[Flags]
	public enum PackageInfoFlags { Signatures = 64 }

	public class PackageInfo
	{
		public string PackageName { get; internal set; }
		public string VersionName { get; internal set; }
		public IList<Signature> Signatures { get; internal set; }
	}

	public class Signature
	{
		private readonly byte[] signature;

		internal Signature(byte[] signature) { this.signature = signature; }

		public string ToCharsString() { return Convert.ToHexString(signature).ToLower(); }
	}

	public class PackageManager
	{
		/// <summary>
		/// Both arguments are ignored: any package name gives the app's manifest and debug
		/// certificate, where Android throws NameNotFoundException for a package that is not
		/// installed, and Signatures is filled even without the Signatures flag, which Android
		/// requires for it.
		/// </summary>
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			return Read(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml")), File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "debug.cert")));
		}

		public PackageInfo GetPackageArchiveInfo(string archiveFilePath, PackageInfoFlags flags)
		{
			try
			{
				using (var apk = ZipFile.OpenRead(archiveFilePath))
				using (var manifest = new StreamReader(apk.GetEntry("AndroidManifest.xml").Open()))
				using (var certificate = new MemoryStream())
				{
					apk.GetEntry("META-INF/CERT.RSA").Open().CopyTo(certificate);
					return Read(manifest.ReadToEnd(), certificate.ToArray());
				}
			}
			catch (Exception) { return null; }
		}

		private static PackageInfo Read(string manifest, byte[] certificate)
		{
			var root = XElement.Parse(manifest);
			return new PackageInfo
			{
				PackageName = (string)root.Attribute("package"),
				VersionName = (string)root.Attribute(XName.Get("versionName", "http://schemas.android.com/apk/res/android")),
				Signatures = new List<Signature> { new Signature(certificate) }
			};
		}
	}
}
