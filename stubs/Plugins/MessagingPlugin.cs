// Stand-in for Xam.Plugins.Messaging, which the registry does not serve.
// The phone's mail and dialer: each writes what the phone would do as one line to standard output.
using System;

namespace Plugin.Messaging
{
    public static class MessagingPlugin
    {
        public static EmailTask EmailMessenger { get; } = new EmailTask();

        public static PhoneCallTask PhoneDialer { get; } = new PhoneCallTask();
    }

    public class EmailTask
    {
        public bool CanSendEmail => true;

        public void SendEmail(string to, string subject, string message)
        {
            Console.WriteLine("mail: to " + to + ", subject " + subject);
        }
    }

    public class PhoneCallTask
    {
        public bool CanMakePhoneCall => true;

        public void MakePhoneCall(string number)
        {
            Console.WriteLine("dial: " + number);
        }
    }
}
