using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xam.Plugin.WebView.Abstractions.Delegates;
using Xam.Plugin.WebView.Abstractions.Enumerations;
using Xamarin.Forms;

namespace Xam.Plugin.WebView.Abstractions
{
    /// <summary>
    /// The platform's side of a web view: it runs scripts and takes pictures of the page.
    /// </summary>
    public interface IFormsWebViewRenderer
    {
        Task<string> InjectJavascriptAsync(string js);
        Task<byte[]> ScreenshotAsync(string arg);
    }

    /// <summary>
    /// A web view whose page can call back into the app by name. The browser's work is done by the
    /// renderer that the platform attaches; with none attached, scripts and screenshots give null.
    /// </summary>
    public class FormsWebView : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(string), typeof(FormsWebView));

        public static readonly BindableProperty ContentTypeProperty =
            BindableProperty.Create(nameof(ContentType), typeof(WebViewContentType), typeof(FormsWebView), WebViewContentType.Internet);

        public static readonly BindableProperty DesktopModeProperty =
            BindableProperty.Create(nameof(DesktopMode), typeof(bool), typeof(FormsWebView), false);

        private readonly Dictionary<string, Action<string, object>> localCallbacks = new Dictionary<string, Action<string, object>>();

        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public WebViewContentType ContentType
        {
            get { return (WebViewContentType)GetValue(ContentTypeProperty); }
            set { SetValue(ContentTypeProperty, value); }
        }

        /// <summary>
        /// Load pages with a desktop browser's user agent.
        /// </summary>
        public bool DesktopMode
        {
            get { return (bool)GetValue(DesktopModeProperty); }
            set { SetValue(DesktopModeProperty, value); }
        }

        public IFormsWebViewRenderer Renderer { get; set; }

        public event EventHandler<DecisionHandlerDelegate> OnNavigationStarted;
        public event EventHandler<string> OnNavigationCompleted;

        public IEnumerable<string> LocalCallbackNames
        {
            get { return localCallbacks.Keys; }
        }

        public void AddLocalCallback(string functionName, Action<string, object> action)
        {
            localCallbacks[functionName] = action;
        }

        public Task<string> InjectJavascriptAsync(string js)
        {
            return Renderer == null ? Task.FromResult<string>(null) : Renderer.InjectJavascriptAsync(js);
        }

        public Task<byte[]> ScreenshotAsync(string arg)
        {
            return Renderer == null ? Task.FromResult<byte[]>(null) : Renderer.ScreenshotAsync(arg);
        }

        /// <summary>
        /// Called by the renderer before a page loads; a handler may cancel it.
        /// </summary>
        public DecisionHandlerDelegate HandleNavigationStartRequest(string uri)
        {
            var handler = new DecisionHandlerDelegate { Uri = uri };
            OnNavigationStarted?.Invoke(this, handler);
            return handler;
        }

        public void HandleNavigationCompleted(string uri)
        {
            OnNavigationCompleted?.Invoke(this, uri);
        }

        /// <summary>
        /// Called by the renderer when the page calls a local callback; false when none has that name.
        /// </summary>
        public bool HandleScriptReceived(string functionName, string data)
        {
            Action<string, object> action;
            if (!localCallbacks.TryGetValue(functionName, out action))
            {
                return false;
            }
            action(data, this);
            return true;
        }
    }
}

namespace Xam.Plugin.WebView.Abstractions.Delegates
{
    public class DecisionHandlerDelegate
    {
        public string Uri { get; set; }
        public bool Cancel { get; set; }
    }
}

namespace Xam.Plugin.WebView.Abstractions.Enumerations
{
    public enum WebViewContentType
    {
        Internet = 0,
        StringData = 1,
        LocalFile = 2
    }
}
