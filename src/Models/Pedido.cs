/*
 * Order record returned by DataAccess.Order, carrying the order id and the ordering customer's
 * name, email, Cedula and phone.
 */
namespace FenneLin.Models
{
    public class Pedido
    {
        public long Id { get; set; }
        public string nombreUsuario{ get; set; }
        public string Email { get; set; }
        public string Cedula { get; set; }
        public string Celular { get; set; }
    }
}
