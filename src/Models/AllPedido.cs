/*
 * Bundles a user and the cart lines into the body that DataAccess.Order serializes to JSON.
 */
using System.Collections.Generic;

namespace FenneLin.Models
{
    public class AllPedido
    {
        public Usuario Usuario { get; set; }
        public List<ProductosPedido> Carro { get; set; }
    }
}
