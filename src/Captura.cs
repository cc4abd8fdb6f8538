namespace Api.Models.Captura
{
    /// <summary>
    /// One customer capture. Dates travel as text, as the contexts parse and fill them.
    /// </summary>
    public class Captura
    {
        public int IdCaptura { get; set; }
        public string IdCuenta { get; set; }
        public string NombreCliente { get; set; }
        public string Producto { get; set; }
        public string UltimosDigitos { get; set; }
        public string FechaCobro { get; set; }
        public string AltaRenovacion { get; set; }
        public string Correo { get; set; }
        public string RFC { get; set; }
        public string Telefono { get; set; }
        public string CanalVenta { get; set; }
        public string FinPrograma { get; set; }
        public string FechaInformacion { get; set; }
        public string MesesRestantes { get; set; }
        public int MontoCobrado { get; set; }
        public int LineaCredito { get; set; }
        public string Observaciones { get; set; }
        public int IdEstatus { get; set; }
        public int IdSubEstatus { get; set; }
        public string FechaCapturista { get; set; }
        public int Capturista { get; set; }
        public string NombreCapturista { get; set; }
        public string FechaCorte { get; set; }
        public string EsICR { get; set; }
    }

    /// <summary>
    /// A search: the text searched for, which field it is searched in (1 account, 2 name) and
    /// the operator who searches.
    /// </summary>
    public class BusquedaCaptura
    {
        public string Indicador { get; set; }
        public int Tipo { get; set; }
        public int Capturista { get; set; }
    }
}
