/*
 * Modal page that edits the quantity of one cart product and writes the result into the shared
 * cart list in UserDataGlobal. The plus and minus handlers change Cantidad on the bound product.
 * The request button then adds, removes or updates the matching cart entry, stores the whole cart
 * as JSON under "DataCarrito" and closes the page.
 */
using FenneLin.DataGlobal;
using FenneLin.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenneLin.Activities
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetalleProductoCarrito : ContentPage
    {
        ProductoCarroComplete Productos;

        public DetalleProductoCarrito(ProductoCarroComplete Prod)
        {
            InitializeComponent();
            Productos = Prod;

            BindingContext = Productos;

            BtnSolicitar.Clicked += BtnSolicitar_Clicked;
            BtnSolicitar.TextColor = Color.White;
            var closeTap = new TapGestureRecognizer();
            TxtCerrar.GestureRecognizers.Add(closeTap);
            closeTap.Tapped += async (s, e) => {
                try
                {
                    await Navigation.PopModalAsync();
                }
                catch (Exception)
                {
                }
            };
        }

        public async void desaparecerpopup()
        {

            try
            {
                await Navigation.PopModalAsync();
            }
            catch (Exception)
            {
            }


        }

        async void BtnSolicitar_Clicked(object sender, EventArgs e)
        {

            if (UserDataGlobal.ProductosCarrito == null)
            {
                UserDataGlobal.ProductosCarrito = new List<Models.Productos>();
                // The JSON round trip turns the ProductoCarroComplete into a new Models.Productos
                // instance, so the cart keeps its own copy rather than the page's object.
                UserDataGlobal.ProductosCarrito.Add(JsonConvert.DeserializeObject<Models.Productos>(JsonConvert.SerializeObject(Productos)));
            }
            else if (Productos.Cantidad == 0)
            {
                // Entries are matched by Id; if none matches, the cart is left unchanged.
                var prod = UserDataGlobal.ProductosCarrito.Where(p => p.Id == Productos.Id).FirstOrDefault();
                if (prod != null)
                    UserDataGlobal.ProductosCarrito.Remove(prod);
            }
            else
            {
                var prod = UserDataGlobal.ProductosCarrito.Where(p => p.Id == Productos.Id).FirstOrDefault();
                prod.Cantidad = Productos.Cantidad;
            }

            // The full list is re-serialized on every submit, replacing the previously stored
            // string.
            Xamarin.Forms.Application.Current.Properties["DataCarrito"] = Newtonsoft.Json.JsonConvert.SerializeObject(UserDataGlobal.ProductosCarrito);

            try
            {
                // If saving throws, the exception is swallowed and PopModalAsync is skipped, so
                // the page stays open.
                await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                await Navigation.PopModalAsync();
            }
            catch (Exception)
            {
            }

        }

        private void OnClickAdd(object sender, EventArgs args)
        {
            Productos.Cantidad += 1;
            // The label is set by hand, not through the binding.
            TxtNum.Text = Productos.Cantidad.ToString();
        }

        private void OnClickLess(object sender, EventArgs args)
        {
            // The quantity stops at zero, and zero makes the request button remove the item from
            // the cart.
            if (Productos.Cantidad > 0)
            {
                Productos.Cantidad -= 1;
                TxtNum.Text = Productos.Cantidad.ToString();
            }
        }
    }
}
