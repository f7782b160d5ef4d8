/*
 * Signs the user in. The email and 4-character pin are validated, sent as query parameters to the
 * server's Login.php, and a reply starting with "OK " is parsed into MainActivity's static user
 * fields and saved to shared preferences before returning to MainActivity. The screen also opens
 * Signup or, after confirmation, asks ResetPin.php to reset the pin. The fields are prefilled from
 * preferences written by an earlier successful login. Network failures come back from GETRequest
 * as an empty string, so they land in the generic error alert.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views.InputMethods;
using Android.Widget;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace lanraVel
{
    /// <summary>
    /// NoHistory keeps this activity out of the back stack once the user leaves it, and the
    /// orientation is locked to portrait.
    /// </summary>
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, NoHistory = true)]
    public class Login : Activity
    {
        //EditText dell' email e del pin
        public EditText edt_LoginEmail;
        public EditText edt_LoginPin;

        //Bottoni del Login
        public Button btn_Login;
        public TextView btn_LoginSignup;
        public TextView btn_LoginReset;

        /// <summary>
        /// Read from the "FirstTime" intent extra, defaulting to false when it is absent. It only
        /// picks the welcome or welcome-back toast after a successful login.
        /// </summary>
        private bool FirstTime;

        protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
            // Window features must be requested before SetContentView, so the action bar exists
            // here and can be hidden on the next line.
            RequestWindowFeature(Android.Views.WindowFeatures.ActionBar);
            ActionBar.Hide();

			//Collega i file XML a questo file CS
			SetContentView(Resource.Layout.activity_login);

            //Si collega all' Intent della MainActivity
            FirstTime = Intent.GetBooleanExtra("FirstTime", false);

            //Collega gli EditText dell' Email e del Pin
            edt_LoginEmail = FindViewById<EditText>(Resource.Id.edt_LoginEmail);
			edt_LoginPin= FindViewById<EditText>(Resource.Id.edt_LoginPin);

            //Collega i bottoni del Login
            btn_Login = FindViewById<Button>(Resource.Id.btn_Login);
			btn_Login.Click += delegate { Btn_Login_OnClick(); };
			btn_LoginSignup = FindViewById<TextView>(Resource.Id.btn_LoginSignup);
			btn_LoginSignup.Click += delegate { Btn_LoginSignup_OnClick(); };
			btn_LoginReset = FindViewById<TextView>(Resource.Id.btn_LoginReset);
			btn_LoginReset.Click += delegate { Btn_LoginReset_OnClick(); };

            //Carica l' email e il pin (se presenti)
            ISharedPreferences Preference = Application.Context.GetSharedPreferences("lanraVel", FileCreationMode.Private);
            // These keys are written at the end of a successful login; on the first run GetString
            // returns null and the fields stay empty.
            edt_LoginEmail.Text = Preference.GetString("Email", null);
            edt_LoginPin.Text = Preference.GetString("Pin", null);
        }

        /// <summary>
        /// Left empty so the back button does nothing and the user cannot leave the login screen
        /// with it.
        /// </summary>
        public override void OnBackPressed() { }

        //Bottoni del Login:
        public async void Btn_Login_OnClick()
        {
            //Email valida e Pin di 4 caratteri
            if (!CheckEmail(edt_LoginEmail.Text.ToString()))
            {
                ShowAlert("Errore!", "L' email inserita non è valida");
                return;
            }
            // Only the character count is checked, so any 4 characters pass here and the server
            // decides whether they are right.
            if (edt_LoginPin.Text.Length != 4)
            {
                ShowAlert("Errore!", "Il Pin inserito non è valido");
                return;
            }

            Window.DecorView.ClearFocus();  //Toglie il focus dagl' EditText dell' email e del pin

            ProgressDialog progress = new ProgressDialog(this);
            progress.Indeterminate = true;
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.SetMessage("Login in corso...");
            // Non-cancelable, so the spinner blocks the screen until it is dismissed once the
            // request returns.
            progress.SetCancelable(false);
            progress.Show();

            // The spinner stays up for at least 500 ms before the request starts.
            await PutTaskDelay(500);

            string PHPLink = MainActivity.Website + "Login.php";
            string Parameters = "?";
            Parameters += "email=" + Uri.EscapeDataString(edt_LoginEmail.Text.ToString().ToLower());
            Parameters += "&pin=" + Uri.EscapeDataString(edt_LoginPin.Text.ToString());

            // GETRequest swallows every exception and returns "", which matches no branch below
            // and ends in an alert with an empty message.
            string response = await GETRequest(PHPLink + Parameters);

            progress.Dismiss();

            if (response.Contains("OK "))
            {
                // Remove(0, 3) assumes "OK " is at the very start. For example, OK
                // ["19","Ann","[...]",…] becomes a JSON string array, and elements 2 and 6 are
                // themselves JSON that is deserialized a second time.
                response = response.Remove(0, 3);
                string[] ResponseSplitted = JsonConvert.DeserializeObject<string[]>(response);

                MainActivity.IsGuest = (ResponseSplitted[0] == "19");   //Controlla se è il Guest
                MainActivity.Username = ResponseSplitted[1];
                // Lowercased the same way as the query parameter, so the saved email matches what
                // the server checked.
                MainActivity.Email = edt_LoginEmail.Text.ToString().ToLower();
                MainActivity.Pin = edt_LoginPin.Text.ToString();

                //Si prende la lista dei PAD collegati e trasforma da Json a string
                MainActivity.PADs = JsonConvert.DeserializeObject<System.Collections.Generic.List<PAD>>(ResponseSplitted[2]);

                //Si prende gli smiley e trasforma da Json a string
                MainActivity.Smiley = JsonConvert.DeserializeObject<string[]>(ResponseSplitted[6]);

                //Se è il guest mostra un avvertimento
                if (MainActivity.IsGuest) { ShowToast("Sei autenticato con le credenziali del Guest...\nLe tue funzioni sono limitate!"); }

                ISharedPreferences Preference = Application.Context.GetSharedPreferences("lanraVel", FileCreationMode.Private);
                ISharedPreferencesEditor Edit = Preference.Edit();

                Edit.PutString("Username", MainActivity.Username);
                Edit.PutString("Email", MainActivity.Email);
                Edit.PutString("Pin", MainActivity.Pin);

                // Commit writes synchronously, so the credentials are stored before MainActivity
                // starts and reads them in its OnCreate.
                Edit.Commit();

                //Toast di benvenuto nel caso nuovo Login oppure di bentornato nel caso già esistente
                if (FirstTime) { ShowToast("Benvenuto " + MainActivity.Username + "!"); }
                else { ShowToast("Bentornato " + MainActivity.Username + "!"); }

                //Si ritorna alla pagina principale
                StartActivity(new Intent(this, typeof(MainActivity)));

                // Must follow StartActivity to apply to that transition.
                OverridePendingTransition(Resource.Animation.slide_from_right, Resource.Animation.slide_to_left);

                // Finishing removes the login screen so MainActivity is shown alone.
                Finish();
            }
            else if (response.Contains("LOGIN_ERROR"))
            {
                ShowToast("Le credenziali inserite non sono corrette");
            }
            else if (response.Contains("USER_NOT_ACTIVATED"))
            {
                ShowLongToast("L' utente non è stato ancora attivato...\nSegui il link ricevuto per email");
            }
            else
            {
                ShowAlert("Errore!", response);
            }
        }

        public void Btn_LoginSignup_OnClick()
        {
            StartActivity(new Intent(this, typeof(Signup)));
            OverridePendingTransition(Resource.Animation.fade_in, Resource.Animation.slide_to_left);
        }

        /// <summary>
        /// Validates the email and then asks for confirmation; the reset request is sent only from
        /// the positive button.
        /// </summary>
        public async void Btn_LoginReset_OnClick()
        {
            //Controlla se è stata messa una email valida
            if (!CheckEmail(edt_LoginEmail.Text.ToString()))
            {
                ShowAlert("Errore!", "L' email inserita non è valida");
                return;
            }

            Window.DecorView.ClearFocus();

            // Same 500 ms pause as the login flow before the dialog appears.
            await PutTaskDelay(500);

			//Alert che chiede la conferma dell' utente per il ripristino del Pin
			Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
			alert.SetCancelable(false);
			alert.SetTitle("lanraVel - Procedura di Reset");
			alert.SetMessage("Sei sicuro di voler ripristinare il Pin dell'Account collegato a " + edt_LoginEmail.Text.ToString() + "?");
			// The email is read from the field again when Confirm is pressed, so this uses the
			// field's text at that moment.
			alert.SetPositiveButton(GetString(Resource.String.Conferma), async (senderAlert, args) =>
			{
                string PHPLink = MainActivity.Website + "ResetPin.php";

                string response = await GETRequest(PHPLink + "?email=" + (Uri.EscapeDataString(edt_LoginEmail.Text.ToString().ToLower())));

                // This checks "OK" without the trailing space that the login reply requires.
                if (response.Contains("OK")) { ShowLongToast("Il Pin è stato resettato.\nControlla la tua mail (anche nello Spam) per ottenere il Pin ripristinato!"); }
                else if (response.Contains("USER_NOT_FOUND")) { ShowToast("L' utente non è stato trovato!"); }
                else { ShowAlert("Errore!", response); }
            });
			alert.SetNegativeButton(GetString(Resource.String.Annulla), (senderAlert, args) => { });
			RunOnUiThread(() => { alert.Show(); });
        }

		public bool CheckEmail(string email)
		{
			var regex = "\\w+([-+.']\\w+)*@\\w+([-.]\\w+)*\\.\\w+([-.]\\w+)*";
			if (Regex.IsMatch(email, regex))
			{
				if (Regex.Replace(email, regex, string.Empty).Length == 0)
				{
					return true;
				}
				else { return false; }
			}
			else { return false; }
		}

		//Mostra un Toast
		public void ShowLongToast(string Message) { Toast.MakeText(Application.Context, Message, ToastLength.Long).Show(); }
		/// <summary>
		/// Uses the application context, so the toast does not depend on this activity staying
		/// alive.
		/// </summary>
		public void ShowToast(string Message) { Toast.MakeText(Application.Context, Message, ToastLength.Short).Show(); }

		//Mostra un AlertDialog
		public void ShowAlert(string Title, string Message)
		{
			// Built with the activity as context. It can only be closed with OK because it is
			// non-cancelable.
			Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
			alert.SetCancelable(false);
			alert.SetTitle(Title);
			alert.SetMessage(Message);
			alert.SetPositiveButton("OK", (senderAlert, args) => { });
			alert.Show();
		}

		//La richiesta GET
		public async Task<string> GETRequest(string url)
		{
			// Any failure, including the WebException that HttpWebRequest throws for error status
			// codes, is turned into "".
			try
			{
				HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
				request.Method = "GET";
				byte[] sentData = Encoding.UTF8.GetBytes("");
				// The request carries no body, so ContentLength is set to 0.
				request.ContentLength = sentData.Length;
				request.UserAgent = "lanraVel User-Agent";
				// KeepAlive false closes the connection after each request.
				request.KeepAlive = false;

				var response = await request.GetResponseAsync() as HttpWebResponse;
				var streamReader = new StreamReader(response.GetResponseStream());

				var result = await streamReader.ReadToEndAsync();
				// Trimming strips leading whitespace so the "OK " prefix lines up with the
				// Remove(0, 3) in the login handler.
				return result.Trim();
			}
			catch (Exception) { return ""; }
		}

		//Funzione per attendere x Millisecondi
		public async Task PutTaskDelay(int delay) { await Task.Delay(delay); }
	}
}
