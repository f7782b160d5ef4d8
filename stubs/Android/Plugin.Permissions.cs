// Stand-in for Plugin.Permissions (see README): a request shows the device's dialog and ends when
// the activity hands on its OnRequestPermissionsResult.
using System.Threading.Tasks;
using Android.App;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
	public class BasePermission { }

	public class StoragePermission : BasePermission { }

	public static class CrossPermissions
	{
		public static PermissionsImplementation Current => PermissionsImplementation.Current;
	}

	public class PermissionsImplementation
	{
		private TaskCompletionSource<PermissionStatus> request;

		public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

		/// <summary>
		/// T is ignored: every permission is answered from the device's storage grant, while the
		/// real plugin checks the permission that is asked for.
		/// </summary>
		public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new()
		{
			return Task.FromResult(Device.StorageGranted ? PermissionStatus.Granted : PermissionStatus.Denied);
		}

		public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new()
		{
			request = new TaskCompletionSource<PermissionStatus>(TaskCreationOptions.RunContinuationsAsynchronously);
			Device.RequestStoragePermission();
			return request.Task;
		}

		public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
		{
			request?.TrySetResult(grantResults[0] == Android.Content.PM.Permission.Granted ? PermissionStatus.Granted : PermissionStatus.Denied);
		}
	}
}
