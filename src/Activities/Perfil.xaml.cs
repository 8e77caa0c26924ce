/*
 * Shows the current user's profile and offers editing and logging out. Logging out clears the
 * stored user, empties the cart, resets the reference-price flag, saves these properties and then
 * reloads the home page.
 */
using FenneLin.DataGlobal;
using static FenneLin.Activities.Home;
using FenneLin.Models;
using Newtonsoft.Json;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenneLin.Activities
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Perfil : ContentPage
    {
        public Perfil()
        {
            InitializeComponent();
            BtnEditProfile.Clicked += BtnEditProfile_Clicked;
            BtnLogOut.Clicked += BtnLogOut_Clicked;
        }

        private async void BtnLogOut_Clicked(object sender, EventArgs e)
        {
            Application.Current.Properties["DataUser"] = null;

            // The cart is replaced with an empty list and stored as serialized JSON, so the saved
            // cart also reads back as empty.
            UserDataGlobal.ProductosCarrito = new System.Collections.Generic.List<Models.Productos>();
            Application.Current.Properties["DataCarrito"] = JsonConvert.SerializeObject(UserDataGlobal.ProductosCarrito);
            Application.Current.Properties["PreciosReferencia"] = JsonConvert.SerializeObject(false);

            // The cleared values are written to storage before the home page reloads.
            await Application.Current.SavePropertiesAsync();

            HomeCS.reloadPage();
        }

        private async void BtnEditProfile_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new EditarPerfil());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The binding context is reassigned each time the page appears, so it shows whatever
            // user object is current, for example after returning from EditarPerfil.
            BindingContext = UserDataGlobal.Localusuario;
        }
    }
}
