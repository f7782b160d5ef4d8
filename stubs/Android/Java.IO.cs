// Stand-in for Xamarin.Android's Java.IO (see README): only what lanraVel calls.
namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }

		public string AbsolutePath { get; }
	}
}
