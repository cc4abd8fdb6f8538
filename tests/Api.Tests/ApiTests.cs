/*
 * Integration tests that run the whole API in memory through WebApplicationFactory, call its
 * routes with JSON over HTTP, and check results through the API and by reading the MySQL tables
 * directly. One fixture, shared by every test in the class, inserts two operators and five dated
 * captures once, and the report tests depend on exactly those rows. Other tests add captures
 * without a capture time, dated outside that range, or under an operator of their own. Account ids
 * and names carry a random per-run prefix, so rows left in the database by earlier runs never
 * match.
 */
using Api.Models.Captura;
using Api.Models.Estatus;
using Api.Models.Puestos;
using Api.Models.Reportes;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Xunit;

namespace Api.Tests
{
    /// <summary>
    /// The program, started once against the database of db/setup.sh, and this run's own data: a
    /// prefix for account ids and names, and two operators in two branches with captures worked
    /// around the range 24/04/2024 to 26/04/2024.
    /// </summary>
    public class ApiFixture : IAsyncLifetime
    {
        /// <summary>
        /// One in-memory host serves the whole class, and its Services give the fixture the same
        /// connection string the API uses.
        /// </summary>
        public readonly WebApplicationFactory<Program> Factory = new WebApplicationFactory<Program>();
        public HttpClient Client;
        /// <summary>
        /// Ten hex characters of a new GUID, appended to ids and names so that searches and asserts
        /// match only this run's rows.
        /// </summary>
        public readonly string Run = Guid.NewGuid().ToString("N").Substring(0, 10);
        public int OperadorA, OperadorB, Nadie, SucursalA, SucursalB;

        public async Task InitializeAsync()
        {
            Client = Factory.CreateClient();
            // The random base is a multiple of ten up to 1,999,999,990, so base+1 to base+4 stay
            // distinct and below int.MaxValue. For example, base 1230 gives operators 1231 and
            // 1232, Nadie 1233, and ReporteDiario's extra operator 1234. Branch ids reuse the
            // operator numbers, and Nadie gets neither a row nor any captures.
            int id = Random.Shared.Next(1, 200_000_000) * 10;
            (OperadorA, OperadorB, Nadie, SucursalA, SucursalB) = (id + 1, id + 2, id + 3, id + 1, id + 2);
            // No job adds operators: they belong to the larger system.
            Sql("INSERT INTO capturistas (id_capturista, nombre, id_sucursal) VALUES (@a, @na, @sa), (@b, @nb, @sb)",
                ("@a", OperadorA), ("@na", "Ana " + Run), ("@sa", SucursalA), ("@b", OperadorB), ("@nb", "Beto " + Run), ("@sb", SucursalB));
            // These are the captures around the 24 to 26 April range: one a minute before it, one
            // at its first instant, one late on its last day, one at the next midnight, and one
            // for operator B. The dates are day-first text.
            foreach (var (cuenta, operador, fecha, estatus) in new[] {
                ("antes", OperadorA, "23/04/2024 23:59:00", 2), ("inicio", OperadorA, "24/04/2024 00:00:00", 2),
                ("fin", OperadorA, "26/04/2024 23:30:00", 3), ("despues", OperadorA, "27/04/2024 00:00:00", 2),
                ("otra", OperadorB, "25/04/2024 12:00:00", 2) })
            {
                // Post checks the status code, so a failed insert makes fixture setup fail.
                await Post("Captura/InsertaCaptura", new Captura { IdCuenta = Run + cuenta, NombreCliente = "Reporte " + Run, IdEstatus = estatus, IdSubEstatus = 1, Capturista = operador, FechaCapturista = fecha });
            }
        }

        public Task DisposeAsync()
        {
            // Only the host is shut down; the rows this run wrote stay in the database.
            Factory.Dispose();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs one statement on a fresh connection with parameters bound by name and returns the
        /// ExecuteScalar value. That value is the first column of the first row, DBNull.Value for
        /// an SQL NULL, and null for statements that return no rows, such as INSERT.
        /// </summary>
        public object Sql(string sql, params (string, object)[] valores)
        {
            using var conn = new MySqlConnection(Factory.Services.GetRequiredService<IConfiguration>().GetConnectionString("DefaultConnection"));
            conn.Open();
            var comando = new MySqlCommand(sql, conn);
            foreach (var (nombre, valor) in valores) comando.Parameters.AddWithValue(nombre, valor);
            return comando.ExecuteScalar();
        }

        /// <summary>
        /// EnsureSuccessStatusCode throws HttpRequestException on any non-success status, which
        /// fails the calling test.
        /// </summary>
        public async Task Post(string ruta, object cuerpo) =>
            (await Client.PostAsJsonAsync("/api/" + ruta, cuerpo)).EnsureSuccessStatusCode();

        /// <summary>
        /// Works the same as Post, then deserializes the JSON response into T.
        /// </summary>
        public async Task<T> Post<T>(string ruta, object cuerpo)
        {
            var respuesta = (await Client.PostAsJsonAsync("/api/" + ruta, cuerpo)).EnsureSuccessStatusCode();
            return await respuesta.Content.ReadFromJsonAsync<T>();
        }
    }

    public class ApiTests : IClassFixture<ApiFixture>
    {
        private readonly ApiFixture f;
        private readonly string run;

        public ApiTests(ApiFixture fixture)
        {
            f = fixture;
            run = fixture.Run;
        }

        /// <summary>
        /// A complete capture with day-first dates, with Capturista left at 0 and FechaCapturista
        /// unset.
        /// </summary>
        private static Captura Nueva(string cuenta, string nombre, string fechaCobro) => new Captura
        {
            IdCuenta = cuenta, NombreCliente = nombre, Producto = "TDC", UltimosDigitos = "1234", FechaCobro = fechaCobro,
            FinPrograma = "01/05/2024", FechaInformacion = "02/05/2024", FechaCorte = "25/04/2024", MontoCobrado = 100, LineaCredito = 5000, EsICR = "0"
        };

        /// <summary>
        /// Tests pass either 0 or a real operator as capturista, and the search test shows how each
        /// one filters.
        /// </summary>
        private Task<List<Captura>> Busca(string indicador, int tipo, int capturista) =>
            f.Post<List<Captura>>("Captura/ObtieneCapturasCapturistas", new BusquedaCaptura { Indicador = indicador, Tipo = tipo, Capturista = capturista });

        /// <summary>
        /// Both ends are midnight dates, and Tipo is always 2 here; the report tests show that
        /// captures late on 26 April still count.
        /// </summary>
        private ParametrosReportes Rango(string sucursales = null, int capturista = 0) => new ParametrosReportes
        {
            FechaInicio = new DateTime(2024, 4, 24), FechaFin = new DateTime(2024, 4, 26), IdSucursales = sucursales, Capturista = capturista, Tipo = 2
        };

        /// <summary>
        /// The batch has three rows. The one with an empty FechaCobro is not stored, and the other
        /// two get status 1. "03/04/2024" is stored as 3 April, which shows the date is parsed
        /// day-first and not read as 4 March.
        /// </summary>
        [Fact]
        public async Task InsertaCapturas_SkipsRowWithoutFechaCobroAndReadsDatesDayFirst()
        {
            await f.Post("Captura/InsertaCapturas", new[] {
                Nueva(run + "m1", "Lote " + run, "03/04/2024"), Nueva(run + "m2", "Lote " + run, ""), Nueva(run + "m3", "Lote " + run, "10/04/2024") });

            var capturas = await Busca("Lote " + run, 2, 0);
            Assert.Equal(new[] { run + "m1", run + "m3" }, capturas.Select(c => c.IdCuenta).OrderBy(c => c));
            Assert.All(capturas, c => Assert.Equal(1, c.IdEstatus));
            // The MySQL driver returns a date column as a DateTime, so the value is compared to 3
            // April directly.
            Assert.Equal(new DateTime(2024, 4, 3), f.Sql("SELECT fecha_cobro FROM captura WHERE id_cuenta = @c", ("@c", run + "m1")));
        }

        /// <summary>
        /// The single insert accepts an empty FechaCobro, unlike the batch insert, and reads it
        /// back as empty text. IdSubEstatus 0 is stored as NULL and reads back as 0.
        /// </summary>
        [Fact]
        public async Task InsertaCaptura_StoresEmptyDateAndSubEstatusZeroAsNull()
        {
            var captura = Nueva(run + "u1", "Uno " + run, "");
            captura.IdSubEstatus = 0;
            captura.IdEstatus = 2;
            await f.Post("Captura/InsertaCaptura", captura);

            var leida = Assert.Single(await Busca(run + "u1", 1, 0));
            Assert.Equal("", leida.FechaCobro);
            Assert.Equal(0, leida.IdSubEstatus);
            Assert.Equal(2, leida.IdEstatus);
            // FechaCorte comes back as day-first text that may carry a time part, so only its
            // start is compared.
            Assert.StartsWith("25/04/2024", leida.FechaCorte);
            // DBNull.Value rather than null shows that the row exists and its column is NULL.
            Assert.Equal(DBNull.Value, f.Sql("SELECT id_sub_estatus FROM captura WHERE id_cuenta = @c", ("@c", run + "u1")));
        }

        /// <summary>
        /// An operator's search finds that operator's captures and those with operator 0, but not
        /// another operator's. Capture s2 belongs to operator B, so A can't see it while B can.
        /// </summary>
        [Fact]
        public async Task ObtieneCapturasCapturistas_ByAccountOrNameLeavesOutOtherOperators()
        {
            var libre = Nueva(run + "s1", "Libre Busca" + run, "03/04/2024");
            var ajena = Nueva(run + "s2", "Ajena Busca" + run, "03/04/2024");
            ajena.Capturista = f.OperadorB;
            await f.Post("Captura/InsertaCaptura", libre);
            await f.Post("Captura/InsertaCaptura", ajena);

            Assert.Equal("Libre Busca" + run, Assert.Single(await Busca(run + "s1", 1, f.OperadorA)).NombreCliente);
            // A name search on "Busca" plus the run matches "Libre Busca" plus the run, so part of
            // a name is enough to match.
            Assert.Equal(run + "s1", Assert.Single(await Busca("Busca" + run, 2, f.OperadorA)).IdCuenta);
            Assert.Empty(await Busca(run + "s2", 1, f.OperadorA));
            // NombreCapturista is filled in from the operator row the fixture inserted.
            Assert.Equal("Beto " + run, Assert.Single(await Busca(run + "s2", 1, f.OperadorB)).NombreCapturista);
        }

        /// <summary>
        /// The batch insert leaves operator 0, so operator A can still find the row. The update
        /// then assigns it to A with a May capture time, which is outside every report range.
        /// </summary>
        [Fact]
        public async Task ActualizaCaptura_SetsFollowUpFields()
        {
            await f.Post("Captura/InsertaCapturas", new[] { Nueva(run + "a1", "Actualiza " + run, "03/04/2024") });
            var captura = Assert.Single(await Busca(run + "a1", 1, f.OperadorA));

            await f.Post("Captura/ActualizaCaptura", new Captura
            {
                IdCaptura = captura.IdCaptura, IdEstatus = 3, IdSubEstatus = 2, FechaCapturista = "28/05/2024 10:00:00", Capturista = f.OperadorA, Observaciones = "cancela"
            });

            var leida = Assert.Single(await Busca(run + "a1", 1, f.OperadorA));
            Assert.Equal((3, 2, f.OperadorA, "cancela"), (leida.IdEstatus, leida.IdSubEstatus, leida.Capturista, leida.Observaciones));
            Assert.StartsWith("28/05/2024", leida.FechaCapturista);
            // The name is unchanged, so the update writes only the follow-up fields.
            Assert.Equal("Actualiza " + run, leida.NombreCliente);
        }

        /// <summary>
        /// Expects exactly the seeded status catalogue, in id order.
        /// </summary>
        [Fact]
        public async Task ObtieneEstatus_ListsCatalogue()
        {
            var estatus = await f.Client.GetFromJsonAsync<List<Estatus>>("/api/Estatus/ObtieneEstatus");
            Assert.Equal(new[] { "1 Pendiente", "2 Retenido", "3 Cancelado" }, estatus.Select(e => e.IdEstatus + " " + e.Nombre));
        }

        /// <summary>
        /// Expects exactly the seeded sub-status catalogue, in id order.
        /// </summary>
        [Fact]
        public async Task ObtieneSubEstatus_ListsCatalogue()
        {
            var estatus = await f.Client.GetFromJsonAsync<List<SubEstatus>>("/api/Estatus/ObtieneSubEstatus");
            Assert.Equal(new[] { "1 Sin contacto", "2 Contactado" }, estatus.Select(e => e.IdSubEstatus + " " + e.Nombre));
        }

        /// <summary>
        /// Activo=false is sent, yet the position reads back as active, so inserting sets it active
        /// whatever the body says.
        /// </summary>
        [Fact]
        public async Task InsertaPuesto_AddsActivePosition()
        {
            await f.Post("Puestos/InsertaPuesto", new Puestos { Puesto = "Agente " + run, Activo = false });

            var puesto = Assert.Single(await f.Post<List<Puestos>>("Puestos/ObtienePuestos", new Puestos()), p => p.Puesto == "Agente " + run);
            Assert.True(puesto.Activo);
        }

        [Fact]
        public async Task ObtienePuestos_ZeroListsAllAndIdListsOne()
        {
            await f.Post("Puestos/InsertaPuesto", new Puestos { Puesto = "Lista1 " + run });
            await f.Post("Puestos/InsertaPuesto", new Puestos { Puesto = "Lista2 " + run });

            var todos = await f.Post<List<Puestos>>("Puestos/ObtienePuestos", new Puestos { IdPuesto = 0 });
            // Filtered to this run's names because the table keeps positions from other tests and
            // earlier runs.
            var nuestros = todos.Where(p => p.Puesto.EndsWith(run) && p.Puesto.StartsWith("Lista")).ToList();
            Assert.Equal(2, nuestros.Count);

            // nuestros[1] being Lista2 relies on the full list coming back in insertion order.
            var uno = Assert.Single(await f.Post<List<Puestos>>("Puestos/ObtienePuestos", new Puestos { IdPuesto = nuestros[1].IdPuesto }));
            Assert.Equal("Lista2 " + run, uno.Puesto);
        }

        [Fact]
        public async Task ActualizaPuesto_SetsNameAndInactiveFlag()
        {
            await f.Post("Puestos/InsertaPuesto", new Puestos { Puesto = "Cambia " + run });
            var puesto = (await f.Post<List<Puestos>>("Puestos/ObtienePuestos", new Puestos())).Single(p => p.Puesto == "Cambia " + run);

            await f.Post("Puestos/ActualizaPuesto", new Puestos { IdPuesto = puesto.IdPuesto, Puesto = "Cambiado " + run, Activo = false });

            // puesto still holds the old name, but only its IdPuesto selects the row.
            var leido = Assert.Single(await f.Post<List<Puestos>>("Puestos/ObtienePuestos", puesto));
            Assert.Equal(("Cambiado " + run, false), (leido.Puesto, leido.Activo));
        }

        /// <summary>
        /// Branch A holds only operator A. Of A's four captures, only "inicio" at 24 April 00:00
        /// and "fin" at 26 April 23:30 come back, in time order. The ones at 23 April 23:59 and 27
        /// April 00:00 are left out.
        /// </summary>
        [Fact]
        public async Task ReporteCapturaDratarel_KeepsBranchAndBothEndsOfRange()
        {
            var filas = await f.Post<List<EstructuraReportes>>("Reportes/ReporteCapturaDratarel", Rango(f.SucursalA.ToString()));
            Assert.Equal(new[] { run + "inicio", run + "fin" }, filas.Select(r => r.IdCuenta));
            Assert.Equal(new[] { "Retenido", "Cancelado" }, filas.Select(r => r.Estatus));
            // IdSubEstatus 1 resolves to "Sin contacto".
            Assert.All(filas, r => Assert.Equal(("Ana " + run, "Sin contacto"), (r.NombreCapturista, r.SubEstatus)));
        }

        [Fact]
        public async Task ReporteDiario_ListsBranchesWithStatusIds()
        {
            // A capture with no status yet, in a branch of this test alone, is listed with 0.
            int sinEstatus = f.Nadie + 1;
            // The same id serves as both operator and branch, following the fixture's pattern.
            f.Sql("INSERT INTO capturistas (id_capturista, nombre, id_sucursal) VALUES (@o, @n, @o)", ("@o", sinEstatus), ("@n", "Sin " + run));
            // Written straight to the table with no status column set, and with the time in SQL's
            // year-first form.
            f.Sql("INSERT INTO captura (id_cuenta, capturista, fecha_capturista) VALUES (@c, @o, '2024-04-25 13:00:00')", ("@c", run + "nulo"), ("@o", sinEstatus));
            // Three branches are asked for in one call. Rows come back ordered by capture time
            // across branches (24th, 25th at noon, 25th at 13:00, 26th), and the capture without a
            // status reports IdEstatus 0.
            var filas = await f.Post<List<EstructuraReportes>>("Reportes/ReporteDiario", Rango(f.SucursalA + "," + f.SucursalB + "," + sinEstatus));
            Assert.Equal(new[] { run + "inicio 2", run + "otra 2", run + "nulo 0", run + "fin 3" }, filas.Select(r => r.IdCuenta + " " + r.IdEstatus));
        }

        [Fact]
        public async Task ReporteCaptura_ListsOperatorCaptures()
        {
            // Only the operator filter is set, and IdSucursales stays null.
            var filas = await f.Post<List<EstructuraReportes>>("Reportes/ReporteCaptura", Rango(capturista: f.OperadorA));
            Assert.Equal(new[] { run + "inicio Retenido", run + "fin Cancelado" }, filas.Select(r => r.IdCuenta + " " + r.Estatus));
            // The capture time of "fin" comes back as day-first text.
            Assert.StartsWith("26/04/2024", filas[1].FechaCapturista);
        }

        [Fact]
        public async Task ReporteEjecutivos_CountsPerOperator()
        {
            // In range, Ana has two captures (inicio and fin) and Beto one; Cuenta carries the
            // count as text.
            var filas = await f.Post<List<Ejecutivos>>("Reportes/ReporteEjecutivos", Rango(f.SucursalA + "," + f.SucursalB));
            Assert.Equal(new[] { "Ana " + run + " 2", "Beto " + run + " 1" }, filas.Select(r => r.Nombre + " " + r.Cuenta));
        }

        [Fact]
        public async Task PromedioRetencion_IsPercentageRetainedAndZeroWithoutCaptures()
        {
            // Operator A has two captures in range and one of them is Retenido, so 1 / 2 × 100 =
            // 50. Nadie has no captures and gets 0.
            Assert.Equal(50, (await f.Post<PromedioReporte>("Reportes/PromedioRetencion", Rango(capturista: f.OperadorA))).Promedio);
            Assert.Equal(0, (await f.Post<PromedioReporte>("Reportes/PromedioRetencion", Rango(capturista: f.Nadie))).Promedio);
        }

        [Fact]
        public async Task ObtieneRetencion_CountsRetained()
        {
            // The retained count travels in the same Promedio field, giving 1 for A.
            Assert.Equal(1, (await f.Post<PromedioReporte>("Reportes/ObtieneRetencion", Rango(capturista: f.OperadorA))).Promedio);
        }

        [Fact]
        public async Task CuentaCaptura_CountsWorkedCaptures()
        {
            // Counts A's two in-range captures, the retained one and the cancelled one alike.
            Assert.Equal(2, (await f.Post<PromedioReporte>("Reportes/CuentaCaptura", Rango(capturista: f.OperadorA))).Promedio);
        }
    }
}
