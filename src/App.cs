using Xamarin.Forms;

namespace FenneLin
{
    /// <summary>
    /// The application that a phone's platform code loads; Home is shown inside a NavigationPage
    /// so its toolbar item shows and pages can push and pop.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            MainPage = new NavigationPage(new Activities.Home());
        }
    }
}
