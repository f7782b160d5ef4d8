// Stand-in for Android.Net (see README): the device is always connected; the network is .NET's own.
namespace Android.Net
{
	public class ConnectivityManager : Java.Lang.Object
	{
		public NetworkInfo ActiveNetworkInfo { get; } = new NetworkInfo();
	}

	public class NetworkInfo
	{
		public bool IsConnected => true;
	}

	public class Uri
	{
		private readonly string uri;

		internal Uri(string uri) { this.uri = uri; }

		public override string ToString() { return uri; }
	}
}
