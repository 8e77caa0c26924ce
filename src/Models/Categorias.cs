/*
 * Category record with a numeric id and a name, deserialized from the category endpoints.
 */
namespace FenneLin.Models
{
  public  class Categorias
    {
        public long Id { get; set; }
        public string Nombre { get; set; }
    }
}
