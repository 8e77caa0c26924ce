/*
 * Lists the products handed in by the caller, opens a modal detail page for the tapped product,
 * and pushes a search page from the search handler.
 */
using FenneLin.Activities;
using FenneLin.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace FenneLin.Activities
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Productos : ContentPage
    {
        public List<FenneLin.Models.Productos> Produc { get; set; }
        public Productos(List<FenneLin.Models.Productos> prod, string Name)
        {
            InitializeComponent();
            Produc = prod;
            // The binding context is the name string, not the product list.
            this.BindingContext = Name;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            LvItems.ItemsSource = Produc;
            // Attaching here and detaching in OnDisappearing keeps the handler subscribed only
            // while the page is visible.
            LvItems.ItemSelected += LvItems_ItemSelected;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            LvItems.ItemSelected -= LvItems_ItemSelected;
        }

        async void LvItems_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below raises this event again with null, which this check
            // skips.
            if (e.SelectedItem == null)
                return;
            await Navigation.PushModalAsync(new DetalleProducto((Models.Productos)e.SelectedItem));
            ((ListView)sender).SelectedItem = null;
        }

        async void SearchClick(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Buscador());
        }



    }
}
