// Stand-in for the Android host's web view (Xamarin.Forms' WebViewRenderer on Android's WebView):
// a page given as HTML has its inline scripts run in order by Jint (no DOM, styles or drawing),
// console.log goes to the trace as a device's log gets it, and a script the app evaluates
// (EvaluateJavaScriptAsync) answers as Android's evaluateJavascript does: its value as JSON,
// "null" when it fails or gives undefined. The page's elements with an onclick are what a touch
// on the page reaches (Click). A page given by address is not fetched: it has no scripts here.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content;
using Jint;

namespace Xamarin.Forms.Platform.Android
{
	public class WebViewRenderer : VisualElementRenderer<WebView>
	{
		readonly object gate = new object();
		Engine engine;

		public WebViewRenderer(Context context) : base(context) { }

		/// <summary>The page's touch targets: each element with an onclick, by its text.</summary>
		public IReadOnlyList<(string text, string script)> Targets { get; private set; } = new List<(string, string)>();

		/// <summary>Gives each web view in or under the element its renderer, as the platform does for a shown view.</summary>
		internal static void Attach(Element element)
		{
			if (element is WebView view && view.GetRenderer() == null)
				new WebViewRenderer(Forms.Context).SetElement(view);
			foreach (var child in ((IElementController)element).LogicalChildren.ToList())
				Attach(child);
		}

		protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
		{
			base.OnElementChanged(e);
			if (e.OldElement != null)
				((IWebViewController)e.OldElement).EvaluateJavaScriptRequested -= Evaluate;
			if (e.NewElement != null)
			{
				((IWebViewController)e.NewElement).EvaluateJavaScriptRequested += Evaluate;
				Load();
			}
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == WebView.SourceProperty.PropertyName)
				Load();
		}

		/// <summary>A new page: a fresh engine runs its inline scripts; an error ends that script only, as in a browser.</summary>
		void Load()
		{
			var html = (Element.Source as HtmlWebViewSource)?.Html ?? "";
			lock (gate)
			{
				engine = new Engine();
				engine.SetValue("window", engine.Evaluate("globalThis"));
				engine.SetValue("console", new PageConsole());
				Targets = Regex.Matches(html, @"<(\w+)[^>]*\sonclick\s*=\s*(?:""([^""]*)""|'([^']*)')[^>]*>(.*?)</\1>", RegexOptions.Singleline | RegexOptions.IgnoreCase)
					.Select(m => (WebUtility.HtmlDecode(Regex.Replace(m.Groups[4].Value, "<[^>]*>", "")).Trim(), WebUtility.HtmlDecode(m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value)))
					.ToList();
				foreach (Match script in Regex.Matches(html, @"<script(?![^>]*\ssrc\s*=)[^>]*>(.*?)</script>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
					Run(script.Groups[1].Value);
			}
		}

		/// <summary>A touch on the page's element with this text runs its onclick.</summary>
		public void Click(string text)
		{
			var target = Targets.First(t => t.text == text);
			lock (gate)
				Run(target.script);
		}

		Task<string> Evaluate(string script)
		{
			lock (gate)
			{
				var value = Run(script);
				var json = value == null ? null : new Jint.Native.Json.JsonSerializer(engine).Serialize(value);
				return Task.FromResult(json == null || json.IsUndefined() ? "null" : json.ToString());
			}
		}

		Jint.Native.JsValue Run(string script)
		{
			try
			{
				return engine.Evaluate(script);
			}
			catch (Exception e) when (e is Jint.Runtime.JavaScriptException || e is Acornima.ParseErrorException)
			{
				Trace.WriteLine("WebView console: Uncaught " + e.Message);
				return null;
			}
		}

		public class PageConsole
		{
			public void log(object message) => Trace.WriteLine("WebView console: " + message);
		}
	}
}
