/*
 * Shows the shopping cart and sends it as an order. Each time the page appears it refreshes every
 * cart item's price from the server, builds display rows with line totals, and updates the button
 * labels, order total and button visibility. The cart lives in the shared
 * UserDataGlobal.ProductosCarrito and is stored as JSON under the "DataCarrito" application
 * property; clearing the cart and a confirmed order both reset it to an empty list. Ordering
 * checks the connection, submits the cart, and on success shows a loader and a confirmation alert,
 * then restores the page and reloads Home.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FenneLin.Models;
using FenneLin.DataAccess;
using FenneLin.DataGlobal;
using Plugin.DeviceInfo;
using Plugin.Messaging;
using Lottie.Forms;
using Newtonsoft.Json;

namespace FenneLin.Activities
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Carro : ContentPage
    {
        /// <summary>
        /// Set in the constructor, so it holds the most recently created cart page for other code
        /// to reach.
        /// </summary>
        public static Carro CarroCS;

        public Carro()
        {
            InitializeComponent();
            CarroCS = this;
            BtnClean.Clicked += Clean;

        }
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            List<ProductoCarroComplete> Productos = new List<ProductoCarroComplete>();
            for (int i = 0; i < UserDataGlobal.ProductosCarrito.Count(); i++)
            {
                //Actualizar el Precio en el carrito
                UserDataGlobal.ProductosCarrito[i].Precio = await DataAccess.DataAccess.PrecioProducto(UserDataGlobal.ProductosCarrito[i].Id);

                try
                {

                    // A JSON round trip copies the cart entry's matching properties into a
                    // ProductoCarroComplete row, leaving the shared cart entry unchanged.
                    Productos.Add(JsonConvert.DeserializeObject<ProductoCarroComplete>(JsonConvert.SerializeObject(UserDataGlobal.ProductosCarrito[i])));
                    // Line total, e.g. a price of 2500 and a quantity of 3 give 7500.
                    Productos[i].PrecioTotal = Productos[i].Precio * Productos[i].Cantidad;

                }
                catch (Exception)
                {
                }
            }

            LvItems.ItemsSource = null;
            LvItems.ItemsSource = Productos;

            // Counts units, not distinct products: quantities 2 and 3 give 5, and that number is
            // shown on both buttons.
            var TotalProductos = UserDataGlobal.ProductosCarrito.Sum(p => p.Cantidad);
            // Clearing the selection lets the same row be tapped again after returning from the
            // detail page, because ItemSelected only fires when the selection changes.
            LvItems.SelectedItem = null;
            // Re-enables ordering, which BtnSolicitar_Clicked turns off while a request is
            // running.
            BtnSolicitar.IsEnabled = true;
            this.BtnSolicitar.Text = "Hacer pedido (" + TotalProductos + ")";
            BtnClean.Text = "Borrar pedido (" + TotalProductos + ")";
            // "{0:n0}" adds group separators and drops decimals, so 12500 shows as "12,500" in an
            // English culture.
            this.TotalCompra.Text = "Total Pedido: $" + string.Format("{0:n0}", Productos.Sum(p => p.PrecioTotal).Value);

            // With an empty cart there is nothing to order or clear, so both buttons are hidden.
            if (TotalProductos == 0)
            {
                BtnSolicitar.IsVisible = false;
                BtnClean.IsVisible = false;
            }
            else
            {
                BtnSolicitar.IsVisible = true;
                BtnClean.IsVisible = true;
            }

        }
        /// <summary>
        /// Empties the cart in memory, in the list view and in the stored property, then saves the
        /// properties so the empty cart is still there after a restart.
        /// </summary>
        async void Clean(object sender, EventArgs e)
        {
            UserDataGlobal.ProductosCarrito = new List<Models.Productos>();
            LvItems.ItemsSource = null;
            Application.Current.Properties["DataCarrito"] = JsonConvert.SerializeObject(UserDataGlobal.ProductosCarrito);
            TotalCompra.Text = "Total Pedido: $0";
            BtnSolicitar.IsVisible = false;
            BtnClean.IsVisible = false;
            await Application.Current.SavePropertiesAsync();
        }
        async void BtnSolicitar_Clicked(object sender, EventArgs e)
        {
            // Stays disabled until the request fails or the page appears again, so a second tap
            // cannot send the same order twice.
            BtnSolicitar.IsEnabled = false;
            await PayRequest();
        }
        async Task PayRequest()
        {
            
                if (await DataAccess.DataAccess.CheckForInternetConnection())
                {
                    List<ProductosPedido> carrito = new List<ProductosPedido>();

                    if (UserDataGlobal.ProductosCarrito != null)
                    {
                        if (UserDataGlobal.ProductosCarrito.Count > 0)
                        {
                            foreach (var item in UserDataGlobal.ProductosCarrito)
                            {
                                // Each cart item becomes one order line, priced with the value
                                // refreshed in OnAppearing.
                                carrito.Add(new ProductosPedido {
                                    Cantidad = item.Cantidad, 
                                    IdProducto = item.Id,
                                    PrecioIndividual = item.Precio,
                                    PrecioTotal = item.Precio * item.Cantidad
                                });
                            }
                            //Enviar pedido
                            Pedido confirmation = null;
                            // If the call throws, confirmation stays null and is handled like an
                            // empty reply.
                            try
                            {
                                confirmation = await DataAccess.DataAccess.Order(new AllPedido()
                                {
                                    Carro = carrito,
                                    Usuario = UserDataGlobal.Localusuario,

                                });
                            }
                            catch (Exception) { }
                            if (confirmation == null)
                            {
                                await DisplayAlert("Atención", "No fue posible enviar el pedido", "Entendido");
                                BtnSolicitar.IsEnabled = true;
                                return;
                            }

                            // The cart is cleared only after the server has returned an order.
                            UserDataGlobal.ProductosCarrito = new List<Models.Productos>();
                            LvItems.ItemsSource = null;
                            Application.Current.Properties["DataCarrito"] = JsonConvert.SerializeObject(UserDataGlobal.ProductosCarrito);

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // A full-screen looping animation replaces the page content while
                                // the confirmation alert is shown.
                                Content = new AnimationView()
                                {
                                    Animation = "simple_loader.json",
                                    VerticalOptions = LayoutOptions.FillAndExpand,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    AutoPlay = true,
                                    Loop = true,
                                    BackgroundColor = Color.White

                                };
                            });
                            await Application.Current.SavePropertiesAsync();


                            // The alert includes the Id of the order that the server returned.
                            await DisplayAlert("Tu pedido ya está en Cyvatix", "Nuestro call center se pondrá en contacto  para informarte el valor de tu pedido, condiciones y fecha de entrega o si prefieres comunícate al 5550100 en Bogotá o al 018000000000 en el resto del país. Tu número de pedido es el #  " + confirmation.Id, "Entendido");

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // Puts the page's original layout back in place of the animation.
                                Content = contenedorprincipal;

                            });
                        }
                    }
                    // This also runs when the cart was null or empty and nothing was sent.
                    Home.HomeCS.reloadPage();

                }
                else
                {
                    await DisplayAlert("Atención", "Sin Conexión a internet", "Reintentar");
                    // After the alert is dismissed, the whole request runs again, starting with
                    // the connection check.
                    PayRequest();
                }
            

        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Opens the tapped row in a modal detail page.
        /// </summary>
        async void LvItems_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                await this.Navigation.PushModalAsync(new DetalleProductoCarrito((ProductoCarroComplete)e.SelectedItem));
            }
        }
    }
}
