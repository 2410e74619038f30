/*
 * WebView subclass that carries a bindable Js function (a string in, an awaited string out), a
 * single string callback and a desktop-mode flag.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace giftcardbal.Control
{
    public class WebViewer : WebView
    {
        public WebViewer()
        {

        }

        /// <summary>
        /// OneWayToSource means a value set on the control flows out to the bound source property,
        /// and not the other way; the default value is null.
        /// </summary>
        public static BindableProperty JsProperty =
            BindableProperty.Create("Js", typeof(Func<string, Task<string>>), typeof(WebViewer), null, BindingMode.OneWayToSource);

        public Func<string, Task<string>> Js
        {
            get
            {
                return (Func<string, Task<string>>)GetValue(JsProperty);
            }
            set
            {
                SetValue(JsProperty, value);
            }
        }
        
        /// <summary>
        /// Holds the callback given to RegisterAction; a later call replaces it.
        /// </summary>
        public Action<string> action;
        public void RegisterAction(Action<string> callback)
        {
            this.action = callback;
        }
        
        public bool IsDesktopMode { get; set; }
    }
}
