/*
 * Catalogue rows for capture statuses and sub-statuses, each an id with its display name.
 */
namespace Api.Models.Estatus
{
    public class Estatus
    {
        public int IdEstatus { get; set; }
        public string Nombre { get; set; }
    }

    public class SubEstatus
    {
        public int IdSubEstatus { get; set; }
        public string Nombre { get; set; }
    }
}
