// Stand-in for the Android host (Mono.Android Android.Views, Android.Widget, Android.Content.Res):
// views keep the properties the code sets and raise their events when the host performs them
// (CallOnClick, a focus change); nothing is laid out on a screen or drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Path = System.IO.Path;
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace Android.Views
{
	[Flags]
	public enum WindowManagerFlags { DismissKeyguard = 0x400000, Fullscreen = 0x400, KeepScreenOn = 0x80, Secure = 0x2000, TurnScreenOn = 0x200000 }

	public class WindowManagerLayoutParams : Java.Lang.Object
	{
		/// <summary>Below zero: the window follows the system brightness.</summary>
		public float ScreenBrightness { get; set; } = -1f;
		public WindowManagerFlags Flags { get; set; }
		public void CopyFrom(WindowManagerLayoutParams o)
		{
			ScreenBrightness = o.ScreenBrightness;
			Flags = o.Flags;
		}
	}

	public class Window : Java.Lang.Object
	{
		WindowManagerLayoutParams attributes = new WindowManagerLayoutParams();
		/// <summary>The screen brightness the window asks for is written to the trace when it changes.</summary>
		public WindowManagerLayoutParams Attributes
		{
			get => attributes;
			set
			{
				if (value.ScreenBrightness != attributes.ScreenBrightness)
					System.Diagnostics.Trace.WriteLine($"Window: screen brightness {value.ScreenBrightness}");
				attributes = value;
			}
		}
		public WindowManagerFlags Flags => attributes.Flags;
		public void AddFlags(WindowManagerFlags flags) => attributes.Flags |= flags;
		public void ClearFlags(WindowManagerFlags flags) => attributes.Flags &= ~flags;
		public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => attributes.Flags = (attributes.Flags & ~mask) | (flags & mask);
	}

	public enum DisplayState { Unknown = 0, Off = 1, On = 2 }
	public enum SurfaceOrientation { Rotation0 = 0, Rotation90 = 1, Rotation180 = 2, Rotation270 = 3 }

	/// <summary>The screen: on, in its natural rotation unless a host turns it.</summary>
	public class Display : Java.Lang.Object
	{
		public DisplayState State { get; set; } = DisplayState.On;
		public SurfaceOrientation Rotation { get; set; } = SurfaceOrientation.Rotation0;
	}

	public interface IWindowManager : Runtime.IJavaObject
	{
		Display DefaultDisplay { get; }
	}

	class WindowManager : Java.Lang.Object, IWindowManager
	{
		public Display DefaultDisplay { get; } = new Display();
	}

	public interface IMenuItem { int ItemId { get; } }

	public enum Keycode { VolumeUp = 24, VolumeDown = 25 }

	public class KeyEvent : Java.Lang.Object
	{
		public KeyEvent(int action, Keycode code) { KeyCode = code; }
		public Keycode KeyCode { get; }
	}

	public class MotionEvent : Java.Lang.Object
	{
		readonly float x;
		public MotionEvent(float x) { this.x = x; }
		public float GetX() => x;
	}

	[Flags]
	public enum GravityFlags { Center = 17 }
	public enum TextAlignment { Inherit = 0, Gravity = 1, TextStart = 2, TextEnd = 3, Center = 4 }
	public enum MeasureSpecMode { Unspecified = 0, Exactly = 0x40000000, AtMost = unchecked((int)0x80000000) }

	public class View : Java.Lang.Object
	{
		static int lastId;
		public View(Context context) { Context = context; }

		public Context Context { get; }
		/// <summary>
		/// Each view takes the next number from a shared counter in this stub, unlike Android,
		/// where a new view's id is -1 until one is set.
		/// </summary>
		public int Id { get; set; } = ++lastId;
		public ViewGroup Parent { get; internal set; }
		public bool Focusable { get; set; }
		public bool FocusableInTouchMode { get; set; }
		public bool HasFocus { get; private set; }
		public int NextFocusUpId { get; set; } = -1;
		public int NextFocusDownId { get; set; } = -1;
		public int NextFocusLeftId { get; set; } = -1;
		public int NextFocusRightId { get; set; } = -1;
		public int NextFocusForwardId { get; set; } = -1;
		public TextAlignment TextAlignment { get; set; }
		public int BackgroundResource { get; private set; }
		public Color BackgroundColor { get; private set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams();
		public int Width { get; private set; }
		public int Height { get; private set; }
		protected int SuggestedMinimumWidth => 0;
		protected int SuggestedMinimumHeight => 0;

		public event EventHandler Click;
		public event EventHandler<FocusChangeEventArgs> FocusChange;

		public void SetBackgroundResource(int resid) => BackgroundResource = resid;
		public void SetBackgroundColor(Color color) => BackgroundColor = color;
		public void SetPadding(int left, int top, int right, int bottom) { }
		public void StartAnimation(Animations.Animation animation) { }
		public void Invalidate() { }
		public void RequestLayout() { }
		/// <summary>
		/// Only the view itself is matched, even for a ViewGroup, unlike Android, where a ViewGroup
		/// also searches its descendants.
		/// </summary>
		public View FindViewById(int id) => id == Id ? this : null;

		/// <summary>A click as the user makes it: the Click handlers run.</summary>
		public bool CallOnClick()
		{
			Click?.Invoke(this, EventArgs.Empty);
			return Click != null;
		}

		/// <summary>
		/// Always returns true, ignores Focusable and leaves other views focused, unlike Android,
		/// which refuses views that can't take focus and moves focus away from the previous holder.
		/// </summary>
		public bool RequestFocus() => SetFocus(true);
		public void ClearFocus() => SetFocus(false);
		bool SetFocus(bool focus)
		{
			if (HasFocus != focus)
			{
				HasFocus = focus;
				FocusChange?.Invoke(this, new FocusChangeEventArgs(focus));
			}
			return true;
		}

		/// <summary>
		/// ViewGroup does not override this here, so touches never reach children, unlike Android,
		/// which passes them down the tree after OnInterceptTouchEvent.
		/// </summary>
		public virtual bool DispatchTouchEvent(MotionEvent e) => OnTouchEvent(e);
		public virtual bool OnTouchEvent(MotionEvent e) => false;
		protected virtual void OnDetachedFromWindow() { }
		/// <summary>
		/// Takes the spec's size in every mode, unlike Android's default, which uses the suggested
		/// minimum size when the mode is Unspecified.
		/// </summary>
		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) => SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));
		/// <summary>
		/// Sets Width and Height at once, unlike Android, which keeps the measured size apart and
		/// changes Width and Height only at layout, and which throws if OnMeasure never calls this.
		/// </summary>
		protected void SetMeasuredDimension(int measuredWidth, int measuredHeight) { Width = measuredWidth; Height = measuredHeight; }
		public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);
		/// <summary>
		/// Only the size is kept and OnLayout is not called, unlike Android, which records the
		/// position and calls OnLayout.
		/// </summary>
		public void Layout(int l, int t, int r, int b) { Width = r - l; Height = b - t; }
		/// <summary>
		/// AtMost gives the spec's size here, unlike Android, which gives the smaller of the two:
		/// size 50 with at most 100 gives 100 here and 50 on Android.
		/// </summary>
		public static int ResolveSize(int size, int measureSpec) => MeasureSpec.GetMode(measureSpec) == MeasureSpecMode.Unspecified ? size : MeasureSpec.GetSize(measureSpec);

		public static class MeasureSpec
		{
			public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3fffffff) | (int)mode;
			public static int GetSize(int measureSpec) => measureSpec & 0x3fffffff;
			public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & unchecked((int)0xc0000000));
		}

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
			public bool HasFocus { get; }
		}
	}

	public static class ViewExtensions
	{
		public static void RemoveFromParent(this View view) => view.Parent?.RemoveView(view);
	}

	public class ViewGroup : View
	{
		readonly List<View> children = new List<View>();
		public ViewGroup(Context context) : base(context) { }

		public int ChildCount => children.Count;
		public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

		public void AddView(View child)
		{
			// A child that already has a parent is moved without complaint in this stub, unlike
			// Android, which throws.
			child.RemoveFromParent();
			children.Add(child);
			child.Parent = this;
		}

		public void RemoveView(View child)
		{
			if (children.Remove(child))
				child.Parent = null;
		}

		public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;
		protected virtual void OnLayout(bool changed, int l, int t, int r, int b) { }
		protected virtual bool DrawChild(Canvas canvas, View child, long drawingTime) => true;
		protected virtual void DispatchDraw(Canvas canvas) { }

		public class LayoutParams : Java.Lang.Object
		{
			public int Width { get; set; } = -1;
			public int Height { get; set; } = -2;
		}
	}

	public interface ISurfaceHolder
	{
		void AddCallback(ISurfaceHolderCallback callback);
	}

	public interface ISurfaceHolderCallback
	{
		void SurfaceCreated(ISurfaceHolder holder);
		void SurfaceChanged(ISurfaceHolder holder, Format format, int width, int height);
		void SurfaceDestroyed(ISurfaceHolder holder);
	}

	/// <summary>No surface is ever made here, so its callbacks are kept and not called.</summary>
	public class SurfaceView : View
	{
		public SurfaceView(Context context) : base(context) { Holder = new SurfaceHolder(); }
		public ISurfaceHolder Holder { get; }
		public void SetZOrderMediaOverlay(bool isMediaOverlay) { }

		class SurfaceHolder : ISurfaceHolder
		{
			readonly List<ISurfaceHolderCallback> callbacks = new List<ISurfaceHolderCallback>();
			public void AddCallback(ISurfaceHolderCallback callback) => callbacks.Add(callback);
		}
	}

	public static class ViewTreeObserver
	{
		public interface IOnGlobalLayoutListener { void OnGlobalLayout(); }
	}

	/// <summary>Gestures are read from the motion events that a host dispatches; none arrive here by themselves.</summary>
	public class GestureDetector : Java.Lang.Object
	{
		public interface IOnGestureListener { }

		public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
		{
			public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
			public virtual bool OnDoubleTapEvent(MotionEvent e) => false;
		}
	}

	public class ScaleGestureDetector : Java.Lang.Object
	{
		public ScaleGestureDetector(Context context, IOnScaleGestureListener listener) { }
		public bool IsInProgress => false;
		public float ScaleFactor => 1f;
		/// <summary>
		/// Touches never start a pinch in this stub, so IsInProgress stays false, ScaleFactor stays
		/// 1 and the listener is never called, unlike Android.
		/// </summary>
		public bool OnTouchEvent(MotionEvent e) => false;

		public interface IOnScaleGestureListener { }

		public class SimpleOnScaleGestureListener : Java.Lang.Object, IOnScaleGestureListener
		{
			public virtual bool OnScale(ScaleGestureDetector detector) => false;
		}
	}
}

namespace Android.Views.Animations
{
	public class Animation : Java.Lang.Object
	{
		public bool FillAfter { get; set; }
	}

	public static class AnimationUtils
	{
		public static Animation LoadAnimation(Context context, int id) => new Animation();
	}
}

namespace Android.Views.InputMethods
{
	public enum ImeAction { ImeNull = 0, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6 }
}

namespace Android.Widget
{
	using Android.Views;

	public class TextView : View
	{
		public TextView(Context context) : base(context) { }
		public string Text { get; set; }
		public global::Android.Text.InputTypes InputType { get; set; } = global::Android.Text.InputTypes.ClassText;
		public global::Android.Views.InputMethods.ImeAction ImeOptions { get; set; }
		public GravityFlags Gravity { get; set; }
		public global::Android.Text.TextUtils.TruncateAt Ellipsize { get; set; }
		public global::Android.Text.IKeyListener KeyListener { get; set; }
		public float TextSize { get; private set; }
		public int MaxLines { get; private set; } = int.MaxValue;
		public Color TextColor { get; private set; }
		public Color HintTextColor { get; private set; }
		public bool CursorVisible { get; private set; } = true;

		/// <summary>
		/// The unit is ignored and the size is stored as given, unlike Android, which converts it
		/// to pixels before TextSize reports it.
		/// </summary>
		public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;
		public void SetTextColor(Color color) => TextColor = color;
		public void SetHintTextColor(Color color) => HintTextColor = color;
		public void SetMaxLines(int maxLines) => MaxLines = maxLines;
		public void SetSingleLine(bool singleLine) => MaxLines = singleLine ? 1 : int.MaxValue;
		public void SetCursorVisible(bool visible) => CursorVisible = visible;
		public void SetTypeface(Typeface tf, TypefaceStyle style) { }
	}

	public class EditText : TextView { public EditText(Context context) : base(context) { } }
	public class Button : TextView { public Button(Context context) : base(context) { } }

	public class CompoundButton : Button
	{
		bool isChecked;
		public CompoundButton(Context context) : base(context) { }
		public Content.Res.ColorStateList ButtonTintList { get; set; }
		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public bool Checked
		{
			get => isChecked;
			set
			{
				if (isChecked == value)
					return;
				isChecked = value;
				CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
			}
		}

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
			public bool IsChecked { get; }
		}
	}

	public class CheckBox : CompoundButton { public CheckBox(Context context) : base(context) { } }

	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }
		public int ImageResource { get; private set; }
		public Graphics.Drawables.Drawable Drawable { get; private set; }
		public void SetImageResource(int resId) => ImageResource = resId;
		public void SetImageDrawable(Graphics.Drawables.Drawable drawable) => Drawable = drawable;
	}

	public class ImageButton : ImageView { public ImageButton(Context context) : base(context) { } }

	public class ListView : ViewGroup
	{
		public ListView(Context context) : base(context) { }
		public int Selector { get; private set; }
		public void SetSelector(int resID) => Selector = resID;
	}

	public class SearchView : ViewGroup { public SearchView(Context context) : base(context) { } }

	public class TimePicker : ViewGroup { public TimePicker(Context context) : base(context) { } }
}

namespace Android.Content.Res
{
	public enum UiMode { TypeNormal = 1, TypeTelevision = 4 }

	public class ColorStateList : Java.Lang.Object
	{
		public ColorStateList(int[][] states, int[] colors) { }
	}

	public class Configuration : Java.Lang.Object
	{
		public Android.OS.LocaleList Locales { get; set; } = new Android.OS.LocaleList(Java.Util.Locale.Default);
		public void SetLocale(Java.Util.Locale locale) => Locales = new Android.OS.LocaleList(locale);
	}

	/// <summary>
	/// The app's resources: ids are turned into names through the app's Resource class (named by
	/// its ResourceDesigner attribute) and read from the Android resource files under Folder.
	/// </summary>
	public class Resources : Java.Lang.Object
	{
		public static Resources System { get; } = new Resources();

		/// <summary>Where the app's Resources folder (values/, drawable/ ...) is; by default beside the program.</summary>
		public static string Folder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

		public Configuration Configuration { get; } = new Configuration();
		public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

		public class Theme : Java.Lang.Object { }

		public class NotFoundException : Java.Lang.RuntimeException
		{
			public NotFoundException(string message) : base(message) { }
		}

		public void UpdateConfiguration(Configuration config, DisplayMetrics metrics) { }

		public string GetString(int id) => Value("string", "String", id);
		public Color GetColor(int id, Theme theme) => new Color(Convert.ToInt32(Value("color", "Color", id).TrimStart('#').PadLeft(8, 'F').Substring(0, 8), 16));

		/// <summary>Ids are looked up by "type/name" in the app's Resource class; 0 when there is none.</summary>
		public int GetIdentifier(string name, string defType, string defPackage)
		{
			var parts = name.Substring(name.IndexOf(':') + 1).Split('/');
			var kind = parts.Length > 1 ? parts[0] : defType;
			var field = Designer()?.GetNestedType(char.ToUpperInvariant(kind[0]) + kind.Substring(1))?.GetField(parts[parts.Length - 1]);
			return field == null || name.StartsWith("android:") ? 0 : (int)field.GetValue(null);
		}

		internal static string Name(string kind, int id) =>
			Designer()?.GetNestedType(kind)?.GetFields().FirstOrDefault(f => (int)(f.IsLiteral ? f.GetRawConstantValue() : f.GetValue(null)) == id)?.Name
			?? throw new NotFoundException($"Resource ID #0x{id:x}");

		internal static int Id(string kind, string name) =>
			Designer()?.GetNestedType(kind)?.GetField(name) is FieldInfo f ? (int)f.GetValue(null) : 0;

		/// <summary>The file under Folder/drawable*/ (or other kind) that the id names, or null.</summary>
		internal string FindFile(string kind, int id)
		{
			var name = Name(kind, id);
			return Directory.Exists(Folder)
				? Directory.GetDirectories(Folder, kind.ToLowerInvariant() + "*").SelectMany(d => Directory.GetFiles(d, name + ".*")).FirstOrDefault()
				: null;
		}

		string Value(string element, string kind, int id)
		{
			var name = Name(kind, id);
			var values = Path.Combine(Folder, "values");
			var value = Directory.Exists(values)
				? Directory.GetFiles(values, "*.xml").SelectMany(f => XDocument.Load(f).Root.Elements(element)).FirstOrDefault(e => (string)e.Attribute("name") == name)?.Value
				: null;
			return value ?? throw new NotFoundException($"{element} {name} is not in {values}");
		}

		static Type designer;
		static Type Designer()
		{
			if (designer != null)
				return designer;
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				var attr = asm.GetCustomAttribute<Runtime.ResourceDesignerAttribute>();
				if (attr != null)
					return designer = asm.GetType(attr.FullName);
			}
			return null;
		}
	}
}
