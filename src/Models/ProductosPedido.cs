/*
 * One cart line sent inside AllPedido.Carro, linking an order id and a product id with a nullable
 * quantity, a total and a unit price.
 */
namespace FenneLin.Models
{
    public class ProductosPedido
    {
        public long IdPedido { get; set; }
        public long IdProducto { get; set; }
        public int? Cantidad { get; set; }
        public double PrecioTotal { get; set; }
        public double PrecioIndividual { get; set; }
    }
}
