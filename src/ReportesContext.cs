/*
 * Runs reporting stored procedures against MySQL and maps their result rows into model objects.
 * Every public method follows one pattern: build a fresh connection from ConnectionString, open
 * it, bind a date range plus filter values as input parameters, read the result with a data
 * reader, and close everything as its using blocks end. The row reports return lists of
 * EstructuraReportes or Ejecutivos with column values kept as text, while the three summary
 * methods return a single PromedioReporte. Any exception is caught and logged, and the method
 * still returns whatever it had built, so no error is thrown from here.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using Api.Models.Log;
using Api.Models.Reportes;

namespace Api.Context
{
    public class ReportesContext
    {
        /// <summary>
        /// Public and settable. GetConnection reads it on every call, so a new value applies to the
        /// next report run.
        /// </summary>
        public string ConnectionString { get; set; }
        /// <summary>
        /// Receives the message of every exception caught below, prefixed with the class and method
        /// name.
        /// </summary>
        public Log log = new Log();

        public ReportesContext(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// Returns an unopened connection. Each report opens and disposes its own, so no connection
        /// is shared between calls or threads.
        /// </summary>
        private MySqlConnection GetConnection()
        {
            return new MySqlConnection(ConnectionString);
        }

        /// <summary>
        /// Runs sp_reporte_captura_general for a date range and branch filter. It returns one
        /// EstructuraReportes per row with the full column set except IdEstatus.
        /// </summary>
        public List<EstructuraReportes> ReporteCapturaDratarel(ParametrosReportes ParametrosReportes)
        {
            List<EstructuraReportes> Reportes = new List<EstructuraReportes>();

            using (MySqlConnection cnn = GetConnection())
            {
                MySqlCommand cmd = new MySqlCommand();

                try
                {
                    // Open sits inside the try, so an unreachable server or bad connection string
                    // is logged and yields an empty list rather than an exception.
                    cnn.Open();
                    cmd.Connection = cnn;
                    cmd.CommandText = "sp_reporte_captura_general";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    // AddWithValue infers each parameter's MySQL type from the C# type of the
                    // bound property.
                    cmd.Parameters.AddWithValue("@p_fecha_inicio", ParametrosReportes.FechaInicio);
                    cmd.Parameters["@p_fecha_inicio"].Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@p_fecha_fin", ParametrosReportes.FechaFin);
                    cmd.Parameters["@p_fecha_fin"].Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@p_id_sucursales", ParametrosReportes.IdSucursales);
                    cmd.Parameters["@p_id_sucursales"].Direction = System.Data.ParameterDirection.Input;

                    // The reader's using block is nested inside the connection's, so the reader is
                    // closed before its connection is disposed.
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Every field is copied with ToString, so a NULL column arrives as an
                            // empty string rather than null, and dates and amounts keep the
                            // provider's text form. A missing column name throws, which the catch
                            // turns into a list holding only the rows read before it.
                            Reportes.Add(new EstructuraReportes
                            {
                                IdCuenta = reader["id_cuenta"].ToString(),
                                NombreCliente = reader["nombre_cliente"].ToString(),
                                Producto = reader["producto"].ToString(),
                                UltimosDigitos = reader["ultimos_digitos"].ToString(),
                                FechaCobro = reader["fecha_cobro"].ToString(),
                                AltaRenovacion = reader["alta_renovacion"].ToString(),
                                Correo = reader["correo"].ToString(),
                                RFC = reader["RFC"].ToString(),
                                Telefono = reader["telefono"].ToString(),
                                CanalVenta = reader["canal_venta"].ToString(),
                                FinPrograma = reader["fin_programa"].ToString(),
                                FechaInformacion = reader["fecha_informacion"].ToString(),
                                MesesRestantes = reader["meses_restantes"].ToString(),
                                MontoCobrado = reader["monto_cobrado"].ToString(),
                                LineaCredito = reader["linea_credito"].ToString(),
                                Observaciones = reader["observaciones"].ToString(),
                                FechaCapturista = reader["fecha_capturista"].ToString(),
                                NombreCapturista = reader["nombre_capturista"].ToString(),
                                Estatus = reader["estatus"].ToString(),
                                SubEstatus = reader["sub_estatus"].ToString(),
                                FechaCorte = reader["fecha_corte"].ToString(),
                                EsICR = reader["es_icr"].ToString()
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only ex.Message is logged, so the stack trace and inner exceptions are not
                    // kept.
                    log.RegistraLog("ReportesContext-ReporteCapturaDratarel, Error: " + ex.Message, Tipo.Error);
                }

                // Returned after errors as well, so an empty or short list may reflect a failure
                // that only the log records.
                return Reportes;
            }
        }

        /// <summary>
        /// Same columns as the general capture report plus IdEstatus. A NULL id_estatus becomes 0.
        /// </summary>
        public List<EstructuraReportes> ReporteDiario(ParametrosReportes ParametrosReportes)
        {
            List<EstructuraReportes> Reportes = new List<EstructuraReportes>();

            using (MySqlConnection cnn = GetConnection())
            {
                MySqlCommand cmd = new MySqlCommand();

                try
                {
                    cnn.Open();
                    cmd.Connection = cnn;
                    // Binds the same three inputs as ReporteCapturaDratarel. Only the procedure
                    // name and the extra id_estatus column differ.
                    cmd.CommandText = "sp_reporte_diario";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@p_fecha_inicio", ParametrosReportes.FechaInicio);
                    cmd.Parameters["@p_fecha_inicio"].Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@p_fecha_fin", ParametrosReportes.FechaFin);
                    cmd.Parameters["@p_fecha_fin"].Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@p_id_sucursales", ParametrosReportes.IdSucursales);
                    cmd.Parameters["@p_id_sucursales"].Direction = System.Data.ParameterDirection.Input;

                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A non-empty, non-numeric id_estatus makes int.Parse throw. The catch
                            // then ends the loop, and the list keeps only the earlier rows.
                            Reportes.Add(new EstructuraReportes
                            {
                                IdCuenta = reader["id_cuenta"].ToString(),
                                NombreCliente = reader["nombre_cliente"].ToString(),
                                Producto = reader["producto"].ToString(),
                                UltimosDigitos = reader["ultimos_digitos"].ToString(),
                                FechaCobro = reader["fecha_cobro"].ToString(),
                                AltaRenovacion = reader["alta_renovacion"].ToString(),
                                Correo = reader["correo"].ToString(),
                                RFC = reader["RFC"].ToString(),
                                Telefono = reader["telefono"].ToString(),
                                CanalVenta = reader["canal_venta"].ToString(),
                                FinPrograma = reader["fin_programa"].ToString(),
                                FechaInformacion = reader["fecha_informacion"].ToString(),
                                MesesRestantes = reader["meses_restantes"].ToString(),
                                MontoCobrado = reader["monto_cobrado"].ToString(),
                                LineaCredito = reader["linea_credito"].ToString(),
                                Observaciones = reader["observaciones"].ToString(),
                                IdEstatus = string.IsNullOrEmpty(reader["id_estatus"].ToString()) ? 0 : int.Parse(reader["id_estatus"].ToString()),
                                FechaCapturista = reader["fecha_capturista"].ToString(),
                                NombreCapturista = reader["nombre_capturista"].ToString(),
                                Estatus = reader["estatus"].ToString(),
                                SubEstatus = reader["sub_estatus"].ToString(),
                                FechaCorte = reader["fecha_corte"].ToString(),
                                EsICR = reader["es_icr"].ToString()
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.RegistraLog("ReportesContext-ReporteDiario, Error: " + ex.Message, Tipo.Error);
                }

                return Reportes;
            }
        }

        /// <summary>
        /// Filters by capturer instead of by branches and fills five fields. The other
        /// EstructuraReportes members keep their defaults, so consumers get no product, contact or
        /// amount data from this report.
        /// </summary>
        public List<EstructuraReportes> ReporteCaptura(ParametrosReportes ParametrosReportes)
        {
            List<EstructuraReportes> Reportes = new List<EstructuraReportes>();

            using (MySqlConnection cnn = GetConnection())
            {
                MySqlCommand cmd = new MySqlCommand();

                try
                {
                    cnn.Open();
                    cmd.Connection = cnn;
                    cmd.CommandText = "sp_reporte_captura";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@p_fecha_inicio", ParametrosReportes.FechaInicio);
                    cmd.Parameters["@p_fecha_inicio"].Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@p_fecha_fin", ParametrosReportes.FechaFin);
                    cmd.Parameters["@p_fecha_fin"].Direction = System.Data.ParameterDirection.Input;
                    // Replaces @p_id_sucursales from the other reports, so the procedure receives
                    // no branch filter here.
                    cmd.Parameters.AddWithValue("@p_capturista", ParametrosReportes.Capturista);
                    cmd.Parameters["@p_capturista"].Direction = System.Data.ParameterDirection.Input;

                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Reportes.Add(new EstructuraReportes
                            {
                                IdCuenta = reader["id_cuenta"].ToString(),
                                NombreCliente = reader["nombre_cliente"].ToString(),
                                Estatus = reader["estatus"].ToString(),
                                Observaciones = reader["observaciones"].ToString(),
                                FechaCapturista = reader["fecha_capturista"].ToString()
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.RegistraLog("ReportesContext-ReporteCaptura, Error: " + ex.Message, Tipo.Error);
                }

                return Reportes;
            }
        }

        /// <summary>
        /// Returns name and count pairs from sp_reporte_ejecutivos for the date range and branch
        /// filter. Cuenta stays as text and is not parsed.
        /// </summary>
        public List<Ejecutivos> ReporteEjecutivos(ParametrosReportes ParametrosReportes)
        {
            List<Ejecutivos> Reportes = new List<Ejecutivos>();

            using (MySqlConnection cnn = GetConnection())
            {
                MySqlCommand cmd = new MySqlCommand();

                try
                {
                    cnn.Open();
                    cmd.Connection = cnn;
                    cmd.CommandText = "sp_reporte_ejecutivos";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@p_fecha_inicio", ParametrosReportes.FechaInicio);
                    cmd.Parameters["@p_fecha_inicio"].Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@p_fecha_fin", ParametrosReportes.FechaFin);
                    cmd.Parameters["@p_fecha_fin"].Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@p_id_sucursales", ParametrosReportes.IdSucursales);
                    cmd.Parameters["@p_id_sucursales"].Direction = System.Data.ParameterDirection.Input;

                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A NULL nombre or cuenta becomes an empty string. Rows are neither
                            // skipped nor merged here, so any repeats from the procedure pass
                            // through.
                            Reportes.Add(new Ejecutivos
                            {
                                Nombre = reader["nombre"].ToString(),
                                Cuenta = reader["cuenta"].ToString()
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.RegistraLog("ReportesContext-ReporteEjecutivos, Error: " + ex.Message, Tipo.Error);
                }

                return Reportes;
            }
        }

        /// <summary>
        /// Returns a single value from sp_promedio_retencion for the date range, filter and Tipo,
        /// instead of a list.
        /// </summary>
        public PromedioReporte PromedioRetencion(ParametrosReportes ParametrosReportes)
        {
            PromedioReporte PromedioRetencion = new PromedioReporte();         

            using (MySqlConnection cnn = GetConnection())
            {
                MySqlCommand cmd = new MySqlCommand();

                try
                {
                    cnn.Open();
                    cmd.Connection = cnn;
                    cmd.CommandText = "sp_promedio_retencion";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@p_fecha_inicio", ParametrosReportes.FechaInicio);
                    cmd.Parameters["@p_fecha_inicio"].Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@p_fecha_fin", ParametrosReportes.FechaFin);
                    cmd.Parameters["@p_fecha_fin"].Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@p_id_sucursales", ParametrosReportes.Capturista);
                    cmd.Parameters["@p_id_sucursales"].Direction = System.Data.ParameterDirection.Input;
                    // Tipo is passed through unchanged, and its meaning is left to the procedure.
                    cmd.Parameters.AddWithValue("@p_tipo", ParametrosReportes.Tipo);
                    cmd.Parameters["@p_tipo"].Direction = System.Data.ParameterDirection.Input;

                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row overwrites Promedio, so only the last row's value survives,
                            // and with no rows it stays as the new PromedioReporte set it. A NULL
                            // or empty promedio becomes 0, while text such as "12.5" goes through
                            // double.Parse, which follows the current culture's decimal separator.
                            PromedioRetencion.Promedio = string.IsNullOrEmpty(reader["promedio"].ToString()) ? 0 : double.Parse(reader["promedio"].ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.RegistraLog("ReportesContext-PromedioRetencion, Error: " + ex.Message, Tipo.Error);
                }

                // Returned after a logged failure too, so a caller cannot tell an error from a
                // genuine result.
                return PromedioRetencion;
            }
        }

        /// <summary>
        /// Same inputs, last-row-wins loop and fallback to 0 as PromedioRetencion, but calls
        /// sp_obtiene_retencion. Both read a column named promedio.
        /// </summary>
        public PromedioReporte ObtieneRetencion(ParametrosReportes ParametrosReportes)
        {
            PromedioReporte PromedioRetencion = new PromedioReporte();

            using (MySqlConnection cnn = GetConnection())
            {
                MySqlCommand cmd = new MySqlCommand();

                try
                {
                    cnn.Open();
                    cmd.Connection = cnn;
                    cmd.CommandText = "sp_obtiene_retencion";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@p_fecha_inicio", ParametrosReportes.FechaInicio);
                    cmd.Parameters["@p_fecha_inicio"].Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@p_fecha_fin", ParametrosReportes.FechaFin);
                    cmd.Parameters["@p_fecha_fin"].Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@p_id_sucursales", ParametrosReportes.Capturista);
                    cmd.Parameters["@p_id_sucursales"].Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@p_tipo", ParametrosReportes.Tipo);
                    cmd.Parameters["@p_tipo"].Direction = System.Data.ParameterDirection.Input;

                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            PromedioRetencion.Promedio = string.IsNullOrEmpty(reader["promedio"].ToString()) ? 0 : double.Parse(reader["promedio"].ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.RegistraLog("ReportesContext-ObtieneRetencion, Error: " + ex.Message, Tipo.Error);
                }

                return PromedioRetencion;
            }
        }

        /// <summary>
        /// Reuses PromedioReporte for a count from sp_obtiene_cuenta_captura and binds no Tipo, so
        /// only three inputs are sent.
        /// </summary>
        public PromedioReporte CuentaCaptura(ParametrosReportes ParametrosReportes)
        {
            PromedioReporte CuentaCaptura = new PromedioReporte();

            using (MySqlConnection cnn = GetConnection())
            {
                MySqlCommand cmd = new MySqlCommand();

                try
                {
                    cnn.Open();
                    cmd.Connection = cnn;
                    cmd.CommandText = "sp_obtiene_cuenta_captura";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@p_fecha_inicio", ParametrosReportes.FechaInicio);
                    cmd.Parameters["@p_fecha_inicio"].Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@p_fecha_fin", ParametrosReportes.FechaFin);
                    cmd.Parameters["@p_fecha_fin"].Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@p_id_sucursales", ParametrosReportes.Capturista);
                    cmd.Parameters["@p_id_sucursales"].Direction = System.Data.ParameterDirection.Input;

                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Reads the cuenta column as a double, so a count of 42 is stored as
                            // 42.0 in Promedio. A NULL count gives 0, and the last row wins as in
                            // the average methods.
                            CuentaCaptura.Promedio = string.IsNullOrEmpty(reader["cuenta"].ToString()) ? 0 : double.Parse(reader["cuenta"].ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.RegistraLog("ReportesContext-CuentaCaptura, Error: " + ex.Message, Tipo.Error);
                }

                // Also returned after a caught error, in which case Promedio holds whatever was
                // set before the failure.
                return CuentaCaptura;
            }
        }

    }
}
