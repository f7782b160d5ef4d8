/*
 * Tells the HockeyApp crash manager to send crash reports automatically, tagged with the email
 * stored on MainActivity.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using HockeyApp.Android;

namespace lanraVel
{
	public class  HockeyCrashManagerSettings : CrashManagerListener
	{
		public override bool ShouldAutoUploadCrashes ()
		{
			// True sends pending reports without prompting the user first.
			return true;
		}


		public override string UserID {
			get {
				return MainActivity.Email;
				}
			}
		}
	}
