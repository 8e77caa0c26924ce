/*
 * Holds the cart's products and the local user in process-wide static properties, both null until
 * assigned.
 */
using System.Collections.Generic;

namespace FenneLin.DataGlobal
{
    public class UserDataGlobal
    {
        public  static List<FenneLin.Models.Productos> ProductosCarrito { get; set; }

        public static FenneLin.Models.Usuario Localusuario { get; set; }
    }
}
