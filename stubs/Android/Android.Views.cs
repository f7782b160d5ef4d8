// Stand-in for Android.Views (see README): the view tree, menus and the layout inflater,
// which builds views from the app's layout XML in the output's Resources folder.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;

namespace Android.Views
{
	public class View : Java.Lang.Object
	{
		internal ViewGroup Parent;

		public int Id { get; set; }
		public ViewStates Visibility { get; set; }
		public bool Enabled { get; set; } = true;
		public bool Clickable { get; set; } = true;
		public float Alpha { get; set; } = 1;
		/// <summary>
		/// Height is always 0 here because nothing is laid out, while Android gives the measured
		/// height after layout.
		/// </summary>
		public int Height => 0;
		public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
		public Animations.Animation Animation { get; private set; }
		public View RootView => Parent == null ? this : Parent.RootView;

		public event EventHandler Click;
		public event EventHandler LongClick;

		public T FindViewById<T>(int id) where T : View { return (T)Find(id); }
		public void SetPadding(int left, int top, int right, int bottom) { }
		public void SetBackgroundColor(Graphics.Color color) { }
		public void SetLayerType(LayerType layerType, Graphics.Paint paint) { }
		public void SetMinimumHeight(int minHeight) { }
		public void ClearFocus() { }
		public void StartAnimation(Animations.Animation animation) { Animation = animation; }
		public void ClearAnimation() { Animation = null; }

		internal virtual View Find(int id) { return Id == id ? this : null; }
		internal virtual IEnumerable<View> Children => Enumerable.Empty<View>();
		internal void PerformClick() { Click?.Invoke(this, EventArgs.Empty); }
		internal void PerformLongClick() { LongClick?.Invoke(this, EventArgs.Empty); }

		internal virtual string State()
		{
			string state = Visibility == ViewStates.Visible ? "" : " " + Visibility.ToString().ToLower();
			if (!Enabled) { state += " disabled"; }
			if (Alpha != 1) { state += " alpha=" + Alpha.ToString(System.Globalization.CultureInfo.InvariantCulture); }
			if (Animation is Animations.RotateAnimation rotation) { state += " rotated=" + rotation.ToDegrees.ToString(System.Globalization.CultureInfo.InvariantCulture); }
			return state;
		}
	}

	public class ViewGroup : View
	{
		private readonly List<View> children = new List<View>();

		public void AddView(View child) { child.Parent = this; children.Add(child); }
		internal void RemoveAllViews() { children.Clear(); }
		internal override IEnumerable<View> Children => children;
		internal override View Find(int id) { return base.Find(id) ?? children.Select(c => c.Find(id)).FirstOrDefault(v => v != null); }

		public class LayoutParams
		{
			public const int MatchParent = -1;
			public const int WrapContent = -2;

			/// <summary>
			/// The height argument is dropped, while Android's LayoutParams keeps it in Height.
			/// </summary>
			public LayoutParams(int width, int height) { Width = width; }

			public int Width { get; set; }
		}
	}

	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
	public enum WindowFeatures { ActionBar = 8 }
	public enum SoftInput { AdjustResize = 16 }
	public enum LayerType { Software = 1 }

	public class Window
	{
		public View DecorView { get; } = new View();
	}

	public interface IMenu
	{
		IMenuItem GetItem(int index);
	}

	public interface IMenuItem
	{
		int ItemId { get; }
		bool IsEnabled { get; }
		IMenuItem SetIcon(int iconRes);
		IMenuItem SetTitle(string title);
		IMenuItem SetEnabled(bool enabled);
	}

	internal class Menu : IMenu
	{
		internal readonly List<MenuItem> Items = new List<MenuItem>();

		public IMenuItem GetItem(int index) { return Items[index]; }
	}

	internal class MenuItem : IMenuItem
	{
		internal string Title;

		public int ItemId { get; set; }
		public bool IsEnabled { get; private set; } = true;
		public IMenuItem SetIcon(int iconRes) { Device.ResourceFile(iconRes); return this; }
		public IMenuItem SetTitle(string title) { Title = title; return this; }
		public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
	}

	public class MenuInflater
	{
		/// <summary>
		/// Only each item's id and title are read; icons, groups and showAsAction are ignored.
		/// </summary>
		public void Inflate(int menuRes, IMenu menu)
		{
			foreach (var item in Device.Xml(menuRes).Elements("item"))
			{
				((Menu)menu).Items.Add(new MenuItem { ItemId = Device.IdOf(LayoutInflater.Attribute(item, "id")), Title = LayoutInflater.Attribute(item, "title") });
			}
		}
	}

	public class LayoutInflater
	{
		private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

		public static LayoutInflater From(Context context) { return new LayoutInflater(); }

		/// <summary>
		/// Android returns root, not the inflated view, when attachToRoot is true and root is
		/// given; here the inflated view is always returned.
		/// </summary>
		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var view = Build(Device.Xml(resource));
			if (attachToRoot) { root.AddView(view); }
			return view;
		}

		internal static string Attribute(XElement element, string name)
		{
			string value = (string)element.Attribute(AndroidNs + name);
			if (value == null) { return null; }
			if (value.StartsWith("@string/")) { return Device.StringValue(value.Substring(8)); }
			return value.StartsWith("@+id/") ? value.Substring(5) : value.Replace("\\n", "\n");
		}

		/// <summary>
		/// An unknown tag throws InvalidOperationException here, not Android's InflateException,
		/// and only id, text, hint, visibility and child elements are read; all other attributes
		/// are ignored.
		/// </summary>
		private static View Build(XElement element)
		{
			string name = element.Name.LocalName.Split('.').Last();
			var type = typeof(View).Assembly.GetTypes().FirstOrDefault(t => t.Name == name && typeof(View).IsAssignableFrom(t))
				?? throw new InvalidOperationException("Binary XML file: Error inflating class " + element.Name.LocalName);
			var view = (View)Activator.CreateInstance(type);
			string id = Attribute(element, "id");
			if (id != null) { view.Id = Device.IdOf(id); }
			if (view is Widget.TextView text) { text.Text = Attribute(element, "text"); }
			if (view is Widget.EditText edit) { edit.Hint = Attribute(element, "hint"); }
			string visibility = Attribute(element, "visibility");
			if (visibility != null) { view.Visibility = Enum.Parse<ViewStates>(visibility, true); }
			foreach (var child in element.Elements())
			{
				((ViewGroup)view).AddView(Build(child));
			}
			return view;
		}
	}
}
