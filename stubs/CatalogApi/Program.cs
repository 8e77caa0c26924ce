// Stands in for the shop's web API (https://catalog-api.example/api/Cyvatix/...) that the app calls.
// The catalog is read from catalog.json at start; the users and orders it receives are kept in a
// JSON file (setting StorePath), so they outlive a restart. It answers as a proxy on 127.0.0.1:Port
// (setting Port, 5080 unless set): point the app at it with http_proxy and https_proxy. A CONNECT
// request opens a tunnel to its HTTPS endpoint, which shows a certificate for catalog-api.example;
// that certificate is made at the first start, kept in ~/.config/FenneLin/catalog-api.pfx and added
// to this user's trusted roots. Any other request is answered over plain HTTP.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using FenneLin.Models;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var certificate = Certificate(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FenneLin", "catalog-api.pfx"));
builder.WebHost.ConfigureKestrel(kestrel =>
{
    kestrel.Listen(IPAddress.Loopback, 0);
    kestrel.Listen(IPAddress.Loopback, 0, listen => listen.UseHttps(certificate));
});
var app = builder.Build();

var catalog = JsonSerializer.Deserialize<Catalog>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "catalog.json")));
var storePath = app.Configuration["StorePath"]
    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FenneLin", "catalog-store.json");
var store = File.Exists(storePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(storePath)) : new Store();

void Save()
{
    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(storePath)));
    File.WriteAllText(storePath, JsonSerializer.Serialize(store));
}

IEnumerable<Productos> Matching(string find) => string.IsNullOrEmpty(find)
    ? Enumerable.Empty<Productos>()
    : catalog.Productos.Where(p => p.nombre.Contains(find, StringComparison.OrdinalIgnoreCase));

var api = app.MapGroup("/api/Cyvatix");
api.MapGet("/Categorias", () => catalog.Categorias);
api.MapGet("/ProductosCategoriaNew", (long Id) => catalog.Productos.Where(p => p.IdCategoria == Id));
api.MapGet("/NombresProducto", (string Find) => Matching(Find).Select(p => p.nombre));
api.MapGet("/ProductoPorNombreNew", (string Find) => Matching(Find));
api.MapGet("/GetPriceProductId", (double IdProduct) =>
    catalog.Productos.FirstOrDefault(p => p.Id == IdProduct) is { } producto ? Results.Ok(producto.Precio) : Results.NotFound());
api.MapGet("/GetProfile", (long IdUser) =>
{
    lock (store)
        return store.Usuarios.FirstOrDefault(u => u.Id == IdUser) is { } usuario ? Results.Ok(usuario) : Results.NotFound();
});
api.MapPost("/RegisterOrCreateuser", (Usuario usuario) =>
{
    lock (store)
    {
        if (usuario.Id == 0)
            usuario.Id = store.Usuarios.Select(u => u.Id).DefaultIfEmpty().Max() + 1;
        store.Usuarios.RemoveAll(u => u.Id == usuario.Id);
        store.Usuarios.Add(usuario);
        Save();
        return usuario;
    }
});
api.MapPost("/Pedido", (AllPedido pedido) =>
{
    lock (store)
    {
        var orden = new Orden(store.Pedidos.Count + 1, pedido);
        store.Pedidos.Add(orden);
        Save();
        var usuario = pedido.Usuario ?? new Usuario();
        Console.WriteLine($"order #{orden.Id} from user {usuario.Id} {usuario.Nombres}: " + string.Join("; ",
            pedido.Carro.Select(l => $"product {l.IdProducto} x{l.Cantidad} at {l.PrecioIndividual} = {l.PrecioTotal}")));
        return new Pedido { Id = orden.Id, nombreUsuario = usuario.Nombres, Email = usuario.Email, Cedula = usuario.Cedula, Celular = usuario.Celular };
    }
});

await app.StartAsync();
var ports = app.Urls.ToDictionary(url => new Uri(url).Scheme, url => new Uri(url).Port);
var proxy = new TcpListener(IPAddress.Loopback, int.Parse(app.Configuration["Port"] ?? "5080"));
proxy.Start();
_ = Accept();
await app.WaitForShutdownAsync();

async Task Accept()
{
    while (true)
        _ = Relay(await proxy.AcceptTcpClientAsync(), ports);
}

static async Task Relay(TcpClient client, Dictionary<string, int> ports)
{
    using (client)
    using (var upstream = new TcpClient())
    {
        var stream = client.GetStream();
        var head = new List<byte>();
        var one = new byte[1];
        while (!Encoding.ASCII.GetString(head.ToArray()).EndsWith("\r\n\r\n"))
        {
            if (await stream.ReadAsync(one) == 0)
                return;
            head.Add(one[0]);
        }
        var connect = Encoding.ASCII.GetString(head.ToArray()).StartsWith("CONNECT ");
        // Every request goes to this process's own endpoints, whatever host it names (CONNECT to
        // the HTTPS listener, anything else to the HTTP one), where a real proxy would reach the
        // named host.
        await upstream.ConnectAsync(IPAddress.Loopback, ports[connect ? "https" : "http"]);
        var server = upstream.GetStream();
        if (connect)
            await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
        else
            await server.WriteAsync(head.ToArray());
        await Task.WhenAny(stream.CopyToAsync(server), server.CopyToAsync(stream));
    }
}

static X509Certificate2 Certificate(string path)
{
    if (!File.Exists(path))
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=catalog-api.example", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("catalog-api.example");
        request.CertificateExtensions.Add(names.Build());
        using var made = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(10));
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, made.Export(X509ContentType.Pfx));
    }
    var certificate = X509CertificateLoader.LoadPkcs12FromFile(path, null);
    using var roots = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
    roots.Open(OpenFlags.ReadWrite);
    roots.Add(X509CertificateLoader.LoadCertificate(certificate.RawData));
    return certificate;
}

record Catalog(List<Categorias> Categorias, List<Productos> Productos);

record Orden(long Id, AllPedido Pedido);

class Store
{
    public List<Usuario> Usuarios { get; set; } = new();
    public List<Orden> Pedidos { get; set; } = new();
}
