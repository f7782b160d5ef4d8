// Stand-in for Plugin.Permissions.Abstractions (see README): only what lanraVel calls.
namespace Plugin.Permissions.Abstractions
{
	public enum PermissionStatus { Denied, Granted }
}
