// Stand-in for Android.Text (see README): input filters and types of an EditText.
namespace Android.Text
{
	public interface IInputFilter
	{
		string Filter(string text);
	}

	public class InputFilterLengthFilter : IInputFilter
	{
		private readonly int max;

		public InputFilterLengthFilter(int max) { this.max = max; }

		public string Filter(string text) { return text.Length > max ? text.Substring(0, max) : text; }
	}

	[System.Flags]
	public enum InputTypes { TextFlagCapWords = 8192 }
}
