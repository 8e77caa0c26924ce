/*
 * Shows a list of categories and, when one is selected, loads that category's products and opens a
 * products page. OnAppearing, guarded by a flag that OnDisappearing resets, swaps the page content
 * for a looping loader animation, fetches the categories and then puts the list back. Selecting a
 * row shows the loader while the products are fetched, restores the list and navigates. Without a
 * connection, both loads show an alert and try again.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using FenneLin.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Lottie.Forms;
using FenneLin.Models;

namespace FenneLin.Activities
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Categorias : ContentPage
    {
		List<Models.Categorias> AllCat;
		/// <summary>
		/// Set on the first appearance so the load and the event subscription happen once per
		/// visible period. OnDisappearing clears it, so each return to the page reloads the
		/// categories.
		/// </summary>
		bool HasOnAppearing = false;

		public Categorias()
        {
            InitializeComponent();
        }

		protected async override void OnAppearing()
		{
			base.OnAppearing();

            if (!HasOnAppearing)
            {
                HasOnAppearing = true;

                // Subscribed here and removed in OnDisappearing, which keeps exactly one handler
                // attached across repeated appearances.
                LvItems.ItemSelected += LvItems_ItemSelected;

                Device.BeginInvokeOnMainThread(() =>
                {
                    this.Content = new AnimationView() { Animation = "simple_loader.json", VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, AutoPlay=true, Loop=true, BackgroundColor=Color.White };
                });

                await GetCategorias();

                Device.BeginInvokeOnMainThread(() =>
                {
                    // LvItems stays alive while the loader is shown, so putting it back restores
                    // the list.
                    this.Content = LvItems;
                });
            }
        }

        async Task GetCategorias()
        {
            if (await DataAccess.DataAccess.CheckForInternetConnection())
            {
                List<Models.Categorias> AllCat = await DataAccess.DataAccess.GetCategorias();
                LvItems.ItemsSource = AllCat;
            }
            else
            {
                await DisplayAlert("Atención", "Sin Conexión a internet", "Reintentar");
                // Runs again after the user dismisses the alert, repeating until a connection
                // check succeeds.
                GetCategorias();
            }
        }

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			HasOnAppearing = false;

			// Pairs with the subscription in OnAppearing.
			LvItems.ItemSelected -= LvItems_ItemSelected;
		}

		//  CATEGORIA SELECTED
		async void LvItems_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// Resetting the list below clears the selection, which raises this event with no item.
			if (e.SelectedItem == null)
				return;
			await GetProductos(e);
		}

		async Task GetProductos(SelectedItemChangedEventArgs e)
		{
            if (await DataAccess.DataAccess.CheckForInternetConnection())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.Content = new AnimationView() { Animation = "simple_loader.json", VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, AutoPlay=true, Loop=true, BackgroundColor=Color.White };
                });

                //  marka selecionada          
                Models.Categorias CategoriaSelec = (Models.Categorias)e.SelectedItem;

                //  extraer la marka de la categorias
                List<Models.Productos> AllProdutos = await DataAccess.DataAccess.GetProductsForCatNew(CategoriaSelec.Id);


                //  vacia la lista para mejora de memoria
                LvItems.ItemsSource = AllCat;

                Device.BeginInvokeOnMainThread(() =>
                {
                    this.Content = LvItems;
                });

                // The fetched products and the category name are passed to the products page.
                await Navigation.PushAsync(new Productos(AllProdutos, CategoriaSelec.Nombre));
            }
            else
            {
                await DisplayAlert("Atención", "Sin Conexión a internet", "Reintentar");
                // Tries again with the same selection after the alert is dismissed.
                GetProductos(e);
            }
        }
    }
}
