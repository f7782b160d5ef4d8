// Stand-in for Xamarin.Essentials (see README): the browser is printed.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
	public static class Platform
	{
		public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle) { }
		public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
	}

	public static class Launcher
	{
		public static Task OpenAsync(System.Uri uri)
		{
			// Nothing opens; the address is only printed.
			Android.App.Device.Print("Browser: " + uri);
			return Task.CompletedTask;
		}
	}
}
