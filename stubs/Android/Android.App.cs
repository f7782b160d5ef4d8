// Stand-in for Android.App (see README): activities, the application context and dialogs,
// run by the stand-in device (Device.cs).
using System;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Theme { get; set; }
		public string Icon { get; set; }
		public string RoundIcon { get; set; }
		public bool MainLauncher { get; set; }
		public bool NoHistory { get; set; }
		public SoftInput WindowSoftInputMode { get; set; }
		public Content.PM.ScreenOrientation ScreenOrientation { get; set; }
		public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
	}

	public class Application : Context
	{
		public static Context Context { get; } = new Application();
	}

	public class Activity : Context
	{
		internal View Content;
		internal Menu Menu = new Menu();

		public Intent Intent { get; set; }
		public string Title { get; set; }
		public ActionBar ActionBar { get; } = new ActionBar();
		public Window Window { get; } = new Window();
		public MenuInflater MenuInflater { get; } = new MenuInflater();
		/// <summary>
		/// In this stub each read gives a new manager, whereas Android returns the activity's one
		/// FragmentManager.
		/// </summary>
		public FragmentManager FragmentManager => new FragmentManager { Activity = this };
		public bool IsDestroyed { get; private set; }

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnResume() { }
		protected virtual void OnDestroy() { }
		public virtual void OnBackPressed() { Finish(); }
		public virtual bool OnCreateOptionsMenu(IMenu menu) { return true; }
		public virtual bool OnOptionsItemSelected(IMenuItem item) { return false; }
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Content.PM.Permission[] grantResults) { }

		public bool RequestWindowFeature(WindowFeatures featureId) { return true; }
		public void SetContentView(int layoutResID) { Content = new LayoutInflater().Inflate(layoutResID, null, false); }
		public T FindViewById<T>(int id) where T : View { return Content.FindViewById<T>(id); }
		public void RunOnUiThread(Action action) { Device.Post(action); }
		public void Finish() { Device.Finish(this); }

		public void OverridePendingTransition(int enterAnim, int exitAnim)
		{
			Device.ResourceFile(enterAnim);
			Device.ResourceFile(exitAnim);
		}

		internal void Create()
		{
			// This stub always passes a null Bundle, so saved state is never handed back as
			// Android does when it recreates an activity.
			OnCreate(null);
			OnResume();
			OnCreateOptionsMenu(Menu);
		}

		internal void Resume() { OnResume(); }
		internal void Destroy() { IsDestroyed = true; OnDestroy(); }
	}

	public class ActionBar
	{
		public void Hide() { }
	}

	public class FragmentManager
	{
		internal Activity Activity;
	}

	public class DialogFragment : Java.Lang.Object
	{
		public Activity Activity { get; private set; }

		/// <summary>
		/// In this stub the default returns null, so Show on a DialogFragment that doesn't override
		/// this throws; Android's default builds a plain Dialog.
		/// </summary>
		public virtual Dialog OnCreateDialog(Bundle savedInstanceState) { return null; }

		public void Show(FragmentManager manager, string tag)
		{
			Activity = manager.Activity;
			OnCreateDialog(null).Show();
		}
	}

	public class DialogClickEventArgs : EventArgs
	{
		internal DialogClickEventArgs(int which) { Which = which; }

		public int Which { get; }
	}

	public class Dialog : Java.Lang.Object
	{
		public bool IsShowing => Device.Dialogs.Contains(this);

		public void Show() { Device.Show(this); }
		public void Dismiss() { Device.Dialogs.Remove(this); }
		public void SetCancelable(bool flag) { }
		public void SetCanceledOnTouchOutside(bool cancel) { }

		internal virtual string Describe() { return GetType().Name; }
	}

	public class AlertDialog : Dialog
	{
		internal string Title, Message, PositiveText, NegativeText;
		internal string[] Items;
		internal View View;
		internal EventHandler<DialogClickEventArgs> Positive, Negative, ItemClick;

		public void SetMessage(string message) { Message = message; }

		internal override string Describe()
		{
			var text = "Dialog: " + Title + " | " + Message;
			if (View != null) { text += " | " + Device.Describe(View, "").Trim(); }
			if (Items != null) { text += " | " + string.Join(", ", Items.Select((item, i) => i + " " + item)); }
			return (text + (PositiveText == null ? "" : " [" + PositiveText + "]") + (NegativeText == null ? "" : " [" + NegativeText + "]")).Replace("\n", "\\n");
		}

		public class Builder
		{
			private readonly AlertDialog dialog = new AlertDialog();

			public Builder(Context context) { }

			public Builder SetTitle(string title) { dialog.Title = title; return this; }
			public Builder SetMessage(string message) { dialog.Message = message; return this; }
			/// <summary>
			/// This stub ignores the flag; on Android, false keeps the back key from closing the
			/// dialog.
			/// </summary>
			public Builder SetCancelable(bool cancelable) { return this; }
			public Builder SetView(View view) { dialog.View = view; return this; }
			public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { dialog.Items = items; dialog.ItemClick = handler; return this; }
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.PositiveText = text; dialog.Positive = handler; return this; }
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.NegativeText = text; dialog.Negative = handler; return this; }

			public AlertDialog Show()
			{
				dialog.Show();
				return dialog;
			}
		}
	}

	public enum ProgressDialogStyle { Spinner = 0 }

	public class ProgressDialog : AlertDialog
	{
		public ProgressDialog(Context context) { }

		public bool Indeterminate { get; set; }

		public void SetProgressStyle(ProgressDialogStyle style) { }

		internal override string Describe() { return "Progress: " + Message; }
	}

	public class DatePickerDialog : AlertDialog
	{
		internal readonly IOnDateSetListener Listener;
		private readonly DateTime date;

		public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int month, int dayOfMonth)
		{
			Listener = listener;
			date = new DateTime(year, month + 1, dayOfMonth);
		}

		internal override string Describe() { return "DatePicker: " + date.ToString("yyyy-MM-dd"); }

		public interface IOnDateSetListener
		{
			void OnDateSet(DatePicker view, int year, int month, int dayOfMonth);
		}
	}
}
