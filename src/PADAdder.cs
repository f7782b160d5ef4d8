/*
 * Lets a signed-in user add a PAD by name and UUID. A click first refuses the guest and empty
 * fields. It then appends the new PAD to the shared MainActivity.PADs list and posts the whole
 * list as JSON, with the email and pin, to the server's AggiornaPADs.php. A reply containing OK
 * keeps the PAD and closes the screen. Any other reply takes the PAD back out of the list, then
 * either sends the user to Login (on LOGIN_ERROR) or shows the reply in an alert.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Widget;
using Newtonsoft.Json;
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace lanraVel
{
    /// <summary>
    /// With NoHistory the activity is dropped from the back stack once the user leaves it, so
    /// leaving for Login does not bring this screen back later.
    /// </summary>
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, NoHistory = true)]
    public class PADAdder : Activity
    {
        //EditText del nome e dell' UUID del nuovo PAD
        public EditText edt_PADName;
        public EditText edt_PADUUID;

        //Bottone per aggiungere il PAD
        public Button btn_PADAdd;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            //Collega i file XML a questo file CS
            SetContentView(Resource.Layout.activity_padadder);

            //Collega gli EditText del nome e dell' UUID
            edt_PADName = FindViewById<EditText>(Resource.Id.edt_PADName);
            // Only the name is capped, at 20 characters; the UUID field has no length filter.
            edt_PADName.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(20) });
            edt_PADUUID = FindViewById<EditText>(Resource.Id.edt_PADUUID);

            //Collega il bottone per aggiungere il PAD
            btn_PADAdd = FindViewById<Button>(Resource.Id.btn_PADAdd);
            btn_PADAdd.Click += delegate { Btn_PADAdd_OnClick(); };
        }

        public void Btn_PADAdd_OnClick()
        {
            //Il Guest non può aggiungere PAD
            if (MainActivity.IsGuest)
            {
                ShowToast("Sei autenticato con le credenziali del Guest...\nLe tue funzioni sono limitate!");
                return;
            }

            //Nome e UUID non vuoti (i ":" dell' UUID vengono tolti)
            string Name = edt_PADName.Text.Trim();
            // Removing the colons makes "AA:BB:CC:DD:EE:FF" and "AABBCCDDEEFF" give the same
            // stored UUID.
            string UUID = edt_PADUUID.Text.Replace(":", "").Trim();
            if (Name == "" || UUID == "")
            {
                ShowToast("Inserisci il nome e l' UUID del PAD");
                return;
            }

            PAD NewPAD = new PAD(Name, UUID, DateTime.Now);
            // The PAD is added before the upload because the posted JSON is serialized from
            // MainActivity.PADs itself; on any failed reply it is removed again below, so the list
            // stays as the server has it.
            MainActivity.PADs.Add(NewPAD);

            //Invia la lista aggiornata dei PAD
            using (WebClient c = new WebClient())
            {
                string PHPLink = MainActivity.Website + "AggiornaPADs.php";
                NameValueCollection Values = new NameValueCollection();
                Values["email"] = MainActivity.Email;
                Values["pin"] = MainActivity.Pin;
                Values["pads"] = JsonConvert.SerializeObject(MainActivity.PADs);

                string response;
                // A WebException's message takes the place of the reply, so a network failure
                // follows the same not-OK path and ends in the alert.
                try { response = Encoding.Default.GetString(c.UploadValues(PHPLink, Values)); }
                catch (WebException ex) { response = ex.Message; }

                // Success is tested with Contains, so any reply with OK anywhere in it counts as
                // accepted.
                if (!response.Contains("OK"))
                {
                    MainActivity.PADs.Remove(NewPAD);
                    if (response.Contains("LOGIN_ERROR")) { ShowToast("C'è stato un problema durante l'accesso all'account..."); StartActivity(new Intent(this, typeof(Login))); OverridePendingTransition(Resource.Animation.slide_from_right, Resource.Animation.slide_to_left); }
                    else { ShowAlert("Errore!", response); }
                    return;
                }
            }

            //Si ritorna alla lista dei PAD
            Finish();
            OverridePendingTransition(Resource.Animation.fade_in, Resource.Animation.slide_to_left);
        }

        //Mostra un Toast
        public void ShowToast(string Message) { Toast.MakeText(Application.Context, Message, ToastLength.Short).Show(); }

        //Mostra un AlertDialog
        public void ShowAlert(string Title, string Message)
        {
            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
            alert.SetCancelable(false);
            alert.SetTitle(Title);
            alert.SetMessage(Message);
            alert.SetPositiveButton("OK", (senderAlert, args) => { });
            alert.Show();
        }
    }
}
