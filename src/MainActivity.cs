using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Widget;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using Android.Views;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

using System.Collections.Specialized;

namespace lanraVel
{
	[Activity(Label = "@string/app_name", Theme = "@style/AppTheme", WindowSoftInputMode = Android.Views.SoftInput.AdjustResize)]

	public class MainActivity : Activity
    {
        /// <summary>
        /// Page names are appended directly to this value, so it must end with "/".
        /// </summary>
        public static string Website = "http://www.devicehub.example/PAD/"; //sito o locale da chiamare

        //Lista dei PAD collegati
        public static List<PAD> PADs = new List<PAD>();

		//Finestra di mostra se non ci sono PAD
		public TextView lbl_Website;

		//Lista degli elementi
		public ListView lst_PAD;

		//Variabili dell' Username e della mail
		public static string Username;
		public static string Email;
        public static string Pin;
        public static bool IsGuest = false;

		//Smiley di AndroidPAnE
		public static string[] Smiley;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			//Collega i file XML a questo file CS
			if (PADs.Count == 0) { SetContentView(Resource.Layout.activity_main); }
			else { SetContentView(Resource.Layout.activity_main); }

			//Collega la ListView a questo file CS
			lst_PAD = FindViewById<ListView>(Resource.Id.lst_PAD);

			//Imposta gli eventi onClick e onLongClick
			lst_PAD.ItemClick += Lst_PAD_ItemClick;
			lst_PAD.ItemLongClick += Lst_PAD_ItemLongClick;

			lbl_Website = FindViewById<TextView>(Resource.Id.lbl_Website);

            ISharedPreferences Preference = Application.Context.GetSharedPreferences("lanraVel", FileCreationMode.Private);

            Username = Preference.GetString("Username", null);
			Email = Preference.GetString("Email", null);
			Pin = Preference.GetString("Pin", null);

			// If any saved credential is missing, Signup opens. Otherwise the same login request
			// as in Login is repeated with the stored values.
			if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Email) || string.IsNullOrEmpty(Pin)) { StartActivity(new Intent(this, typeof(Signup))); OverridePendingTransition(Resource.Animation.slide_from_right, Resource.Animation.slide_to_left); }
			else
			{
				string PHPLink = Website + "Login.php";
				string Parameters = "?";
				Parameters += "email=" + Uri.EscapeDataString(Email);
				Parameters += "&pin=" + Uri.EscapeDataString(Pin);
				// This call is synchronous, so OnCreate does not continue until the response has
				// been read or has failed.
				string response = GETRequest(PHPLink + Parameters);

				// The response format is the same as in Login: "OK " followed by a JSON array
				// whose element 2 is the PAD list and element 6 is the smileys.
				if (response.Contains("OK "))
				{
					response = response.Remove(0, 3);
					string[] ResponseSplitted = JsonConvert.DeserializeObject<string[]>(response);

					IsGuest = (ResponseSplitted[0] == "19"); //Controlla se è il Guest
					Username = ResponseSplitted[1];

					//Si prende la lista dei PAD collegati e trasforma da Json a string
					PADs = JsonConvert.DeserializeObject<List<PAD>>(ResponseSplitted[2]);

					//Si prende gli smiley e trasforma da Json a string
					Smiley = JsonConvert.DeserializeObject<string[]>(ResponseSplitted[6]);

					ISharedPreferencesEditor Edit = Preference.Edit();
					Edit.PutString("Username", Username);
					// Only Username is rewritten. Email and Pin stay as Login saved them.
					Edit.Commit();

                    // The text goes through TrackEvent's character filter before it is sent.
                    TrackEvent("MainActivity_OnCreate: " + Username + " ha effettuato l'accesso!");
				}
				else
				{
					if (response.Contains("LOGIN_ERROR")) { ShowToast("Le credenziali inserite non sono corrette.\nDevi rieseguire il Login..."); }
					else if (response.Contains("USER_NOT_ACTIVATED")) { ShowToast("L'utente non è stato ancora attivato...\nSegui il link ricevuto per email"); }
					else { ShowAlert("Errore!", response); }

					// Any failure, including an empty response, sends the user to Login.
					StartActivity(new Intent(this, typeof(Login))); OverridePendingTransition(Resource.Animation.slide_from_right, Resource.Animation.slide_to_left);
				}
			}

            // This runs on every path, including when Email is null because no credentials were
            // saved.
            Microsoft.AppCenter.AppCenter.SetUserId(Email);
		}

		//Serve per far accettare nuovamente i permessi se rifiutati
		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults)
		{
			// Forwarding the result to Xamarin.Essentials lets its pending permission requests
			// complete.
			Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}

        protected override void OnResume()
        {
            base.OnResume();

            //Se non si è ancora loggati per qualche motivo apre la finestra di Login / Registrati
            if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Email) || string.IsNullOrEmpty(Pin)) { StartActivity(new Intent(this, typeof(Signup))); }

			//Si riassegna l' Adapter="ListView" ancora nel caso di ritorno da un' Activity la prima volta che esegue il Login
			PADListAdapter mAdapter = new PADListAdapter(this, PADs);

			//Controlla se ci sono dispositivi associati
			if (mAdapter.Count > 0)
			{
				//Nasconde il TableRow che ha il messaggio di benvenuto
				FindViewById<TableRow>(Resource.Id.TableRow_NessunPAD).Visibility = ViewStates.Gone;

				//Fa apparire la lista
				FindViewById<ListView>(Resource.Id.lst_PAD).Visibility = ViewStates.Visible;
				// The adapter is assigned only when there are items. When the list is empty it is
				// just hidden, and the previous adapter stays attached.
				lst_PAD.Adapter = mAdapter;
			}
			else
			{
				//Fa apparire la TableRow che ha il messaggio di benvenuto
				FindViewById<TableRow>(Resource.Id.TableRow_NessunPAD).Visibility = ViewStates.Visible;

				//Nasconde la lista
				FindViewById<ListView>(Resource.Id.lst_PAD).Visibility = ViewStates.Gone;
			}
        }

        //Crea la Toolbar con il pulsante "Aggiungi PAD"
        public override bool OnCreateOptionsMenu(IMenu menu)
		{
			//Collega il file XML alla toolbar
			MenuInflater.Inflate(Resource.Menu.toolbar, menu);
			return base.OnCreateOptionsMenu(menu);
		}

		//Si aziona al click di un item dalla Toolbar
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				//Apre l' Activity per aggiungere un nuovo PAD
				case Resource.Id.btn_Add: StartActivity(new Intent(this, typeof(PADAdder))); OverridePendingTransition(Resource.Animation.fade_in, Resource.Animation.slide_to_left); return true;

				default: return base.OnOptionsItemSelected(item);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
		}

		//Funzione per uscire dall' app quando si preme indietro
		public override void OnBackPressed()
		{
			Finish();

			// Finish, then a 700 ms pause, then the process is killed. This means the static
			// fields start over on the next launch.
			Thread.Sleep(700);
			Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
		}

		//Funzione per attendere x Millisecondi
		public async Task PutTaskDelay(int delay) { await Task.Delay(delay); }

		//Controlla se cliccano sopra ad un PAD
		private void Lst_PAD_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			// Clicks are disabled while the synchronous request below runs, and re-enabled at the
			// end whatever the outcome.
			lst_PAD.Clickable = false;

			//Prende il textView dell' UUID
			string Selected = e.View.FindViewById<TextView>(Resource.Id.TextView_UUID).Text;

			PAD SelectedPAD = null;
			//Si prende il modello del PAD corrispondente
			for (int i = 0; i < PADs.Count; i++)
			{
				// The list shows the UUID with colons, so they are removed to compare with
				// DeviceUUID. For example, "AA:BB:CC" is compared as "AABBCC".
				if (PADs[i].DeviceUUID.Equals(Selected.Replace(":", "")))
				{
					SelectedPAD = PADs[i];
					break;
				}
			}

			if (SelectedPAD != null)
			{
				try
				{
					using (WebClient wc = new WebClient())
					{
						string response = wc.DownloadString(Website + "ControllaPAD.php" + "?pad=" + System.Uri.EscapeDataString(SelectedPAD.DeviceUUID));
						if (response.Contains("PAD_ERROR"))
						{
							ShowToast("Il PAD selezionato non ha ancora inviato nessun dato!");
						}
						else
						{
                            //Si prende il Dettaglio24H per vedere se è attivo
                            string[] ResponseSplitted = response.Split(',');
                            if (ResponseSplitted[1].Contains("true")) { SelectedPAD.DS = true; }

							Intent PADActivitySender = new Intent(this, typeof(PADViewer));
							// PADViewer receives the PAD as a JSON string extra.
							PADActivitySender.PutExtra("PAD", JsonConvert.SerializeObject(SelectedPAD));
							StartActivity(PADActivitySender);

							OverridePendingTransition(Resource.Animation.slide_from_right, Resource.Animation.fade_out);
						}
					}
				}
				catch { }
			}

			lst_PAD.Clickable = true;

		}

		//Controlla se cliccano a lungo sopra un PAD
		private void Lst_PAD_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
		{
			// Guests can neither rename nor delete.
			if (!IsGuest)
			{
				//Prende il textView dell' UUID
				string Selected = e.View.FindViewById<TextView>(Resource.Id.TextView_UUID).Text;

				PAD SelectedPAD = null;
				int SelectedPADI = 0;
				//Si prende il modello del PAD corrispondente
				for (int i = 0; i < PADs.Count; i++)
				{
					if (PADs[i].DeviceUUID.Equals(Selected.Replace(":", "")))
					{
						SelectedPAD = PADs[i];
						// The index is kept so the rename callback writes into the same list slot.
						SelectedPADI = i;
						break;
					}
				}

				//Apre la finestra di dialogo con le opzioni disponibili
				if (SelectedPAD != null)
				{
					String[] Items = { "Rinomina", "Elimina" };
					Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
					alert.SetTitle("Operazioni per \"" + SelectedPAD.DeviceName + "\"");
					alert.SetCancelable(true);
					alert.SetItems(Items, (obj, ev) =>
					{
						//Premuto Rinomina
						if (ev.Which == 0)
						{
							//Rinomina
							LinearLayout RenameLayout = new LinearLayout(this);
							RenameLayout.SetPadding(30, 0, 30, 0);

							//Rinomina - EditText
							EditText edt_Rename = new EditText(this);
							edt_Rename.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
							edt_Rename.ImeOptions = Android.Views.InputMethods.ImeAction.Done;
							edt_Rename.InputType = Android.Text.InputTypes.TextFlagCapWords;
							// Names are limited to 20 characters.
							edt_Rename.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(20) });
							edt_Rename.Hint = "Nome";
							edt_Rename.Text = SelectedPAD.DeviceName;
							RenameLayout.AddView(edt_Rename);

							Android.App.AlertDialog.Builder alert2 = new Android.App.AlertDialog.Builder(this);
							alert2.SetCancelable(false);
							alert2.SetTitle(SelectedPAD.DeviceName);
							alert2.SetMessage("Inserisci il nuovo nome:");
							alert2.SetView(RenameLayout);
							alert2.SetPositiveButton("Rinomina", (senderAlert, args) =>
							{
								// The local list is changed before the upload.
								PADs[SelectedPADI].DeviceName = edt_Rename.Text.ToString();

								using (WebClient c = new WebClient())
								{
									string PHPLink = Website + "AggiornaPADs.php";
									NameValueCollection Values = new NameValueCollection();
									Values["email"] = Email;
									Values["pin"] = Pin;
									// The whole PAD list is sent, not just the changed item, so
									// the server receives the full current set.
									Values["pads"] = JsonConvert.SerializeObject(PADs);

									string response;
									try { response = Encoding.Default.GetString(c.UploadValues(PHPLink, Values)); }
									catch (WebException ex) { response = ex.Message; }

									if (!response.Contains("OK"))
									{
										if (response.Contains("LOGIN_ERROR")) { ShowToast("C'è stato un problema durante l'accesso all'account..."); StartActivity(new Intent(this, typeof(Login))); OverridePendingTransition(Resource.Animation.slide_from_right, Resource.Animation.slide_to_left); }
										else { ShowAlert("Errore!", response); }
									}
								}
								// OnResume is called directly to rebuild the adapter and switch
								// between the list and the empty-state row.
								OnResume();
							});

							alert2.SetNegativeButton("Annulla", (senderAlert, args) => { });
							RunOnUiThread(() => { alert2.Show(); });
						}
						//Premuto Elimina
						else if (ev.Which == 1)
						{
							Android.App.AlertDialog.Builder alert2 = new Android.App.AlertDialog.Builder(this);
							alert2.SetCancelable(false);
							alert2.SetTitle(SelectedPAD.DeviceName);
							alert2.SetMessage(GetString(Resource.String.Eliminait));
							alert2.SetPositiveButton(GetString(Resource.String.Conferma), (senderAlert, args) =>
							{
								// The PAD is removed by reference, so it is the exact object found
								// by the UUID search.
								PADs.Remove(SelectedPAD);

								using (WebClient c = new WebClient())
								{
									string PHPLink = Website + "AggiornaPADs.php";
									NameValueCollection Values = new NameValueCollection();
									Values["email"] = Email;
									Values["pin"] = Pin;
									Values["pads"] = JsonConvert.SerializeObject(PADs);

									string response;
									try { response = Encoding.Default.GetString(c.UploadValues(PHPLink, Values)); }
									catch (WebException ex) { response = ex.Message; }

									if (!response.Contains("OK")) { if (response.Contains("LOGIN_ERROR")) { ShowToast("C'è stato un problema durante l'accesso all'account..."); StartActivity(new Intent(this, typeof(Login))); OverridePendingTransition(Resource.Animation.slide_from_right, Resource.Animation.slide_to_left); } else { ShowAlert("Errore!", response); } }
								}
								OnResume();
							});

							alert2.SetNegativeButton(GetString(Resource.String.Annulla), (senderAlert, args) => { });
							RunOnUiThread(() => { alert2.Show(); });
						}
					});

					RunOnUiThread(() => { alert.Show(); });
				}
			}
			else { ShowToast("Sei autenticato con le credenziali del Guest...\nLe tue funzioni sono limitate!"); }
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

		//Funzione per tracciare gli eventi da AppCenter
		public static void TrackEvent(string Event)
		{
			// Only characters on this list are kept. Anything else becomes a space, so the length
			// does not change. For example, "a@b" becomes "a b".
			var temp = new StringBuilder();

			foreach (var character in Event)
			{
				if (character >= '0' && character <= '9')
					temp.Append(character);
				else if (character >= 'A' && character <= 'Z')
					temp.Append(character);
				else if (character >= 'a' && character <= 'z')
					temp.Append(character);
				else if (character == '.' || character == '_')
					temp.Append(character);
				else if (character == ' ' || character == '-' || character == ':')
					temp.Append(character);
				else if (character == '(' || character == ')' || character == '\'' || character == '!' || character == 'è' || character == ',' || character == '[' || character == ']')
					temp.Append(character);
				else
					temp.Append(' ');
			}

            Microsoft.AppCenter.Analytics.Analytics.TrackEvent(temp.ToString());
        } 

		//La richiesta GET
		public string GETRequest(string url)
		{
			try
			{
				HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
				request.Method = "GET";
				byte[] sentData = Encoding.UTF8.GetBytes("");
				request.ContentLength = sentData.Length;
				request.UserAgent = "lanraVel User-Agent";
				request.KeepAlive = false;

				// This is the blocking version of Login.GETRequest, with the same headers and the
				// same "" result on any exception.
				var response = (HttpWebResponse)request.GetResponse();
				var streamReader = new StreamReader(response.GetResponseStream());

				var result = streamReader.ReadToEnd();
				return result.Trim();
			}
			catch (System.Exception) { return ""; }
		}
    }

	/// <summary>
	/// Classe per la lista del Padfile
	/// </summary>
	public class PAD
	{
		/// <summary>
		/// Fields not set by the constructor start with the defaults declared below.
		/// </summary>
		public PAD(string Name, string UUID, DateTime DT) { DeviceName = Name; DeviceUUID = UUID; CreationDate = DT; }

		public string DeviceName;
		public string DeviceUUID;
		public DateTime CreationDate;

		public bool Trifase;
		public bool DailyReport;
		public bool DailyReportError;
        public bool TelegramAlert;
		public int ProdMin;
		public int RecordMin;

        //Per controllare se ha il dettaglio 24H attivo
        public bool DS = false;

		//Si ferma il primo startupreport dopo che ha ricevuto il GET da lanraVel
		public bool Report = true;
		public string Uscita1 = "/";
		public string Uscita2 = "/";
        public string Dettagli = "/";

        public bool StartupReport = true;

		public string Temp1 = "Temp. 1";
		public string Temp2 = "Temp. 2";
	}

	public class PADListAdapter : BaseAdapter<PAD>
	{
		public List<PAD> mItems;
		private Context mContext;

		public PADListAdapter(Context context, List<PAD> items) { mItems = items; mContext = context; }
        
		public override int Count { get { return mItems.Count; } }
		/// <summary>
		/// The position doubles as the item id, so ids are not stable across changes to the list.
		/// </summary>
		public override long GetItemId(int position) { return position; }
		public override PAD this[int position] { get { return mItems[position]; } }

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			View row = convertView;
			if (row == null)
			{
				//Collega l' XML alla ListView
				row = LayoutInflater.From(mContext).Inflate(Resource.Layout.rowlayout, null, false);
			}

			//Nome
			TextView Device_Name = row.FindViewById<TextView>(Resource.Id.TextView_Nome);
			Device_Name.Text = mItems[position].DeviceName;

			//UUID
			TextView Device_UUID = row.FindViewById<TextView>(Resource.Id.TextView_UUID);
			string TmpUUID = mItems[position].DeviceUUID;
			// A colon is inserted every two characters. For example, "AABBCC" gets ":" at 2 to
			// become "AA:BBCC", then at 5 to become "AA:BB:CC", and the loop stops at 8.
			for (int i = 2; i < TmpUUID.Length; i += 3)
			{
				TmpUUID = TmpUUID.Insert(i, ":");
			}
			Device_UUID.Text = TmpUUID;

			ImageView img = row.FindViewById<ImageView>(Resource.Id.imageview_smiley);

			return row;
		}
	}
}
