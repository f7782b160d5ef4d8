/*
 * Tests of the PAD list screen, run against account luigi with two PADs saved on the device, Casa
 * at index 0 and Ufficio at index 1. Each test drives list taps, long-press dialogs or the add
 * screen and checks the screen, the log and the server's users.json.
 */
using System;
using System.Net;
using Android.App;
using Xunit;

namespace lanraVel.Tests
{
	public class PADListTests : DeviceTest
	{
		public PADListTests()
		{
			Account("luigi@verdi.it", "5678", true, new PAD("Casa", "AABBCCDDEEFF", DateTime.Now), new PAD("Ufficio", "A1B2C3D4E5F6", DateTime.Now));
			Device.Start(typeof(MainActivity));
			// Waiting for the second row ensures the whole list has loaded before the test starts.
			Shows("TextView_Nome TextView \"Ufficio\"");
		}

		[Fact]
		public void OpenAPAD()
		{
			// Ufficio has no readings on the server, so the viewer does not open.
			Do("item lst_PAD 1");
			Printed("Toast: Il PAD selezionato non ha ancora inviato nessun dato!");
			// A reading 3 minutes old lets Casa open in the viewer.
			Readings("AABBCCDDEEFF", (3, "500,200,1,21.5,-1000,-1000"));
			Do("item lst_PAD 0");
			Printed("Activity: PADViewer");
			Shows("[PADViewer] lanraVel - Casa");
		}

		[Fact]
		public void RenameAndDeleteAPAD()
		{
			Do("longitem lst_PAD 0");
			Printed("Dialog: Operazioni per \"Casa\" |  | 0 Rinomina, 1 Elimina");
			Do("dialog 0");
			Printed("Dialog: Casa | Inserisci il nuovo nome: | - LinearLayout\\n  - EditText \"Casa\" [Rinomina] [Annulla]");
			// The 24-character name is expected back cut to its first 20 characters, both on
			// screen and in users.json.
			Do("type EditText Casa al mare con giardino");
			Do("dialog positive");
			Shows("TextView_Nome TextView \"Casa al mare con gia\"");
			Assert.Contains("Casa al mare con gia\\u0022", Users);
			Do("longitem lst_PAD 1");
			Do("dialog 1");
			Printed("Dialog: Ufficio | Sei sicuro di voler eliminare questo PAD? [Conferma] [Annulla]");
			Do("dialog positive");
			Wait(() => !Do("screen").Contains("Ufficio"));
			// The Ufficio UUID must be gone from the server's stored data, not only from the
			// screen.
			Assert.DoesNotContain("A1B2C3D4E5F6", Users);
			// After this request, the pin saved on the device is expected to fail, so the next
			// change sends the app back to Login.
			Get("ResetPin.php?email=luigi@verdi.it");
			// With Ufficio deleted, index 0 is Casa.
			Do("longitem lst_PAD 0");
			Do("dialog 1");
			Do("dialog positive");
			Printed("Toast: C'è stato un problema durante l'accesso all'account...");
			Printed("Activity: Login");
		}

		[Fact]
		public void AddAPAD()
		{
			Do("menu btn_Add");
			Shows("[PADAdder]");
			Do("type edt_PADName Garage");
			Do("click btn_PADAdd");
			// With only the name filled in, the app asks for both fields.
			Printed("Toast: Inserisci il nome e l' UUID del PAD");
			Do("type edt_PADUUID 11:22:33:44:55:66");
			Do("click btn_PADAdd");
			// The UUID is shown as typed, with colons.
			Shows("TextView_Nome TextView \"Garage\"\n        TextView_UUID TextView \"11:22:33:44:55:66\"");
			// The UUID is stored without colons.
			Assert.Contains("112233445566", Users);
		}

		[Fact]
		public void WithoutTheServerAChangeShowsTheError()
		{
			// Points the proxy at a loopback port expected to refuse, so every request fails with
			// "Connection refused".
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
			// "0" is the rename option and "1" is delete; each is confirmed with the default
			// dialog input.
			foreach (var change in new[] { "0", "1" })
			{
				Do("longitem lst_PAD 0");
				Do("dialog " + change);
				Do("dialog positive");
				Printed("Dialog: Errore! | Connection refused");
				Do("dialog positive");
			}
			Do("menu btn_Add");
			Do("type edt_PADName Garage");
			Do("type edt_PADUUID 112233445566");
			Do("click btn_PADAdd");
			Printed("Dialog: Errore! | Connection refused");
			Do("dialog positive");
			Do("back");
			Shows("[MainActivity]");
			// The failed add leaves no Garage row in the list.
			Assert.DoesNotContain("Garage", Do("screen"));
		}
	}
}
