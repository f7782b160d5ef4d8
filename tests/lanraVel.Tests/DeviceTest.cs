/*
 * A base class for device tests that gives each test a fresh HOME and a fresh server folder and
 * starts a local server on a free loopback port. The server comes from the `Server` assembly's
 * entry point, run on a background thread, and it is seeded with the stub `.txt` files. The class
 * then makes that server the default web proxy and waits until `ServiceOnline.txt` answers. Device
 * and server both write to one shared console buffer, which is cleared once startup ends.
 * `Printed` reads that buffer forward from `mark`, so the texts a test expects must appear in that
 * order. The assembly attribute runs tests one at a time, because HOME, the default proxy and the
 * console are process-wide.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Android.App;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace lanraVel.Tests
{
	// Ogni test: un dispositivo con una HOME nuova e un server con una cartella nuova, come proxy
	public abstract class DeviceTest
	{
		/// <summary>
		/// Static, so it is shared by every test. The static constructor points `Console` at a
		/// synchronized wrapper of it, and `Log` and the constructor's clear lock on it.
		/// </summary>
		private static readonly StringWriter output = new StringWriter();
		/// <summary>
		/// Position in `Log` just past the last text `Printed` found. It starts at 0 in each test
		/// instance.
		/// </summary>
		private int mark;
		protected readonly string Home = Directory.CreateTempSubdirectory().FullName;
		protected readonly string Folder = Directory.CreateTempSubdirectory().FullName;

		static DeviceTest() { Console.SetOut(TextWriter.Synchronized(output)); }

		protected DeviceTest()
		{
			Environment.SetEnvironmentVariable("HOME", Home);
			// Goes five directory levels up from the build output to the stub server pages, and
			// copies only `*.txt` files.
			foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/Server/PAD"), "*.txt"))
			{
				File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
			}
			// Port 0 makes the OS pick a free port. The listener is stopped right away so the
			// server can bind to that port.
			var free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			// The server's `Main` receives `[port, Folder]`. `IsBackground` keeps the thread from
			// holding the test process open.
			new Thread(() => Assembly.Load("Server").EntryPoint.Invoke(null, new object[] { new[] { port.ToString(), Folder } })) { IsBackground = true }.Start();
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
			// Polls every 50 ms with no time limit; `Get` returns null while the server still
			// refuses connections.
			while (Get("ServiceOnline.txt") == null) { Thread.Sleep(50); }
			// Drops the startup output so that `Log` and `mark` only see this test.
			lock (output) { output.GetStringBuilder().Clear(); }
		}

		protected string Log { get { lock (output) { return output.ToString(); } } }

		/// <summary>
		/// Sends one command line to the device and returns its reply; "screen" returns the current
		/// view dump.
		/// </summary>
		protected static string Do(string command) { return Device.Command(command); }

		// Attende che il dispositivo o il server stampino il testo (dopo quanto già atteso)
		protected void Printed(string text)
		{
			// Searches only after `mark`: with Log "A..A", the first `Printed("A")` sets mark to 1
			// and a second call needs the later A, so a text printed once satisfies only one call.
			Wait(() => { int i = Log.IndexOf(text, mark); if (i >= 0) { mark = i + text.Length; } return i >= 0; }, text);
		}

		// Attende che lo schermo mostri il testo
		protected void Shows(string text) { Wait(() => Do("screen").Contains(text), text); }

		/// <summary>
		/// Rechecks `done` every 100 ms for up to 20 seconds, then fails the test.
		/// </summary>
		protected void Wait(Func<bool> done, string text = "")
		{
			for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end; Thread.Sleep(100))
			{
				if (done()) { return; }
			}
			// The failure message carries the current screen and only the part of the log not yet
			// consumed.
			Assert.Fail("Atteso: " + text + "\n" + Do("screen") + "\n" + Log.Substring(mark));
		}

		protected static string Get(string page)
		{
			// Returns the page body, or null for any `WebException` (refused connection or HTTP
			// error status); other exceptions propagate.
			try { using (var client = new WebClient()) { return client.DownloadString(MainActivity.Website + page); } }
			catch (WebException) { return null; }
		}

		// Un account attivo con i suoi PAD, salvato nelle preferenze dell' app se saved
		protected void Account(string email, string pin, bool saved, params PAD[] pads)
		{
			// The username is the part of the email before '@'.
			Get("Signup.php?email=" + email + "&username=" + email.Split('@')[0] + "&pin=" + pin);
			Get("Attiva.php?email=" + email);
			using (var client = new WebClient())
			{
				// Posts the PADs to the server as a JSON array in the form field "pads".
				client.UploadValues(MainActivity.Website + "AggiornaPADs.php", new NameValueCollection { ["email"] = email, ["pin"] = pin, ["pads"] = JsonConvert.SerializeObject(pads) });
			}
			// When saved is false, the app has no stored credentials.
			if (saved)
			{
				Directory.CreateDirectory(Path.Combine(Home, "Documents/shared_prefs"));
				File.WriteAllText(Path.Combine(Home, "Documents/shared_prefs/lanraVel.json"), JsonConvert.SerializeObject(new Dictionary<string, string> { ["Email"] = email, ["Pin"] = pin, ["Username"] = "?" }));
			}
		}

		// Letture di un PAD: (minuti fa, "prodW,consW,stato,temp,ds1,ds2")
		protected void Readings(string uuid, params (double MinutesAgo, string Values)[] readings)
		{
			foreach (var reading in readings)
			{
				// One CSV line per reading, stamped in invariant culture. For example, MinutesAgo
				// 5.6 at 10:00:00 gives "09:54:24,…", which is 336 seconds earlier.
				File.AppendAllText(Path.Combine(Folder, uuid + ".csv"), DateTime.Now.AddMinutes(-reading.MinutesAgo).ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "," + reading.Values + "\n");
			}
		}

		protected string Users => File.ReadAllText(Path.Combine(Folder, "users.json"));
	}
}
