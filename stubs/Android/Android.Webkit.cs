// Stand-in for Android.Webkit (see README): the WebView keeps the page it loads, saves it to
// $HOME/webview.html and tells its client when the page has finished.
using System;
using System.IO;
using Android.App;
using Android.Views;

namespace Android.Webkit
{
	public class WebView : View
	{
		private WebViewClient client;

		public WebSettings Settings { get; } = new WebSettings();
		/// <summary>
		/// Progress is always 100 here, while Android's WebView moves it from 0 to 100 as a page
		/// loads.
		/// </summary>
		public int Progress { get; private set; } = 100;
		public bool VerticalScrollBarEnabled { get; set; }
		public bool HorizontalScrollBarEnabled { get; set; }

		public void SetWebViewClient(WebViewClient client) { this.client = client; }
		public void ClearCache(bool includeDiskFiles) { }
		public void StopLoading() { }
		public void LoadData(string data, string mimeType, string encoding) { Load("data:" + mimeType + "," + data, data); }
		public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl) { Load(baseUrl, data); }

		/// <summary>
		/// Nothing is rendered or run; the data is only written to a file, and then OnPageFinished
		/// is posted.
		/// </summary>
		private void Load(string url, string data)
		{
			string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "webview.html");
			File.WriteAllText(file, data);
			Device.Print("WebView: " + url.Split(',')[0] + " -> " + file);
			Device.Post(() => client?.OnPageFinished(this, url));
		}
	}

	public class WebSettings
	{
		public bool JavaScriptEnabled { get; set; }
		public bool DomStorageEnabled { get; set; }
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual void OnPageFinished(WebView view, string url) { }
	}
}
