// Stands in for the phone's platform services: what Xamarin.Forms' Android back end gives the
// shared code (main-thread dispatch, timers, named sizes, opening links, the stored properties and
// the app's package name).
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using FenneLin.Helpers;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public class PhonePlatform : IPlatformServices, ISystemResourcesProvider, IDeserializer, IPackageName
    {
        readonly MainThread mainThread;
        readonly string propertiesPath;

        public PhonePlatform(MainThread mainThread, string propertiesPath)
        {
            this.mainThread = mainThread;
            this.propertiesPath = propertiesPath;
        }

        public bool IsInvokeRequired => !mainThread.IsCurrent;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public string PackageName => typeof(FenneLin.App).Assembly.GetName().Version.ToString();

        public void BeginInvokeOnMainThread(Action action) => mainThread.Post(_ => action(), null);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        /// <summary>
        /// The link is only written to standard output; Android opens it in another app.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("open: " + uri);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        public string GetMD5Hash(string input) => GetHash(input);

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            _ => 14,
        };

        public Color GetNamedColor(string name) => Color.Default;

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

        /// <summary>
        /// Throws, so an animation that needs a ticker fails here, while Android supplies a ticker
        /// that drives animations frame by frame.
        /// </summary>
        public Ticker CreateTicker() => throw new NotSupportedException("no animations on this phone");

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void QuitApplication() => Environment.Exit(0);

        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        // Application.Properties are kept in a JSON file, as a phone keeps them between starts.
        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = File.Exists(propertiesPath)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(propertiesPath))
                : new Dictionary<string, object>();
            return Task.FromResult(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(propertiesPath)));
            File.WriteAllText(propertiesPath, JsonConvert.SerializeObject(properties));
            return Task.CompletedTask;
        }
    }
}
