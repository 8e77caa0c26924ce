/*
 * Builds a contact page whose tappable views start an email draft, open a web page in the browser,
 * or dial one of two phone numbers. InitializeComponent must run first so the named XAML views
 * exist before tap recognizers are attached to them. Each email or call action first checks the
 * messaging plugin's capability flag and does nothing when the device can't send or dial. Separate
 * handler methods repeat the same browser and email actions.
 */
using System;
using Xamarin.Forms;
using Plugin.Messaging;
using Xamarin.Forms.Xaml;

namespace FenneLin.Activities
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Contacto : ContentPage
    {
        public Contacto()
        {
            InitializeComponent();

            // Link Button 2
            var gestureMail = new TapGestureRecognizer();
            gestureMail.Tapped += (s, e) =>
            {
                var emailMessenger = MessagingPlugin.EmailMessenger;
                // When the device reports it cannot send email, the tap is ignored with no
                // fallback or message.
                if (emailMessenger.CanSendEmail)
                {
                    // The body argument is empty, so only the recipient and subject are filled in.
                    emailMessenger.SendEmail("Servicioalcliente@company.example", "Pide tu cyvatix", "");
                }
            };
            this.SendMail.GestureRecognizers.Add(gestureMail);

            // Link Button 4
            var gesture = new TapGestureRecognizer();
            gesture.Tapped += (s, e) =>
            {
                Device.OpenUri(new Uri("http://company.example/politica.html"));
            };
            // One recognizer instance is shared by both views, so tapping either opens the same
            // page.
            this.BtnOpenPersonalData.GestureRecognizers.Add(gesture);
            this.BtnTC.GestureRecognizers.Add(gesture);

            // Link Button 5
            var CallCity = new TapGestureRecognizer();
            CallCity.Tapped += (s, e) =>
            {
                var PhoneCallTask = MessagingPlugin.PhoneDialer;
                if (PhoneCallTask.CanMakePhoneCall)
                {
                    PhoneCallTask.MakePhoneCall("0315550100");
                }
            };
            this.TxtCallCity.GestureRecognizers.Add(CallCity);

            // Link Button 6
            var call = new TapGestureRecognizer();
            call.Tapped += (s, e) =>
            {
                var PhoneCallTask = MessagingPlugin.PhoneDialer;
                if (PhoneCallTask.CanMakePhoneCall)
                {
                    // This handles the TxtCall view and uses the same capability check as the city
                    // number above.
                    PhoneCallTask.MakePhoneCall("018000555010");
                }
            };
            this.TxtCall.GestureRecognizers.Add(call);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private void BtnTC_Clicked(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("http://www.brand.example"));

        }

        private void BtnOpenPersonalData_Clicked(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("http://www.brand.example"));
        }

        private void SendMail_Clicked(object sender, EventArgs e)
        {
            var emailMessenger = MessagingPlugin.EmailMessenger;
            if (emailMessenger.CanSendEmail)
            {
                emailMessenger.SendEmail("Servicioalcliente@company.example", "Pide tu cyvatix", "");
            }
        }
    }
}
