// Stand-in for the lanraVel web service (see README). Runs as the app's HTTP proxy: requests for
// www.devicehub.example/PAD/ are answered from FOLDER (accounts in users.json, one <UUID>.csv of
// readings a PAD, the text files and APK/ served as files); any other host answers 200.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Web;

int port = int.Parse(args[0]);
string folder = args.Length > 1 ? args[1] : "stubs/Server/PAD";
string usersFile = Path.Combine(folder, "users.json");
var invariant = CultureInfo.InvariantCulture;

var listener = new HttpListener();
listener.Prefixes.Add("http://*:" + port + "/");
listener.Start();
Console.WriteLine("Server lanraVel sulla porta " + port + ", cartella " + Path.GetFullPath(folder));
while (true)
{
	var context = listener.GetContext();
	var request = context.Request;
	string answer = "OK";
	byte[] file = null;
	if (request.Url.Host == "www.devicehub.example" && request.Url.AbsolutePath.StartsWith("/PAD/"))
	{
		string name = Uri.UnescapeDataString(request.Url.AbsolutePath.Substring(5));
		var query = HttpUtility.ParseQueryString(request.HttpMethod == "POST" ? new StreamReader(request.InputStream).ReadToEnd() : request.Url.Query);
		answer = name switch
		{
			"Signup.php" => Signup(query["email"], query["username"], query["pin"]),
			"Attiva.php" => Change(query["email"], account => account.Active = true, "Account attivato"),
			"Login.php" => Login(query["email"], query["pin"]),
			"ResetPin.php" => Change(query["email"], account => Mail(account.Email, "il tuo nuovo Pin è " + (account.Pin = Random.Shared.Next(10000).ToString("D4"))), "OK"),
			"AggiornaPADs.php" => Login(query["email"], query["pin"]).StartsWith("OK ") ? Change(query["email"], account => account.PADs = query["pads"], "OK") : "LOGIN_ERROR",
			"ControllaPAD.php" => CheckPAD(Readings(query["pad"])),
			"OttieniDB.php" => Readings(query["pad"]) is var readings && readings.Count == 0 ? "PAD_ERROR"
				: string.Join("\n", readings.Where(r => Date(r[0]) >= Date(query["fromdate"]) && Date(r[0]) <= Date(query["todate"])).Select(r => string.Join(",", r))),
			"OttieniValori.php" => Values(Readings(query["pad"])),
			_ => null
		};
		if (answer == null && File.Exists(Path.Combine(folder, name))) { file = File.ReadAllBytes(Path.Combine(folder, name)); }
		else if (answer == null) { context.Response.StatusCode = 404; answer = "Not Found"; }
	}
	Console.WriteLine(request.HttpMethod + " " + request.Url.Host + request.Url.PathAndQuery + " -> " + context.Response.StatusCode);
	file ??= Encoding.UTF8.GetBytes(answer);
	context.Response.OutputStream.Write(file, 0, file.Length);
	context.Response.Close();
}

List<Account> Accounts()
{
	return File.Exists(usersFile) ? JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(usersFile))
		: new List<Account> { new Account { Id = 19, Email = "guest@devicehub.example", Username = "Guest", Pin = "0000", Active = true } };
}

Account Find(List<Account> accounts, string email)
{
	return accounts.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
}

void Mail(string email, string text)
{
	Console.WriteLine("Mail a " + email + ": " + text);
}

string Change(string email, Action<Account> change, string done)
{
	var accounts = Accounts();
	var account = Find(accounts, email);
	if (account == null) { return "USER_NOT_FOUND"; }
	change(account);
	File.WriteAllText(usersFile, JsonSerializer.Serialize(accounts));
	return done;
}

string Signup(string email, string username, string pin)
{
	var accounts = Accounts();
	if (Find(accounts, email) != null) { return "USER_ALREADY_REGISTRED"; }
	accounts.Add(new Account { Id = accounts.Max(a => a.Id) + 1, Email = email, Username = username, Pin = pin });
	File.WriteAllText(usersFile, JsonSerializer.Serialize(accounts));
	Mail(email, "attiva il tuo account lanraVel: http://www.devicehub.example/PAD/Attiva.php?email=" + Uri.EscapeDataString(email));
	return "USER_REGISTRED";
}

string Login(string email, string pin)
{
	var account = Find(Accounts(), email);
	if (account == null || account.Pin != pin) { return "LOGIN_ERROR"; }
	if (!account.Active) { return "USER_NOT_ACTIVATED"; }
	return "OK " + JsonSerializer.Serialize(new[] { account.Id.ToString(), account.Username, account.PADs, "", "", "", JsonSerializer.Serialize(account.Smiley) });
}

List<string[]> Readings(string pad)
{
	string path = Path.Combine(folder, pad + ".csv");
	return File.Exists(path) ? File.ReadAllLines(path).Where(l => l.Trim() != "").Select(l => l.Split(',')).OrderBy(r => Date(r[0])).ToList() : new List<string[]>();
}

DateTime Date(string text)
{
	return DateTime.ParseExact(text, "yyyy-MM-dd HH:mm:ss", invariant);
}

string CheckPAD(List<string[]> readings)
{
	if (readings.Count == 0) { return "PAD_ERROR"; }
	var last = readings.Last();
	return last[0] + "," + (last[5] != "-1000" || last[6] != "-1000" ? "true" : "false");
}

// kWh dalle letture: ogni potenza vale fino alla lettura seguente
string Energy(List<string[]> readings, int column)
{
	double wh = readings.Zip(readings.Skip(1), (a, b) => double.Parse(a[column], invariant) * (Date(b[0]) - Date(a[0])).TotalHours).Sum();
	return (wh / 1000).ToString("0.00", invariant);
}

string Values(List<string[]> readings)
{
	if (readings.Count == 0) { return "PAD_ERROR"; }
	var last = readings.Last();
	var today = readings.Where(r => Date(r[0]).Date == DateTime.Today).ToList();
	bool evento = int.Parse(last[3]) > 95;
	return JsonSerializer.Serialize(new[] { last[1], last[2], Energy(today, 1), Energy(today, 2), Energy(readings, 1), Energy(readings, 2), "",
		evento ? last[3] : last[4], evento ? last[4] : last[3], last[0], last[5], last[6] });
}

class Account
{
	public int Id { get; set; }
	public string Email { get; set; }
	public string Username { get; set; }
	public string Pin { get; set; }
	public bool Active { get; set; }
	public string PADs { get; set; } = "[]";
	public string[] Smiley { get; set; } = { "300,600", "200,400" };
}
