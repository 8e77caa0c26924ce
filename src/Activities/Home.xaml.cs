/*
 * Builds the app's main tabbed screen: it restores the saved cart from application properties,
 * adds four tabs and a search toolbar button, then checks the stored user. VerifyUserLogin reads
 * the "DataUser" property. A missing, null or null-deserialized user opens the Registro modal, a
 * user with Id 0 is registered through RegisterOrEditUser, and any other user is refreshed from
 * the server, stamped with device details, saved back and persisted. Both user paths then call
 * PreciosReferencia, which shows the reference-price notice until it has been acknowledged.
 * reloadPage reruns the check and rebuilds every tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FenneLin.DataAccess;
using FenneLin.Helpers;
using Newtonsoft.Json;
using Plugin.DeviceInfo.Abstractions;

namespace FenneLin.Activities
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Home : TabbedPage
	{
        /// <summary>
        /// Static handle to this page, assigned in the constructor, so each new Home replaces the
        /// previous one.
        /// </summary>
        public static Home HomeCS;
		public Home ()
		{
			InitializeComponent();

            HomeCS = this;
            // The cart is assigned before the tabs are created, so the global cart is set on both
            // branches. A stored value is the JSON of a Productos list.
            if (Application.Current.Properties.ContainsKey("DataCarrito"))
            {
                DataGlobal.UserDataGlobal.ProductosCarrito = JsonConvert.DeserializeObject<List<Models.Productos>>(Application.Current.Properties["DataCarrito"] as string);
            }
            else
            {
                DataGlobal.UserDataGlobal.ProductosCarrito = new List<Models.Productos>();
            }

            // Tab icons are set only on iOS; every other platform gets an empty icon string.
            Children.Add(new Categorias
			{
				Title = "Categoria",
				Icon = Device.RuntimePlatform == Device.iOS ? "ic_home_grey.png" : ""
			});

            Children.Add(new Carro
            {
                Title = "Carro ",
                Icon = Device.RuntimePlatform == Device.iOS ? "ic_shopping_cart_grey.png" : ""
            });

            Children.Add(new Contacto
            {
                Title = "Contacto",
                Icon = Device.RuntimePlatform == Device.iOS ? "ic_contact_mail_grey.png" : ""
            });

            Children.Add(new Perfil
            {
                Title = "Perfil",
                Icon = Device.RuntimePlatform == Device.iOS ? "ic_contact_mail_grey.png" : ""
            });

            // The toolbar search button runs IconTab, which pushes the Buscador page onto the
            // navigation stack.
            ToolbarItem icon = new ToolbarItem
            {
                Icon = "ic_search_white.png",
                Command = new Command(IconTab),

            };

            ToolbarItems.Add(icon);

            // VerifyUserLogin is async void and not awaited, so the constructor returns before the
            // user check, any alert or the registration modal has happened.
            VerifyUserLogin();
		}

        /// <summary>
        /// Shows the notice when the key is absent, when the stored string contains "null", or when
        /// it parses to false, and stores serialized true after the user taps the button. A key
        /// whose value is null shows nothing.
        /// </summary>
        public async void PreciosReferencia()
        {
            if (Application.Current.Properties.ContainsKey("PreciosReferencia"))
            {
                if (Application.Current.Properties["PreciosReferencia"] != null)
                {
                    var IsRead = Application.Current.Properties["PreciosReferencia"] as string;
                    // A stored "null" is handled here, before the bool parse on the next branch.
                    if (IsRead.Contains("null"))
                    {
                        await DisplayAlert("", "Los precios de nuestros productos son de referencia y están sujetos a los Términos y Condiciones", "Entendido");
                        Application.Current.Properties["PreciosReferencia"] = JsonConvert.SerializeObject(true);
                        await Application.Current.SavePropertiesAsync();
                    }
                    else if (JsonConvert.DeserializeObject<bool>(IsRead) != true)
                    {
                        await DisplayAlert("", "Los precios de nuestros productos son de referencia y están sujetos a los Términos y Condiciones", "Entendido");
                        Application.Current.Properties["PreciosReferencia"] = JsonConvert.SerializeObject(true);
                        await Application.Current.SavePropertiesAsync();
                    }
                }
            }
            else
            {
                await DisplayAlert("", "Los precios de nuestros productos son de referencia y están sujetos a los Términos y Condiciones", "Entendido");
                Application.Current.Properties["PreciosReferencia"] = JsonConvert.SerializeObject(true);
                await Application.Current.SavePropertiesAsync();

            }

        }

        /// <summary>
        /// Walks a chain of checks on the stored user and stops at the first one that fails,
        /// opening Registro for a missing or null user.
        /// </summary>
        async void VerifyUserLogin()
        {

            if (Application.Current.Properties.ContainsKey("DataUser"))
            {
                if (Application.Current.Properties["DataUser"] != null)
                {
                    DataGlobal.UserDataGlobal.Localusuario = JsonConvert.DeserializeObject<Models.Usuario>(Application.Current.Properties["DataUser"] as string);
                    if (DataGlobal.UserDataGlobal.Localusuario != null)
                    {
                        if (DataGlobal.UserDataGlobal.Localusuario.Id != 0)
                        {
                            // When offline, the alert's button starts a new check through the
                            // recursive call. Each tap can retry again with no limit.
                            if (await DataAccess.DataAccess.CheckForInternetConnection())
                            {
                                // The server profile fetched by Id replaces the locally stored
                                // copy, so server data wins before the device string is attached.
                                DataGlobal.UserDataGlobal.Localusuario = await DataAccess.DataAccess.GetProfile(DataGlobal.UserDataGlobal.Localusuario.Id);
                                var model = "Modelo: " + Plugin.DeviceInfo.CrossDeviceInfo.Current.Model; 
                                var platform = " <br>Platforma: " + Plugin.DeviceInfo.CrossDeviceInfo.Current.Platform;
                                var version = " <br>Version: " + Plugin.DeviceInfo.CrossDeviceInfo.Current.Version;
                                // Joins the parts with "<br>" separators, for example "Modelo: X
                                // <br>Platforma: Android <br>Version: 9 <br>App Version:" followed
                                // by the package name.
                                DataGlobal.UserDataGlobal.Localusuario.CyvatixData = model + platform + version +" <br>App Version:" + DependencyService.Get<IPackageName>().PackageName;
                                // The user returned by the save call becomes the global user and
                                // is what gets written back to "DataUser".
                                DataGlobal.UserDataGlobal.Localusuario = await DataAccess.DataAccess.CrearoModificarUsuario(DataGlobal.UserDataGlobal.Localusuario);
                                Application.Current.Properties["DataUser"] = JsonConvert.SerializeObject(DataGlobal.UserDataGlobal.Localusuario);
                                await Application.Current.SavePropertiesAsync();
                                PreciosReferencia();
                            }
                            else
                            {
                                await DisplayAlert("Atención", "Sin Conexión a internet", "Reintentar");
                                VerifyUserLogin();
                            }
                        }
                        else
                        {
                            // RegisterOrEditUser is not awaited, so the price notice can appear
                            // while registration is still in progress.
                            RegisterOrEditUser();
                            PreciosReferencia();
                        }
                    }
                    else
                    {
                        await Navigation.PushModalAsync(new Activities.Registro());
                    }
                }
                else
                {
                    await Navigation.PushModalAsync(new Activities.Registro());
                }

            }
            else
            {
                await Navigation.PushModalAsync(new Activities.Registro());
            }

        }

        /// <summary>
        /// Stamps both the registration and modification dates with the current time, attaches the
        /// same device string, and saves and persists the server's returned user. It relies on
        /// Localusuario already being non-null, which the Id 0 caller guarantees.
        /// </summary>
        async void RegisterOrEditUser()
        {
            if(await DataAccess.DataAccess.CheckForInternetConnection())
            {
                DataGlobal.UserDataGlobal.Localusuario.FechaRegistro = DateTime.Now;
                DataGlobal.UserDataGlobal.Localusuario.FechaModificacion = DateTime.Now;
                var model = "Modelo: " + Plugin.DeviceInfo.CrossDeviceInfo.Current.Model;
                var platform = " <br>Platforma: " + Plugin.DeviceInfo.CrossDeviceInfo.Current.Platform;
                var version = " <br>Version: " + Plugin.DeviceInfo.CrossDeviceInfo.Current.Version;
                DataGlobal.UserDataGlobal.Localusuario.CyvatixData = model + platform + version +" <br>App Version:" + DependencyService.Get<IPackageName>().PackageName;

                DataGlobal.UserDataGlobal.Localusuario = await DataAccess.DataAccess.CrearoModificarUsuario(DataGlobal.UserDataGlobal.Localusuario);
                Application.Current.Properties["DataUser"] = JsonConvert.SerializeObject(DataGlobal.UserDataGlobal.Localusuario);
                await Application.Current.SavePropertiesAsync();
            }
            else
            {
                // The same unbounded offline retry as in VerifyUserLogin: each tap on "Reintentar"
                // runs the whole method again.
                await DisplayAlert("Atención", "Sin Conexión a internet", "Reintentar");
                RegisterOrEditUser();
            }
        }

		/// <summary>
		/// Starts the user check without waiting for it, then discards the current tabs and creates
		/// fresh instances, so any state held in the old tab pages is lost.
		/// </summary>
		public void reloadPage()
		{
			VerifyUserLogin();
			Children.Clear();

			Children.Add(new Categorias
			{
				Title = "Categoria",
				Icon = Device.RuntimePlatform == Device.iOS ? "ic_home_grey.png" : ""
			});

			Children.Add(new Carro
			{
				Title = "Carro ",
				Icon = Device.RuntimePlatform == Device.iOS ? "ic_shopping_cart_grey.png" : ""
			});

			Children.Add(new Contacto
			{
				Title = "Contacto",
				Icon = Device.RuntimePlatform == Device.iOS ? "ic_contact_mail_grey.png" : ""
			});

			Children.Add(new Perfil
			{
				Title = "Perfil",
				Icon = Device.RuntimePlatform == Device.iOS ? "ic_contact_mail_grey.png" : ""
			});
		}

		async void IconTab(object obj)
		{
            await Navigation.PushAsync(new Activities.Buscador());
		}

		/// <summary>
		/// Resets the cart tab title through Carro's static CarroCS handle, using the same
		/// trailing-space title the tab was created with. The layout refresh runs on the main
		/// thread.
		/// </summary>
		protected override async void OnAppearing()
		{

			base.OnAppearing();

			Device.BeginInvokeOnMainThread(() =>
			{
				Carro.CarroCS.Title = "Carro ";
				UpdateChildrenLayout();

			});
		}

        protected override void OnCurrentPageChanged()
        {
			base.OnCurrentPageChanged();
        }

        /// <summary>
        /// Performs the same navigation to Buscador as IconTab, with an event-handler signature.
        /// </summary>
        private async void SearchClick(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Buscador());
        }
	}
}
