/*
 * Registration page that collects a name, email, ten-digit mobile number and ID document, then
 * checks every field at once and shows the missing or invalid ones together in a single alert.
 * Valid data is shown back to the user for confirmation before RegisterUser runs. RegisterUser
 * sends the data with device details to DataAccess, then stores the returned user in the app
 * properties and UserDataGlobal before closing the modal page. The back button is blocked, so the
 * page only closes after a successful registration.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using FenneLin.DataAccess;
using FenneLin.DataGlobal;
using FenneLin.Models;
using FenneLin.Helpers;
using Plugin.DeviceInfo;

namespace FenneLin.Activities
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Registro : ContentPage
    {
      

        public  Registro()
        {
            InitializeComponent();
            var TapRecognizer = new TapGestureRecognizer();
            TxtTC.GestureRecognizers.Add(TapRecognizer);
            TapRecognizer.Tapped += (s, e) =>
            {
                Device.OpenUri(new Uri("http://www.shop.example/politica.html"));

            };
            this.BtnRegister.Clicked += BtnRegister_Clicked;
            this.EdTxtCelular.TextChanged += EdTxtCelular_TextChanged;
            AppBuildVersion();
        }
        public string AppBuildVersion()
        {
            string fullVersionName = typeof(Registro).GetTypeInfo().Assembly.FullName;
            string version = (fullVersionName.Split(',')[1]).Split('=')[1];
            return version;
        }

        void EdTxtCelular_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Pasting "300123456789" keeps "3001234567"; setting Text fires this handler again
            // with length 10, which changes nothing.
            if (e.NewTextValue.Length > 10)
                EdTxtCelular.Text = EdTxtCelular.Text.Remove(10);
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true keeps the user here; the page closes itself once registration succeeds.
            return true;
        }
        async void BtnRegister_Clicked(object sender, EventArgs e)
        {
            // Failures are collected in Message rather than returned early, so one alert lists
            // every problem.
            bool isValid = true;
            string Message = string.Empty;
        
            if (String.IsNullOrEmpty(this.EdTxtNombre.Text))
            {
                Message += "- Nombres\n";
                isValid = false;
            }

            if (String.IsNullOrEmpty(this.EdTxtEmail.Text))
            {
                Message += "- Email\n";
                isValid = false;
            }
            else if (!Regex.IsMatch(this.EdTxtEmail.Text, @"^[a-zA-Z][\w\.-]{2,28}[a-zA-Z0-9]@[a-zA-Z0-9][\w\.-]*[a-zA-Z0-9]\.[a-zA-Z][a-zA-Z\.]*[a-zA-Z]$"))
            {
                Message += "- Correo inválido \n";
                isValid = false;
            }
            if (String.IsNullOrEmpty(this.EdTxtCelular.Text))
            {
                Message += "- Celular\n";
                isValid = false;
            }
            else if (this.EdTxtCelular.Text.Length < 10)
            {
                Message += "- Numero de Celular Invalido\n";
                isValid = false;
            }
            

            if (String.IsNullOrEmpty(this.EdTxtCedula.Text))
            {
                Message += "- Numero de cedula o documento\n";
                isValid = false;
            }
            if (!this.SwchTAC.IsToggled)
            {
                Message += "- Acepte los terminos y condiciones\n";
                isValid = false;
            }

            if (isValid)
            {

                string userinfo = "Estos son tus datos\nNombres :" + this.EdTxtNombre.Text +"\n" + "Email :" + EdTxtEmail.Text +"\n"+ "Celular :" + EdTxtCelular.Text + "\n" +
                                   "Cedula :" + EdTxtCedula.Text;
                // DisplayAlert returns true only when "Yes" is chosen.
                if (await DisplayAlert("", userinfo, "Yes", "No"))
                    await RegisterUser();

                
            }
            else
            {
                DisplayAlert("Atención complete los campos",Message, "Entendido");
            }

        }
        async Task RegisterUser()
        {
            // Without a connection, the alert at the end is awaited and this method calls itself
            // again, so the check repeats until the connection returns.
            if (await DataAccess.DataAccess.CheckForInternetConnection())
            {

                var model = "Modelo: " + CrossDeviceInfo.Current.Model; 
                var platform = " <br>Platforma: " + CrossDeviceInfo.Current.Platform;
                var version = " <br>Version: " + CrossDeviceInfo.Current.Version;

                Usuario usuario = new Usuario()
                {
                    Cedula = this.EdTxtCedula.Text,
                    Celular = this.EdTxtCelular.Text,
                    Email = this.EdTxtEmail.Text,
                    Nombres = this.EdTxtNombre.Text,
                    FechaRegistro = DateTime.Now,
                    FechaModificacion = DateTime.Now,
                    CyvatixData = model + platform + version + " <br>App Version:" + DependencyService.Get<IPackageName>().PackageName

                };
                Usuario userdata = null;
                // Any exception leaves userdata null, so a thrown error and a null reply both end
                // at the same failure alert.
                try
                {
                    userdata = await DataAccess.DataAccess.CrearoModificarUsuario(usuario);
                }
                catch (Exception) { }
                if (userdata == null)
                {
                    await DisplayAlert("Atención", "No fue posible completar el registro", "Entendido");
                    return;
                }
                // The user is kept as JSON under "DataUser", and SavePropertiesAsync writes it to
                // storage so it is still there after a restart.
                App.Current.Properties["DataUser"] = JsonConvert.SerializeObject(userdata);
                UserDataGlobal.Localusuario = userdata;
                await App.Current.SavePropertiesAsync();
                try
                {
                    // Errors from closing the page or reloading Home are ignored because the user
                    // is already saved.
                    await Navigation.PopModalAsync();
                    Home.HomeCS.reloadPage();
                }
                catch (Exception) { }
            }
            else
            {
                await DisplayAlert("Atención", "Sin Conexión a internet", "Reintentar");
                await RegisterUser();
            }
        }
    }
}
