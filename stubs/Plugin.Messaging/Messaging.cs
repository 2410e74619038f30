// Stand-in for Xam.Plugins.Messaging: the phone's dialler prints the number it would call.
using System;

namespace Plugin.Messaging
{
    public interface IPhoneCallTask
    {
        bool CanMakePhoneCall { get; }
        void MakePhoneCall(string number, string name = null);
    }

    public interface IMessaging
    {
        IPhoneCallTask PhoneDialer { get; }
    }

    public static class CrossMessaging
    {
        public static IMessaging Current { get; } = new MessagingImplementation();
    }

    internal class MessagingImplementation : IMessaging, IPhoneCallTask
    {
        public IPhoneCallTask PhoneDialer
        {
            get { return this; }
        }

        public bool CanMakePhoneCall
        {
            // This is fixed to true. The plug-in checks whether the device can dial.
            get { return true; }
        }

        public void MakePhoneCall(string number, string name = null)
        {
            Console.WriteLine("DIAL " + number);
        }
    }
}
