// Stands in for the shop's web API (http://catalog-api.example/api/Cyvatix/...) that the app calls.
// The catalog is read from catalog.json at start; the users and orders it receives are kept in a
// JSON file (setting StorePath), so they outlive a restart. Start it with --urls http://127.0.0.1:PORT
// and point the app at it with http_proxy=http://127.0.0.1:PORT.
using System.Text.Json;
using FenneLin.Models;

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

app.Run();

record Catalog(List<Categorias> Categorias, List<Productos> Productos);

record Orden(long Id, AllPedido Pedido);

class Store
{
    public List<Usuario> Usuarios { get; set; } = new();
    public List<Orden> Pedidos { get; set; } = new();
}
