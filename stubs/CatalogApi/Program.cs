// Stands in for the shop's web API (http://catalog-api.example/api/Cyvatix/...) that the app calls.
// The catalog is read from catalog.json at start; the users and orders it receives are kept in a
// JSON file (setting StorePath), so they outlive a restart. Start it with --urls http://127.0.0.1:PORT
// and point the app at it with http_proxy=http://127.0.0.1:PORT.
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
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

IEnumerable<Producto> Matching(string find) => string.IsNullOrEmpty(find)
    ? Enumerable.Empty<Producto>()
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
        pedido.Id = store.Pedidos.Count + 1;
        store.Pedidos.Add(pedido);
        Save();
        var usuario = pedido.Usuario ?? new Usuario();
        Console.WriteLine($"order #{pedido.Id} from user {usuario.Id} {usuario.Nombres}: " + string.Join("; ",
            pedido.Carro.Select(l => $"product {l.IdProducto} x{l.Cantidad} at {l.PrecioIndividual} = {l.PrecioTotal}")));
        return new Pedido(pedido.Id, usuario.Nombres, usuario.Email, usuario.Cedula, usuario.Celular);
    }
});

app.Run();

record Categoria(long Id, string Nombre);

record Producto(long Id, long? IdCategoria, string nombre, string Imagen, string CodigoSap, double Precio);

record Catalog(List<Categoria> Categorias, List<Producto> Productos);

record Pedido(long Id, string nombreUsuario, string Email, string Cedula, string Celular);

class Usuario
{
    public long Id { get; set; }
    public string Nombres { get; set; }
    public string Cedula { get; set; }
    public string Email { get; set; }
    public string Celular { get; set; }
    public DateTime FechaRegistro { get; set; }
    public DateTime FechaModificacion { get; set; }
    public string CyvatixData { get; set; }
}

class ProductosPedido
{
    public long IdPedido { get; set; }
    public long IdProducto { get; set; }
    public int? Cantidad { get; set; }
    public double PrecioTotal { get; set; }
    public double PrecioIndividual { get; set; }
}

class AllPedido
{
    public long Id { get; set; }
    public Usuario Usuario { get; set; }
    public List<ProductosPedido> Carro { get; set; } = new();
}

class Store
{
    public List<Usuario> Usuarios { get; set; } = new();
    public List<AllPedido> Pedidos { get; set; } = new();
}
