using System.IO;
using Android.App;
using Xunit;

namespace lanraVel.Tests
{
	public class AccountTests : DeviceTest
	{
		[Fact]
		public void SignupChecksRegistersAndLogsInTheFirstTime()
		{
			Device.Start(typeof(MainActivity));
			Shows("[Signup]");
			// The fields are fixed one at a time, so each click reaches the next check in order:
			// email, username, pin length, then matching pins.
			Do("type edt_SignupEmail mario@");
			Do("click btn_Signup");
			Printed("Toast: L' email inserita non è valida");
			Do("type edt_SignupEmail Mario@Rossi.it");
			Do("click btn_Signup");
			Printed("Toast: L' UserName inserito non è valido");
			Do("type edt_SignupUsername Mario");
			Do("type edt_SignupPin 123");
			Do("click btn_Signup");
			Printed("Toast: Il Pin inserito non è valido");
			Do("type edt_SignupPin 1234");
			Do("type edt_SignupPin2 4321");
			Do("click btn_Signup");
			Printed("Toast: I Pin inseriti sono diversi");
			Do("type edt_SignupPin2 1234");
			Do("click btn_Signup");
			Printed("Mail a mario@rossi.it: attiva il tuo account lanraVel: http://www.devicehub.example/PAD/Attiva.php?email=mario%40rossi.it");
			Printed("Toast: Riceverai a breve una email");
			// After signup the login screen opens with the email already filled in.
			Shows("edt_LoginEmail EditText \"mario@rossi.it\"");
			// The pin is saved in the stub's shared preferences file,
			// Documents/shared_prefs/lanraVel.json under the test home folder.
			Assert.Contains("\"Pin\":\"1234\"", File.ReadAllText(Path.Combine(Home, "Documents/shared_prefs/lanraVel.json")));
			Do("click btn_Login");
			Printed("Toast: L' utente non è stato ancora attivato...");
			// Login.php answers USER_NOT_ACTIVATED until Attiva.php sets Active, so the second
			// login succeeds only after this call.
			Get("Attiva.php?email=mario%40rossi.it");
			Do("click btn_Login");
			Printed("Toast: Benvenuto Mario!");
			// Shown without "gone", the no-PAD row is visible because the new account's PADs list
			// is "[]".
			Shows("TableRow_NessunPAD TableRow\n");
		}

		[Fact]
		public void SignupOfAKnownEmailIsRefused()
		{
			Account("anna@rossi.it", "1111", false);
			Device.Start(typeof(MainActivity));
			Do("click btn_SignupLogin");
			Do("click btn_LoginSignup");
			Shows("[Signup]");
			Do("type edt_SignupEmail anna@rossi.it");
			Do("type edt_SignupUsername Anna");
			Do("type edt_SignupPin 2222");
			Do("type edt_SignupPin2 2222");
			Do("click btn_Signup");
			Printed("Toast: Questa Email è già stata registrata!");
		}

		[Fact]
		public void LoginChecksTheFieldsAndTheCredentials()
		{
			Account("luigi@verdi.it", "5678", true, new PAD("Casa", "AABBCCDDEEFF", System.DateTime.Now));
			// The saved pin 0000 is wrong, so the automatic login at start fails and leaves 0000
			// in the pin field.
			File.WriteAllText(Path.Combine(Home, "Documents/shared_prefs/lanraVel.json"), "{\"Email\":\"luigi@verdi.it\",\"Pin\":\"0000\",\"Username\":\"Luigi\"}");
			Device.Start(typeof(MainActivity));
			Printed("Toast: Le credenziali inserite non sono corrette.\\nDevi rieseguire il Login...");
			Shows("edt_LoginPin EditText \"0000\"");
			Do("type edt_LoginEmail luigi@");
			Do("click btn_Login");
			// Login reports field errors in an "Errore!" dialog, unlike Signup's toasts, and
			// "dialog positive" closes it before the next try.
			Printed("Dialog: Errore! | L' email inserita non è valida [OK]");
			Do("dialog positive");
			Do("type edt_LoginEmail luigi@verdi.it");
			Do("type edt_LoginPin 56");
			Do("click btn_Login");
			Printed("Dialog: Errore! | Il Pin inserito non è valido [OK]");
			Do("dialog positive");
			Do("type edt_LoginPin 9999");
			Do("click btn_Login");
			Printed("Toast: Le credenziali inserite non sono corrette");
			Do("type edt_LoginPin 5678");
			Do("click btn_Login");
			Printed("Toast: Bentornato luigi!");
			// The UUID stored without colons is shown with a colon every two characters:
			// AABBCCDDEEFF becomes AA:BB:CC:DD:EE:FF.
			Shows("TextView_UUID TextView \"AA:BB:CC:DD:EE:FF\"");
		}

		[Fact]
		public void GuestIsWarnedAndCannotChangePADs()
		{
			Account("guest@devicehub.example", "0000", false, new PAD("Demo", "112233445566", System.DateTime.Now));
			Device.Start(typeof(Login));
			Do("type edt_LoginEmail guest@devicehub.example");
			Do("type edt_LoginPin 0000");
			Do("click btn_Login");
			Printed("Toast: Sei autenticato con le credenziali del Guest...\\nLe tue funzioni sono limitate!");
			Printed("Toast: Bentornato Guest!");
			Shows("TextView_Nome TextView \"Demo\"");
			Do("longitem lst_PAD 0");
			Printed("Toast: Sei autenticato con le credenziali del Guest");
			// The adder screen still opens for the guest, but its click stops at the guest check,
			// so the UUID never reaches the accounts file.
			Do("menu btn_Add");
			Shows("[PADAdder]");
			Do("type edt_PADName Mio");
			Do("type edt_PADUUID 665544332211");
			Do("click btn_PADAdd");
			Printed("Toast: Sei autenticato con le credenziali del Guest");
			Assert.DoesNotContain("665544332211", Users);
		}

		[Fact]
		public void ResetSendsANewPin()
		{
			Account("luigi@verdi.it", "5678", false);
			Device.Start(typeof(Login));
			Do("type edt_LoginEmail luigi");
			Do("click btn_LoginReset");
			Printed("Dialog: Errore! | L' email inserita non è valida");
			Do("dialog positive");
			Do("type edt_LoginEmail luigi@verdi.it");
			Do("click btn_LoginReset");
			// Reset asks for confirmation first; "dialog positive" presses Conferma.
			Printed("Dialog: lanraVel - Procedura di Reset | Sei sicuro di voler ripristinare il Pin dell'Account collegato a luigi@verdi.it? [Conferma] [Annulla]");
			Do("dialog positive");
			// The server draws a random four-digit pin, so the expected text stops before it.
			Printed("Mail a luigi@verdi.it: il tuo nuovo Pin è ");
			Printed("Toast: Il Pin è stato resettato.");
			Assert.DoesNotContain("\"Pin\":\"5678\"", Users);
			// For an unknown email the server's Change returns USER_NOT_FOUND, which the app shows
			// as the not-found toast.
			Do("type edt_LoginEmail nessuno@verdi.it");
			Do("click btn_LoginReset");
			Printed("Dialog: lanraVel - Procedura di Reset");
			Do("dialog positive");
			Printed("Toast: L' utente non è stato trovato!");
		}

		[Fact]
		public void SavedCredentialsLogInByThemselves()
		{
			Account("luigi@verdi.it", "5678", true, new PAD("Casa", "AABBCCDDEEFF", System.DateTime.Now), new PAD("Ufficio", "A1B2C3D4E5F6", System.DateTime.Now));
			Device.Start(typeof(MainActivity));
			Printed("AppCenter evento: MainActivity_OnCreate: luigi ha effettuato l'accesso!");
			Printed("AppCenter: utente luigi@verdi.it");
			// With PADs present, the no-PAD row is hidden and no Login activity is started.
			Shows("TableRow_NessunPAD TableRow gone");
			Shows("TextView_Nome TextView \"Ufficio\"\n        TextView_UUID TextView \"A1:B2:C3:D4:E5:F6\"");
			Assert.DoesNotContain("Activity: Login", Log);
			Do("back");
			Printed("Dispositivo spento");
		}

		/// <summary>
		/// Login and Signup must agree. An address needs a non-empty part before "@", no spaces and
		/// a dot in the domain. So "mario@dominio" fails, while "+" and a two-part ending like
		/// ".co.uk" pass.
		/// </summary>
		[Theory]
		[InlineData("mario.rossi@dominio.co.uk", true)]
		[InlineData("a+b@c.it", true)]
		[InlineData("mario@dominio", false)]
		[InlineData("mario rossi@dominio.it", false)]
		[InlineData("@dominio.it", false)]
		[InlineData("", false)]
		public void EmailCheck(string email, bool valid)
		{
			Assert.Equal(valid, new Login().CheckEmail(email));
			Assert.Equal(valid, new Signup().CheckEmail(email));
		}

		[Fact]
		public void TrackEventKeepsOnlyItsCharacters()
		{
			// Characters outside TrackEvent's kept set become spaces: "città_x.y-z/#" prints as
			// "citt _x.y-z  ", with à, "/" and "#" each replaced. The opening è, the apostrophe,
			// colon, brackets, comma and "!" are kept.
			MainActivity.TrackEvent("è l'ora: (1,2) [ok]! città_x.y-z/#");
			Printed("AppCenter evento: è l'ora: (1,2) [ok]! citt _x.y-z  \n");
		}
	}
}
