using System.Diagnostics;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Phone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenneLin.Tests
{
    /// <summary>
    /// Each test drives a new FenneLin.App through the phone stand-in, with a fresh properties file,
    /// against the catalog stand-in that the app reaches through the http_proxy and https_proxy settings.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        static readonly int Port = FreePort();
        /// <summary>
        /// One store file for the whole test run, so users and orders posted in one test are still
        /// there in later tests and across StopCatalog and StartCatalog.
        /// </summary>
        static readonly string StorePath = Path.Combine(Path.GetTempPath(), "catalog-store-" + Guid.NewGuid() + ".json");
        static readonly StringBuilder CatalogLog = new StringBuilder();
        static Process catalog;

        protected readonly string PropertiesPath = Path.Combine(Path.GetTempPath(), "properties-" + Guid.NewGuid() + ".json");
        protected readonly StringWriter PhoneOutput = new StringWriter();
        protected string Screen;
        Handset handset;

        static AppTest()
        {
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Port);
            Environment.SetEnvironmentVariable("https_proxy", "http://127.0.0.1:" + Port);
            AppDomain.CurrentDomain.ProcessExit += (s, e) => catalog?.Kill();
        }

        protected AppTest()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Console.SetOut(PhoneOutput);
            StartCatalog();
        }

        public void Dispose()
        {
            handset?.Dispose();
            File.Delete(PropertiesPath);
        }

        protected static string CatalogOutput
        {
            get { lock (CatalogLog) return CatalogLog.ToString(); }
        }

        protected static void StartCatalog()
        {
            if (catalog != null)
                return;
            // The --Port and --StorePath arguments become the Port and StorePath configuration
            // values that the catalog reads. CatalogApi.dll is found relative to the working
            // directory.
            catalog = Process.Start(new ProcessStartInfo("dotnet", $"CatalogApi.dll --Port {Port} --StorePath {StorePath}")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true,
            });
            // Output events arrive on another thread, so both this handler and CatalogOutput lock
            // the builder; the null Data sent at end of stream adds an empty line.
            catalog.OutputDataReceived += (s, e) => { lock (CatalogLog) CatalogLog.AppendLine(e.Data); };
            catalog.BeginOutputReadLine();
            // Polls every 100 ms for up to 30 s. A connection succeeds only once the catalog has
            // opened its proxy listener, which it does after its web host has started.
            for (var clock = Stopwatch.StartNew(); clock.Elapsed < TimeSpan.FromSeconds(30); Thread.Sleep(100))
            {
                try
                {
                    using var probe = new TcpClient("127.0.0.1", Port);
                    return;
                }
                catch (SocketException)
                {
                }
            }
            throw new TimeoutException("the catalog stand-in did not start");
        }

        protected static void StopCatalog()
        {
            // Waiting for exit frees the port before a later StartCatalog. Clearing the field lets
            // StartCatalog run again.
            catalog.Kill();
            catalog.WaitForExit();
            catalog = null;
        }

        /// <summary>Runs the steps while the catalog cannot write its store, so that it answers every post with 500.</summary>
        protected static void WhileTheCatalogCannotSave(Action steps)
        {
            // A directory at the store's path makes the catalog's File.WriteAllText throw, so its
            // post handlers fail. The running catalog still holds its users in memory, and a post
            // that fails has already added its user or order, so the next successful save writes
            // them back.
            File.Delete(StorePath);
            Directory.CreateDirectory(StorePath);
            try
            {
                steps();
            }
            finally
            {
                Directory.Delete(StorePath);
            }
        }

        static int FreePort()
        {
            var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>A new start of the app, as after the phone was switched off and on.</summary>
        protected string Start()
        {
            // The properties file is kept, so the new App reads what the old one stored, as after
            // a restart.
            handset?.Dispose();
            handset = new Handset(PropertiesPath);
            return Screen = handset.Start();
        }

        protected string Do(params string[] lines)
        {
            // A line that nothing answers does not throw; its message becomes the screen.
            foreach (var line in lines)
                Screen = handset.Do(line);
            return Screen;
        }

        /// <summary>Signs up through Registro and dismisses the price notice; answers the stored user.</summary>
        protected Models.Usuario SignUp()
        {
            Start();
            // 'Yes' and 'Entendido' answer alerts by button text; Handset also accepts '1' or '2'
            // as the button's place.
            Do("type EdTxtNombre Ana Perez", "type EdTxtEmail ana.perez@mail.com", "type EdTxtCelular 3001234567",
                "type EdTxtCedula 1020304050", "toggle SwchTAC", "tap Iniciar", "Yes", "Entendido");
            return StoredUser;
        }

        /// <summary>Starts with a user known to the API and the given cart already stored.</summary>
        protected void StartWithCart(params (long Id, string nombre, int Cantidad)[] cart)
        {
            // The user is sent with Id 0, so the catalog gives it the highest stored id plus one.
            var user = Api<Models.Usuario>("Cyvatix/RegisterOrCreateuser", new Models.Usuario { Nombres = "Ana Perez", Email = "ana@mail.com" });
            // Every property is a string; the user and the cart are JSON text inside those
            // strings, each cart line with Precio 1.
            Store(("DataUser", JsonConvert.SerializeObject(user)), ("PreciosReferencia", "true"),
                ("DataCarrito", JsonConvert.SerializeObject(cart.Select(c => new Models.Productos { Id = c.Id, nombre = c.nombre, Cantidad = c.Cantidad, Precio = 1 }))));
            Start();
        }

        /// <summary>
        /// This replaces the whole properties file, dropping any key not given here.
        /// </summary>
        protected void Store(params (string Key, string Value)[] properties)
            => File.WriteAllText(PropertiesPath, JsonConvert.SerializeObject(properties.ToDictionary(p => p.Key, p => p.Value)));

        protected Dictionary<string, string> Stored
            => JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(PropertiesPath));

        /// <summary>
        /// A missing DataUser key throws. A stored JSON null reads as a null string, which the ??
        /// turns into the text "null", so the result is a null user.
        /// </summary>
        protected Models.Usuario StoredUser => JsonConvert.DeserializeObject<Models.Usuario>(Stored["DataUser"] ?? "null");

        protected List<Models.Productos> StoredCart => JsonConvert.DeserializeObject<List<Models.Productos>>(Stored["DataCarrito"]);

        /// <summary>Calls the shop's API as the app does, through the proxy setting.</summary>
        protected static T Api<T>(string path, object body = null)
        {
            using var client = new HttpClient();
            // The app's own URI pattern, with path placed in its {0} placeholder, for example
            // Cyvatix/Categorias.
            var uri = string.Format(DataAccess.DataAccess.ApiUriObtetoProductos, path);
            var response = body == null
                ? client.GetAsync(uri).Result
                : client.PostAsync(uri, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")).Result;
            // The status is not checked: an error body is deserialized as it is, and the empty
            // body of a NotFound gives the default of T.
            return JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().Result);
        }
    }
}
