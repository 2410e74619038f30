// Stand-in for the Android renderer of the web view (Xam.Plugin.WebView's FormsWebViewRenderer),
// a browser that hands on to AngleSharp and AngleSharp.Js.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AngleSharp;
using AngleSharp.Browser;
using AngleSharp.Common;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using AngleSharp.Io;
using AngleSharp.Scripting;
using Jint;
using SkiaSharp;
using Xam.Plugin.WebView.Abstractions;
using Xam.Plugin.WebView.Abstractions.Enumerations;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The web view's browser: AngleSharp loads the pages, follows redirects and submits forms, and
    /// AngleSharp.Js (Jint) runs their scripts, with their timers on the UI thread. The app's local
    /// callbacks are functions of the page. Hosts under .example, which no network resolves, are
    /// answered by the server at SitesUrl.
    /// </summary>
    public class WebViewRenderer : IFormsWebViewRenderer
    {
        private static readonly HttpClient http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });
        private readonly FormsWebView view;
        private readonly UiThread ui = UiThread.Current;
        private readonly IBrowsingContext browser;
        private readonly JsScriptingService scripting;

        public WebViewRenderer(FormsWebView view)
        {
            this.view = view;
            browser = BrowsingContext.New(Configuration.Default
                .With(new PhoneRequester())
                .With<IEventLoop>(context => new UiEventLoop(ui))
                .With<INavigationHandler>(context => new Navigator(this))
                .WithDefaultLoader(new LoaderOptions { IsResourceLoadingEnabled = true })
                .WithJs());
            scripting = browser.GetService<JsScriptingService>();
            foreach (var name in view.LocalCallbackNames)
            {
                scripting.External[name] = new Action<string>(data => view.HandleScriptReceived(name, data));
            }
            view.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == FormsWebView.SourceProperty.PropertyName)
                {
                    Load();
                }
            };
            if (!string.IsNullOrEmpty(view.Source))
            {
                Load();
            }
        }

        /// <summary>
        /// Where the phone finds the hosts under .example; the device sets it.
        /// </summary>
        public static string SitesUrl { get; set; }

        public IDocument Document
        {
            get { return browser.Active; }
        }

        /// <summary>
        /// The schemes the phone's browser loads: the web's and the app's assets.
        /// </summary>
        private static bool Loads(string protocol)
        {
            return protocol == "http" || protocol == "https" || protocol == "file";
        }

        private void Load()
        {
            var source = view.Source;
            var contentType = view.ContentType;
            Console.WriteLine("WEB: " + contentType + " " + source);
            ui.Post(_ =>
            {
                if (contentType == WebViewContentType.StringData)
                {
                    browser.OpenAsync(response => response.Content(source));
                }
                else
                {
                    browser.OpenAsync(contentType == WebViewContentType.LocalFile ? "file:///android_asset/" + source : source);
                }
            }, null);
        }

        /// <summary>
        /// Runs the script in the page and gives its value as a string, "null" for none; a script
        /// that fails gives null.
        /// </summary>
        public Task<string> InjectJavascriptAsync(string js)
        {
            if (Document == null)
            {
                return Task.FromResult<string>(null);
            }
            try
            {
                var value = scripting.GetOrCreateJint(Document).Evaluate(js);
                return Task.FromResult(value.IsNull() || value.IsUndefined() ? "null" : value.IsString() ? value.AsString() : value.ToString());
            }
            catch (Exception e)
            {
                Console.WriteLine("WEB: script error " + e.Message);
                return Task.FromResult<string>(null);
            }
        }

        public Task<byte[]> ScreenshotAsync(string arg)
        {
            using (var bitmap = new SKBitmap(360, 640))
            {
                bitmap.Erase(SKColors.White);
                using (var image = SKImage.FromBitmap(bitmap))
                using (var jpeg = image.Encode(SKEncodedImageFormat.Jpeg, 80))
                {
                    return Task.FromResult(jpeg.ToArray());
                }
            }
        }

        private IHtmlElement Element(string selector)
        {
            return Document?.QuerySelector(selector) as IHtmlElement ?? throw new InvalidOperationException("The page has no " + selector);
        }

        /// <summary>
        /// The user puts the cursor in a field of the page.
        /// </summary>
        public void Focus(string selector)
        {
            Element(selector).DoFocus();
        }

        /// <summary>
        /// The user types into a field of the page, which hears it as input.
        /// </summary>
        public void Type(string selector, string text)
        {
            var element = Element(selector);
            element.DoFocus();
            if (element is IHtmlInputElement input)
            {
                input.Value = text;
            }
            else if (element is IHtmlTextAreaElement area)
            {
                area.Value = text;
            }
            element.Dispatch(new AngleSharp.Dom.Events.Event(EventNames.Input, true, false));
            element.Dispatch(new AngleSharp.Dom.Events.Event(EventNames.Change, true, false));
        }

        public void Tap(string selector)
        {
            Element(selector).DoClick();
        }

        /// <summary>
        /// What the page shows: its text, a line a block, and its fields, buttons and links in
        /// brackets, the field with the cursor marked.
        /// </summary>
        public List<string> Lines()
        {
            var lines = new List<string>();
            var line = new StringBuilder();
            if (Document?.Body != null)
            {
                AddLines(Document.Body, Document.ActiveElement, lines, line);
            }
            Flush(lines, line);
            return lines;
        }

        private static void AddLines(INode node, IElement cursor, List<string> lines, StringBuilder line)
        {
            foreach (var child in node.ChildNodes)
            {
                if (child is IText textNode)
                {
                    line.Append(textNode.Data);
                    continue;
                }
                var element = child as IElement;
                if (element == null || element.HasAttribute("hidden") || element.LocalName == "script" || element.LocalName == "style"
                    || (element is IHtmlInputElement hidden && hidden.Type == "hidden"))
                {
                    continue;
                }
                var control = element is IHtmlInputElement || element is IHtmlTextAreaElement || element is IHtmlButtonElement || element is IHtmlAnchorElement;
                var inline = control || element.LocalName == "span" || element.LocalName == "b" || element.LocalName == "strong" || element.LocalName == "label";
                if (!inline)
                {
                    Flush(lines, line);
                }
                if (control)
                {
                    var value = (element as IHtmlInputElement)?.Value ?? (element as IHtmlTextAreaElement)?.Value ?? element.TextContent.Trim();
                    line.Append(" [" + element.LocalName + (string.IsNullOrEmpty(element.Id) ? "" : "#" + element.Id) + " \"" + value + "\"" + (cursor == element ? " (cursor)" : "") + "] ");
                }
                else
                {
                    AddLines(element, cursor, lines, line);
                }
                if (!inline)
                {
                    Flush(lines, line);
                }
            }
        }

        private static void Flush(List<string> lines, StringBuilder line)
        {
            var text = string.Join(" ", line.ToString().Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            if (text.Length > 0)
            {
                lines.Add(text);
            }
            line.Clear();
        }

        /// <summary>
        /// Each page the browser goes to, by address, form or script, raises the view's navigation
        /// events; the page before it stops with its timers.
        /// </summary>
        private class Navigator : INavigationHandler
        {
            private readonly WebViewRenderer renderer;

            public Navigator(WebViewRenderer renderer)
            {
                this.renderer = renderer;
            }

            public bool SupportsProtocol(string protocol)
            {
                return Loads(protocol);
            }

            public async Task<IDocument> NavigateAsync(DocumentRequest request, CancellationToken cancel)
            {
                if (renderer.view.HandleNavigationStartRequest(request.Target.Href).Cancel)
                {
                    return null;
                }
                var previous = renderer.Document;
                IDocument document;
                using (var response = await renderer.browser.GetService<IDocumentLoader>().FetchAsync(request).Task)
                {
                    document = await renderer.browser.OpenAsync(response, cancel);
                }
                if (previous != null)
                {
                    renderer.ui.Post(_ => previous.Dispose(), null);
                }
                renderer.view.HandleNavigationCompleted(document.Url);
                return document;
            }
        }

        /// <summary>
        /// The network as the phone has it: hosts under .example go to SitesUrl with their name in
        /// the Host header, the app's assets are file:///android_asset/, and a page that can't be
        /// reached gives the browser's error page. Requests are answered at once, so pages load on
        /// the UI thread.
        /// </summary>
        private class PhoneRequester : BaseRequester
        {
            public override bool SupportsProtocol(string protocol)
            {
                return Loads(protocol);
            }

            protected override Task<IResponse> PerformRequestAsync(Request request, CancellationToken cancel)
            {
                var response = new DefaultResponse { Address = request.Address, StatusCode = System.Net.HttpStatusCode.OK };
                var address = new Uri(request.Address.Href);
                try
                {
                    if (address.Scheme == "file")
                    {
                        response.Content = global::Android.App.Application.Context.Assets.Open(address.AbsolutePath.Substring("/android_asset/".Length));
                        return Task.FromResult<IResponse>(response);
                    }
                    var site = address.Host.EndsWith(".example") && SitesUrl != null;
                    var message = new HttpRequestMessage(new System.Net.Http.HttpMethod(request.Method.ToString().ToUpperInvariant()),
                        site ? new Uri(new Uri(SitesUrl), address.PathAndQuery) : address);
                    if (site)
                    {
                        message.Headers.Host = address.Host;
                    }
                    if (request.Content != null && request.Content.Length > 0)
                    {
                        message.Content = new StreamContent(request.Content);
                    }
                    foreach (var header in request.Headers)
                    {
                        if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                        {
                            message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                    using (var reply = http.Send(message, cancel))
                    {
                        response.StatusCode = reply.StatusCode;
                        foreach (var header in reply.Headers.Concat(reply.Content.Headers))
                        {
                            response.Headers[header.Key] = string.Join(", ", header.Value);
                        }
                        var body = new MemoryStream();
                        reply.Content.ReadAsStream().CopyTo(body);
                        body.Position = 0;
                        response.Content = body;
                    }
                }
                catch (Exception e) when (e is HttpRequestException || e is IOException || e is TaskCanceledException)
                {
                    response.Headers["Content-Type"] = "text/html";
                    response.Content = new MemoryStream(Encoding.UTF8.GetBytes("<html><body><h1>Web page not available</h1><p>"
                        + System.Net.WebUtility.HtmlEncode(request.Address.Href + ": " + e.Message) + "</p></body></html>"));
                }
                return Task.FromResult<IResponse>(response);
            }
        }

        /// <summary>
        /// The pages' tasks run on the UI thread of the phone that made the view; those that come
        /// with a page's timers do not keep the phone from being quiet.
        /// </summary>
        private class UiEventLoop : IEventLoop
        {
            private readonly UiThread ui;

            public UiEventLoop(UiThread ui)
            {
                this.ui = ui;
            }

            public ICancellable Enqueue(Action<CancellationToken> action, TaskPriority priority)
            {
                var task = new LoopTask(action);
                if (ui.IsUiThread)
                {
                    ui.Post(_ => task.Run(), null);
                }
                else
                {
                    ui.PostTick(task.Run, true);
                }
                return task;
            }

            public void Spin()
            {
            }

            public void CancelAll()
            {
            }
        }

        private class LoopTask : ICancellable
        {
            private readonly Action<CancellationToken> action;
            private bool cancelled;

            public LoopTask(Action<CancellationToken> action)
            {
                this.action = action;
            }

            public bool IsCompleted { get; private set; }
            public bool IsRunning { get; private set; }

            public void Cancel()
            {
                cancelled = true;
            }

            /// <summary>
            /// Runs the task; what fails in a page is printed and stays in the page.
            /// </summary>
            public void Run()
            {
                if (cancelled)
                {
                    return;
                }
                IsRunning = true;
                try
                {
                    action(CancellationToken.None);
                }
                catch (Exception e)
                {
                    Console.WriteLine("WEB: script error " + e.Message);
                }
                finally
                {
                    IsRunning = false;
                    IsCompleted = true;
                }
            }
        }
    }
}
