/*
 * Shows live and historical readings for one device, given as a PAD object in JSON in the starting
 * intent. The screen has two gauge needles, a pager of value labels and a WebView chart. OnCreate
 * wires the controls and then calls RefreshGauge and Refresh, which fetch current values from the
 * web service through GETRequest. Refresh also uses DownloadAndInsertRecords to add new history
 * rows to a SQLite file kept per device. RefreshChart reads one day of those rows, fills an HTML
 * template from the assets and loads it; MMWebViewClient then reveals the chart and enables the
 * menu. PrepareNextRefresh runs Refresh and RefreshGauge again about 355 seconds after each
 * sample's timestamp, and RefreshDT keeps the relative-time labels current until then.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using SQLite;
using System.IO;
using System.Net;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Globalization;
using Android.Animation;
using Android.Views.Animations;

namespace lanraVel
{
	/// <summary>
	/// Portrait-only activity; AdjustResize lets the layout shrink when the keyboard opens. Most
	/// views are looked up once and kept in fields so that the async refresh methods can reach them
	/// later.
	/// </summary>
	[Activity(ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize)]
	public class PADViewer : FragmentActivity
	{
		/// <summary>
		/// Device being viewed, deserialized from the "PAD" intent extra; static so that nested
		/// types and callbacks can read it.
		/// </summary>
		public static PAD CurrentPAD;
		/// <summary>
		/// Options menu saved by OnCreateOptionsMenu; item 0 is the view toggle, which
		/// MMWebViewClient enables after the first chart load.
		/// </summary>
		public static IMenu ViewerMenu;
		/// <summary>
		/// Connection to "&lt;DeviceUUID&gt;.db" in the personal folder; holds the Record rows used
		/// by the chart.
		/// </summary>
		public SQLiteAsyncConnection db;
		/// <summary>
		/// 0 shows the gauge panel and 1 hides it; OnOptionsItemSelected switches between the two.
		/// </summary>
		public int ViewerMode;
		/// <summary>
		/// When false, the chart template gets "hideHover: 'always'," and a fill opacity of 0.0;
		/// when true, no hover line and 0.8.
		/// </summary>
		public bool ChartHover;
		/// <summary>
		/// Set by RefreshChart, or by Refresh's error path; OnCreate checks it so the chart is
		/// loaded at least once.
		/// </summary>
		public bool Refreshed;
		/// <summary>
		/// Start of the day the chart shows; ToTime is always EndOfDay(FromTime), so the window
		/// covers exactly one calendar day.
		/// </summary>
		public DateTime FromTime;
		public DateTime ToTime;

		/// <summary>
		/// Chart WebView; static because MMWebViewClient sets its visibility and background
		/// directly.
		/// </summary>
		public static WebView web_Chart;
		/// <summary>
		/// Largest chart container height seen so far; it only grows, and is used as the
		/// container's minimum height.
		/// </summary>
		public int ChartHeight;
		/// <summary>
		/// Id of the most recent RefreshChart call; a call loads its HTML only if no newer call has
		/// replaced this value in the meantime.
		/// </summary>
		public static int CurrentChart;

		/// <summary>
		/// Static panels that MMWebViewClient toggles once a chart page finishes: ll_Downloading is
		/// hidden and ll_DataGauge is shown.
		/// </summary>
		public static LinearLayout ll_Downloading;
		public static LinearLayout ll_DataGauge;
		public static LinearLayout ll_Gauge;
		public static LinearLayout ll_ChartLoading;

		/// <summary>
		/// Pager with up to five pages kept alive offscreen, so Refresh can find labels on pages
		/// that are not on screen.
		/// </summary>
		public ViewPager pager;
		public PagerAdapter pagerAdapter;

		/// <summary>
		/// Labels on the pager pages are null until Refresh's first loop finds them; lbl_ProdW
		/// being null is its signal to keep waiting.
		/// </summary>
		public TextView lbl_SelectedDate;
		public TextView lbl_ProdW;
		public TextView lbl_InfoProdW;
		public TextView lbl_ConsW;
		public TextView lbl_InfoConsW;
		public TextView lbl_DiffW;
		public TextView lbl_InfoDiffW;
		public TextView lbl_ProdkWh;
		public TextView lbl_AcckWh;
		public TextView lbl_ProdTot;
		public TextView lbl_AccTot;
		public TextView lbl_Temp;
		public TextView lbl_InfoTemp;
		public TextView lbl_Stato;
		public TextView lbl_InfoStato;
		public TextView lbl_TempDS1;
		public TextView lbl_InfoTempDS1;
		public TextView lbl_TempDS2;
		public TextView lbl_InfoTempDS2;
		public TextView lbl_Data;
		public TextView lbl_DataGauge;
		/// <summary>
		/// ChangeTR flips this flag to switch between the tr_PC row and the ll_D panel.
		/// </summary>
		public bool TrMode;
		/// <summary>
		/// False draws power data from Chart.html; true draws temperatures from ChartTemp.html.
		/// </summary>
		public bool ChartMode;
		public TableRow tr_PC;
		public TableRow tr_DS;
		public LinearLayout ll_D;
		public LinearLayout ll_TempDS1;
		public LinearLayout ll_TempDS2;
		public ImageView img_DateCustom;
		public ImageView img_HourMinus;
		public ImageView img_HourAdd;
		public ImageView img_ChartMode;
		public ImageView img_ChartHover;
		public ImageView n_prod;
		public ImageView n_cons;
		/// <summary>
		/// Source of the per-load ids stored in CurrentChart.
		/// </summary>
		public Random rnd = new Random();

		/// <summary>
		/// Angles where each needle last stopped; RotateGauge starts the next rotation from here,
		/// so the needle moves from its old position.
		/// </summary>
		public float LastProdAngle;
		public float LastConsAngle;
		/// <summary>
		/// Endless text-colour animations started by ColorAnimation; Refresh cancels and clears
		/// them before starting new ones.
		/// </summary>
		public List<ObjectAnimator> ColorAnimators = new List<ObjectAnimator>();

		/// <summary>
		/// Async void lifecycle override: setup runs first, then the first gauge, value and chart
		/// loads are awaited in order with short pauses between them.
		/// </summary>
		protected override async void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.ViewPAD);
			// Without the serialized device there is nothing to show, so the activity shows a
			// toast and closes.
			var PAD = this.Intent.GetStringExtra("PAD");
			if (PAD == null)
			{
				Toast.MakeText(Android.App.Application.Context, GetString(Resource.String.VPPADError), ToastLength.Short).Show();
				Finish();
				return;
			}

			CurrentPAD = Newtonsoft.Json.JsonConvert.DeserializeObject<PAD>(PAD);

			Title = "lanraVel - " + CurrentPAD.DeviceName;
			// Inserts a colon after every two characters; for example "A1B2C3" becomes "A1:B2:C3",
			// because each insert shifts the next slot by three.
			var Split = CurrentPAD.DeviceUUID;
			for (int i = 2; i < Split.Length; i += 3)
			{
				Split = Split.Insert(i, ":");
			}
#pragma warning disable XI0001 // Environment.GetFolderPath(SpecialFolder.Personal) can return an unexpected value on some platforms
			var folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
#pragma warning restore XI0001 // Environment.GetFolderPath(SpecialFolder.Personal) can return an unexpected value on some platforms
			// Table creation is started but not awaited; later queries on this connection depend
			// on the Record table existing.
			db = new SQLiteAsyncConnection(System.IO.Path.Combine(folder, CurrentPAD.DeviceUUID + ".db"));
			db.CreateTableAsync<Record>();

			pager = FindViewById<ViewPager>(Resource.Id.pager);
			pagerAdapter = new PADViewerAdapter(this.SupportFragmentManager, CurrentPAD.DS);
			// Five offscreen pages keep every page's views inflated, which Refresh's FindViewById
			// lookups rely on.
			pager.OffscreenPageLimit = 5;
			pager.Adapter = pagerAdapter;

			web_Chart = FindViewById<WebView>(Resource.Id.web_Chart);
			web_Chart.SetBackgroundColor(Color.Transparent);
			web_Chart.SetBackgroundColor(new Color(0));
			// Software rendering and a transparent background let the chart page draw over the
			// screen's own background.
			web_Chart.SetLayerType(LayerType.Software, null);
			web_Chart.VerticalScrollBarEnabled = false;
			web_Chart.HorizontalScrollBarEnabled = false;
			web_Chart.Settings.JavaScriptEnabled = true;
			web_Chart.SetWebViewClient(new MMWebViewClient(this));
			web_Chart.Settings.DomStorageEnabled = true;
			web_Chart.ClearCache(true);
			// Stays invisible until MMWebViewClient sees the asset page finish loading.
			web_Chart.Visibility = ViewStates.Invisible;

			// Initial state: gauge shown, the downloading panel shown and the data-time panel
			// hidden until the first chart is ready.
			ll_Gauge = FindViewById<LinearLayout>(Resource.Id.ll_Gauge);
			ll_Gauge.Visibility = ViewStates.Visible;
			ll_DataGauge = FindViewById<LinearLayout>(Resource.Id.ll_DataGauge);
			ll_DataGauge.Visibility = ViewStates.Gone;
			ll_Downloading = FindViewById<LinearLayout>(Resource.Id.ll_Downloading);
			ll_Downloading.Visibility = ViewStates.Visible;
			ll_ChartLoading = FindViewById<LinearLayout>(Resource.Id.ll_ChartLoading);

			lbl_SelectedDate = FindViewById<TextView>(Resource.Id.lbl_SelectedDate);

			img_DateCustom = FindViewById<ImageView>(Resource.Id.img_DateCustom);
			img_DateCustom.Click += (c, d) =>
			{
				ChangeDate();
			};

			img_HourMinus = FindViewById<ImageView>(Resource.Id.img_HourMinus);
			img_HourMinus.Click += (c, d) =>
			{
				SubtractDay();
			};

			img_HourAdd = FindViewById<ImageView>(Resource.Id.img_HourAdd);
			img_HourAdd.Click += (c, d) =>
			{
				AddDay();
			};

			img_ChartMode = FindViewById<ImageView>(Resource.Id.img_ChartMode);
			img_ChartMode.Click += (c, d) =>
			{
				ChangeChartMode();
			};

			img_ChartHover = FindViewById<ImageView>(Resource.Id.img_ChartHover);
			img_ChartHover.Click += (c, d) =>
			{
				ChangeChartHover();
			};

			// Picks the width of the five toolbar buttons from the screen height. For example, a
			// 1280-pixel-high, 720-pixel-wide screen uses 720/5 - 2 = 142 pixels, and a taller
			// 1080-wide screen uses 1080/6 - 3 = 177.
			var height = Android.App.Application.Context.Resources.DisplayMetrics.HeightPixels;
			int width = 100;
			if (height <= 480)
			{
				width = Android.App.Application.Context.Resources.DisplayMetrics.WidthPixels / 4 - 1;
			}
			else if (height <= 800)
			{
				width = Android.App.Application.Context.Resources.DisplayMetrics.WidthPixels / 4 - 1;
			}
			else if (height <= 1280)
			{
				width = (Android.App.Application.Context.Resources.DisplayMetrics.WidthPixels / 5) - 2;
			}
			else
			{
				width = (Android.App.Application.Context.Resources.DisplayMetrics.WidthPixels / 6) - 3;
			}
			img_DateCustom.LayoutParameters.Width = width;
			img_HourMinus.LayoutParameters.Width = width;
			img_HourAdd.LayoutParameters.Width = width;
			img_ChartMode.LayoutParameters.Width = width;
			img_ChartHover.LayoutParameters.Width = width;

			// Opens on today, from midnight to the last tick of the day.
			FromTime = DateTime.Today;
			ToTime = EndOfDay(FromTime);
			lbl_SelectedDate.Text = FromTime.ToString("dd'/'MM'/'yyyy");

			// Pauses give the pager fragments time to inflate before RefreshGauge and Refresh look
			// up their views.
			await PutTaskDelay(500);
			await RefreshGauge();
			await Refresh();
			await PutTaskDelay(1000);
			// Refresh loads the chart only when the latest sample is under 30 minutes old, so
			// without this call the chart could stay empty.
			if (!Refreshed) { await RefreshChart(); }
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			ViewerMenu = menu;
			MenuInflater.Inflate(Resource.Menu.ViewerMenu, menu);
			ViewerMenu.GetItem(0).SetIcon(Resource.Drawable.ic_settings_24dp_light);
			// Item 0 stays disabled with a loading title until MMWebViewClient enables it after
			// the first chart load.
			ViewerMenu.GetItem(0).SetTitle("Caricamento in corso...");
			ViewerMenu.GetItem(0).SetEnabled(false);

			return base.OnCreateOptionsMenu(menu);
		}

		/// <summary>
		/// Only the view toggle is handled here; other items go to the base class.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			int id = item.ItemId;
			if (id == Resource.Id.mnu_ActualView)
			{
				// Toggles between detailed and simple view; the icon and title describe the mode
				// the next tap will switch to.
				if (ViewerMode == 0)
				{
					ViewerMode = 1;
					ll_Gauge.Visibility = ViewStates.Gone;
					ViewerMenu.GetItem(0).SetIcon(Resource.Drawable.ic_view_24dp_light);
					ViewerMenu.GetItem(0).SetTitle("Visualizzazione semplificata");
				}
				else if (ViewerMode == 1)
				{
					ViewerMode = 0;
					ll_Gauge.Visibility = ViewStates.Visible;
					ViewerMenu.GetItem(0).SetIcon(Resource.Drawable.ic_view_list_24dp_light);
					ViewerMenu.GetItem(0).SetTitle("Visualizzazione dettagliata");
				}
				return true;
			}

			return base.OnOptionsItemSelected(item);
		}

		/// <summary>
		/// Back is ignored while the chart-loading overlay is visible, so the activity cannot close
		/// during a chart load.
		/// </summary>
		public override void OnBackPressed()
		{
			if (ll_ChartLoading.Visibility == ViewStates.Visible)
			{
				return;
			}

			base.OnBackPressed();
			OverridePendingTransition(Resource.Animation.slide_right_in, Resource.Animation.slide_right_out);
		}
		/// <summary>
		/// Adds one millisecond, so PutTaskDelay(500) waits 501 ms and PutTaskDelay(0) still
		/// yields.
		/// </summary>
		public static async Task PutTaskDelay(int delay)
		{
			await Task.Delay(delay + 1);
		}

		public static void ShowToast(string Message)
		{
			Toast.MakeText(Android.App.Application.Context, Message, ToastLength.Short).Show();
		}

		/// <summary>
		/// Non-cancelable dialog with a single OK button that only closes it.
		/// </summary>
		public void ShowAlert(string Title, string Message)
		{
			AlertDialog.Builder alert = new AlertDialog.Builder(this);
			alert.SetCancelable(false);
			alert.SetTitle(Title);
			alert.SetMessage(Message);
			alert.SetPositiveButton("OK", (senderAlert, args) =>
			{
				return;
			});
			alert.Show();
		}

		/// <summary>
		/// Fetches history rows for a time range from OttieniDB.php and inserts them into the local
		/// database. The dates are sent as "yyyy-MM-dd HH:mm:ss", URL-escaped.
		/// </summary>
		public async Task DownloadAndInsertRecords(DateTime FromDate, DateTime ToDate)
		{
			string url = MainActivity.Website + "OttieniDB.php";
			string parameters = "?";
			parameters += "pad=" + Uri.EscapeDataString(CurrentPAD.DeviceUUID);
			parameters += "&fromdate=" + Uri.EscapeDataString(FromDate.ToString("yyyy-MM-dd HH:mm:ss"));
			parameters += "&todate=" + Uri.EscapeDataString(ToDate.ToString("yyyy-MM-dd HH:mm:ss"));
			parameters += "&trifase=" + CurrentPAD.Trifase.ToString().ToLower();
			var Result = await GETRequest(url + parameters);
			// A "PAD_ERROR" response inserts nothing. GETRequest returns "" on any failure, which
			// leads to an empty insert below.
			if (Result.Contains("PAD_ERROR"))
			{
				return;
			}
			List<Record> Records = new List<Record>();
			// Each line is expected as date,prodW,consW,stato,temp,ds1,ds2; the three floats use a
			// dot as decimal separator.
			foreach (var row in Result.Split(new[] { System.Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
			{
				// A line that is malformed or has fewer than seven fields throws and is skipped;
				// the other lines are still inserted.
				try
				{
					var split = row.Split(',');
					var Data = DateTime.Parse(split[0]);
					var ProdW = int.Parse(split[1]);
					var ConsW = int.Parse(split[2]);
					var Stato = int.Parse(split[3]);
					var Temp = float.Parse(split[4], CultureInfo.InvariantCulture);
					var DS1 = float.Parse(split[5], CultureInfo.InvariantCulture);
					var DS2 = float.Parse(split[6], CultureInfo.InvariantCulture);
					var R = new Record() { ProdW = ProdW, ConsW = ConsW, Stato = Stato, DataInserimento = Data, Temp = Temp, DS1 = DS1, DS2 = DS2 };
					Records.Add(R);
				}
				catch
				{

				}
			}
			// All parsed rows go in with one call; an empty list inserts nothing.
			await db.InsertAllAsync(Records);
		}

		/// <summary>
		/// Opens a date picker that starts on the current ToTime and then reloads the chart for the
		/// chosen day.
		/// </summary>
		public void ChangeDate()
		{
			// Guards the callback so a selection is applied at most once for this picker.
			bool done = false;
			DatePickerFragment frag = DatePickerFragment.NewInstance(delegate (DateTime selectedDate)
			{
				if (!done)
				{
					// Future dates are clamped to today, since the chart only shows days up to
					// today.
					if (selectedDate > DateTime.Today)
					{
						selectedDate = DateTime.Today;
					}
					FromTime = selectedDate;
					ToTime = EndOfDay(FromTime);
					lbl_SelectedDate.Text = FromTime.ToString("dd'/'MM'/'yyyy");
					RefreshChart();
					done = true;
				}
			}, ToTime);
			frag.Show(FragmentManager, "DateDialogTAG");
		}

		/// <summary>
		/// Moves the window back one whole day; StartOfDay keeps FromTime at midnight.
		/// </summary>
		public void SubtractDay()
		{
			FromTime = StartOfDay(FromTime.AddDays(-1));
			ToTime = EndOfDay(FromTime);
			lbl_SelectedDate.Text = FromTime.ToString("dd'/'MM'/'yyyy");
			RefreshChart();
		}

		/// <summary>
		/// Moves forward one day; RefreshChart disables this button when the window reaches today.
		/// </summary>
		public void AddDay()
		{
			FromTime = StartOfDay(FromTime.AddDays(1));
			ToTime = EndOfDay(FromTime);
			lbl_SelectedDate.Text = FromTime.ToString("dd'/'MM'/'yyyy");
			RefreshChart();
		}

		/// <summary>
		/// Switches between the power and temperature charts; the icon shows the other mode.
		/// </summary>
		public void ChangeChartMode()
		{
			ChartMode = !ChartMode;
			if (ChartMode)
			{
				img_ChartMode.SetImageResource(Resource.Drawable.ic_repeat_24dp_light);
			}
			else
			{
				img_ChartMode.SetImageResource(Resource.Drawable.ic_info_24dp_light);
			}
			RefreshChart();
		}

		/// <summary>
		/// Shows or hides the chart hover; RefreshChart reads the new flag when it builds the
		/// template.
		/// </summary>
		public void ChangeChartHover()
		{
			ChartHover = !ChartHover;
			if (ChartHover)
			{
				img_ChartHover.SetImageResource(Resource.Drawable.ic_location_off_24dp_light);
			}
			else
			{
				img_ChartHover.SetImageResource(Resource.Drawable.ic_location_on_24dp_light);
			}
			RefreshChart();
		}

		/// <summary>
		/// Click handler on both tr_PC and ll_D; exactly one of the two is visible at a time.
		/// </summary>
		public void ChangeTR(object sender, EventArgs e)
		{
			TrMode = !TrMode;
			if (TrMode)
			{
				tr_PC.Visibility = ViewStates.Gone;
				ll_D.Visibility = ViewStates.Visible;
			}
			else
			{
				tr_PC.Visibility = ViewStates.Visible;
				ll_D.Visibility = ViewStates.Gone;
			}
		}

		/// <summary>
		/// Prompts for a new display name for sensor 1 or 2, stores it locally and in
		/// MainActivity.PADs, then posts the whole device list to AggiornaPADs.php with the account
		/// email and pin.
		/// </summary>
		public void ChangeDSNames(object sender, EventArgs e, int DS)
		{
			LinearLayout layout = new LinearLayout(this);
			layout.SetPadding(30, 0, 30, 0);
			EditText edt_Rename = new EditText(this);
			edt_Rename.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			edt_Rename.ImeOptions = Android.Views.InputMethods.ImeAction.Done;
			edt_Rename.InputType = Android.Text.InputTypes.TextFlagCapWords;
			// Names are limited to 20 characters and start each word with a capital letter.
			edt_Rename.SetFilters(new Android.Text.IInputFilter[] { new Android.Text.InputFilterLengthFilter(20) });
			edt_Rename.Hint = "Nome";
			if (DS == 1)
			{
				edt_Rename.Text = CurrentPAD.Temp1;
			}
			else if (DS == 2)
			{
				edt_Rename.Text = CurrentPAD.Temp2;
			}
			layout.AddView(edt_Rename);

			AlertDialog.Builder prompt = new AlertDialog.Builder(this);
			prompt.SetCancelable(false);
			prompt.SetTitle(CurrentPAD.DeviceName);
			if (DS == 1)
			{
				prompt.SetMessage("Inserisci il nuovo nome per il sensore Temp. 1:");
			}
			else if (DS == 2)
			{
				prompt.SetMessage("Inserisci il nuovo nome per il sensore Temp. 2:");
			}
			prompt.SetView(layout);
			prompt.SetPositiveButton("Rinomina", (senderAlert, args) =>
			{
				if (DS == 1)
				{
					// Updates both the shared list entry and CurrentPAD, so the list that is
					// uploaded and this screen agree.
					MainActivity.PADs.Find(x => x.DeviceUUID == CurrentPAD.DeviceUUID).Temp1 = edt_Rename.Text;
					CurrentPAD.Temp1 = edt_Rename.Text;
					lbl_InfoTempDS1.Text = CurrentPAD.Temp1;
				}
				else if (DS == 2)
				{
					MainActivity.PADs.Find(x => x.DeviceUUID == CurrentPAD.DeviceUUID).Temp2 = edt_Rename.Text;
					CurrentPAD.Temp2 = edt_Rename.Text;
					lbl_InfoTempDS2.Text = CurrentPAD.Temp2;
				}

				// The upload is synchronous. A WebException message becomes Result, so network
				// failures also show in the alert below.
				using (var client = new WebClient())
				{
					var posturl = MainActivity.Website + "AggiornaPADs.php";
					var parameters = new NameValueCollection
					{
						["email"] = MainActivity.Email,
						["pin"] = MainActivity.Pin,
						["pads"] = Newtonsoft.Json.JsonConvert.SerializeObject(MainActivity.PADs)
					};
					string Result;
					try { Result = Encoding.Default.GetString(client.UploadValues(posturl, parameters)); }
					catch (WebException ex) { Result = ex.Message; }
					// Any response without "OK" is an error: "LOGIN_ERROR" opens the Login
					// activity, and anything else is shown as the raw text.
					if (!Result.Contains("OK"))
					{
						if (Result.Contains("LOGIN_ERROR"))
						{
							ShowToast("C'è stato un problema durante l'accesso all'account...");
							StartActivity(new Intent(this, typeof(Login)));
							OverridePendingTransition(Resource.Animation.slide_left_in, Resource.Animation.slide_left_out);
						}
						else
						{
							ShowAlert("Errore!", Result);
						}
					}
				}
				OnResume();
			});
			prompt.SetNegativeButton("Annulla", (senderAlert, args) =>
			{
				return;
			});

			// The dialog is shown through RunOnUiThread.
			RunOnUiThread(() =>
			{
				prompt.Show();
			});

		}
		/// <summary>
		/// Moves both gauge needles from OttieniValori.php's first two values, requested with
		/// excludeSC=false. Any exception is logged through MainActivity.TrackEvent rather than
		/// thrown.
		/// </summary>
		public async Task RefreshGauge()
		{
			try
			{
				// Waits for the gauge views to be inflated before looking them up.
				await PutTaskDelay(750);
				n_prod = FindViewById<ImageView>(Resource.Id.n_prod);
				n_cons = FindViewById<ImageView>(Resource.Id.n_cons);

				// Needle padding is 80 dp on screens at most 480 pixels high and 90 dp otherwise;
				// at density 2.0 that is 160 or 180 pixels.
				var height = Android.App.Application.Context.Resources.DisplayMetrics.HeightPixels;
				int padding = 90;
				if (height <= 480)
				{
					padding = ConvertDpToPixel(80);
				}
				else
				{
					padding = ConvertDpToPixel(90);
				}
				n_prod.SetPadding(padding, padding, padding, padding);
				n_cons.SetPadding(padding, padding, padding, padding);

				await PutTaskDelay(500);
				string url = MainActivity.Website + "OttieniValori.php";
				string parameters = "?pad=" + Uri.EscapeDataString(CurrentPAD.DeviceUUID);
				parameters += "&excludeSC=false";
				parameters += "&trifase=" + CurrentPAD.Trifase.ToString().ToLower();
				// A "PAD_ERROR" reply leaves both needles where they are.
				var Result = await GETRequest(url + parameters);
				if (!Result.Contains("PAD_ERROR"))
				{
					var split = Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(Result);
					int TotProdW = int.Parse(split[0].Trim());
					int TotConsW = int.Parse(split[1].Trim());
					// Negative surplus is clamped to zero. For example, 3000 produced and 1200
					// consumed gives 1800, while 500 produced and 900 consumed gives 0.
					int TotDif = TotProdW - TotConsW;
					TotDif = TotDif > 0 ? TotDif : 0;
					// Each MainActivity.Smiley entry is read as "yellow,green", the two thresholds
					// used by RotateGauge.
					float YellowProd = float.Parse(MainActivity.Smiley[0].Split(',')[0]);
					float GreenProd = float.Parse(MainActivity.Smiley[0].Split(',')[1]);
					float YellowCons = float.Parse(MainActivity.Smiley[1].Split(',')[0]);
					float GreenCons = float.Parse(MainActivity.Smiley[1].Split(',')[1]);
					// Production needle: full scale 1000, clockwise.
					RotateGauge(ref n_prod, TotProdW, YellowProd, GreenProd, 1000, ref LastProdAngle, false);
					// Second needle: full scale 750, driven by the clamped surplus and turned the
					// other way because negative is true.
					RotateGauge(ref n_cons, TotDif, YellowCons, GreenCons, 750, ref LastConsAngle, true);
				}
			}
			catch (Exception ex)
			{
				MainActivity.TrackEvent("PADViewer_RefreshGauge: " + ex.ToString());
			}
		}

		/// <summary>
		/// Finds the pager views on the first call, makes sure the local history is current, then
		/// shows the latest values from OttieniValori.php. It finishes by scheduling the next run
		/// through PrepareNextRefresh, on both the success and the error path.
		/// </summary>
		public async Task Refresh()
		{
			// Repeats every ~500 ms until lbl_ProdW is found, waiting for the pager fragments to
			// inflate; once found, later calls skip the lookups.
			while (lbl_ProdW == null)
			{
				await PutTaskDelay(500);
				tr_PC = pager.RootView.FindViewById<TableRow>(Resource.Id.tr_PC);
				// Removing before adding keeps exactly one ChangeTR handler even though this loop
				// can run several times.
				tr_PC.Click -= ChangeTR;
				tr_PC.Click += ChangeTR;
				ll_D = pager.RootView.FindViewById<LinearLayout>(Resource.Id.ll_D);
				ll_D.Click -= ChangeTR;
				ll_D.Click += ChangeTR;
				lbl_ProdW = pager.RootView.FindViewById<TextView>(Resource.Id.lbl_ProdW);
				lbl_InfoProdW = pager.RootView.FindViewById<TextView>(Resource.Id.lbl_InfoProdW);
				lbl_ConsW = FindViewById<TextView>(Resource.Id.lbl_ConsW);
				lbl_InfoConsW = pager.RootView.FindViewById<TextView>(Resource.Id.lbl_InfoConsW);
				lbl_DiffW = FindViewById<TextView>(Resource.Id.lbl_DiffW);
				lbl_InfoDiffW = pager.RootView.FindViewById<TextView>(Resource.Id.lbl_InfoDiffW);
				lbl_ProdkWh = pager.FindViewById<TextView>(Resource.Id.lbl_ProdkWh);
				lbl_AcckWh = pager.FindViewById<TextView>(Resource.Id.lbl_AcckWh);
				lbl_ProdTot = pager.FindViewById<TextView>(Resource.Id.lbl_ProdTot);
				lbl_AccTot = pager.FindViewById<TextView>(Resource.Id.lbl_AccTot);
				lbl_Temp = pager.FindViewById<TextView>(Resource.Id.lbl_Temp);
				lbl_InfoTemp = pager.FindViewById<TextView>(Resource.Id.lbl_InfoTemp);
				lbl_Stato = pager.FindViewById<TextView>(Resource.Id.lbl_Stato);
				lbl_InfoStato = pager.FindViewById<TextView>(Resource.Id.lbl_InfoStato);
				lbl_Data = FindViewById<TextView>(Resource.Id.lbl_Data);
				lbl_DataGauge = FindViewById<TextView>(Resource.Id.lbl_DataGauge);
				// Lookups of the second sensor views are wrapped so that missing views do not stop
				// the value refresh.
				try
				{
					tr_DS = pager.RootView.FindViewById<TableRow>(Resource.Id.tr_DS);
					if (CurrentPAD.DS)
					{
						tr_DS.Visibility = ViewStates.Visible;
					}
					else
					{
						tr_DS.Visibility = ViewStates.Gone;
					}
					ll_TempDS1 = pager.FindViewById<LinearLayout>(Resource.Id.ll_TempDS1);
					ll_TempDS1.LongClick += (sender, e) =>
					{
						ChangeDSNames(sender, e, 1);
					};
					lbl_TempDS1 = pager.FindViewById<TextView>(Resource.Id.lbl_TempDS1);
					lbl_InfoTempDS1 = pager.FindViewById<TextView>(Resource.Id.lbl_InfoTempDS1);
					lbl_InfoTempDS1.Text = CurrentPAD.Temp1;
					ll_TempDS2 = pager.FindViewById<LinearLayout>(Resource.Id.ll_TempDS2);
					ll_TempDS2.LongClick += (sender, e) =>
					{
						ChangeDSNames(sender, e, 2);
					};
					lbl_TempDS2 = pager.FindViewById<TextView>(Resource.Id.lbl_TempDS2);
					lbl_InfoTempDS2 = pager.FindViewById<TextView>(Resource.Id.lbl_InfoTempDS2);
					lbl_InfoTempDS2.Text = CurrentPAD.Temp2;
				}
				catch (Exception)
				{
				}
			}


			try
			{
				await PutTaskDelay(100);
				var query = db.Table<Record>();
				int count = await query.CountAsync();

				// An empty database gets the last 365 days. Otherwise the download starts one
				// minute after the record at position count - 1 of the table query.
				if (count == 0)
				{
					await DownloadAndInsertRecords(DateTime.Now.AddDays(-365), DateTime.Now);
				}
				else
				{
					var lastRecord = await query.ElementAtAsync(count - 1);
					var lastRecordTime = lastRecord.DataInserimento;
					await DownloadAndInsertRecords(lastRecordTime.Add(TimeSpan.FromMinutes(1)), DateTime.Now);
				}
				await PutTaskDelay(50);
				string url = MainActivity.Website + "OttieniValori.php";
				string parameters = "?pad=" + Uri.EscapeDataString(CurrentPAD.DeviceUUID);
				parameters += "&trifase=" + CurrentPAD.Trifase.ToString().ToLower();
				var Result = await GETRequest(url + parameters);
				// Failing to get current values closes the screen after a toast.
				if (Result.Contains("PAD_ERROR"))
				{
					ShowToast("Dati del PAD non ottenuti!");
					Finish();
					return;
				}
				else
				{
					string[] splitted = Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(Result);
					if (splitted.Length == 0)
					{
						return;
					}

					// Fields 0 to 5 fill the power and energy labels; only 4 and 5 get a "kWh"
					// unit.
					ValueLabel(lbl_ProdW, splitted[0],"");
					ValueLabel(lbl_ConsW, splitted[1], "");
					ValueLabel(lbl_ProdkWh, splitted[2],"");
					ValueLabel(lbl_AcckWh, splitted[3], "");
					ValueLabel(lbl_ProdTot, splitted[4], "kWh");
					ValueLabel(lbl_AccTot, splitted[5], "kWh");

					// Field 7 is either a temperature or a code above 95; a value that is not an
					// integer leaves StatoInt at 0 and takes the temperature branch.
					int StatoInt = 0;
					try { StatoInt = int.Parse(splitted[7].Trim()); }
					catch (Exception)  { }
					// Codes above 95 switch the two bottom labels from temperature and state to
					// status text and version.
					if (StatoInt > 95)
					{
						lbl_InfoTemp.Text = "Informazioni";
						lbl_Temp.Text = StatoInt.ToString();
						if (StatoInt == 99) { lbl_Temp.Text = "Blackout"; }
						else if (StatoInt == 98) { lbl_Temp.Text = "Avvio eseguito"; }
						else if (StatoInt == 97) { lbl_Temp.Text = "Config. eseguita"; }
						else if (StatoInt == 96) { lbl_Temp.Text = "Blackout"; }
						else if (StatoInt == 100) { lbl_Temp.Text = "PAD riavviato"; }
						else if (StatoInt == 101) { lbl_Temp.Text = "Config. eseguita"; }
						else if (StatoInt == 102) { lbl_Temp.Text = "PAD aggiornato"; }
						lbl_InfoStato.Text = "Versione";
						try
						{
							// A version of 300000, for example, shows as "3" with " [PAD]" added
							// to the label, exactly 100000 shows " - ", and smaller values are
							// shown unchanged.
							if (int.Parse(splitted[8].Trim()) > 100000)
							{
								lbl_InfoStato.Text += " [PAD]";
								splitted[8] = ((int.Parse(splitted[8].Trim())) / 100000).ToString();
							}
							else if (int.Parse(splitted[8].Trim()) == 100000)
							{
								lbl_InfoStato.Text += " [PAD]";
								splitted[8] = " - ";
							}
						}
						catch (Exception) { }
						lbl_Stato.Text = splitted[8].Trim();
					}
					else
					{
						lbl_InfoTemp.Text = "Temperatura";
						ValueLabel(lbl_Temp, splitted[7], "°C");
						lbl_InfoStato.Text = "Stato";
						// In the normal branch field 8 is the state: "0" is shown as paused and
						// any other value as active.
						lbl_Stato.Text = splitted[8] == "0" ? "Pausa" : "Attivo";
						if (CurrentPAD.DS)
						{
							ValueLabel(lbl_TempDS1, splitted[10], "°C");
							ValueLabel(lbl_TempDS2, splitted[11], "°C");
						}

						// Shows the absolute gap between production and consumption; for 1800 and
						// 2500 this is 700.
						lbl_DiffW.Text = Math.Abs(int.Parse(splitted[0]) - int.Parse(splitted[1])).ToString();

						//Ferma le animazioni dei colori del Refresh precedente
						foreach (var colorAnim in ColorAnimators) { colorAnim.Cancel(); }
						// Clearing the list after the loop cancels each animator means each
						// Refresh tracks only the animators it starts.
						ColorAnimators.Clear();

						// Equal production and consumption: all six labels stop animating, return
						// to fixed colours and the difference shows " - ".
						if (int.Parse(splitted[0]) == int.Parse(splitted[1]))
						{
							if (lbl_ProdW.Animation != null)
							{
								lbl_ProdW.Animation.Cancel();
								lbl_ProdW.ClearAnimation();
							}
							if (lbl_InfoProdW.Animation != null)
							{
								lbl_InfoProdW.Animation.Cancel();
								lbl_InfoProdW.ClearAnimation();
							}
							if (lbl_ConsW.Animation != null)
							{
								lbl_ConsW.Animation.Cancel();
								lbl_ConsW.ClearAnimation();
							}
							if (lbl_InfoConsW.Animation != null)
							{
								lbl_InfoConsW.Animation.Cancel();
								lbl_InfoConsW.ClearAnimation();
							}
							if (lbl_DiffW.Animation != null)
							{
								lbl_DiffW.Animation.Cancel();
								lbl_DiffW.ClearAnimation();
							}
							if (lbl_InfoDiffW.Animation != null)
							{
								lbl_InfoDiffW.Animation.Cancel();
								lbl_InfoDiffW.ClearAnimation();
							}

							lbl_ProdW.SetTextColor(Color.ParseColor("#323232"));
							lbl_InfoProdW.SetTextColor(Color.ParseColor("#888888"));
							lbl_ConsW.SetTextColor(Color.ParseColor("#323232"));
							lbl_InfoConsW.SetTextColor(Color.ParseColor("#888888"));

							lbl_ProdW.ClearAnimation();
							lbl_InfoProdW.ClearAnimation();
							lbl_ConsW.ClearAnimation();
							lbl_InfoConsW.ClearAnimation();

							lbl_InfoDiffW.Text = "Prelievo da Rete (W)";
							lbl_DiffW.Text = " - ";
						}
						else if (int.Parse(splitted[0]) > int.Parse(splitted[1]))
						{
							// Production higher: the consumption labels are reset, and the
							// production and difference labels pulse between black and dark green.
							if (lbl_ConsW.Animation != null)
							{
								lbl_ConsW.Animation.Cancel();
								lbl_ConsW.ClearAnimation();
							}
							if (lbl_InfoConsW.Animation != null)
							{
								lbl_InfoConsW.Animation.Cancel();
								lbl_InfoConsW.ClearAnimation();
							}
							if (lbl_DiffW.Animation != null)
							{
								lbl_DiffW.Animation.Cancel();
								lbl_DiffW.ClearAnimation();
							}
							if (lbl_InfoDiffW.Animation != null)
							{
								lbl_InfoDiffW.Animation.Cancel();
								lbl_InfoDiffW.ClearAnimation();
							}
							lbl_ConsW.SetTextColor(Color.ParseColor("#323232"));
							lbl_InfoConsW.SetTextColor(Color.ParseColor("#888888"));
							int color1 = Color.Black;
							int color2 = Color.DarkGreen;
							int color3 = Color.ParseColor("#888888");
							int color4 = Color.Green;

							lbl_ConsW.ClearAnimation();
							lbl_InfoConsW.ClearAnimation();

							ColorAnimation(lbl_ProdW, color1, color2);
							ColorAnimation(lbl_InfoProdW, color3, color4);
							ColorAnimation(lbl_DiffW, color1, color2);
							ColorAnimation(lbl_InfoDiffW, color3, color4);

							lbl_InfoDiffW.Text = "Immissione verso Rete (W)";
						}
						else if (int.Parse(splitted[0]) < int.Parse(splitted[1]))
						{
							// Consumption higher: the production labels are reset, and the
							// consumption and difference labels pulse toward red.
							if (lbl_ProdW.Animation != null)
							{
								lbl_ProdW.Animation.Cancel();
								lbl_ProdW.ClearAnimation();
							}
							if (lbl_InfoProdW.Animation != null)
							{
								lbl_InfoProdW.Animation.Cancel();
								lbl_InfoProdW.ClearAnimation();
							}
							if (lbl_DiffW.Animation != null)
							{
								lbl_DiffW.Animation.Cancel();
								lbl_DiffW.ClearAnimation();
							}
							if (lbl_InfoDiffW.Animation != null)
							{
								lbl_InfoDiffW.Animation.Cancel();
								lbl_InfoDiffW.ClearAnimation();
							}
							lbl_ProdW.SetTextColor(Color.ParseColor("#323232"));
							lbl_InfoProdW.SetTextColor(Color.ParseColor("#888888"));
							int color1 = Color.Black;
							int color2 = Color.DarkRed;
							int color3 = Color.ParseColor("#888888");
							int color4 = Color.Red;

							lbl_ProdW.ClearAnimation();
							lbl_InfoProdW.ClearAnimation();

							ColorAnimation(lbl_ConsW, color1, color2);
							ColorAnimation(lbl_InfoConsW, color3, color4);
							ColorAnimation(lbl_DiffW, color1, color2);
							ColorAnimation(lbl_InfoDiffW, color3, color4);

							lbl_InfoDiffW.Text = "Prelievo da Rete (W)";
						}
					}

					// Field 9 is the sample timestamp; it drives the chart reload, the
					// relative-time labels and the next refresh time.
					string DataString = splitted[9];
					DateTime DataDT = DateTime.Parse(DataString);

					await PutTaskDelay(50);
					// The chart reloads only when viewing today and the sample is less than 30
					// minutes old in either direction.
					if (Math.Abs((DateTime.Now - DataDT).TotalMinutes) < 30 && DateTime.Today == FromTime)
					{
						await RefreshChart();
					}
					await PutTaskDelay(50);
					// RefreshDT and PrepareNextRefresh are async void, so these calls start them
					// without waiting.
					RefreshDT(DataDT);
					await PutTaskDelay(50);
					PrepareNextRefresh(DataDT);
				}
			}
			catch (Exception ex)
			{
				// On any failure the next attempt is still scheduled, 355 s from now, and
				// Refreshed is set so the chart call in OnCreate is skipped.
				Refreshed = true;
				MainActivity.TrackEvent("PADViewer_Refresh: " + ex.ToString());
				PrepareNextRefresh(DateTime.Now);
			}
		}

		/// <summary>
		/// Rebuilds the chart for FromTime to ToTime from local rows and loads it into web_Chart.
		/// The loading overlay stays until MMWebViewClient reports the page finished.
		/// </summary>
		public async Task RefreshChart()
		{
			Refreshed = true;
			// Grows the container's minimum height to the largest height measured. It is doubled
			// on screens taller than 1000 dp; for example, 600 px at density 3 on a 3200 px screen
			// (about 1067 dp) becomes 1200.
			int height = FindViewById<FrameLayout>(Resource.Id.fl_chartLayout).Height;
			if (height > ChartHeight)
			{
				ChartHeight = height;
				if (Android.App.Application.Context.Resources.DisplayMetrics.HeightPixels / Android.App.Application.Context.Resources.DisplayMetrics.Density > 1000)
				{
					ChartHeight *= 2;
				}
				FindViewById<FrameLayout>(Resource.Id.fl_chartLayout).SetMinimumHeight(ChartHeight);
			}

			web_Chart.Visibility = ViewStates.Invisible;
			ll_ChartLoading.Visibility = ViewStates.Visible;


			// Random id for this call; after the delay below it is compared with CurrentChart so
			// that only the newest call loads its page.
			int CurrentChartTemp = rnd.Next(0, 99999);
			CurrentChart = CurrentChartTemp;
			// Forward navigation is disabled, and shown at 40% opacity, when viewing today.
			if (DateTime.Today != FromTime)
			{
				img_HourAdd.Alpha = 1;
				img_HourAdd.Enabled = true;
			}
			else
			{
				img_HourAdd.Alpha = 0.4f;
				img_HourAdd.Enabled = false;
			}

			string FromTimeStr = FromTime.ToString("yyyy-MM-dd HH:mm:ss");
			string ToTimeStr = ToTime.ToString("yyyy-MM-dd HH:mm:ss");

			string Hover = !ChartHover ? "hideHover: 'always'," : "";
			string Opacity = !ChartHover ? "0.0" : "0.8";

			// Blanks the WebView before the new page is built, so the previous chart is cleared.
			web_Chart.LoadData("", "text/html", "UTF-8");
			web_Chart.StopLoading();
			web_Chart.LoadData("", "text/html", "UTF-8");

			// Template chosen by ChartMode; its placeholders such as %datachart% are filled below.
			string file = !ChartMode ? "Chart.html" : "ChartTemp.html";
			string HTML;
			using (StreamReader reader = new StreamReader(Assets.Open(file)))
			{
				HTML = reader.ReadToEnd();
			}

			// Rows inside the day window, newest first; BETWEEN includes both ends, and ToTime is
			// the last tick of the day.
			List<Record> Records = await db.QueryAsync<Record>("SELECT * FROM Record WHERE DataInserimento BETWEEN ? AND ? ORDER BY DataInserimento DESC",FromTime,ToTime);
			string jsrecords = "";
			foreach (var record in Records)
			{
				jsrecords += "{";
				if (!ChartMode)
				{
					jsrecords += "data: " + "'" + record.DataInserimento.ToString("yyyy-MM-dd HH:mm:ss") + "', ";
					jsrecords += "prodw: " + record.ProdW.ToString() + ", ";
					jsrecords += "consw: " + record.ConsW.ToString() + ", ";
					// Any nonzero Stato is sent as 1, so the chart only sees 0 or 1.
					if (record.Stato != 0)
					{
						jsrecords += "stato: 1";
					}
					else
					{
						jsrecords += "stato: 0";
					}
				}
				else
				{
					jsrecords += "data: " + "'" + record.DataInserimento.ToString("yyyy-MM-dd HH:mm:ss") + "', ";
					// Decimal commas from the current culture are turned into dots so the values
					// are valid JavaScript numbers.
					jsrecords += "temp: " + record.Temp.ToString().Replace(",", ".");
					if(CurrentPAD.DS)
					{ 
						// A stored value of -1000 is sent as -1.
						record.DS1 = record.DS1 == -1000 ? -1 : record.DS1 ;
						jsrecords += ", ds1: " + record.DS1.ToString().Replace(",", ".") + ", ";
						record.DS2 = record.DS2 == -1000 ? -1 : record.DS2;
						jsrecords += "ds2: " + record.DS2.ToString().Replace(",", ".");
					}
				}
				jsrecords += "}, ";
			}
			// Removes the trailing ", " after the last object. With no rows the string stays
			// empty, and the template is replaced by a "no data" page.
			if (jsrecords.Length > 2)
			{
				jsrecords = jsrecords.Substring(0, jsrecords.Length - 2);
			}
			else
			{
				// Inline page with a white centred message, used when the day has no rows.
				HTML = "<body style='width: 100%; margin: 0 auto;'><div style='width: 100%; height: 200px; text-align:center; vertical-align: middle; line-height: 200px; color:white;'>Nessun dato disponibile</div></body>";
			}
			HTML = HTML.Replace("%nodata%", "");
			HTML = HTML.Replace("%datachart%", jsrecords);
			HTML = HTML.Replace("%hidehover%", Hover);
			HTML = HTML.Replace("%fillOpacity%", Opacity);

			// When CurrentPAD.DS is false, the ds1/ds2 series keys are removed from the template,
			// so only the main series are drawn.
			if (CurrentPAD.DS)
			{
				HTML = HTML.Replace("%DS1%", CurrentPAD.Temp1);
				HTML = HTML.Replace("%DS2%", CurrentPAD.Temp2);
			}
			else
			{
				HTML = HTML.Replace(", 'ds1', 'ds2'", "");
				HTML = HTML.Replace(", 'DS1', 'DS2'", "");
			}
			// Short wait during which a newer RefreshChart call can take over CurrentChart.
			await PutTaskDelay(325);
			// The asset base URL lets the template load scripts from assets, and it is the URL
			// MMWebViewClient waits for.
			if (CurrentChart == CurrentChartTemp)
			{
				web_Chart.LoadDataWithBaseURL("file:///android_asset/", HTML, "text/html", "UTF-8", null);
			}
		}

		/// <summary>
		/// True only when target is strictly between F and T; a target equal to either end gives
		/// false.
		/// </summary>
		public bool DateTimeBeetween(DateTime target, DateTime F, DateTime T)
		{
			if (target.Ticks > F.Ticks && target.Ticks < T.Ticks)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns midnight of the same day, keeping the DateTime kind.
		/// </summary>
		public DateTime StartOfDay(DateTime theDate)
		{
			return theDate.Date;
		}

		/// <summary>
		/// One tick before the next midnight, so a time-of-day check with &lt;= covers the whole
		/// day.
		/// </summary>
		public DateTime EndOfDay(DateTime theDate)
		{
			var R = theDate.Date.AddDays(1);
			return R.AddTicks(-1);
		}

		/// <summary>
		/// Keeps both "time ago" labels current: every second while the sample is under a minute
		/// old, then every 61 s until about five minutes have passed.
		/// </summary>
		public async void RefreshDT(DateTime dt)
		{
			lbl_Data.Text = CalculateDTString(dt);
			lbl_DataGauge.Text = CalculateDTString(dt);

			// For a sample 20 s old this loops 40 times, one second apart, reaching one minute of
			// age.
			double SecondsDouble = TimeSpan.FromTicks(DateTime.Now.Ticks - dt.Ticks).TotalSeconds;
			if (SecondsDouble > 0 && SecondsDouble < 60)
			{
				for (int i = 0; i < (60 - SecondsDouble); i++)
				{
					await PutTaskDelay(1000);
					lbl_Data.Text = CalculateDTString(dt);
					lbl_DataGauge.Text = CalculateDTString(dt);
				}
			}

			// For an age of about 1 minute, i < 4 gives four updates 61 s apart; a sample already
			// 5 minutes old or more gets none.
			double MinutesDouble = TimeSpan.FromTicks(DateTime.Now.Ticks - dt.Ticks).TotalMinutes;
			for (int i = 0; i < (5 - MinutesDouble); i++)
			{
				await PutTaskDelay(61000);
				lbl_Data.Text = CalculateDTString(dt);
				lbl_DataGauge.Text = CalculateDTString(dt);
			}
		}

		/// <summary>
		/// Waits until 355 s after the sample time, then runs Refresh and RefreshGauge again. Each
		/// Refresh ends by calling this again, which keeps the cycle going.
		/// </summary>
		public async void PrepareNextRefresh(DateTime dt)
		{
			double SecondsDouble = TimeSpan.FromTicks(DateTime.Now.Ticks - dt.Ticks).TotalSeconds;
			int SecondsInt = Convert.ToInt32(SecondsDouble);
			// A sample 40 s old gives 355000 - 40000 = 315000 ms. A sample 355 s old or more gives
			// no wait, and no next refresh is scheduled.
			int Difference = 355000 - (SecondsInt * 1000);
			if (Difference > 0)
			{
				await PutTaskDelay(Difference);
				// Stops the cycle if the activity was destroyed during the long wait.
				if (IsDestroyed) { return; }
				await Refresh();
				await RefreshGauge();
			}
		}

		/// <summary>
		/// Turns the time since dt into an Italian relative-time phrase. The thresholds use the
		/// absolute seconds, while the displayed counts come from the TimeSpan components.
		/// </summary>
		public static string CalculateDTString(DateTime dt)
		{
			TimeSpan tSpan = new TimeSpan(DateTime.Now.Ticks - dt.Ticks);
			double SecondsAbs = Math.Abs(tSpan.TotalSeconds);

			// Below 60 s the seconds are shown, with a singular form only for exactly 1.
			if (SecondsAbs < 60)
			{
				if (tSpan.Seconds != 1)
				{
					return tSpan.Seconds.ToString() + " secondi fa";
				}
				else
				{
					return "un secondo fa";
				}
			}
			// 60 to 119 s is "one minute"; below one hour the Minutes component is shown, so 150 s
			// shows "2 minuti fa".
			if (SecondsAbs < 120)
			{
				return "un minuto fa";
			}
			else if (SecondsAbs < 3600)
			{
				return tSpan.Minutes.ToString() + " minuti fa";
			}
			else if (SecondsAbs < 7200)
			{
				return "un ora fa";
			}
			else if (SecondsAbs < 86400)
			{
				return tSpan.Hours.ToString() + " ore fa";
			}
			else if (SecondsAbs < 172800)
			{
				return "ieri";
			}
			else if (SecondsAbs < 2592000)
			{
				return tSpan.Days.ToString() + " giorni fa";
			}
			else if (SecondsAbs < 31104000)
			{
				// From 30 days to just under 360 days: whole 30-day months, so 40 days gives 1
				// (singular form) and 95 days gives 3.
				int months = Convert.ToInt32(Math.Floor((double)tSpan.Days / 30));
				if (months > 1)
				{
					return months.ToString() + " mesi fa";
				}
				else
				{
					return "un mese fa";
				}
			}
			else
			{
				// 360 days or more: whole 365-day years, so 364 days gives 0 and 400 days gives 1,
				// and both use the singular form.
				int years = Convert.ToInt32(Math.Floor((double)tSpan.Days / 365));
				if (years > 1)
				{
					return years.ToString() + " anni fa";
				}
				else
				{
					return "un anno fa";
				}
			}
		}
		/// <summary>
		/// Writes a trimmed numeric string, with a space and the unit if one is given; negative
		/// numbers show " - ".
		/// </summary>
		public void ValueLabel(TextView Element, string Value, string Unit)
		{
			Value = Value.Trim();
			try
			{
				// A value that does not parse as a float throws, and the label keeps its previous
				// text.
				if (float.Parse(Value) >= 0)
				{
					Element.Text = Value + (Unit == "" ? "" : " " + Unit);
				}
				else
				{
					Element.Text = " - ";
				}
			}
			catch (Exception)
			{

			}
		}
		/// <summary>
		/// Maps Value onto 0–180 degrees in three 60-degree bands: below yellow, yellow to green,
		/// and green to max. It then animates the needle from lastAngle to the new angle.
		/// </summary>
		public void RotateGauge(ref ImageView Needle, float Value, float yellow, float green, float max, ref float lastAngle, bool negative)
		{
			float angle;
			// Example with yellow 200, green 500 and max 1000: a value of 350 gives (150/300)*60 +
			// 60 = 90, 750 gives (250/500)*60 + 120 = 150, and any value above 1000 gives 180.
			if (Value > max)
			{
				angle = 180;
			}
			else if (Value > green)
			{
				angle = (((Value - green) / (max - green)) * (60)) + 120;
			}
			else if (Value > yellow)
			{
				angle = (((Value - yellow) / (green - yellow)) * (60)) + 60;
			}
			else
			{
				angle = ((Value / yellow) * 60) + 0;
			}
			// Zero or negative values always point at 0, whatever the thresholds are.
			if (Value <= 0) { angle = 0; }
			// The mirrored gauge turns the other way, so 150 becomes -150.
			if (negative)
			{
				angle = 0 - angle;
			}

			// Rotates about the needle's centre over 500 ms. FillAfter keeps the needle at its end
			// angle after the animation ends.
			var anim = new RotateAnimation(lastAngle, angle, Dimension.RelativeToSelf, 0.5f, Dimension.RelativeToSelf, 0.5f)
			{
				Duration = 500,
				Interpolator = new LinearInterpolator(),
				FillAfter = true,
				FillEnabled = true
			};
			Needle.StartAnimation(anim);
			// Saved through ref, so the next call starts from where this rotation ended.
			lastAngle = angle;
		}

		/// <summary>
		/// Pulses the view's text colour back and forth between the two colours every 1.5 s without
		/// end; the animator is recorded so Refresh can cancel it.
		/// </summary>
		public void ColorAnimation(Java.Lang.Object obj, Java.Lang.Object colorFrom, Java.Lang.Object colorTo)
		{
			var colorAnim = ObjectAnimator.OfObject(obj, "textColor", new ArgbEvaluator(), colorFrom, colorTo);
			colorAnim.SetDuration(1500);
			colorAnim.SetRepeatMode(Android.Animation.ValueAnimatorRepeatMode.Reverse);
			colorAnim.SetRepeatCount(Animation.Infinite);
			colorAnim.Start();
			ColorAnimators.Add(colorAnim);
		}

		/// <summary>
		/// GET that returns the trimmed response body. Any exception, including an HTTP error
		/// status, returns "", so callers just see a reply without "PAD_ERROR".
		/// </summary>
		public async Task<string> GETRequest(string url)
		{
			try
			{
				var request = (HttpWebRequest)WebRequest.Create(url);
				request.Method = WebRequestMethods.Http.Get;
				byte[] sentData = Encoding.UTF8.GetBytes("");
				request.ContentLength = sentData.Length;
				request.UserAgent = "lanraVel User-Agent";
				request.KeepAlive = false;

				// The response and its stream are not disposed here.
				var httpResponse = (HttpWebResponse)await request.GetResponseAsync();
				var streamReader = new StreamReader(httpResponse.GetResponseStream());
				var retString = await streamReader.ReadToEndAsync();
				return retString.Trim();
			}
			catch (Exception)
			{
				return "";
			}
		}
		private int ConvertPixelsToDp(float pixelValue)
		{
			var dp = (int)((pixelValue) / Android.App.Application.Context.Resources.DisplayMetrics.Density);
			return dp;
		}

		/// <summary>
		/// Converts dp to pixels by multiplying by the screen density and truncating; 80 dp at
		/// density 2.0 gives 160 px.
		/// </summary>
		private int ConvertDpToPixel(float dp)
		{
			var px = (int)(dp * Android.App.Application.Context.Resources.DisplayMetrics.Density);
			return px;
		}

		/// <summary>
		/// Watches chart page loads and reveals the chart once an asset-based page has fully
		/// rendered.
		/// </summary>
		public class MMWebViewClient : WebViewClient
		{
			private Activity _act;
			public MMWebViewClient(Activity act)
			{
				_act = act;
			}
			/// <summary>
			/// Runs for every finished page, but acts only on pages whose URL contains the asset
			/// prefix that RefreshChart uses as its base URL.
			/// </summary>
			public override async void OnPageFinished(WebView view, string url)
			{
				base.OnPageFinished(view, url);

				if (url.Contains("file:///android_asset/"))
				{
					// Polls every ~100 ms until progress reaches 100, then waits a little longer
					// before showing the chart.
					while (view.Progress != 100)
					{
						await PutTaskDelay(100);
					}
					await PutTaskDelay(250);
					ll_ChartLoading.Visibility = ViewStates.Invisible;
					web_Chart.SetBackgroundColor(Color.Transparent);
					web_Chart.SetBackgroundColor(new Color(0));
					web_Chart.SetLayerType(LayerType.Software, null);
					web_Chart.Visibility = ViewStates.Visible;

					ll_Downloading.Visibility = ViewStates.Gone;
					ll_DataGauge.Visibility = ViewStates.Visible;
					// Item 0 is still disabled only after the first chart load, so the icon and
					// title are set once and later toggles keep their own.
					if (!ViewerMenu.GetItem(0).IsEnabled)
					{
						ViewerMenu.GetItem(0).SetIcon(Resource.Drawable.ic_view_list_24dp_light);
						ViewerMenu.GetItem(0).SetTitle("Visualizzazione dettagliata");
					}
					ViewerMenu.GetItem(0).SetEnabled(true);
				}
			}
		}

		/// <summary>
		/// Date picker dialog that reports the chosen date through a callback instead of a result.
		/// </summary>
		public class DatePickerFragment : Android.App.DialogFragment, DatePickerDialog.IOnDateSetListener
		{
			/// <summary>
			/// Stores the callback and start date on a new fragment; OnCreateDialog and OnDateSet
			/// read them later.
			/// </summary>
			public static PADViewer.DatePickerFragment NewInstance(Action<DateTime> onDateSelected, DateTime StartTime)
			{
				PADViewer.DatePickerFragment frag = new PADViewer.DatePickerFragment();
				frag._dateSelectedHandler = onDateSelected;
				frag._StartTime = StartTime;
				return frag;
			}

			DateTime _StartTime;

			// Create UI:
			public override Dialog OnCreateDialog(Bundle savedInstanceState)
			{
				// Android months are zero-based, so DateTime month 3 opens the picker at index 2.
				DateTime currently = _StartTime;
				DatePickerDialog dialog = new DatePickerDialog
						(Activity, this, currently.Year, currently.Month - 1, currently.Day);
				dialog.SetCancelable(false);
				dialog.SetCanceledOnTouchOutside(false);
				return dialog;
			}

			public void OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth)
			{
				// Converts the zero-based month back; the result has no time of day, which is
				// midnight.
				DateTime selectedDate = new DateTime(year, monthOfYear + 1, dayOfMonth);
				_dateSelectedHandler(selectedDate);
			}

			/// <summary>
			/// Defaults to an empty delegate, so OnDateSet can call it even when no handler was
			/// set.
			/// </summary>
			Action<DateTime> _dateSelectedHandler = delegate { };
		}

	}
}
