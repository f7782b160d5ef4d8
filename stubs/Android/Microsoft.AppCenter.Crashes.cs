// Stand-in for Microsoft.AppCenter.Crashes (see README): only what lanraVel calls.
using System;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Crashes
{
	public class ErrorReport { }

	public static class Crashes
	{
		public static Func<ErrorReport, bool> ShouldProcessErrorReport { get; set; }
		public static Task SetEnabledAsync(bool enabled) { return Task.CompletedTask; }
	}
}
