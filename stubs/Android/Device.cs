// Stand-in for the Android device (see README): one UI thread with its queue and
// SynchronizationContext, the activity stack, the dialogs showing, the storage permission,
// and the commands a user (or a test) gives it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public static class Device
	{
		private static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		private static readonly object printLock = new object();
		private static Thread ui;
		private static UiContext context;
		private static Type resource;
		private static Dictionary<int, string> resources;
		internal static readonly List<Activity> Stack = new List<Activity>();
		internal static readonly List<Dialog> Dialogs = new List<Dialog>();
		internal static bool StorageGranted;

		public static bool Off { get; private set; }

		private static Activity Top => Stack.LastOrDefault();

		private class UiContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) { queue.Add(() => { if (this == context) { d(state); } }); }
			public override SynchronizationContext CreateCopy() { return this; }
		}

		// Accende il dispositivo (di nuovo) e avvia l'activity indicata
		public static void Start(Type mainLauncher)
		{
			if (ui == null)
			{
				CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("it-IT");
				ui = new Thread(Loop) { IsBackground = true };
				ui.Start();
			}
			Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Documents"));
			resource = mainLauncher.Assembly.GetType(mainLauncher.Namespace + ".Resource");
			resources = resource.GetNestedTypes().SelectMany(t => t.GetFields().Select(f => (Id: (int)f.GetRawConstantValue(), Path: (t.Name == "Animation" ? "anim" : t.Name.ToLower()) + "/" + f.Name))).ToDictionary(r => r.Id, r => r.Path);
			OnUi(() =>
			{
				context = new UiContext();
				SynchronizationContext.SetSynchronizationContext(context);
				Stack.Clear();
				Dialogs.Clear();
				Off = false;
				StorageGranted = false;
				Animation.ObjectAnimator.Running.Clear();
				Launch(new Intent(Application.Context, mainLauncher));
				return "";
			});
		}

		// Legge i comandi, uno per riga, finché il dispositivo è acceso
		public static void Run(TextReader input)
		{
			string line;
			while (!Off && (line = input.ReadLine()) != null)
			{
				try
				{
					string answer = Command(line);
					if (answer != "") { Print(answer.TrimEnd()); }
				}
				catch (Exception e) { Print("Errore: " + e.Message); }
			}
		}

		public static string Command(string line)
		{
			var words = line.Trim().Split(' ', 3);
			return OnUi(() =>
			{
				if (Off) { return "Dispositivo spento"; }
				switch (words[0])
				{
					case "screen": return Screen();
					case "type": var edit = (EditText)Find(words[1]); edit.Text = words.Length > 2 ? words[2] : ""; return "";
					case "click":
					case "longclick":
						var view = Find(words[1]);
						if (!view.Enabled) { return words[1] + " è disabilitato"; }
						if (words[0] == "click") { view.PerformClick(); } else { view.PerformLongClick(); }
						return "";
					case "item":
					case "longitem": ((ListView)Find(words[1])).PerformItemClick(int.Parse(words[2]), words[0] == "longitem"); return "";
					case "menu":
						var item = Top.Menu.Items.First(i => i.ItemId == IdOf(words[1]));
						if (item.IsEnabled) { Top.OnOptionsItemSelected(item); }
						return "";
					case "dialog": Answer(words[1]); return "";
					case "date":
						var picker = (DatePickerDialog)Dialogs.Last();
						var date = DateTime.ParseExact(words[1], "yyyy-MM-dd", CultureInfo.InvariantCulture);
						picker.Dismiss();
						picker.Listener.OnDateSet(new DatePicker(), date.Year, date.Month - 1, date.Day);
						return "";
					case "back": Top.OnBackPressed(); return "";
					case "quit": TurnOff(); return "";
					default: return "Comando sconosciuto: " + words[0];
				}
			});
		}

		private static string Screen()
		{
			var text = new StringBuilder();
			// Un fotogramma: le animazioni senza fine rimettono il loro valore
			foreach (var animator in Animation.ObjectAnimator.Running) { animator.Frame(); }
			var label = Top.GetType().GetCustomAttribute<ActivityAttribute>()?.Label ?? "";
			text.AppendLine("[" + Top.GetType().Name + "] " + (Top.Title ?? (label.StartsWith("@string/") ? StringValue(label.Substring(8)) : label)));
			text.Append(Describe(Top.Content, ""));
			foreach (var item in Top.Menu.Items)
			{
				text.AppendLine("menu " + NameOf(item.ItemId) + " \"" + item.Title + "\"" + (item.IsEnabled ? "" : " disabled"));
			}
			if (Dialogs.Count > 0) { text.AppendLine(Dialogs.Last().Describe()); }
			return text.ToString();
		}

		internal static string Describe(View view, string indent)
		{
			var text = indent + (view.Id != 0 ? NameOf(view.Id) : "-") + " " + view.GetType().Name + view.State() + "\n";
			return text + string.Concat(view.Children.Select(child => Describe(child, indent + "  ")));
		}

		private static IEnumerable<View> All(View view) { return new[] { view }.Concat(view.Children.SelectMany(All)); }

		private static View Find(string name)
		{
			var dialogView = (Dialogs.LastOrDefault() as AlertDialog)?.View;
			return (dialogView == null ? null : All(dialogView).FirstOrDefault(v => v.GetType().Name == name))
				?? Top.FindViewById<View>(IdOf(name))
				?? throw new ArgumentException("Nessuna view " + name);
		}

		private static void Answer(string which)
		{
			var dialog = (AlertDialog)Dialogs.Last();
			dialog.Dismiss();
			if (which == "positive") { dialog.Positive?.Invoke(dialog, new DialogClickEventArgs(-1)); }
			else if (which == "negative") { dialog.Negative?.Invoke(dialog, new DialogClickEventArgs(-2)); }
			else { dialog.ItemClick?.Invoke(dialog, new DialogClickEventArgs(int.Parse(which))); }
		}

		private static void Loop()
		{
			Thread.CurrentThread.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture;
			foreach (var action in queue.GetConsumingEnumerable())
			{
				SynchronizationContext.SetSynchronizationContext(context);
				try { action(); }
				catch (Exception e)
				{
					Print("lanraVel si è arrestata: " + e);
					TurnOff();
				}
			}
		}

		private static T OnUi<T>(Func<T> function)
		{
			if (Thread.CurrentThread == ui) { return function(); }
			var done = new TaskCompletionSource<T>();
			queue.Add(() =>
			{
				try { done.SetResult(function()); }
				catch (Exception e) { done.SetException(e); }
			});
			return done.Task.GetAwaiter().GetResult();
		}

		internal static void Post(Action action) { (SynchronizationContext.Current as UiContext ?? context).Post(state => action(), null); }

		internal static void Print(string text)
		{
			lock (printLock) { Console.WriteLine(text); }
		}

		/// <summary>
		/// An intent without a component is only printed here, while Android hands it to another
		/// app and throws ActivityNotFoundException when no app matches.
		/// </summary>
		internal static void StartActivity(Intent intent)
		{
			if (intent.Component == null)
			{
				// L'app punta ad Android 7 e oltre (targetSdkVersion 28): un file:// non esce dall'app
				if (intent.Data.StartsWith("file://")) { throw new Android.OS.FileUriExposedException(intent.Data.Split(' ')[0] + " exposed beyond app through Intent.getData()"); }
				Print("Intent: " + intent.Action + " " + intent.Data + " " + intent.Flags);
			}
			else { Post(() => Launch(intent)); }
		}

		private static void Launch(Intent intent)
		{
			var below = Top;
			if (below != null && below.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
			{
				Stack.Remove(below);
				below.Destroy();
			}
			var activity = (Activity)Activator.CreateInstance(intent.Component);
			activity.Intent = intent;
			Stack.Add(activity);
			Print("Activity: " + intent.Component.Name);
			activity.Create();
		}

		internal static void Finish(Activity activity)
		{
			bool top = activity == Top;
			if (!Stack.Remove(activity)) { return; }
			activity.Destroy();
			if (top && Top != null) { Top.Resume(); }
		}

		internal static void Show(Dialog dialog)
		{
			Dialogs.Add(dialog);
			Print(dialog.Describe());
		}

		internal static void TurnOff()
		{
			Off = true;
			context = new UiContext();
			Stack.Clear();
			Dialogs.Clear();
			Print("Dispositivo spento");
		}

		internal static void RequestStoragePermission()
		{
			var activity = Top;
			EventHandler<DialogClickEventArgs> answer(bool granted) => (sender, e) =>
			{
				StorageGranted = granted;
				activity.OnRequestPermissionsResult(0, new[] { "android.permission.WRITE_EXTERNAL_STORAGE" }, new[] { granted ? Content.PM.Permission.Granted : Content.PM.Permission.Denied });
			};
			new AlertDialog.Builder(activity).SetTitle("Consentire a lanraVel di accedere a foto, contenuti multimediali e file sul dispositivo?")
				.SetPositiveButton("Consenti", answer(true)).SetNegativeButton("Rifiuta", answer(false)).Show();
		}

		internal static string NameOf(int id)
		{
			return resources.TryGetValue(id, out var path) ? path.Split('/')[1] : throw new FileNotFoundException("Resources.NotFoundException: Resource ID #0x" + id.ToString("x"));
		}

		internal static string ResourceFile(int id)
		{
			var folder = Path.Combine(AppContext.BaseDirectory, "Resources", resources.GetValueOrDefault(id, "-/").Split('/')[0]);
			return (Directory.Exists(folder) ? Directory.GetFiles(folder, NameOf(id) + ".*").FirstOrDefault() : null)
				?? throw new FileNotFoundException("Resources.NotFoundException: Resource ID #0x" + id.ToString("x"));
		}

		internal static XElement Xml(int id) { return XElement.Load(ResourceFile(id)); }

		internal static int IdOf(string name)
		{
			return (int)(resource.GetNestedType("Id").GetField(name) ?? throw new ArgumentException("Nessun id " + name)).GetRawConstantValue();
		}

		internal static string StringValue(string name)
		{
			var strings = XElement.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "values", "strings.xml")).Elements("string");
			return (strings.FirstOrDefault(s => (string)s.Attribute("name") == name) ?? throw new FileNotFoundException("Resources.NotFoundException: String " + name)).Value.Replace("\\'", "'");
		}
	}
}
