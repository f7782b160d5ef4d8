/*
 * Runs an Android sign-up screen that checks an email, a user name and a repeated four-character
 * PIN, then sends them as a GET query to the server's Signup.php. OnCreate binds the views and
 * routes both buttons' clicks to their handlers. On submit, the checks run first, then a spinner
 * shows while GETRequest waits for the server's text reply. The reply text picks the outcome: a
 * registered user is copied into MainActivity's static fields and shared preferences before the
 * login screen opens, while other replies show a toast or an alert.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace lanraVel
{
    /// <summary>
    /// The signup activity
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, NoHistory = true)]
    public class Signup : Activity
    {
        #region VARIABLES

        /// <summary>
        /// View references are assigned in OnCreate and stay null until it has run.
        /// </summary>
        public EditText edt_SignupEmail;
        public EditText edt_SignupUsername;
        public EditText edt_SignupPin;
        public EditText edt_SignupPin2;
        public Button btn_Signup;
        public TextView btn_SignupLogin;
        #endregion

        #region BASE METHODS

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Android requires window features to be requested before SetContentView, so this must
            // come first.
            RequestWindowFeature(WindowFeatures.ActionBar);
            ActionBar.Hide();

            SetContentView(Resource.Layout.activity_signup);

            edt_SignupEmail = FindViewById<EditText>(Resource.Id.edt_SignupEmail);
            edt_SignupUsername = FindViewById<EditText>(Resource.Id.edt_SignupUsername);
            edt_SignupPin = FindViewById<EditText>(Resource.Id.edt_SignupPin);
            edt_SignupPin2 = FindViewById<EditText>(Resource.Id.edt_SignupPin2);

            btn_Signup = FindViewById<Button>(Resource.Id.btn_Signup);
            // Anonymous delegates are used, so these handlers cannot later be detached by
            // reference.
            btn_Signup.Click += delegate { Btn_Signup_OnClick(); };
            btn_SignupLogin = FindViewById<TextView>(Resource.Id.btn_SignupLogin);
            btn_SignupLogin.Click += delegate { Btn_SignupLogin_OnClick(); };
        }

        /// <summary>
        /// Disable back button
        /// </summary>
        public override void OnBackPressed()
        {

        }

        #endregion

        #region ACTIVITY METHODS

        public async void Btn_Signup_OnClick()
        {
            // Checks stop at the first failure and show one toast; later fields are not looked at.
            if (CheckEmail(edt_SignupEmail.Text) == false)
            {
                ShowToast("L' email inserita non è valida");
                return;
            }
            if (edt_SignupUsername.Text == "")
            {
                ShowToast("L' UserName inserito non è valido");
                return;
            }
            // Only the length is checked here, so the PIN must be exactly four characters; a PIN
            // of length 3 or 5 is rejected.
            if (edt_SignupPin.Text.Length != 4)
            {
                ShowToast("Il Pin inserito non è valido");
                return;
            }
            // This runs after the length check, so the second field only needs to equal the first.
            if (edt_SignupPin.Text != edt_SignupPin2.Text)
            {
                ShowToast("I Pin inseriti sono diversi");
                return;
            }

            //Hide keyboard
            Window.DecorView.ClearFocus();

            //Show progress
            var progress = new ProgressDialog(this);
            progress.Indeterminate = true;
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.SetMessage("Registrazione in corso...");
            progress.SetCancelable(false);
            progress.Show();
            // Waits 500 ms with the spinner already shown before the request starts.
            await PutTaskDelay(500);

            string address = MainActivity.Website + "Signup.php";
            string query = "?";
            // Each value is escaped with Uri.EscapeDataString, so characters such as '@', '&' or
            // spaces cannot break the query. The email is lowercased, and the same lowercased form
            // is stored on success.
            query += "email=" + Uri.EscapeDataString(edt_SignupEmail.Text.ToLower());
            query += "&username=" + Uri.EscapeDataString(edt_SignupUsername.Text);
            query += "&pin=" + Uri.EscapeDataString(edt_SignupPin.Text);
            // GETRequest returns an empty string on any failure, so no Contains check matches and
            // the else branch shows an alert with an empty message.
            string response = await GETRequest(address + query);

            //Hide progress
            progress.Dismiss();

            //Check response
            if (response.Contains("USER_REGISTRED"))
            {
                // These static fields are set only after the server confirms the registration.
                MainActivity.Username = edt_SignupUsername.Text;
                MainActivity.Email = edt_SignupEmail.Text.ToLower();
                MainActivity.Pin = edt_SignupPin.Text;

                //Save username, email and pin
                var prefs = Application.Context.GetSharedPreferences("lanraVel", FileCreationMode.Private);
                var prefEditor = prefs.Edit();
                prefEditor.PutString("Username", MainActivity.Username);
                prefEditor.PutString("Email", MainActivity.Email);
                prefEditor.PutString("Pin", MainActivity.Pin);
                // Commit writes the preferences synchronously before the next screen starts.
                prefEditor.Commit();

                ShowLongToast("Riceverai a breve una email al tuo indirizzo per completare il processo...\nPer sicurezza controlla anche nello Spam");

                StartActivity(new Intent(this, typeof(Login)));

                //Start login activity
                Intent loginActivity = new Intent(this, typeof(Login));
                // The "FirstTime" extra tells the login screen that it was opened straight after
                // sign-up.
                loginActivity.PutExtra("FirstTime", true);
                StartActivity(loginActivity);

                //Close signup activity
                OverridePendingTransition(Resource.Animation.abc_slide_in_bottom, Resource.Animation.abc_slide_out_top);
                // Finish closes this screen, so it is not left under the login screen.
                Finish();
            }
            else if (response.Contains("USER_ALREADY_REGISTRED"))
            {
                ShowToast("Questa Email è già stata registrata!");
            }
            else
            {
                // Any reply not matched above is shown word for word in the alert.
                ShowAlert("Errore!", response);
            }
        }

        public void Btn_SignupLogin_OnClick()
        {
            //Start login activity
            StartActivity(new Intent(this, typeof(Login)));
            // This screen is not finished here, but the NoHistory attribute keeps it out of the
            // back stack once the user leaves it.
            OverridePendingTransition(Resource.Animation.abc_slide_in_bottom, Resource.Animation.abc_slide_out_top);
        }

        /// <summary>
        /// Check correctness of an email address
        /// </summary>
        public bool CheckEmail(string email)
        {
            // A word-character local part and domain, each with optional separator-joined parts,
            // followed by a dot and at least one more part.
            string pattern = @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*";
            return Regex.IsMatch(email, pattern) &&
                       Regex.Replace(email, pattern, String.Empty).Length == 0;
        }

        /// <summary>
        /// Show long toast
        /// </summary>
        public void ShowLongToast(String Message)
        {
            Toast.MakeText(Application.Context, Message, ToastLength.Long).Show();
        }

        /// <summary>
        /// Show short toast
        /// </summary>
        public void ShowToast(String Message)
        {
            Toast.MakeText(Application.Context, Message, ToastLength.Short).Show();
        }

        /// <summary>
        /// Show message in alert
        /// </summary>
        public void ShowAlert(String Title, String Message)
        {
            var alertDialog = new AlertDialog.Builder(this);
            alertDialog.SetCancelable(false);
            alertDialog.SetTitle(Title);
            alertDialog.SetMessage(Message);
            alertDialog.SetPositiveButton("OK", (senderAlert, args) =>
            {

            });
            alertDialog.Show();
        }

        #endregion

        #region NETWORK METHODS

        /// <summary>
        /// REST GETRequest
        /// </summary>
        public async System.Threading.Tasks.Task<string> GETRequest(string url)
        {
            try
            {
                //Set up the request
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "GET";
                // The body is empty, so ContentLength is 0.
                byte[] sentData = Encoding.UTF8.GetBytes("");
                request.ContentLength = sentData.Length;
                request.UserAgent = "lanraVel User-Agent";
                // KeepAlive false closes the connection after each call instead of reusing it.
                request.KeepAlive = false;

                //Make the call
                HttpWebResponse response = (HttpWebResponse)(await request.GetResponseAsync());
                // The body is read to the end as a string and trimmed before it is returned.
                StreamReader readStream = new StreamReader(response.GetResponseStream());
                string result = await readStream.ReadToEndAsync();

                return result.Trim();
            }
            catch (Exception)
            {
                // Every exception, including network and HTTP error statuses, is turned into an
                // empty string, which the caller treats as an unrecognised reply.
                return "";
            }
        }

        /// <summary>
        /// Delay utils
        /// </summary>
        public async System.Threading.Tasks.Task PutTaskDelay(int delay)
        {
            // The delay is in milliseconds.
            await System.Threading.Tasks.Task.Delay(delay);
        }

        #endregion
    }
}
