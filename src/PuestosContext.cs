/*
 * Reads, inserts and updates position records in MySQL through three stored procedures. Each
 * public method builds a fresh connection from ConnectionString and binds its inputs from a
 * Puestos argument. It then runs the procedure and lets the using block close the connection. Any
 * exception is caught and written to the shared log field instead of reaching the caller.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using Api.Models.Puestos;
using Api.Models.Log;

namespace Api.Context
{
    public class PuestosContext
    {
        public string ConnectionString { get; set; }
        /// <summary>
        /// Shared by the three methods. Each caught exception is written here with a method tag in
        /// the message, and none is rethrown.
        /// </summary>
        public Log log = new Log();

        public PuestosContext(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// Builds an unopened connection from the current ConnectionString, so a changed value
        /// applies from the next call on. The caller's using block owns disposal.
        /// </summary>
        private MySqlConnection GetConnection()
        {
            return new MySqlConnection(ConnectionString);
        }

        public List<Puestos> ObtienePuestos(Puestos puesto)
        {
            List<Puestos> puestos = new List<Puestos>();

            using (MySqlConnection cnn = GetConnection())
            {
                MySqlCommand cmd = new MySqlCommand();

                try
                {
                    cnn.Open();
                    cmd.Connection = cnn;
                    cmd.CommandText = "sp_obtiene_puestos";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    // Only IdPuesto is bound. The procedure decides how that value selects rows,
                    // and the argument's Puesto and Activo are ignored.
                    cmd.Parameters.AddWithValue("@p_id_puesto", puesto.IdPuesto);
                    cmd.Parameters["@p_id_puesto"].Direction = System.Data.ParameterDirection.Input;

                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Activo is true only when the column text is exactly "1", and a NULL
                            // column becomes an empty string and so false. A NULL or non-numeric
                            // id_puesto makes int.Parse throw, which ends the loop and keeps the
                            // rows added before it.
                            puestos.Add(new Puestos
                            {
                                IdPuesto = int.Parse(reader["id_puesto"].ToString()),
                                Puesto = reader["puesto"].ToString(),
                                Activo = reader["activo"].ToString().Equals("1")
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.RegistraLog("PuestosContext-ObtienePuestos, Error: " + ex.Message, Tipo.Error);
                }

                // Also reached after a caught error, so an empty list can mean either no matching
                // rows or a failure.
                return puestos;
            }
        }

        public void InsertaPuesto(Puestos puesto)
        {
            using (MySqlConnection cnn = GetConnection())
            {
                MySqlCommand cmd = new MySqlCommand();

                try
                {
                    cnn.Open();
                    cmd.Connection = cnn;
                    cmd.CommandText = "sp_inserta_puestos";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@p_puesto", puesto.Puesto);
                    cmd.Parameters["@p_puesto"].Direction = System.Data.ParameterDirection.Input;

                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // The error is logged and swallowed, so a failed insert still returns normally
                    // to the caller.
                    log.RegistraLog("PuestosContext-InsertaPuesto, Error: " + ex.Message, Tipo.Error);
                }
            }
        }

        public void ActualizaPuesto(Puestos puesto)
        {
            using (MySqlConnection cnn = GetConnection())
            {
                MySqlCommand cmd = new MySqlCommand();

                try
                {
                    cnn.Open();
                    cmd.Connection = cnn;
                    cmd.CommandText = "sp_actualiza_puestos";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@p_id_puesto", puesto.IdPuesto);
                    cmd.Parameters["@p_id_puesto"].Direction = System.Data.ParameterDirection.Input;
                    cmd.Parameters.AddWithValue("@p_puesto", puesto.Puesto);
                    cmd.Parameters["@p_puesto"].Direction = System.Data.ParameterDirection.Input;
                    // All three values are sent, so changing only one of them still needs the
                    // current name and flag set on the argument.
                    cmd.Parameters.AddWithValue("@p_activo", puesto.Activo);
                    cmd.Parameters["@p_activo"].Direction = System.Data.ParameterDirection.Input;

                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    log.RegistraLog("PuestosContext-ActualizaPuesto, Error: " + ex.Message, Tipo.Error);
                }
            }
        }
    }
}
