// Stand-in for Android.Widget (see README): the widgets lanraVel uses; lists build their rows from their adapter.
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Text;
using Android.Views;

namespace Android.Widget
{
	public class TextView : View
	{
		private string text = "";

		public virtual string Text { get => text; set => text = value ?? ""; }
		internal int CurrentTextColor { get; private set; } = Android.Graphics.Color.Black;

		public void SetTextColor(Android.Graphics.Color color) { CurrentTextColor = color; }

		internal override string State()
		{
			return " \"" + Text.Replace("\n", "\\n") + "\"" + (CurrentTextColor == Android.Graphics.Color.Black ? "" : " color=" + new Android.Graphics.Color(CurrentTextColor)) + base.State();
		}
	}

	public class EditText : TextView
	{
		private IInputFilter[] filters = new IInputFilter[0];

		public EditText() { }
		public EditText(Context context) { }

		public override string Text { get => base.Text; set => base.Text = filters.Aggregate(value ?? "", (text, filter) => filter.Filter(text)); }
		public string Hint { get; set; }
		public Android.Views.InputMethods.ImeAction ImeOptions { get; set; }
		public InputTypes InputType { get; set; }

		public void SetFilters(IInputFilter[] filters) { this.filters = filters; }
	}

	public class Button : TextView { }

	public class ImageView : View
	{
		private string image = "";

		public void SetImageResource(int resId) { image = " " + System.IO.Path.GetFileNameWithoutExtension(Device.ResourceFile(resId)); }

		internal override string State() { return image + base.State(); }
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout() { }
		public LinearLayout(Context context) { }
	}

	public class TableRow : LinearLayout { }

	public class FrameLayout : ViewGroup { }

	public class DatePicker : View { }

	public class AdapterView : ViewGroup
	{
		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(View view, int position) { View = view; Position = position; }

			public View View { get; }
			public int Position { get; }
		}

		public class ItemLongClickEventArgs : ItemClickEventArgs
		{
			public ItemLongClickEventArgs(View view, int position) : base(view, position) { }
		}
	}

	public class ListView : AdapterView
	{
		private BaseAdapter adapter;

		public event EventHandler<ItemClickEventArgs> ItemClick;
		public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

		/// <summary>
		/// Every row is built at once, and convertView is always null, while Android builds rows
		/// only as they come on screen and hands back old rows for reuse.
		/// </summary>
		public BaseAdapter Adapter
		{
			get => adapter;
			set
			{
				adapter = value;
				RemoveAllViews();
				for (int i = 0; i < value.Count; i++) { AddView(value.GetView(i, null, this)); }
			}
		}

		internal void PerformItemClick(int position, bool longClick)
		{
			var row = Children.ElementAt(position);
			if (longClick) { ItemLongClick?.Invoke(this, new ItemLongClickEventArgs(row, position)); }
			else { ItemClick?.Invoke(this, new ItemClickEventArgs(row, position)); }
		}
	}

	public abstract class BaseAdapter : Java.Lang.Object
	{
		public abstract int Count { get; }
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }
	}

	public enum ToastLength { Short = 0, Long = 1 }

	public class Toast
	{
		private string text;

		/// <summary>
		/// The duration is ignored, since Show only prints the text.
		/// </summary>
		public static Toast MakeText(Context context, string text, ToastLength duration) { return new Toast { text = text }; }

		public void Show() { Device.Print("Toast: " + text.Replace("\n", "\\n")); }
	}
}
