// Stand-in for the Android host (Xamarin.Forms.Platform.Android): Forms.Init installs working
// platform services (main-thread work and timers on Looper.MainLooper, animation ticks, hashes,
// app storage in the data folder), FormsAppCompatActivity hosts the Xamarin.Forms Application, and
// the renderer bases make and keep their native views. Nothing is laid out or drawn.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
	}

	/// <summary>Xamarin.Forms' Android start-up (in the Xamarin.Forms namespace, as the real one).</summary>
	public static class Forms
	{
		public static bool IsInitialized { get; private set; }
		public static Context Context { get; private set; }

		public static void Init(Context activity, Bundle bundle)
		{
			Context = activity;
			if (IsInitialized)
				return;
			var metrics = activity.Resources.DisplayMetrics;
			Device.PlatformServices = new global::Xamarin.Forms.Platform.Android.PlatformServices();
			Device.Info = new AndroidDeviceInfo(metrics);
			Device.SetIdiom(Math.Min(metrics.WidthPixels, metrics.HeightPixels) / metrics.Density >= 600 ? TargetIdiom.Tablet : TargetIdiom.Phone);
			DependencyService.Register<ISystemResourcesProvider, global::Xamarin.Forms.Platform.Android.SystemResourcesProvider>();
			Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
			IsInitialized = true;
		}

		class AndroidDeviceInfo : DeviceInfo
		{
			readonly global::Android.Util.DisplayMetrics metrics;
			public AndroidDeviceInfo(global::Android.Util.DisplayMetrics metrics) { this.metrics = metrics; }
			public override Size PixelScreenSize => new Size(metrics.WidthPixels, metrics.HeightPixels);
			public override Size ScaledScreenSize => new Size(metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density);
			public override double ScalingFactor => metrics.Density;
		}
	}
}

namespace Xamarin.Forms.Platform.Android
{
	public class SystemResourcesProvider : ISystemResourcesProvider
	{
		/// <summary>
		/// Every system style lookup finds nothing here, since the dictionary is always empty;
		/// Xamarin.Forms' Android provider fills it with the device's text styles.
		/// </summary>
		public IResourceDictionary GetSystemResources() => new ResourceDictionary();
	}

	/// <summary>Device.PlatformServices on the stand-in: the main thread is whoever runs Looper.MainLooper.</summary>
	class PlatformServices : IPlatformServices
	{
		static readonly HttpClient http = new HttpClient();

		public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;
		public string RuntimePlatform => Device.Android;
		/// <summary>
		/// The theme is always Light in this stub, whereas Xamarin.Forms' Android services read the
		/// device's night mode.
		/// </summary>
		public OSAppTheme RequestedTheme => OSAppTheme.Light;

		public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

		/// <summary>Runs the callback on the main thread every interval until it returns false.</summary>
		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			void Tick()
			{
				if (callback())
					Looper.MainLooper.PostDelayed(Tick, interval);
			}
			Looper.MainLooper.PostDelayed(Tick, interval);
		}

		public Ticker CreateTicker() => new LooperTicker();
		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
		public string GetHash(string input) => GetMD5Hash(input);
		public string GetMD5Hash(string input) => Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
		{
			// These sizes are fixed numbers that ignore targetElementType and useOldSizes;
			// Xamarin.Forms' Android services take both into account and read sizes from Android
			// text appearances.
			switch (size)
			{
				case NamedSize.Micro: return 10;
				case NamedSize.Medium: return 17;
				case NamedSize.Large: return 22;
				case NamedSize.Body: return 16;
				case NamedSize.Caption: return 12;
				case NamedSize.Title: return 24;
				case NamedSize.Subtitle: return 16;
				default: return 14;
			}
		}

		public Color GetNamedColor(string name) => Color.Default;

		public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);

		public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage(Path.Combine(global::Android.App.Application.DataFolder, "files"));

		/// <summary>Opening a link is asked of whichever app views it (Activity.ActivityRequested).</summary>
		public void OpenUriAction(Uri uri) => global::Android.App.Application.Context.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString())));

		public void QuitApplication() => (Forms.Context as global::Android.App.Activity)?.Finish();

		/// <summary>No native view measures itself here.</summary>
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
	}

	/// <summary>Animation frames every 16 ms on the main thread while any animation runs.</summary>
	class LooperTicker : Ticker
	{
		Timer timer;
		protected override void EnableTimer() => timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals()), null, 0, 16);
		protected override void DisableTimer()
		{
			timer?.Dispose();
			timer = null;
		}
	}

	/// <summary>The app's own storage: a folder in the data folder.</summary>
	class AppStorage : IIsolatedStorageFile
	{
		readonly string root;
		public AppStorage(string root) { this.root = root; }
		string Full(string path) => Path.Combine(root, path);

		public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
		public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
		public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
		public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
			return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
		}
	}

	/// <summary>Hosts the Xamarin.Forms Application: loading makes it current and starts it; stop and restart put it to sleep and resume it.</summary>
	public class FormsAppCompatActivity : global::Android.App.Activity
	{
		Application application;
		bool asleep;

		protected void LoadApplication(Application application)
		{
			if (application == null)
				throw new ArgumentNullException(nameof(application));
			Application.Current = application;
			if (this.application == application)
				return;
			this.application = application;
			application.SendStart();
			// The window shows the main page: it appears, and the one it replaces disappears.
			application.PropertyChanging += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) application.MainPage?.SendDisappearing(); };
			application.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) Show(application.MainPage); };
			// Each web view gets its renderer as it comes into the app's pages.
			application.DescendantAdded += (s, e) => WebViewRenderer.Attach(e.Element);
			application.ModalPushing += (s, e) => WebViewRenderer.Attach(e.Modal);
			Show(application.MainPage);
		}

		/// <summary>Shows a page; in a navigation page the page on top appears as pushes and pops bring it up, and the one it covers disappears.</summary>
		static void Show(Page page)
		{
			if (page != null)
				WebViewRenderer.Attach(page);
			if (page is NavigationPage navigation)
			{
				navigation.Pushed += (s, e) =>
				{
					var stack = navigation.Navigation.NavigationStack;
					if (stack.Count > 1)
						stack[stack.Count - 2].SendDisappearing();
					e.Page.SendAppearing();
				};
				navigation.Popped += (s, e) => { e.Page.SendDisappearing(); navigation.CurrentPage?.SendAppearing(); };
				navigation.PoppedToRoot += (s, e) =>
				{
					foreach (var popped in ((PoppedToRootEventArgs)e).PoppedPages)
						popped.SendDisappearing();
					navigation.CurrentPage?.SendAppearing();
				};
			}
			page?.SendAppearing();
		}

		/// <summary>Back goes to the app's pages first (a navigation page pops); only what they leave finishes the activity.</summary>
		public override void OnBackPressed()
		{
			if (application?.MainPage?.SendBackButtonPressed() != true)
				base.OnBackPressed();
		}

		protected override void OnStart()
		{
			base.OnStart();
			if (asleep)
			{
				asleep = false;
				application?.SendResume();
			}
		}

		protected override void OnStop()
		{
			base.OnStop();
			if (application != null && !asleep)
			{
				asleep = true;
				application.SendSleep();
			}
		}
	}

	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
		public TElement OldElement { get; }
		public TElement NewElement { get; }
	}

	public interface IVisualElementRenderer
	{
		VisualElement Element { get; }
		AView View { get; }
		void SetElement(VisualElement element);
	}

	public static class Platform
	{
		static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

		public static IVisualElementRenderer GetRenderer(this VisualElement bindable) => bindable != null && renderers.TryGetValue(bindable, out var r) ? r : null;

		public static void SetRenderer(VisualElement bindable, IVisualElementRenderer value)
		{
			renderers.Remove(bindable);
			if (value != null)
				renderers.Add(bindable, value);
		}
	}

	public static class ColorExtensions
	{
		public static global::Android.Graphics.Color ToAndroid(this Color self) =>
			self.IsDefault ? new global::Android.Graphics.Color(0) : new global::Android.Graphics.Color((int)(self.R * 255), (int)(self.G * 255), (int)(self.B * 255), (int)(self.A * 255));
	}

	/// <summary>Finds drawables by name in the app's Resource class and resource files.</summary>
	public static class ResourceManager
	{
		public static int GetDrawableId(Context context, string name) => global::Android.Content.Res.Resources.Id("Drawable", name);

		public static global::Android.Graphics.Drawables.Drawable GetDrawable(Context context, string name)
		{
			var id = GetDrawableId(context, name);
			return id == 0 ? null : new global::Android.Graphics.Drawables.Drawable(context.Resources.FindFile("Drawable", id));
		}
	}

	public abstract class VisualElementRenderer<TElement> : AViewGroup, IVisualElementRenderer where TElement : VisualElement
	{
		protected VisualElementRenderer(Context context) : base(context) { }

		public TElement Element { get; private set; }
		VisualElement IVisualElementRenderer.Element => Element;
		public AView View => this;

		public void SetElement(VisualElement element)
		{
			var old = Element;
			if (old != null)
			{
				old.PropertyChanged -= OnElementPropertyChanged;
				Platform.SetRenderer(old, null);
			}
			Element = (TElement)element;
			if (Element != null)
			{
				Element.PropertyChanged += OnElementPropertyChanged;
				Platform.SetRenderer(Element, this);
			}
			OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
		protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

		protected override void Dispose(bool disposing)
		{
			if (disposing && Element != null)
			{
				Element.PropertyChanged -= OnElementPropertyChanged;
				Platform.SetRenderer(Element, null);
			}
			base.Dispose(disposing);
		}
	}

	public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
	{
		protected ViewRenderer(Context context) : base(context) { }

		public TNativeView Control { get; private set; }

		/// <summary>Makes the native view for a new element; renderers that make their own return null.</summary>
		protected virtual TNativeView CreateNativeControl() => null;

		protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
		{
			base.OnElementChanged(e);
			// The control is created here for a new element; in Xamarin.Forms the base
			// OnElementChanged makes none, and each renderer's own override calls
			// CreateNativeControl and SetNativeControl.
			if (e.NewElement != null && Control == null && CreateNativeControl() is TNativeView control)
				SetNativeControl(control);
		}

		/// <summary>The native view becomes this renderer's only child.</summary>
		protected void SetNativeControl(TNativeView control)
		{
			if (Control != null)
				RemoveView(Control);
			Control = control;
			if (control != null)
				AddView(control);
		}
	}

	public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
	{
		public ButtonRenderer(Context context) : base(context) { }
		/// <summary>
		/// The native text is copied once, when the control is made, and never follows later
		/// changes to Element.Text, unlike Xamarin.Forms' renderer, which updates it as the
		/// property changes.
		/// </summary>
		protected override global::Android.Widget.Button CreateNativeControl() => new global::Android.Widget.Button(Context) { Text = Element.Text };
	}

	public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView>
	{
		public LabelRenderer(Context context) : base(context) { }
		protected override global::Android.Widget.TextView CreateNativeControl() => new global::Android.Widget.TextView(Context) { Text = Element.Text };
	}

	public class EditorRenderer : ViewRenderer<Editor, global::Android.Widget.EditText>
	{
		public EditorRenderer(Context context) : base(context) { }
		protected override global::Android.Widget.EditText CreateNativeControl() => new global::Android.Widget.EditText(Context) { Text = Element.Text };
	}

	public class DatePickerRenderer : ViewRenderer<DatePicker, global::Android.Widget.EditText>
	{
		public DatePickerRenderer(Context context) : base(context) { }
		protected override global::Android.Widget.EditText CreateNativeControl() => new global::Android.Widget.EditText(Context) { Text = Element.Date.ToString(Element.Format) };
	}

	public class PickerRenderer : ViewRenderer<Picker, global::Android.Widget.EditText>
	{
		public PickerRenderer(Context context) : base(context) { }
		protected override global::Android.Widget.EditText CreateNativeControl() => new global::Android.Widget.EditText(Context) { Text = Element.SelectedItem?.ToString() };
	}

	public class SearchBarRenderer : ViewRenderer<SearchBar, global::Android.Widget.SearchView>
	{
		public SearchBarRenderer(Context context) : base(context) { }
		protected override global::Android.Widget.SearchView CreateNativeControl() => new global::Android.Widget.SearchView(Context);
	}

	public class ImageRenderer : ViewRenderer<Image, global::Android.Widget.ImageView>
	{
		public ImageRenderer(Context context) : base(context) { }
		protected override global::Android.Widget.ImageView CreateNativeControl() => new global::Android.Widget.ImageView(Context);
	}

	public class ListViewRenderer : ViewRenderer<ListView, global::Android.Widget.ListView>
	{
		public ListViewRenderer(Context context) : base(context) { }
		protected override global::Android.Widget.ListView CreateNativeControl() => new global::Android.Widget.ListView(Context);
	}

	public class TableViewRenderer : ViewRenderer<TableView, global::Android.Widget.ListView>
	{
		public TableViewRenderer(Context context) : base(context) { }
		public TableViewModelRenderer Adapter { get; private set; }
		protected override global::Android.Widget.ListView CreateNativeControl() => new global::Android.Widget.ListView(Context);

		protected override void OnElementChanged(ElementChangedEventArgs<TableView> e)
		{
			base.OnElementChanged(e);
			if (e.NewElement != null)
				Adapter = GetModelRenderer(Control, e.NewElement);
		}

		protected virtual TableViewModelRenderer GetModelRenderer(global::Android.Widget.ListView listView, TableView view) => new TableViewModelRenderer(Context, listView, view);
	}

	/// <summary>The rows of a table: each section's title, then its cells.</summary>
	public class TableViewModelRenderer : Java.Lang.Object
	{
		readonly Context context;
		readonly TableView view;

		public TableViewModelRenderer(Context context, global::Android.Widget.ListView listView, TableView view) { this.context = context; this.view = view; }

		List<Cell> Rows() => view.Root.SelectMany(section => new Cell[] { new TextCell { Text = section.Title } }.Concat(section)).ToList();

		public int Count => Rows().Count;

		protected Cell GetCellForPosition(int position) => Rows()[position];

		/// <summary>A row: its content (the text, then a group holding the detail) and a separator under it.</summary>
		public virtual AView GetView(int position, AView convertView, AViewGroup parent)
		{
			var cell = GetCellForPosition(position);
			var row = new AViewGroup(context);
			var content = new AViewGroup(context);
			if (cell is TextCell text)
			{
				content.AddView(new global::Android.Widget.TextView(context) { Text = text.Text });
				var detail = new AViewGroup(context);
				detail.AddView(new global::Android.Widget.TextView(context) { Text = text.Detail });
				content.AddView(detail);
			}
			row.AddView(content);
			row.AddView(new AView(context));
			return row;
		}
	}

	public class FrameRenderer : VisualElementRenderer<Frame>
	{
		public FrameRenderer(Context context) : base(context) { }
	}
}
