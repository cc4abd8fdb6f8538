/*
 * A job position: its id, its name and whether it is active.
 */
namespace Api.Models.Puestos
{
    public class Puestos
    {
        public int IdPuesto { get; set; }
        public string Puesto { get; set; }
        public bool Activo { get; set; }
    }
}
