/*
 * Shows a modal detail page where the user picks a quantity for one product and stores it in the
 * shared cart list. The cart is then saved as JSON in the application properties before the page
 * closes. The constructor starts the quantity from a cart entry with the same Id, or from 1. The
 * add and subtract handlers change that quantity, and the request handler merges it into the cart.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FenneLin.Models;
using FenneLin.DataGlobal;
using Newtonsoft.Json;

namespace FenneLin.Activities
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DetalleProducto : ContentPage
	{
		Models.Productos Productos;
		public DetalleProducto (Models.Productos Prod)
		{
			InitializeComponent ();
			Productos = Prod;
			if (UserDataGlobal.ProductosCarrito != null)
			{
				// Looking the product up by Id means reopening its page shows the quantity already
				// saved.
				var buscarProducto= UserDataGlobal.ProductosCarrito.Where(P => P.Id == Productos.Id).FirstOrDefault();
				if (buscarProducto!=null)
				{
					Productos.Cantidad = buscarProducto.Cantidad;
					BtnSolicitar.TextColor = Color.White;
				}
				else
				{
					Productos.Cantidad = 1;
					BtnSolicitar.TextColor = Color.White;
				}
			}
			else
			{
				Productos.Cantidad = 1;
				BtnSolicitar.TextColor = Color.White;
			}
			
			BindingContext = Productos;


			BtnSolicitar.Clicked += BtnSolicitar_Clicked;

			var closeTap = new TapGestureRecognizer();
			TxtCerrar.GestureRecognizers.Add(closeTap);
			closeTap.Tapped += async (s, e) =>
			{
				try {
					await Navigation.PopModalAsync();
				} catch (Exception) {
				}
			};
		}

		async void BtnSolicitar_Clicked(object sender, EventArgs e)
		{
			if (UserDataGlobal.ProductosCarrito==null)
			{
				UserDataGlobal.ProductosCarrito = new System.Collections.Generic.List<Models.Productos>();
				UserDataGlobal.ProductosCarrito.Add(Productos);
			}
			else
			{
				// When the quantity is 0, the cart is left as it is: an existing entry keeps its
				// old quantity and nothing is added.
				if(Productos.Cantidad>0)
				{
					var busqueda = UserDataGlobal.ProductosCarrito.Where(p => p.Id == Productos.Id).FirstOrDefault();
					if (busqueda!=null)
					{
						busqueda.Cantidad=Productos.Cantidad;
					}
					else
					{
						UserDataGlobal.ProductosCarrito.Add(Productos);
					}

				}
			}
			// The whole cart list is serialized under one key.
			Application.Current.Properties["DataCarrito"] = JsonConvert.SerializeObject(UserDataGlobal.ProductosCarrito);

			try {
				await Application.Current.SavePropertiesAsync();
				await Navigation.PopModalAsync();
			} catch (Exception) {
			}
		}

		void OnClickAdd( object sender,EventArgs args)
		{
			Productos.Cantidad = Productos.Cantidad+ 1;
			// The label is set directly as well as changing the bound property.
			TxtNum.Text = Productos.Cantidad.ToString();
			BtnSolicitar.TextColor = Color.White;
		}

		void OnClickLess(object sender, EventArgs args)
		{
			// Keeps the quantity from going below zero, and greys the button once it reaches zero.
			if (Productos.Cantidad > 0)
			{
				Productos.Cantidad = Productos.Cantidad - 1;
				TxtNum.Text = Productos.Cantidad.ToString();
				if (Productos.Cantidad == 0)
				{
					BtnSolicitar.TextColor = Color.FromHex("#b3b3b3");
				}
			}
		}
	}
}
