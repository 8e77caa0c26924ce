/*
 * Pairs a Productos item with an integer quantity in a single object.
 */
namespace FenneLin.Models
{
    public class PorductosCantidad
    {
        public Productos Producto { get; set; }
        public int Cantidad { get; set; }
    }
}
