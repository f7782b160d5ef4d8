/*
 * Tests of the SplashActivity startup path: connection check, maintenance notice, permission
 * prompt, update check, then MainActivity and Signup. Before `Device.Start`, each test picks its
 * path by writing or deleting server files (ServiceOnline.txt, LatestVersion.txt,
 * ImportantUpdate.txt, APK/) or by pointing the proxy at a refusing port. `Update` builds a
 * minimal APK zip whose CERT.RSA either copies the test's debug.cert or holds foreign text, so
 * both the install path and the rejected-signature path can be reached. Most tests answer the
 * "Consentire a lanraVel" dialog: positive goes through to download and install, negative leads to
 * MainActivity or the browser.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using Android.App;
using Xunit;

namespace lanraVel.Tests
{
	public class StartTests : DeviceTest
	{
		/// <summary>
		/// `important` is "1" for a mandatory update and "0" for an optional one. A null
		/// `certificate` copies debug.cert from the test output; any other text becomes the
		/// certificate bytes.
		/// </summary>
		private void Update(string version, string important, string certificate)
		{
			File.WriteAllText(Path.Combine(Folder, "LatestVersion.txt"), version);
			File.WriteAllText(Path.Combine(Folder, "ImportantUpdate.txt"), important);
			// This changelog text is expected inside the update dialog.
			File.WriteAllText(Path.Combine(Folder, "LatestVersionChangelog.txt"), "Grafici più veloci");
			Directory.CreateDirectory(Path.Combine(Folder, "APK"));
			// Named com.lanravel-v{version}.apk, the name the app downloads.
			using (var apk = ZipFile.Open(Path.Combine(Folder, "APK", "com.lanravel-v" + version + ".apk"), ZipArchiveMode.Create))
			{
				using (var manifest = new StreamWriter(apk.CreateEntry("AndroidManifest.xml").Open()))
				{
					// The manifest carries only the package and versionName.
					manifest.Write("<manifest xmlns:android=\"http://schemas.android.com/apk/res/android\" package=\"com.lanravel\" android:versionName=\"" + version + "\" />");
				}
				using (var cert = apk.CreateEntry("META-INF/CERT.RSA").Open())
				{
					// The content of CERT.RSA decides whether the downloaded APK passes the
					// signature check.
					cert.Write(certificate == null ? File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "debug.cert")) : Encoding.UTF8.GetBytes(certificate));
				}
			}
		}

		[Fact]
		public void WithoutServerTheConnectionErrorRestarts()
		{
			// The refusing port makes the connection check fail from the first request.
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
			Device.Start(typeof(SplashActivity));
			Printed("Progress: Controllo della connessione...");
			Printed("Dialog: Errore di connessione | La connessione Internet non è stata rilevata!");
			// Dismissing the error restarts SplashActivity, which fails the same way again.
			Do("dialog positive");
			Printed("Activity: SplashActivity");
			Printed("Dialog: Errore di connessione");
		}

		[Fact]
		public void TheHostStartsTheAppAndReadsCommands()
		{
			// The host's entry point reads commands from stdin: "screen" dumps the view, and
			// "quit" is expected to turn the device off.
			Console.SetIn(new StringReader("screen\nquit\n"));
			// Runs on this thread and returns after "quit" has been read.
			System.Reflection.Assembly.Load("Device").EntryPoint.Invoke(null, new object[] { new string[0] });
			Printed("Activity: SplashActivity");
			Printed("[SplashActivity] lanraVel\n- LinearLayout\n  - TextView \"lanraVel\"");
			Printed("Dispositivo spento");
		}

		[Fact]
		public void StartOpensTheMainScreenAndSignup()
		{
			Device.Start(typeof(SplashActivity));
			Printed("AppCenter: avviato (Analytics, Crashes)");
			Printed("Dialog: Consentire a lanraVel");
			// Refusing the permission does not stop the update check. With no saved account,
			// MainActivity goes on to Signup.
			Do("dialog negative");
			Printed("Progress: Verifica di nuovi aggiornamenti...");
			Printed("Activity: MainActivity");
			Printed("Activity: Signup");
			Shows("edt_SignupEmail EditText");
		}

		[Fact]
		public void MaintenanceNoticeTurnsTheDeviceOff()
		{
			// "0" marks the service as under maintenance.
			File.WriteAllText(Path.Combine(Folder, "ServiceOnline.txt"), "0");
			Device.Start(typeof(SplashActivity));
			// \\n is matched as a literal backslash-n, as the log prints dialog line breaks.
			Printed("Dialog: Servizio non disponibile | La piattaforma lanraVel è attualmente in manutenzione.\\nRiprova più tardi... [Esci]");
			Do("dialog positive");
			Printed("Dispositivo spento");
			// The device is off after "Esci" is pressed.
			Assert.True(Device.Off);
		}

		[Fact]
		public void OptionalUpdateCanWait()
		{
			Update("1.1", "0", null);
			Device.Start(typeof(SplashActivity));
			Printed("Dialog: Consentire a lanraVel");
			Do("dialog negative");
			Printed("Dialog: Nuovo aggiornamento disponibile! | È disponibile una nuova versione di lanraVel (v. 1.1)\\nGrafici più veloci\\n\\nSi desidera aggiornare? [Aggiorna] [Non ora]");
			// The optional update dialog's negative button ("Non ora") continues to the main
			// screen.
			Do("dialog negative");
			Printed("Activity: MainActivity");
		}

		[Fact]
		public void MandatoryUpdateDownloadsAndOpensTheInstaller()
		{
			Update("1.1", "1", null);
			// An older APK left in Download must already be deleted by the time the mandatory
			// dialog appears.
			string old = Path.Combine(Home, "Download", "com.lanravel-v0.9.apk");
			Directory.CreateDirectory(Path.GetDirectoryName(old));
			File.WriteAllText(old, "vecchio");
			Device.Start(typeof(SplashActivity));
			Printed("Dialog: Consentire a lanraVel");
			Do("dialog positive");
			Printed("Dialog: Nuovo aggiornamento obbligatorio disponibile! | È disponibile una nuova versione di lanraVel (v. 1.1)");
			// The mandatory dialog has no "Non ora" button.
			Assert.DoesNotContain("Non ora", Log);
			Assert.False(File.Exists(old));
			Do("dialog positive");
			// The installer opens via a FileProvider content URI, with read permission granted and
			// the NewTask flag set.
			Printed("Intent: android.intent.action.VIEW content://com.lanravel.fileprovider/download/com.lanravel-v1.1.apk application/vnd.android.package-archive GrantReadUriPermission, NewTask");
		}

		[Fact]
		public void AFailedDownloadOpensTheMainScreen()
		{
			Update("1.1", "1", null);
			// The download of the mandatory update fails, and the app falls back to the main
			// screen.
			File.Delete(Path.Combine(Folder, "APK", "com.lanravel-v1.1.apk"));
			Device.Start(typeof(SplashActivity));
			Printed("Dialog: Consentire a lanraVel");
			Do("dialog positive");
			Printed("Dialog: Nuovo aggiornamento obbligatorio disponibile!");
			Do("dialog positive");
			Printed("Activity: MainActivity");
		}

		[Fact]
		public void AFailedStatusOrVersionRequestIsNoAnswer()
		{
			// With no version file, the update check gets no answer and startup continues without
			// any update dialog.
			File.Delete(Path.Combine(Folder, "LatestVersion.txt"));
			Device.Start(typeof(SplashActivity));
			Printed("Dialog: Consentire a lanraVel");
			Do("dialog negative");
			Printed("Activity: MainActivity");
			// Matches "aggiornamento" only, not "aggiornamenti" from the progress message.
			Assert.DoesNotContain("aggiornamento", Log);
			// A failed status request on a second start counts as no connection.
			File.Delete(Path.Combine(Folder, "ServiceOnline.txt"));
			Device.Start(typeof(SplashActivity));
			Printed("Dialog: Errore di connessione");
		}

		[Fact]
		public void UpdateWithAForeignSignatureIsDeleted()
		{
			// The certificate text differs from debug.cert, so the signature does not match.
			Update("1.1", "1", "CN=Altro sviluppatore");
			Device.Start(typeof(SplashActivity));
			Printed("Dialog: Consentire a lanraVel");
			Do("dialog positive");
			Printed("Dialog: Nuovo aggiornamento obbligatorio disponibile!");
			Do("dialog positive");
			Printed("Activity: MainActivity");
			// The server log shows the APK was downloaded successfully; rejection happens
			// afterwards on the device.
			Assert.Contains("GET www.devicehub.example/PAD/APK/com.lanravel-v1.1.apk -> 200", Log);
			// The rejected file is removed from Download, and no installer intent is sent.
			Assert.False(File.Exists(Path.Combine(Home, "Download", "com.lanravel-v1.1.apk")));
			Assert.DoesNotContain("Intent:", Log);
		}

		[Fact]
		public void UpdateWithoutPermissionOpensTheBrowser()
		{
			Update("1.1", "0", null);
			Device.Start(typeof(SplashActivity));
			Printed("Dialog: Consentire a lanraVel");
			Do("dialog negative");
			Printed("Dialog: Nuovo aggiornamento disponibile!");
			// The update is accepted, but the second permission prompt is refused, so the app
			// opens the APK address in the browser instead of downloading it.
			Do("dialog positive");
			Printed("Dialog: Consentire a lanraVel");
			Do("dialog negative");
			Printed("Browser: http://www.devicehub.example/PAD/APK/com.lanravel-v1.1.apk");
		}
	}
}
