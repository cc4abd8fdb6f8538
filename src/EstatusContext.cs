/*
 * Reads the status and sub-status catalogues from MySQL through two stored procedures without
 * parameters, turning each row into an id and name pair. Each method opens its own connection from
 * the shared connection string and, on any error, logs the message and returns whatever rows were
 * read so far, possibly none, but never null.
 */
using Api.Models.Log;
using Api.Models.Estatus;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;


namespace Api.Context
{
    public class EstatusContext
    {
        public string ConnectionString { get; set; }
        /// <summary>
        /// Receives the error entries of both lookups, tagged with the class and method name.
        /// </summary>
        public Log log = new Log();
        public EstatusContext(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// Gives a new unopened connection per call; each lookup opens it and its using block
        /// disposes it.
        /// </summary>
        private MySqlConnection GetConnection()
        {
            return new MySqlConnection(ConnectionString);
        }

        /// <summary>
        /// An id column that is NULL or non-numeric throws inside the loop, so the returned list
        /// stops at the rows read before it.
        /// </summary>
        public List<Estatus> ObtieneEstatus()
        {
            List<Estatus> estatus = new List<Estatus>();

            using (MySqlConnection conn = GetConnection())
            {
                MySqlCommand comando = new MySqlCommand();
                try
                {
                    conn.Open();
                    comando.Connection = conn;
                    comando.CommandText = "sp_obtiene_estatus";
                    comando.CommandType = CommandType.StoredProcedure;

                    using (MySqlDataReader dr = comando.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            estatus.Add(new Estatus()
                            {
                                IdEstatus = int.Parse(dr["id_estatus"].ToString()),
                                Nombre = dr["nombre"].ToString()
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.RegistraLog("EstatusContext-ObtieneEstatus, Error: " + ex.Message, Tipo.Error);
                }

                return estatus;
            }        
        }

        /// <summary>
        /// Mirrors ObtieneEstatus step for step, reading id_sub_estatus and nombre from the
        /// sub-status procedure, with the same partial-result behaviour on errors.
        /// </summary>
        public List<SubEstatus> ObtieneSubEstatus()
        {
            List<SubEstatus> estatus = new List<SubEstatus>();

            using (MySqlConnection conn = GetConnection())
            {
                MySqlCommand comando = new MySqlCommand();
                try
                {
                    conn.Open();
                    comando.Connection = conn;
                    comando.CommandText = "sp_obtiene_sub_estatus";
                    comando.CommandType = CommandType.StoredProcedure;

                    using (MySqlDataReader dr = comando.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            estatus.Add(new SubEstatus()
                            {
                                IdSubEstatus = int.Parse(dr["id_sub_estatus"].ToString()),
                                Nombre = dr["nombre"].ToString()
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.RegistraLog("EstatusContext-ObtieneSubEstatus, Error: " + ex.Message, Tipo.Error);
                }

                // Returned inside the using block, so the connection closes after the list, full
                // or partial, is handed back.
                return estatus;
            }
        }
    }
}
