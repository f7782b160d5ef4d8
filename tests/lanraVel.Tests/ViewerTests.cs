/*
 * Tests of PADViewer. Through `Open`, they use one account with PAD Casa, readings written to the
 * server CSV, MainActivity and a tap on the first row. Checks cover the screen dump (labels,
 * colours, needle angles, visibility), the local SQLite history in HOME/Documents/<uuid>.db and
 * the chart HTML written to HOME/webview.html. Timing tests rely on a refresh 355 seconds after
 * the shown reading and therefore wait real minutes. The theories call `CalculateDTString`,
 * `RotateGauge` and `ValueLabel` directly on new viewers without starting the device.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Widget;
using Xunit;

namespace lanraVel.Tests
{
	public class ViewerTests : DeviceTest
	{
		/// <summary>
		/// Same day/month/year format as lbl_SelectedDate.
		/// </summary>
		private string Today => DateTime.Today.ToString("dd/MM/yyyy");
		/// <summary>
		/// Reread on every access, because the viewer rewrites the chart page whenever the day or
		/// the mode changes.
		/// </summary>
		private string Page => File.ReadAllText(Path.Combine(Home, "webview.html"));

		private void Open(params (double, string)[] readings)
		{
			Account("luigi@verdi.it", "5678", true, new PAD("Casa", "AABBCCDDEEFF", DateTime.Now));
			Readings("AABBCCDDEEFF", readings);
			Device.Start(typeof(MainActivity));
			Shows("TextView_Nome TextView \"Casa\"");
			Do("item lst_PAD 0");
			// The trailing newline requires the label to end at "dettagliata", which marks the
			// viewer as fully loaded.
			Shows("menu mnu_ActualView \"Visualizzazione dettagliata\"\n");
		}

		[Fact]
		public void ValuesAndGaugesWithDS()
		{
			// The shown values come from the later reading: 900 produced and 400 consumed give a
			// surplus of 500, labelled as export to the grid.
			Open((13, "720,600,1,22.0,20.5,18.0"), (3, "900,400,1,24.5,21.5,19.0"));
			Shows("lbl_Data TextView \"3 minuti fa\"");
			string screen = Do("screen");
			foreach (var line in new[] { "[PADViewer] lanraVel - Casa", "lbl_SelectedDate TextView \"" + Today, "lbl_ProdW TextView \"900\" color=#FF006400",
				"lbl_InfoProdW TextView \"Produzione (W)\" color=#FF00FF00", "lbl_ConsW TextView \"400\" color=#FF323232", "lbl_DiffW TextView \"500\" color=#FF006400",
				"lbl_InfoDiffW TextView \"Immissione verso Rete (W)\" color=#FF00FF00", "lbl_ProdkWh TextView \"0.12\"", "lbl_AcckWh TextView \"0.10\"",
				"lbl_ProdTot TextView \"0.12 kWh\"", "lbl_Temp TextView \"24.5 °C\"", "lbl_Stato TextView \"Attivo\"", "tr_DS TableRow\n",
				"lbl_TempDS1 TextView \"21.5 °C\"", "lbl_TempDS2 TextView \"19.0 °C\"", "lbl_InfoTempDS2 TextView \"Temp. 2\"",
				"n_prod ImageView rotated=165\n", "n_cons ImageView rotated=-137.14", "lbl_DataGauge TextView \"3 minuti fa\"" })
			{
				Assert.Contains(line, screen);
			}
		}

		[Fact]
		public void AnEventShowsItsTextAndThePADVersion()
		{
			// State 99 is an event: the temperature column shows its text ("Blackout"), and the
			// state column shows a PAD version labelled as such.
			Open((3, "0,0,99,200000,-1000,-1000"));
			Shows("lbl_Temp TextView \"Blackout\"\n      lbl_InfoTemp TextView \"Informazioni\"\n      lbl_Stato TextView \"2\"\n      lbl_InfoStato TextView \"Versione [PAD]\"");
			// Both sensor columns hold -1000 here, and the sensor row is absent.
			Assert.DoesNotContain("tr_DS", Do("screen"));
		}

		[Fact]
		public void HistoryAndChartOfTheChosenDay()
		{
			// 1440 minutes is a reading from yesterday; the latest reading has state 0 and
			// consumes 650 against 200 produced.
			Open((1440, "300,800,1,18.5,-1000,-1000"), (12, "250,600,1,19.0,-1000,-1000"), (2, "200,650,0,19.5,-1000,-1000"));
			// The first open fetches history starting 365 days back.
			Printed("OttieniDB.php?pad=AABBCCDDEEFF&fromdate=" + DateTime.Today.AddDays(-365).ToString("yyyy-MM-dd"));
			Shows("lbl_InfoDiffW TextView \"Prelievo da Rete (W)\" color=#FFFF0000");
			Shows("lbl_Stato TextView \"Pausa\"");
			using (var db = new SQLite.SQLiteConnection(Path.Combine(Home, "Documents", "AABBCCDDEEFF.db")))
			{
				// All three readings, both days, are stored locally.
				Assert.Equal(3, db.Table<Record>().Count());
			}
			Assert.Contains("{data: '" + DateTime.Today.ToString("yyyy-MM-dd"), Page);
			Assert.Contains("prodw: 200, consw: 650, stato: 0}, {", Page);
			Assert.Contains("hideHover: 'always',", Page);
			// Today's chart leaves out yesterday's reading.
			Assert.DoesNotContain("prodw: 300", Page);
			// Today is the latest day, so the forward arrow is disabled.
			Shows("img_HourAdd ImageView disabled alpha=0.4");

			Do("click img_HourMinus");
			Do("back");
			Shows("lbl_SelectedDate TextView \"" + DateTime.Today.AddDays(-1).ToString("dd/MM/yyyy"));
			// After a step back one day, the chart holds yesterday's reading.
			Wait(() => Page.Contains("prodw: 300, consw: 800, stato: 1}"));
			Shows("img_HourAdd ImageView\n");
			Do("click img_ChartHover");
			// The hover toggle removes hideHover and fills the areas.
			Wait(() => Page.Contains("fillOpacity: 0.8,") && !Page.Contains("hideHover"));
			Do("click img_ChartMode");
			// The mode toggle charts temperature instead.
			Wait(() => Page.Contains("temp: 18.5}") && Page.Contains("['TEMP'].length"));
			Shows("img_ChartMode ImageView ic_repeat_24dp_light");

			Do("click img_DateCustom");
			Printed("DatePicker: " + DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"));
			// A future date falls back to today.
			Do("date 2099-01-01");
			Shows("lbl_SelectedDate TextView \"" + Today);
			Do("click img_DateCustom");
			Do("date 2020-01-01");
			// A date with no readings produces the empty-data message.
			Wait(() => Page.Contains("Nessun dato disponibile"));

			Do("menu mnu_ActualView");
			// The menu item toggles the gauges and swaps its own label.
			Shows("ll_Gauge LinearLayout gone");
			Shows("menu mnu_ActualView \"Visualizzazione semplificata\"");
			Do("menu mnu_ActualView");
			Shows("ll_Gauge LinearLayout\n");
			Do("back");
			Shows("[MainActivity]");
			Do("item lst_PAD 0");
			// On reopening, the request starts from today rather than a year back.
			Printed("OttieniDB.php?pad=AABBCCDDEEFF&fromdate=" + DateTime.Today.ToString("yyyy-MM-dd"));
		}

		[Fact]
		public void RenameASensorAndSwitchTheRows()
		{
			Open((3, "900,400,1,24.5,21.5,19.0"));
			Shows("lbl_InfoTempDS1 TextView \"Temp. 1\"");
			// A long press on the sensor opens its rename dialog.
			Do("longclick ll_TempDS1");
			Printed("Dialog: Casa | Inserisci il nuovo nome per il sensore Temp. 1:");
			Do("type EditText Cantina");
			Do("dialog positive");
			Shows("lbl_InfoTempDS1 TextView \"Cantina\"");
			// The new name is saved on the server under the key Temp1.
			Assert.Contains("Temp1\\u0022:\\u0022Cantina", Users);
			// Tapping one row hides it and shows the other; tapping that one hides it too.
			Do("click tr_PC");
			Shows("tr_PC TableRow gone");
			Shows("ll_D LinearLayout\n");
			Do("click ll_D");
			Shows("ll_D LinearLayout gone");
			// With the server unreachable, the rename shows the connection error.
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
			Do("longclick ll_TempDS2");
			Do("dialog positive");
			Printed("Dialog: Errore! | Connection refused");
		}

		[Fact]
		public async Task HistoryReadsDecimalsInAnyLocale()
		{
			Readings("AABBCCDDEEFF", (3, "900,400,1,24.5,21.5,-1000"));
			// Uses the viewer's database and current PAD directly, with no device or account; HOME
			// and the proxy still come from the base constructor.
			var viewer = new PADViewer { db = new SQLite.SQLiteAsyncConnection(Path.Combine(Home, "storia.db")) };
			PADViewer.CurrentPAD = new PAD("Casa", "AABBCCDDEEFF", DateTime.Now);
			await viewer.db.CreateTableAsync<Record>();
			// Under en-US, parsing the '.' decimals from the server must still give 24.5 and 21.5.
			CultureInfo.CurrentCulture = new CultureInfo("en-US");
			await viewer.DownloadAndInsertRecords(DateTime.Today.AddDays(-1), DateTime.Now);
			var record = await viewer.db.Table<Record>().FirstAsync();
			Assert.Equal((24.5f, 21.5f), (record.Temp, record.DS1));
		}

		// Il viewer aggiorna i valori 355 secondi dopo la lettura mostrata: qui è di 5,6 minuti (336 secondi) fa
		[Fact]
		public void TheNextRefreshRecoloursTheValues()
		{
			Open((5.6, "900,400,1,24.5,-1000,-1000"));
			Shows("lbl_ProdW TextView \"900\" color=#FF006400");
			// The new reading consumes more than it produces (300 against 700), so production
			// turns grey and consumption dark red.
			Readings("AABBCCDDEEFF", (0, "300,700,1,24.0,-1000,-1000"));
			Shows("lbl_ProdW TextView \"300\" color=#FF323232");
			Shows("lbl_ConsW TextView \"700\" color=#FF8B0000");
		}

		[Fact]
		public void ALeftPADIsRefreshedNoMore()
		{
			// Casa is opened and then left for Ufficio.
			Account("luigi@verdi.it", "5678", true, new PAD("Casa", "AABBCCDDEEFF", DateTime.Now), new PAD("Ufficio", "A1B2C3D4E5F6", DateTime.Now));
			// 24 seconds from now lies just past the 355-second refresh of Casa's 336-second-old
			// reading.
			var refresh = DateTime.Now.AddSeconds(360 - 336);
			Readings("AABBCCDDEEFF", (5.6, "900,400,1,24.5,-1000,-1000"));
			Readings("A1B2C3D4E5F6", (1, "111,222,1,20.0,-1000,-1000"));
			Device.Start(typeof(MainActivity));
			Shows("TextView_Nome TextView \"Ufficio\"");
			Do("item lst_PAD 0");
			Shows("menu mnu_ActualView \"Visualizzazione dettagliata\"\n");
			Do("back");
			Do("item lst_PAD 1");
			Shows("[PADViewer] lanraVel - Ufficio");
			while (DateTime.Now < refresh) { Thread.Sleep(100); }
			using (var db = new SQLite.SQLiteConnection(Path.Combine(Home, "Documents", "AABBCCDDEEFF.db")))
			{
				// Casa's history still holds its single reading, because the viewer was left
				// before the refresh.
				Assert.Equal(1, db.Table<Record>().Count());
			}
		}

		// Dura più di sei minuti: il nuovo tentativo viene 355 secondi dopo quello fallito
		[Fact]
		public void AFailedRefreshIsTriedAgain()
		{
			Open((5.6, "900,400,1,24.5,-1000,-1000"));
			var server = WebRequest.DefaultWebProxy;
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
			// This event marks the refresh that failed through the refusing proxy.
			Printed("AppCenter evento: PADViewer_Refresh: ");
			// The wait stops 5 seconds short of the 355-second retry; the 20 seconds allowed by
			// `Shows` cover the rest.
			var retry = DateTime.Now.AddSeconds(350);
			WebRequest.DefaultWebProxy = server;
			Readings("AABBCCDDEEFF", (0, "300,700,1,24.0,-1000,-1000"));
			while (DateTime.Now < retry) { Thread.Sleep(100); }
			Shows("lbl_ProdW TextView \"300\"");
		}

		[Theory]
		[InlineData(5, "5 secondi fa")]
		[InlineData(1, "un secondo fa")]
		[InlineData(90, "un minuto fa")]
		[InlineData(600, "10 minuti fa")]
		[InlineData(5400, "un ora fa")]
		[InlineData(18000, "5 ore fa")]
		[InlineData(108000, "ieri")]
		[InlineData(864000, "10 giorni fa")]
		[InlineData(3888000, "un mese fa")]
		[InlineData(8640000, "3 mesi fa")]
		[InlineData(34560000, "un anno fa")]
		[InlineData(69120000, "2 anni fa")]
		public void TimeAgo(int seconds, string text)
		{
			// For example, 90 seconds reads as a minute, 108000 seconds (30 hours) as "ieri",
			// 3888000 seconds (45 days) as a month and 34560000 seconds (400 days) as a year.
			Assert.Equal(text, PADViewer.CalculateDTString(DateTime.Now.AddSeconds(-seconds)));
		}

		[Theory]
		[InlineData(1200, false, 180)]
		[InlineData(800, false, 150)]
		[InlineData(450, false, 90)]
		[InlineData(150, false, 30)]
		[InlineData(-5, false, 0)]
		[InlineData(800, true, -150)]
		public void GaugeBands(float value, bool negative, float angle)
		{
			var needle = new ImageView();
			float last = 0;
			// The expected angles fit 0–300 mapped to 0–60°, 300–600 to 60–120° and 600–1000 to
			// 120–180°, clamped at 0 and 180, and negated when `negative` is set. For example, 450
			// gives 90°.
			new PADViewer().RotateGauge(ref needle, value, 300, 600, 1000, ref last, negative);
			// Compared to 3 decimal places; `last` receives the final angle.
			Assert.Equal(angle, last, 3);
		}

		[Theory]
		[InlineData("-3", "°C", " - ")]
		[InlineData(" 12.5 ", "kWh", "12.5 kWh")]
		[InlineData("7", "", "7")]
		[InlineData("n.d.", "", "prima")]
		public void ValueLabels(string value, string unit, string text)
		{
			var label = new TextView { Text = "prima" };
			// Negative numbers show " - ", and padded numbers are trimmed and joined to their unit
			// by a space (none when the unit is empty). Non-numeric text leaves the label
			// unchanged.
			new PADViewer().ValueLabel(label, value, unit);
			Assert.Equal(text, label.Text);
		}
	}
}
