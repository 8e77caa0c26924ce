/*
 * A product search page: each text change fetches matching product names into a suggestion list,
 * and pressing search or tapping a suggestion runs a full product search. During a full search,
 * the page content is swapped for a looping loader animation, then set back to contenedorprincipal
 * once results arrive. The page then either alerts that nothing matched or pushes a Productos
 * page. Both lookups first check for an internet connection; when there is none, they show an
 * alert and rerun with the same text.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FenneLin.DataAccess;
using FenneLin.Models;
using Plugin.DeviceInfo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Lottie.Forms;

namespace FenneLin.Activities {
  
  
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class Buscador : ContentPage {
    
    /// <summary>
    /// Handlers are attached after InitializeComponent because the named controls only exist once
    /// it has run.
    /// </summary>
    public Buscador() {
      this.InitializeComponent();
      this.BuscadorItm.TextChanged += this.Buscador_TextChanged;
      this.BuscadorItm.SearchButtonPressed += this.BuscadorItm_SearchButtonPressed;
      this.LvItems.ItemSelected += this.LvItems_ItemSelected;
    }
      private async void BuscadorItm_SearchButtonPressed(
              object sender, EventArgs e)
      {
          Device.BeginInvokeOnMainThread(() =>
          {
              // This replaces the whole page with the loader; GetProductos puts
              // contenedorprincipal back.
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
          await GetProductos(BuscadorItm.Text);
      }
      private async void LvItems_ItemSelected(object sender, SelectedItemChangedEventArgs e)
      {
          Device.BeginInvokeOnMainThread(() =>
          {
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
          // SelectedItem is cast to string because FindProduct fills ItemsSource with a list of
          // product names.
          await GetProductos((string)e.SelectedItem);
      }
      private async Task GetProductos(string Find)
      {
          if (await DataAccess.DataAccess.CheckForInternetConnection())
          {
              List<Models.Productos> Productos = await DataAccess.DataAccess.GetProductsForNameNew(Find);
              Device.BeginInvokeOnMainThread(() =>
              {
                 
                  // The main layout is restored before any alert or navigation, so coming back
                  // from the results page shows the search controls and not the loader.
                  Content = contenedorprincipal;
                  
              });
              // A null list and an empty list both end in the same alert.
              if (Productos == null)
              {
                  await DisplayAlert("Atención", "No hay productos con el nombre '" + Find + "'", "Entendido");
              }
              else if (Productos.Count == 0)
              {
                  await DisplayAlert("Atención", "No hay productos con el nombre '" + Find + "'", "Entendido");
              }
              else
              {
                  // Titles the results with the text searched: the typed text or the tapped suggestion.
                  await Navigation.PushAsync(new Productos(Productos, Find));
              }
          }
          else
          {
              await DisplayAlert("Atención", "Sin Conexión a internet", "Reintentar");
              // After the alert is dismissed, the same search runs again; this call is not
              // awaited, so the current call returns without waiting for it.
              GetProductos(Find);
          }

      }
    private async void Buscador_TextChanged(object sender, TextChangedEventArgs e) {
      // Every text change, including clearing the box, starts a suggestion lookup.
      await this.FindProduct(e.NewTextValue);
    }
    private async Task FindProduct(string Buscar) {
      if (await DataAccess.DataAccess.CheckForInternetConnection())
      {
          List<string> Productos = await DataAccess.DataAccess.GetNameProducts(Buscar);
          // A lookup that ends after a later one leaves the later text's suggestions in place.
          if (Buscar == BuscadorItm.Text)
              LvItems.ItemsSource = Productos;
      }
      else 
      {
          await DisplayAlert("Atención", "Sin Conexión a internet", "Reintentar");
          // Retries the suggestion lookup for the same text after the alert closes, without
          // awaiting it.
          FindProduct(Buscar);
      }
    }
    
  }
}
