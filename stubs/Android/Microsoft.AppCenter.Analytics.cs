// Stand-in for Microsoft.AppCenter.Analytics (see README): events are printed.
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Analytics
{
	public static class Analytics
	{
		public static Task SetEnabledAsync(bool enabled) { return Task.CompletedTask; }
		public static void TrackEvent(string name) { Android.App.Device.Print("AppCenter evento: " + name); }
	}
}
