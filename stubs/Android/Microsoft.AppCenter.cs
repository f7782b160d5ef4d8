// Stand-in for Microsoft.AppCenter (see README): what the app reports is printed.
using System;
using System.Linq;

namespace Microsoft.AppCenter
{
	public static class AppCenter
	{
		public static void Start(string appSecret, params Type[] services) { Android.App.Device.Print("AppCenter: avviato (" + string.Join(", ", services.Select(s => s.Name)) + ")"); }
		public static void SetUserId(string userId) { Android.App.Device.Print("AppCenter: utente " + userId); }
	}
}
