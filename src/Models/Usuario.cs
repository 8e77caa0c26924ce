/*
 * User record posted by CrearoModificarUsuario and returned by GetProfile, with registration and
 * modification timestamps held as DateTime values and an extra CyvatixData string.
 */
using System;

namespace FenneLin.Models
{
    public class Usuario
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
}
