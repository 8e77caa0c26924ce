/*
 * End-to-end scenarios drive the app through the AppTest helpers. Do sends text steps such as
 * "tap", "type", "row" or a dialog answer, and returns the screen that results. Each scenario then
 * checks the rendered Screen, the locally stored user and cart, and the catalog API, which the
 * tests read through Api, stop and restart, or make refuse saves. Together the scenarios cover
 * sign-up, catalog browsing, search, the cart, sending orders, contact links, profile editing,
 * logout and offline retry.
 */
using Xunit;

namespace FenneLin.Tests
{
    public class JobTests : AppTest
    {
        [Fact]
        public void SignUpAsksForEveryMissingFieldThenCreatesTheUserAndShowsThePriceNoticeOnce()
        {
            Assert.Contains("== Registro ==", Start());
            // Going back from the registration screen leaves the user on registration.
            Assert.Contains("== Registro ==", Do("back"));
            Do("tap Iniciar");
            // Tapping Iniciar with every field empty lists all five missing items in form order.
            Assert.Contains("- Nombres\n- Email\n- Celular\n- Numero de cedula o documento\n- Acepte los terminos y condiciones", Screen);
            Do("Entendido");
            Do("type EdTxtNombre Ana Perez", "type EdTxtEmail ana.perez@mail.com", "type EdTxtCelular 3001234567",
                "type EdTxtCedula 1020304050", "toggle SwchTAC");
            // The first submit is confirmed with "Yes" while saving is refused, so the failure
            // message must appear and the form must remain.
            WhileTheCatalogCannotSave(() => Assert.Contains("No fue posible completar el registro", Do("tap Iniciar", "Yes")));
            Assert.Contains("== Registro ==", Do("Entendido"));
            Do("tap Iniciar");
            // Once saving works again, the confirmation dialog repeats the entered document number
            // before the user answers.
            Assert.Contains("Cedula :1020304050", Screen);
            Assert.Contains("Los precios de nuestros productos son de referencia", Do("Yes"));
            Assert.Contains("row 1: Granos", Do("Entendido"));

            var user = StoredUser;
            Assert.NotEqual(0, user.Id);
            Assert.Equal("ana.perez@mail.com", Api<Models.Usuario>("Cyvatix/GetProfile?IdUser=" + user.Id).Email);
            // A restart after sign-up goes straight to the categories, because the price notice
            // was already acknowledged.
            Assert.Contains("row 1: Granos", Start());
        }

        [Fact]
        public void AStartWithAStoredUserRefreshesTheProfileFromTheApiWithTheDeviceLines()
        {
            var user = SignUp();
            user.Email = "nueva@mail.com";
            // Clearing CyvatixData on the server means only the refresh done at start can fill it
            // back in.
            user.CyvatixData = null;
            Api<Models.Usuario>("Cyvatix/RegisterOrCreateuser", user);

            Start();

            // The device lines are built from the test machine's name and OS, followed by the
            // fixed app version.
            var expected = "Modelo: " + Environment.MachineName + " <br>Platforma: " + Environment.OSVersion.Platform
                + " <br>Version: " + Environment.OSVersion.Version + " <br>App Version:1.0.0.0";
            Assert.Equal("nueva@mail.com", StoredUser.Email);
            Assert.Equal(expected, StoredUser.CyvatixData);
            Assert.Equal(expected, Api<Models.Usuario>("Cyvatix/GetProfile?IdUser=" + user.Id).CyvatixData);
        }

        [Fact]
        public void ACategoryOpensItsProductsWithTheirPrices()
        {
            SignUp();
            Assert.Contains("row 1: Granos\nrow 2: Bebidas\nrow 3: Aseo", Screen);
            Do("row 2");
            // Prices are formatted with a dollar sign and a comma for thousands, for example 12500
            // renders as $12,500.
            Assert.Contains("== Bebidas ==\nrow 1: Cafe molido $12,500\nrow 2: Jugo de naranja $5,200", Screen);
        }

        [Fact]
        public void ProductDetailCountsTheQuantityAndAddsOrUpdatesTheCartLine()
        {
            SignUp();
            Do("row 1", "row 1");
            Assert.Contains("Cantidad : 1", Screen);
            Assert.Contains("Cantidad : 3", Do("tap ImgAdd", "tap ImgAdd"));
            // Four decrements from 3 stop at 0, so the counter never goes negative.
            Assert.Contains("Cantidad : 0", Do("tap ImgLess", "tap ImgLess", "tap ImgLess", "tap ImgLess"));
            // From 0, two increments give 2, and adding stores a single cart line with that
            // quantity.
            Do("tap ImgAdd", "tap ImgAdd", "tap Agregar al carrito");
            Assert.Equal(2, Assert.Single(StoredCart).Cantidad);

            // Reopening a product that is already in the cart starts the counter at the stored
            // quantity, not at 1.
            Assert.Contains("Cantidad : 2", Do("row 1"));
            Do("tap ImgAdd", "tap Agregar al carrito");
            Assert.Equal(3, Assert.Single(StoredCart).Cantidad);

            // Storing the cart as "null" and the notice flag as "true" empties the cart and skips
            // the notice, so the counter starts back at 1.
            Store(("DataUser", Stored["DataUser"]), ("PreciosReferencia", "true"), ("DataCarrito", "null"));
            Start();
            Assert.Contains("Cantidad : 1", Do("row 1", "row 1"));
            Do("tap Agregar al carrito");
            Assert.Equal(1, Assert.Single(StoredCart).Cantidad);
        }

        [Fact]
        public void SearchSuggestsNamesAndOpensTheirProducts()
        {
            SignUp();
            Do("toolbar", "type BuscadorItm JA");
            // The search ignores case and matches "JA" anywhere in a name, which is why "Lenteja"
            // and "naranja" appear.
            Assert.Contains("row 1: Lenteja\nrow 2: Jugo de naranja\nrow 3: Jabon de barra\n", Screen);
            Do("row 2");
            Assert.Contains("== Jugo de naranja ==\nrow 1: Jugo de naranja $5,200\n", Screen);
            Do("back", "search");
            // Searching from the toolbar with no suggestion chosen lists every match under the
            // typed text.
            Assert.Contains("== JA ==\nrow 1: Lenteja $2,800\nrow 2: Jugo de naranja $5,200\nrow 3: Jabon de barra $1,500\n", Screen);
            Do("back", "type BuscadorItm zzz", "search");
            Assert.Contains("No hay productos con el nombre 'zzz'", Screen);
        }

        [Fact]
        public void TheCartShowsFreshPricesTotalsAndUnitCounts()
        {
            StartWithCart((1, "Arroz", 2), (6, "Jabon de barra", 3));
            Do("tab Carro");
            // The totals are 2×3000=6000 and 3×1500=4500, which gives $10,500. Both buttons show
            // the unit count 2+3=5.
            Assert.Contains("Total Pedido: $10,500\nrow 1: (2) Arroz $6,000\nrow 2: (3) Jabon de barra $4,500\n[Hacer pedido (5)]\n[Borrar pedido (5)]", Screen);

            StartWithCart();
            Do("tab Carro");
            Assert.Contains("Total Pedido: $0", Screen);
            // An empty cart shows a zero total and no buttons after it.
            Assert.DoesNotContain("[", Screen.Substring(Screen.IndexOf("Total")));
        }

        [Fact]
        public void EditingACartLineChangesItsQuantityAndZeroRemovesIt()
        {
            StartWithCart((1, "Arroz", 2), (6, "Jabon de barra", 3));
            Do("tab Carro", "row 1", "tap ImgAdd", "tap Agregar al carrito");
            // Adding one to Arroz gives 3×3000, shown as $9,000.
            Assert.Contains("row 1: (3) Arroz $9,000", Screen);
            // Taking Jabon from 3 down to 0 and saving removes the line, leaving only product 1.
            Do("row 2", "tap ImgLess", "tap ImgLess", "tap ImgLess", "tap Agregar al carrito");
            Assert.DoesNotContain("Jabon", Screen);
            Assert.Equal(1, Assert.Single(StoredCart).Id);
        }

        [Fact]
        public void ClearingTheOrderEmptiesTheCartAndItsStoredCopy()
        {
            StartWithCart((1, "Arroz", 2));
            Do("tab Carro", "tap Borrar pedido (2)");
            Assert.Contains("Total Pedido: $0", Screen);
            Assert.Empty(StoredCart);
        }

        [Fact]
        public void SendingTheOrderReachesTheApiAndEmptiesTheCart()
        {
            StartWithCart((1, "Arroz", 2), (6, "Jabon de barra", 3));
            // The failed send must leave both cart lines in place.
            WhileTheCatalogCannotSave(() => Assert.Contains("No fue posible enviar el pedido", Do("tab Carro", "tap Hacer pedido (5)")));
            Assert.Equal(2, StoredCart.Count);
            Do("Entendido", "tap Hacer pedido (5)");
            // The order number is read from the text that follows "el #  ", which is six
            // characters long.
            var number = Screen.Substring(Screen.IndexOf("el #  ") + 6).Split('\n')[0];
            // The catalog records each line's unit price and subtotal together with the order.
            Assert.Contains($"order #{number} from user {StoredUser.Id} Ana Perez: product 1 x2 at 3000 = 6000; product 6 x3 at 1500 = 4500", CatalogOutput);
            Do("Entendido", "tab Carro");
            Assert.Contains("Total Pedido: $0", Screen);
            Assert.Empty(StoredCart);
        }

        [Fact]
        public void ContactLinksReachTheMailTheDialerAndTheBrowser()
        {
            StartWithCart();
            Do("tab Contacto", "tap SendMail", "tap TxtCallCity", "tap TxtCall", "tap Términos y Condiciones");
            Assert.Equal("mail: to Servicioalcliente@company.example, subject Pide tu cyvatix\ndial: 0315550100\ndial: 018000555010\n"
                + "open: http://company.example/politica.html\n", PhoneOutput.ToString());
        }

        [Fact]
        public void TheProfileShowsTheUserAndAnEditReachesTheApi()
        {
            var user = SignUp();
            Do("tab Perfil");
            Assert.Contains("Nombre\nAna Perez\nNúmero de Cédula\n1020304050\nEmail\nana.perez@mail.com\nCelular\n3001234567", Screen);
            Do("tap Editar perfil");
            Assert.Contains("EdTxtNombre: [Ana Perez]\nEmail\nEdTxtEmail: [ana.perez@mail.com]\nCelular\nEdTxtCelular: [3001234567]", Screen);
            Do("type EdTxtEmail ana.nueva@mail.com");
            WhileTheCatalogCannotSave(() => Assert.Contains("No fue posible guardar los cambios", Do("tap Guardar")));
            Do("Entendido", "tap Guardar");
            Assert.Equal("ana.nueva@mail.com", Api<Models.Usuario>("Cyvatix/GetProfile?IdUser=" + user.Id).Email);
            Assert.Equal("ana.nueva@mail.com", StoredUser.Email);
            Assert.Equal("Ana Perez", StoredUser.Nombres);
        }

        [Fact]
        public void LoggingOutClearsTheUserAndTheCartAndShowsSignUp()
        {
            StartWithCart((1, "Arroz", 2));
            Do("tab Perfil", "tap Cerrar sesión");
            Assert.Contains("== Registro ==", Screen);
            Assert.Null(StoredUser);
            Assert.Empty(StoredCart);
        }

        [Fact]
        public void OfflineAScreenAsksToRetryAndCarriesOnOnceTheApiIsUp()
        {
            StartWithCart();
            StopCatalog();
            try
            {
                Start();
                Assert.Contains("Sin Conexión a internet", Screen);
            }
            finally
            {
                StartCatalog();
            }
            // Up to four retries are allowed, and the loop stops as soon as the offline screen
            // goes away.
            for (int i = 0; i < 4 && Screen.Contains("Sin Conexión a internet"); i++)
                Do("Reintentar");
            Assert.Contains("row 1: Granos", Screen);
        }
    }
}
