// Stand-in for Xamarin.Android's Android.Runtime (see README): only what lanraVel calls.
namespace Android.Runtime
{
	[System.AttributeUsage(System.AttributeTargets.Parameter | System.AttributeTargets.ReturnValue)]
	public class GeneratedEnumAttribute : System.Attribute { }
}
