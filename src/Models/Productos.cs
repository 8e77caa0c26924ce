/*
 * Product record returned by the product endpoints; IdCategoria is nullable, so a product without
 * a category deserializes with null.
 */
namespace FenneLin.Models
{
    public class Productos
    {
        public long Id { get; set; }
        public long? IdCategoria { get; set; }
        public string nombre { get; set; }
        public string Imagen { get; set; }
        public string CodigoSap { get; set; }
        public int Cantidad { get; set; }
        public double Precio { get; set; }
    }
}
