using System;

namespace Api.Models.Reportes
{
    /// <summary>
    /// One row of a capture report. Every column is text but IdEstatus.
    /// </summary>
    public class EstructuraReportes
    {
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
        public string MontoCobrado { get; set; }
        public string LineaCredito { get; set; }
        public string Observaciones { get; set; }
        public int IdEstatus { get; set; }
        public string FechaCapturista { get; set; }
        public string NombreCapturista { get; set; }
        public string Estatus { get; set; }
        public string SubEstatus { get; set; }
        public string FechaCorte { get; set; }
        public string EsICR { get; set; }
    }

    /// <summary>
    /// The range of a report, both days included, and what it is filtered by: IdSucursales is a
    /// comma-separated list of branch ids such as "1,2".
    /// </summary>
    public class ParametrosReportes
    {
        public DateTime FechaInicio { get; set; }
        public DateTime FechaFin { get; set; }
        public string IdSucursales { get; set; }
        public int Capturista { get; set; }
        public int Tipo { get; set; }
    }

    public class Ejecutivos
    {
        public string Nombre { get; set; }
        public string Cuenta { get; set; }
    }

    public class PromedioReporte
    {
        public double Promedio { get; set; }
    }
}
