/*
 * Lets the user edit their profile, shown from the shared local user set as binding context each
 * time the page appears. Saving checks the email, copies the fields into that user, sends it to
 * the server when online, then stores it as JSON in application properties, closes the page and
 * reloads home.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FenneLin.DataAccess;
using FenneLin.DataGlobal;
using FenneLin.Models;
using Newtonsoft.Json;


namespace FenneLin.Activities
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditarPerfil : ContentPage
	{
		public EditarPerfil ()
		{
			InitializeComponent ();
			BtnSave.Clicked += BtnSave_Clicked;
			EdTxtCelular.TextChanged += EdTxtCelular_TextChanged;

        }

		void EdTxtCelular_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (e.NewTextValue.Length>10)
			{
				// Remove(10) keeps the first ten characters; setting Text raises TextChanged
				// again, which then sees ten and stops.
				EdTxtCelular.Text = EdTxtCelular.Text.Remove(10);
			}
		}


		async void BtnSave_Clicked(object sender, EventArgs e)
		{
			await EditUser();

		}

		async Task EditUser()
		{
			var correovalido = new Regex("^[a-zA-Z][\\w\\.-]{2,28}[a-zA-Z0-9]@[a-zA-Z0-9][\\w\\.-]*[a-zA-Z0-9]\\.[a-zA-Z][a-zA-Z\\.]*[a-zA-Z]$");
			if (!correovalido.IsMatch(EdTxtEmail.Text))
			{
				await DisplayAlert("Atención", "Correo inválido", "Entendido");
				return;
			}

			// The shared user is changed before saving, so a failed or offline save still leaves
			// the edits in memory.
			UserDataGlobal.Localusuario.Email = EdTxtEmail.Text;
			UserDataGlobal.Localusuario.Nombres = EdTxtNombre.Text;
			UserDataGlobal.Localusuario.Celular = EdTxtCelular.Text;

			if(await DataAccess.DataAccess.CheckForInternetConnection())
			{
				try
				{
					await DataAccess.DataAccess.CrearoModificarUsuario(UserDataGlobal.Localusuario);
				}
				catch (Exception)
				{
					await DisplayAlert("Atención", "No fue posible guardar los cambios", "Entendido");
					return;
				}

				Application.Current.Properties["DataUser"] = JsonConvert.SerializeObject(UserDataGlobal.Localusuario);

				await Application.Current.SavePropertiesAsync();


                await Navigation.PopAsync();

                Home.HomeCS.reloadPage();

            }
			else
			{
				await DisplayAlert("Atención", "Sin Conexión a internet", "Reintentar");
				// Retries after the alert closes, repeating until a connection is found.
				await EditUser();
			}



		}


        protected override void OnAppearing()
		{
			base.OnAppearing();
			BindingContext = UserDataGlobal.Localusuario;

		}
	}
}
