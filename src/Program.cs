/*
 * Starts a web API whose routes each hand a JSON body, or nothing for the two status lists,
 * straight to one method of four shared data contexts and return that method's result as the
 * response. Capture searches and reports are POST routes too, so their parameters travel in the
 * body rather than the query string. The culture line runs before the host is built, so threads
 * started afterwards default to es-MX.
 */
using Api.Context;
using Api.Models.Captura;
using Api.Models.Puestos;
using Api.Models.Reportes;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;
using System.Globalization;

// The contexts read and write dates as text in the current culture; they expect es-MX.
CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("es-MX");

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

// Each call opens its own connection, so one instance of each context serves every request.
string connectionString = app.Configuration.GetConnectionString("DefaultConnection");
// The four contexts are built once from the DefaultConnection string before any route is mapped,
// and the lambdas below capture them.
var captura = new CapturaContext(connectionString);
var estatus = new EstatusContext(connectionString);
var puestos = new PuestosContext(connectionString);
var reportes = new ReportesContext(connectionString);

// The body binds as a JSON array, and the whole list goes to one call.
app.MapPost("/api/Captura/InsertaCapturas", (List<Captura> capturas) => captura.InsertaCapturas(capturas));
app.MapPost("/api/Captura/InsertaCaptura", (Captura c) => captura.InsertaCaptura(c));
app.MapPost("/api/Captura/ObtieneCapturasCapturistas", (BusquedaCaptura b) => captura.ObtieneCapturasCapturistas(b));
app.MapPost("/api/Captura/ActualizaCaptura", (Captura c) => captura.ActualizaCaptura(c));

app.MapGet("/api/Estatus/ObtieneEstatus", () => estatus.ObtieneEstatus());
app.MapGet("/api/Estatus/ObtieneSubEstatus", () => estatus.ObtieneSubEstatus());

app.MapPost("/api/Puestos/ObtienePuestos", (Puestos p) => puestos.ObtienePuestos(p));
app.MapPost("/api/Puestos/InsertaPuesto", (Puestos p) => puestos.InsertaPuesto(p));
app.MapPost("/api/Puestos/ActualizaPuesto", (Puestos p) => puestos.ActualizaPuesto(p));

// All seven report routes take the same ParametrosReportes body.
app.MapPost("/api/Reportes/ReporteCapturaDratarel", (ParametrosReportes p) => reportes.ReporteCapturaDratarel(p));
app.MapPost("/api/Reportes/ReporteDiario", (ParametrosReportes p) => reportes.ReporteDiario(p));
app.MapPost("/api/Reportes/ReporteCaptura", (ParametrosReportes p) => reportes.ReporteCaptura(p));
app.MapPost("/api/Reportes/ReporteEjecutivos", (ParametrosReportes p) => reportes.ReporteEjecutivos(p));
app.MapPost("/api/Reportes/PromedioRetencion", (ParametrosReportes p) => reportes.PromedioRetencion(p));
app.MapPost("/api/Reportes/ObtieneRetencion", (ParametrosReportes p) => reportes.ObtieneRetencion(p));
app.MapPost("/api/Reportes/CuentaCaptura", (ParametrosReportes p) => reportes.CuentaCaptura(p));

// Blocks until the host shuts down.
app.Run();
