// Stand-in for Xamarin.Essentials' platform calls that the app makes: the phone opens, shares,
// dials and composes by printing one line with the content; the clipboard keeps its text.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public static class Connectivity
    {
        /// <summary>
        /// Internet, or none when the phone is started with GCB_OFFLINE=1.
        /// </summary>
        public static NetworkAccess NetworkAccess
        {
            get { return Environment.GetEnvironmentVariable("GCB_OFFLINE") == "1" ? NetworkAccess.None : NetworkAccess.Internet; }
        }
    }

    public static class Launcher
    {
        public static Task<bool> TryOpenAsync(Uri uri)
        {
            Console.WriteLine("OPEN " + uri.OriginalString);
            // This always gives true. Essentials gives false when no app can open the URI.
            return Task.FromResult(true);
        }
    }

    public class ShareTextRequest
    {
        public string Title { get; set; }
        public string Subject { get; set; }
        public string Text { get; set; }
        public string Uri { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            Console.WriteLine("SHARE " + request.Title + " | " + request.Text + " | " + request.Uri);
            return Task.CompletedTask;
        }
    }

    public static class Clipboard
    {
        public static string Text { get; private set; }

        public static Task SetTextAsync(string text)
        {
            Text = text;
            Console.WriteLine("CLIPBOARD " + text);
            return Task.CompletedTask;
        }
    }

    public class SmsMessage
    {
        public SmsMessage(string body, string[] recipients)
        {
            Body = body;
            Recipients = recipients;
        }

        public string Body { get; set; }
        public string[] Recipients { get; set; }
    }

    public static class Sms
    {
        public static Task ComposeAsync(SmsMessage message)
        {
            Console.WriteLine("SMS to " + string.Join(",", message.Recipients ?? new string[0]) + ": " + message.Body);
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            Console.WriteLine("DIAL " + number);
        }
    }
}
