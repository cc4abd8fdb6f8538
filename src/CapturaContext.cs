/*
 * Stores, lists and updates capture records in MySQL by calling stored procedures, mapping each
 * Captura field to a named procedure parameter. Every public method builds a fresh connection from
 * the shared connection string, opens it, runs one command and lets its using block close it.
 * Failures never reach the caller: each method catches any exception, writes the message to the
 * shared log as an error and returns normally, so the caller can't tell a skipped insert or a
 * partial list from success. Dates travel as strings inside Captura and are converted to DateTime
 * on the way into the database.
 */
using Api.Models.Log;
using Api.Models.Captura;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;


namespace Api.Context
{
    public class CapturaContext
    {
        /// <summary>
        /// Set by the constructor and read by GetConnection on every call, so changing it only
        /// affects calls made afterwards.
        /// </summary>
        public string ConnectionString { get; set; }
        /// <summary>
        /// Shared by every method of this instance to record caught exceptions; each entry is the
        /// class and method name followed by the exception message.
        /// </summary>
        public Log log = new Log();
        public CapturaContext(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// Returns a new, unopened connection; callers open it themselves and dispose it through
        /// using, so no connection outlives a single method call.
        /// </summary>
        private MySqlConnection GetConnection()
        {
            return new MySqlConnection(ConnectionString);
        }

        /// <summary>
        /// Inserts each item with its own connection and its own try block, so a failing item is
        /// logged and skipped while the items before and after it are still written; nothing is
        /// rolled back. A null list throws at the foreach, outside any try, and is not caught here,
        /// while an empty list does nothing.
        /// </summary>
        public void InsertaCapturas(List<Captura> capturas)
        {
            // Date strings in this loop are read with es-MX conventions, day before month; the
            // same text read under a month-first culture would name a different day.
            CultureInfo myFormat = new CultureInfo("es-MX");
            // The culture object is built once and reused for every item and every date field.
            foreach (var captura in capturas)
            {
                using (MySqlConnection conn = GetConnection())
                {
                    MySqlCommand comando = new MySqlCommand();
                    try
                    {
                        // Opening inside the loop means a list of N items opens N connections in
                        // turn; a failed open for one item is logged like any other error and the
                        // loop continues.
                        conn.Open();
                        comando.Connection = conn;
                        comando.CommandText = "sp_inserta_captura";
                        comando.CommandType = CommandType.StoredProcedure;
                        comando.Parameters.AddWithValue("@p_id_cuenta", captura.IdCuenta);
                        comando.Parameters["@p_id_cuenta"].Direction = ParameterDirection.Input;
                        comando.Parameters.AddWithValue("@p_nombre_cliente", captura.NombreCliente);
                        comando.Parameters["@p_nombre_cliente"].Direction = ParameterDirection.Input;
                        comando.Parameters.AddWithValue("@p_producto", captura.Producto);
                        comando.Parameters["@p_producto"].Direction = ParameterDirection.Input;
                        comando.Parameters.AddWithValue("@p_ultimos_digitos", captura.UltimosDigitos);
                        comando.Parameters["@p_ultimos_digitos"].Direction = ParameterDirection.Input;
                        // DateTime.Parse throws on a null, empty or unreadable string, so an item
                        // missing any of its four dates is not inserted; the error goes to the log
                        // and the loop moves on.
                        comando.Parameters.AddWithValue("@p_fecha_cobro", DateTime.Parse(captura.FechaCobro, myFormat));
                        comando.Parameters["@p_fecha_cobro"].Direction = ParameterDirection.Input;
                        comando.Parameters.AddWithValue("@p_alta_renovacion", captura.AltaRenovacion);
                        comando.Parameters["@p_alta_renovacion"].Direction = ParameterDirection.Input;
                        comando.Parameters.AddWithValue("@p_correo", captura.Correo);
                        comando.Parameters["@p_correo"].Direction = ParameterDirection.Input;
                        comando.Parameters.AddWithValue("@p_RFC", captura.RFC);
                        comando.Parameters["@p_RFC"].Direction = ParameterDirection.Input;
                        comando.Parameters.AddWithValue("@p_telefono", captura.Telefono);
                        comando.Parameters["@p_telefono"].Direction = ParameterDirection.Input;
                        comando.Parameters.AddWithValue("@p_canal_venta", captura.CanalVenta);
                        comando.Parameters["@p_canal_venta"].Direction = ParameterDirection.Input;
                        comando.Parameters.AddWithValue("@p_fin_programa", DateTime.Parse(captura.FinPrograma, myFormat));
                        comando.Parameters["@p_fin_programa"].Direction = ParameterDirection.Input;
                        comando.Parameters.AddWithValue("@p_fecha_informacion", DateTime.Parse(captura.FechaInformacion, myFormat));
                        comando.Parameters["@p_fecha_informacion"].Direction = ParameterDirection.Input;
                        comando.Parameters.AddWithValue("@p_meses_restantes", captura.MesesRestantes);
                        comando.Parameters["@p_meses_restantes"].Direction = ParameterDirection.Input;
                        comando.Parameters.AddWithValue("@p_monto_cobrado", captura.MontoCobrado);
                        comando.Parameters["@p_monto_cobrado"].Direction = ParameterDirection.Input;
                        comando.Parameters.AddWithValue("@p_linea_credito", captura.LineaCredito);
                        comando.Parameters["@p_linea_credito"].Direction = ParameterDirection.Input;
                        // Bulk rows start with status 1 and no observations, sub-status, capture
                        // date or capturista, which are exactly the fields ActualizaCaptura sets
                        // on an existing record.
                        comando.Parameters.AddWithValue("@p_observaciones", DBNull.Value);
                        comando.Parameters["@p_observaciones"].Direction = ParameterDirection.Input;
                        comando.Parameters.AddWithValue("@p_id_estatus", 1);
                        comando.Parameters["@p_id_estatus"].Direction = ParameterDirection.Input;
                        comando.Parameters.AddWithValue("@p_id_sub_estatus", DBNull.Value);
                        comando.Parameters["@p_id_sub_estatus"].Direction = ParameterDirection.Input;
                        comando.Parameters.AddWithValue("@p_fecha_corte", DateTime.Parse(captura.FechaCorte, myFormat));
                        comando.Parameters["@p_fecha_corte"].Direction = ParameterDirection.Input;
                        comando.Parameters.AddWithValue("@p_fecha_capturista", DBNull.Value);
                        comando.Parameters["@p_fecha_capturista"].Direction = ParameterDirection.Input;
                        comando.Parameters.AddWithValue("@p_capturista", DBNull.Value);
                        comando.Parameters["@p_capturista"].Direction = ParameterDirection.Input;
                        // The creation time comes from the application's local clock at the moment
                        // of the call, not from the item.
                        comando.Parameters.AddWithValue("@p_fecha_alta", DateTime.Now);
                        comando.Parameters["@p_fecha_alta"].Direction = ParameterDirection.Input;
                        comando.Parameters.AddWithValue("@p_es_icr", captura.EsICR);
                        comando.Parameters["@p_es_icr"].Direction = ParameterDirection.Input;
                        comando.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // Only the message is logged, so the item that failed is not identified in
                        // the entry.
                        log.RegistraLog("CapturaContext-InsertaCapturas, Error: " + ex.Message, Tipo.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts one fully specified record: unlike InsertaCapturas, status, sub-status,
        /// observations and capturista come from the item, and empty date strings become null
        /// instead of making the insert fail.
        /// </summary>
        public void InsertaCaptura(Captura captura)
        {
            CultureInfo myFormat = new CultureInfo("es-MX");
            using (MySqlConnection conn = GetConnection())
            {
                MySqlCommand comando = new MySqlCommand();
                try
                {
                    conn.Open();
                    comando.Connection = conn;
                    comando.CommandText = "sp_inserta_captura";
                    comando.CommandType = CommandType.StoredProcedure;
                    comando.Parameters.AddWithValue("@p_id_cuenta", captura.IdCuenta);
                    comando.Parameters["@p_id_cuenta"].Direction = ParameterDirection.Input;
                    comando.Parameters.AddWithValue("@p_nombre_cliente", captura.NombreCliente);
                    comando.Parameters["@p_nombre_cliente"].Direction = ParameterDirection.Input;
                    comando.Parameters.AddWithValue("@p_producto", captura.Producto);
                    comando.Parameters["@p_producto"].Direction = ParameterDirection.Input;
                    comando.Parameters.AddWithValue("@p_ultimos_digitos", captura.UltimosDigitos);
                    comando.Parameters["@p_ultimos_digitos"].Direction = ParameterDirection.Input;
                    // A null or empty string sends a null date; any other text is converted with
                    // the es-MX culture and throws if unreadable, which abandons the whole insert
                    // and only logs it.
                    comando.Parameters.AddWithValue("@p_fecha_cobro", String.IsNullOrEmpty(captura.FechaCobro) ? (DateTime?)null : Convert.ToDateTime(captura.FechaCobro, myFormat));
                    comando.Parameters["@p_fecha_cobro"].Direction = ParameterDirection.Input;
                    comando.Parameters.AddWithValue("@p_alta_renovacion", captura.AltaRenovacion);
                    comando.Parameters["@p_alta_renovacion"].Direction = ParameterDirection.Input;
                    comando.Parameters.AddWithValue("@p_correo", captura.Correo);
                    comando.Parameters["@p_correo"].Direction = ParameterDirection.Input;
                    comando.Parameters.AddWithValue("@p_RFC", captura.RFC);
                    comando.Parameters["@p_RFC"].Direction = ParameterDirection.Input;
                    comando.Parameters.AddWithValue("@p_telefono", captura.Telefono);
                    comando.Parameters["@p_telefono"].Direction = ParameterDirection.Input;
                    comando.Parameters.AddWithValue("@p_canal_venta", captura.CanalVenta);
                    comando.Parameters["@p_canal_venta"].Direction = ParameterDirection.Input;
                    comando.Parameters.AddWithValue("@p_fin_programa", String.IsNullOrEmpty(captura.FinPrograma) ? (DateTime?)null : Convert.ToDateTime(captura.FinPrograma, myFormat));
                    comando.Parameters["@p_fin_programa"].Direction = ParameterDirection.Input;
                    comando.Parameters.AddWithValue("@p_fecha_informacion", String.IsNullOrEmpty(captura.FechaInformacion) ? (DateTime?)null : Convert.ToDateTime(captura.FechaInformacion, myFormat));
                    comando.Parameters["@p_fecha_informacion"].Direction = ParameterDirection.Input;
                    comando.Parameters.AddWithValue("@p_meses_restantes", captura.MesesRestantes);
                    comando.Parameters["@p_meses_restantes"].Direction = ParameterDirection.Input;
                    comando.Parameters.AddWithValue("@p_monto_cobrado", captura.MontoCobrado);
                    comando.Parameters["@p_monto_cobrado"].Direction = ParameterDirection.Input;
                    comando.Parameters.AddWithValue("@p_linea_credito", captura.LineaCredito);
                    comando.Parameters["@p_linea_credito"].Direction = ParameterDirection.Input;
                    comando.Parameters.AddWithValue("@p_observaciones", captura.Observaciones);
                    comando.Parameters["@p_observaciones"].Direction = ParameterDirection.Input;
                    // Status is sent as given with no default, so an unset 0 goes to the procedure
                    // as 0, not as null.
                    comando.Parameters.AddWithValue("@p_id_estatus", captura.IdEstatus);
                    comando.Parameters["@p_id_estatus"].Direction = ParameterDirection.Input;
                    // A sub-status of 0 means none and is sent as null; ObtieneCapturasCapturistas
                    // turns an empty column back into 0, so the two directions match.
                    comando.Parameters.AddWithValue("@p_id_sub_estatus", (captura.IdSubEstatus == 0) ? (int?)null : captura.IdSubEstatus);
                    comando.Parameters["@p_id_sub_estatus"].Direction = ParameterDirection.Input;
                    // These two dates are converted with the running thread's culture instead of
                    // es-MX, so their day and month order follows that culture rather than the one
                    // used for the other dates.
                    comando.Parameters.AddWithValue("@p_fecha_corte", String.IsNullOrEmpty(captura.FechaCorte) ? (DateTime?)null : Convert.ToDateTime(captura.FechaCorte));
                    comando.Parameters["@p_fecha_corte"].Direction = ParameterDirection.Input;
                    comando.Parameters.AddWithValue("@p_fecha_capturista", String.IsNullOrEmpty(captura.FechaCapturista) ? (DateTime?)null : Convert.ToDateTime(captura.FechaCapturista));
                    comando.Parameters["@p_fecha_capturista"].Direction = ParameterDirection.Input;
                    comando.Parameters.AddWithValue("@p_capturista", captura.Capturista);
                    comando.Parameters["@p_capturista"].Direction = ParameterDirection.Input;
                    // As in InsertaCapturas, the creation time is the local clock at the moment of
                    // the call.
                    comando.Parameters.AddWithValue("@p_fecha_alta", DateTime.Now);
                    comando.Parameters["@p_fecha_alta"].Direction = ParameterDirection.Input;
                    comando.Parameters.AddWithValue("@p_es_icr", captura.EsICR);
                    comando.Parameters["@p_es_icr"].Direction = ParameterDirection.Input;
                    comando.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    log.RegistraLog("CapturaContext-InsertaCaptura, Error: " + ex.Message, Tipo.Error);
                }
            }
        }

        /// <summary>
        /// Runs the capturista search procedure with three filter values and maps every returned
        /// row into a Captura, keeping dates and several other columns in their string form. If the
        /// query or any row fails, the exception is logged and the rows read up to that point are
        /// returned, so the result may be partial or empty but is never null.
        /// </summary>
        public List<Captura> ObtieneCapturasCapturistas(BusquedaCaptura busquedaCaptura)
        {
            List<Captura> capturas = new List<Captura>();

            using (MySqlConnection conn = GetConnection())
            {
                MySqlCommand comando = new MySqlCommand();
                try
                {
                    conn.Open();
                    comando.Connection = conn;
                    comando.CommandText = "sp_obtiene_capturas_capturista";
                    comando.CommandType = CommandType.StoredProcedure;
                    // The three filters are passed through without null or empty checks; how they
                    // narrow the rows is decided by the procedure.
                    comando.Parameters.AddWithValue("@p_indicador", busquedaCaptura.Indicador);
                    comando.Parameters["@p_indicador"].Direction = ParameterDirection.Input;
                    comando.Parameters.AddWithValue("@p_tipo", busquedaCaptura.Tipo);
                    comando.Parameters["@p_tipo"].Direction = ParameterDirection.Input;
                    comando.Parameters.AddWithValue("@p_capturista", busquedaCaptura.Capturista);
                    comando.Parameters["@p_capturista"].Direction = ParameterDirection.Input;

                    // Rows are read one at a time while the connection stays open; the nested
                    // using closes the reader before the connection.
                    using (MySqlDataReader dr = comando.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // A database NULL reads back as an empty string through ToString, so
                            // the guarded numeric columns become 0, for example a NULL
                            // id_sub_estatus gives IdSubEstatus 0. id_captura has no such guard,
                            // so a NULL or non-numeric value there throws and ends the read at
                            // that row.
                            capturas.Add(new Captura()
                            {
                                IdCaptura = int.Parse(dr["id_captura"].ToString()),
                                IdCuenta = dr["id_cuenta"].ToString(),
                                NombreCliente = dr["nombre_cliente"].ToString(),
                                Producto = dr["producto"].ToString(),
                                UltimosDigitos = dr["ultimos_digitos"].ToString(),
                                FechaCobro = dr["fecha_cobro"].ToString(),
                                AltaRenovacion = dr["alta_renovacion"].ToString(),
                                Correo = dr["correo"].ToString(),
                                RFC = dr["RFC"].ToString(),
                                Telefono = dr["telefono"].ToString(),
                                CanalVenta = dr["canal_venta"].ToString(),
                                FinPrograma = dr["fin_programa"].ToString(), 
                                FechaInformacion = dr["fecha_informacion"].ToString(),
                                MesesRestantes = dr["meses_restantes"].ToString(),
                                MontoCobrado = string.IsNullOrEmpty(dr["monto_cobrado"].ToString()) ? 0 : int.Parse(dr["monto_cobrado"].ToString()),
                                LineaCredito = string.IsNullOrEmpty(dr["linea_credito"].ToString()) ? 0 : int.Parse(dr["linea_credito"].ToString()),
                                Observaciones = dr["observaciones"].ToString(),
                                IdEstatus = string.IsNullOrEmpty(dr["id_estatus"].ToString()) ? 0 : int.Parse(dr["id_estatus"].ToString()),
                                IdSubEstatus = string.IsNullOrEmpty(dr["id_sub_estatus"].ToString()) ? 0 : int.Parse(dr["id_sub_estatus"].ToString()),
                                FechaCapturista = dr["fecha_capturista"].ToString(),
                                Capturista = string.IsNullOrEmpty(dr["capturista"].ToString()) ? 0 : int.Parse(dr["capturista"].ToString()),
                                NombreCapturista = dr["nombre_capturista"].ToString(),
                                FechaCorte = dr["fecha_corte"].ToString(),
                                EsICR = dr["es_icr"].ToString()
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.RegistraLog("CapturaContext-ObtieneCapturasCapturistas, Error: " + ex.Message, Tipo.Error);
                }

                // Returned from inside the using block, so the connection is disposed after the
                // list is handed back, whether or not reading failed.
                return capturas;
            }      
        }

        /// <summary>
        /// Changes only the follow-up fields of an existing record identified by IdCaptura: status,
        /// sub-status, capture date, capturista and observations. A sub-status of 0 and an empty
        /// capture date are sent as null, and a non-empty date is converted with the running
        /// thread's culture. Nothing is returned, so the caller cannot tell whether any row
        /// matched.
        /// </summary>
        public void ActualizaCaptura(Captura captura)
        {
            using (MySqlConnection conn = GetConnection())
            {
                MySqlCommand comando = new MySqlCommand();
                try
                {
                    conn.Open();
                    comando.Connection = conn;
                    comando.CommandText = "sp_actualiza_captura";
                    comando.CommandType = CommandType.StoredProcedure;
                    comando.Parameters.AddWithValue("@p_id_captura", captura.IdCaptura);
                    comando.Parameters["@p_id_captura"].Direction = ParameterDirection.Input;
                    comando.Parameters.AddWithValue("@p_id_estatus", captura.IdEstatus);
                    comando.Parameters["@p_id_estatus"].Direction = ParameterDirection.Input;
                    comando.Parameters.AddWithValue("@p_id_sub_estatus", (captura.IdSubEstatus == 0) ? (int?)null : captura.IdSubEstatus);
                    comando.Parameters["@p_id_sub_estatus"].Direction = ParameterDirection.Input;
                    comando.Parameters.AddWithValue("@p_fecha_capturista", String.IsNullOrEmpty(captura.FechaCapturista) ? (DateTime?)null : Convert.ToDateTime(captura.FechaCapturista));
                    comando.Parameters["@p_fecha_capturista"].Direction = ParameterDirection.Input;
                    comando.Parameters.AddWithValue("@p_capturista", captura.Capturista);
                    comando.Parameters["@p_capturista"].Direction = ParameterDirection.Input;
                    comando.Parameters.AddWithValue("@p_observaciones", captura.Observaciones);
                    comando.Parameters["@p_observaciones"].Direction = ParameterDirection.Input;
                    comando.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // A failed update is only logged; the method returns as if it had succeeded.
                    log.RegistraLog("CapturaContext-ActualizaCaptura, Error: " + ex.Message, Tipo.Error);
                }
            }            
        }
    }
}
