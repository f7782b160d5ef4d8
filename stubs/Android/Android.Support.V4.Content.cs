// Stand-in for Android Support v4's Android.Support.V4.Content (see README): FileProvider gives a file
// a content:// address from the paths that the manifest's provider of that authority names.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;

namespace Android.Support.V4.Content
{
	public class FileProvider
	{
		public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
		{
			XNamespace android = "http://schemas.android.com/apk/res/android";
			var provider = XElement.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml")).Descendants("provider")
				.First(p => (string)p.Attribute(android + "authorities") == authority);
			string paths = (string)provider.Element("meta-data").Attribute(android + "resource");
			// Reads only external-path roots; FileProvider also takes files-path, cache-path and
			// others.
			foreach (var path in XElement.Load(Path.Combine(AppContext.BaseDirectory, "Resources", paths.Substring(1) + ".xml")).Elements("external-path"))
			{
				string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), (string)path.Attribute("path"));
				if (file.AbsolutePath.StartsWith(root)) { return new Android.Net.Uri("content://" + authority + "/" + (string)path.Attribute("name") + "/" + file.AbsolutePath.Substring(root.Length)); }
			}
			throw new ArgumentException("Failed to find configured root that contains " + file.AbsolutePath);
		}
	}
}
