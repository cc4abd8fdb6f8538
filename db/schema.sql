-- Tables and stored procedures that src/Context calls. Safe to load again: data stays.
-- A capture is worked in a range when DATE(fecha_capturista) lies in it, both days included;
-- its branch is its operator's id_sucursal.

CREATE TABLE IF NOT EXISTS estatus (
  id_estatus INT PRIMARY KEY,
  nombre VARCHAR(100) NOT NULL
);
INSERT IGNORE INTO estatus (id_estatus, nombre) VALUES (1, 'Pendiente'), (2, 'Retenido'), (3, 'Cancelado');

CREATE TABLE IF NOT EXISTS sub_estatus (
  id_sub_estatus INT PRIMARY KEY,
  nombre VARCHAR(100) NOT NULL
);
INSERT IGNORE INTO sub_estatus (id_sub_estatus, nombre) VALUES (1, 'Sin contacto'), (2, 'Contactado');

-- activo is INT, not TINYINT(1): PuestosContext compares its text with "1".
CREATE TABLE IF NOT EXISTS puestos (
  id_puesto INT AUTO_INCREMENT PRIMARY KEY,
  puesto VARCHAR(100) NOT NULL,
  activo INT NOT NULL DEFAULT 1
);

-- The operators; they are added outside this program.
CREATE TABLE IF NOT EXISTS capturistas (
  id_capturista INT PRIMARY KEY,
  nombre VARCHAR(200) NOT NULL,
  id_sucursal INT NOT NULL
);

CREATE TABLE IF NOT EXISTS captura (
  id_captura INT AUTO_INCREMENT PRIMARY KEY,
  id_cuenta VARCHAR(50) NULL,
  nombre_cliente VARCHAR(200) NULL,
  producto VARCHAR(100) NULL,
  ultimos_digitos VARCHAR(20) NULL,
  fecha_cobro DATETIME NULL,
  alta_renovacion VARCHAR(50) NULL,
  correo VARCHAR(200) NULL,
  RFC VARCHAR(20) NULL,
  telefono VARCHAR(30) NULL,
  canal_venta VARCHAR(100) NULL,
  fin_programa DATETIME NULL,
  fecha_informacion DATETIME NULL,
  meses_restantes VARCHAR(20) NULL,
  monto_cobrado INT,
  linea_credito INT,
  observaciones VARCHAR(1000) NULL,
  id_estatus INT,
  id_sub_estatus INT NULL,
  fecha_corte DATETIME NULL,
  fecha_capturista DATETIME NULL,
  capturista INT NULL,
  fecha_alta DATETIME NULL,
  es_icr VARCHAR(10) NULL
);

DROP PROCEDURE IF EXISTS sp_inserta_captura;
CREATE PROCEDURE sp_inserta_captura(
  p_id_cuenta VARCHAR(50), p_nombre_cliente VARCHAR(200), p_producto VARCHAR(100),
  p_ultimos_digitos VARCHAR(20), p_fecha_cobro DATETIME, p_alta_renovacion VARCHAR(50),
  p_correo VARCHAR(200), p_RFC VARCHAR(20), p_telefono VARCHAR(30), p_canal_venta VARCHAR(100),
  p_fin_programa DATETIME, p_fecha_informacion DATETIME, p_meses_restantes VARCHAR(20),
  p_monto_cobrado INT, p_linea_credito INT, p_observaciones VARCHAR(1000), p_id_estatus INT,
  p_id_sub_estatus INT, p_fecha_corte DATETIME, p_fecha_capturista DATETIME, p_capturista INT,
  p_fecha_alta DATETIME, p_es_icr VARCHAR(10))
  INSERT INTO captura (id_cuenta, nombre_cliente, producto, ultimos_digitos, fecha_cobro,
    alta_renovacion, correo, RFC, telefono, canal_venta, fin_programa, fecha_informacion,
    meses_restantes, monto_cobrado, linea_credito, observaciones, id_estatus, id_sub_estatus,
    fecha_corte, fecha_capturista, capturista, fecha_alta, es_icr)
  VALUES (p_id_cuenta, p_nombre_cliente, p_producto, p_ultimos_digitos, p_fecha_cobro,
    p_alta_renovacion, p_correo, p_RFC, p_telefono, p_canal_venta, p_fin_programa,
    p_fecha_informacion, p_meses_restantes, p_monto_cobrado, p_linea_credito, p_observaciones,
    p_id_estatus, p_id_sub_estatus, p_fecha_corte, p_fecha_capturista, p_capturista, p_fecha_alta,
    p_es_icr);

-- p_tipo 1 searches the account, 2 part of the name; captures held by another operator are left out.
DROP PROCEDURE IF EXISTS sp_obtiene_capturas_capturista;
CREATE PROCEDURE sp_obtiene_capturas_capturista(p_indicador VARCHAR(200), p_tipo INT, p_capturista INT)
  SELECT c.*, k.nombre AS nombre_capturista
  FROM captura c LEFT JOIN capturistas k ON k.id_capturista = c.capturista
  WHERE ((p_tipo = 1 AND c.id_cuenta = p_indicador)
      OR (p_tipo = 2 AND c.nombre_cliente LIKE CONCAT('%', p_indicador, '%')))
    AND (c.capturista IS NULL OR c.capturista = 0 OR c.capturista = p_capturista);

DROP PROCEDURE IF EXISTS sp_actualiza_captura;
CREATE PROCEDURE sp_actualiza_captura(p_id_captura INT, p_id_estatus INT, p_id_sub_estatus INT,
  p_fecha_capturista DATETIME, p_capturista INT, p_observaciones VARCHAR(1000))
  UPDATE captura SET id_estatus = p_id_estatus, id_sub_estatus = p_id_sub_estatus,
    fecha_capturista = p_fecha_capturista, capturista = p_capturista, observaciones = p_observaciones
  WHERE id_captura = p_id_captura;

DROP PROCEDURE IF EXISTS sp_obtiene_estatus;
CREATE PROCEDURE sp_obtiene_estatus()
  SELECT id_estatus, nombre FROM estatus ORDER BY id_estatus;

DROP PROCEDURE IF EXISTS sp_obtiene_sub_estatus;
CREATE PROCEDURE sp_obtiene_sub_estatus()
  SELECT id_sub_estatus, nombre FROM sub_estatus ORDER BY id_sub_estatus;

-- p_id_puesto 0 lists every position.
DROP PROCEDURE IF EXISTS sp_obtiene_puestos;
CREATE PROCEDURE sp_obtiene_puestos(p_id_puesto INT)
  SELECT id_puesto, puesto, activo FROM puestos
  WHERE p_id_puesto = 0 OR id_puesto = p_id_puesto ORDER BY id_puesto;

DROP PROCEDURE IF EXISTS sp_inserta_puestos;
CREATE PROCEDURE sp_inserta_puestos(p_puesto VARCHAR(100))
  INSERT INTO puestos (puesto, activo) VALUES (p_puesto, 1);

DROP PROCEDURE IF EXISTS sp_actualiza_puestos;
CREATE PROCEDURE sp_actualiza_puestos(p_id_puesto INT, p_puesto VARCHAR(100), p_activo INT)
  UPDATE puestos SET puesto = p_puesto, activo = p_activo WHERE id_puesto = p_id_puesto;

-- p_id_sucursales is a comma-separated list of branch ids, such as '1,2'.
DROP PROCEDURE IF EXISTS sp_reporte_diario;
CREATE PROCEDURE sp_reporte_diario(p_fecha_inicio DATE, p_fecha_fin DATE, p_id_sucursales VARCHAR(1000))
  SELECT c.id_cuenta, c.nombre_cliente, c.producto, c.ultimos_digitos, c.fecha_cobro,
    c.alta_renovacion, c.correo, c.RFC, c.telefono, c.canal_venta, c.fin_programa,
    c.fecha_informacion, c.meses_restantes, c.monto_cobrado, c.linea_credito, c.observaciones,
    c.id_estatus, c.fecha_capturista, k.nombre AS nombre_capturista, e.nombre AS estatus,
    s.nombre AS sub_estatus, c.fecha_corte, c.es_icr
  FROM captura c
    JOIN capturistas k ON k.id_capturista = c.capturista
    LEFT JOIN estatus e ON e.id_estatus = c.id_estatus
    LEFT JOIN sub_estatus s ON s.id_sub_estatus = c.id_sub_estatus
  WHERE DATE(c.fecha_capturista) BETWEEN p_fecha_inicio AND p_fecha_fin
    AND FIND_IN_SET(k.id_sucursal, p_id_sucursales)
  ORDER BY c.fecha_capturista, c.id_captura;

DROP PROCEDURE IF EXISTS sp_reporte_captura_general;
CREATE PROCEDURE sp_reporte_captura_general(p_fecha_inicio DATE, p_fecha_fin DATE, p_id_sucursales VARCHAR(1000))
  CALL sp_reporte_diario(p_fecha_inicio, p_fecha_fin, p_id_sucursales);

DROP PROCEDURE IF EXISTS sp_reporte_captura;
CREATE PROCEDURE sp_reporte_captura(p_fecha_inicio DATE, p_fecha_fin DATE, p_capturista INT)
  SELECT c.id_cuenta, c.nombre_cliente, e.nombre AS estatus, c.observaciones, c.fecha_capturista
  FROM captura c LEFT JOIN estatus e ON e.id_estatus = c.id_estatus
  WHERE c.capturista = p_capturista
    AND DATE(c.fecha_capturista) BETWEEN p_fecha_inicio AND p_fecha_fin
  ORDER BY c.fecha_capturista, c.id_captura;

DROP PROCEDURE IF EXISTS sp_reporte_ejecutivos;
CREATE PROCEDURE sp_reporte_ejecutivos(p_fecha_inicio DATE, p_fecha_fin DATE, p_id_sucursales VARCHAR(1000))
  SELECT k.nombre, COUNT(*) AS cuenta
  FROM captura c JOIN capturistas k ON k.id_capturista = c.capturista
  WHERE DATE(c.fecha_capturista) BETWEEN p_fecha_inicio AND p_fecha_fin
    AND FIND_IN_SET(k.id_sucursal, p_id_sucursales)
  GROUP BY k.id_capturista, k.nombre
  ORDER BY k.nombre;

-- ReportesContext binds the operator to p_id_sucursales in the three procedures below.
-- p_tipo is the status that counts as retained.
DROP PROCEDURE IF EXISTS sp_promedio_retencion;
CREATE PROCEDURE sp_promedio_retencion(p_fecha_inicio DATE, p_fecha_fin DATE, p_id_sucursales INT, p_tipo INT)
  SELECT 100 * SUM(id_estatus = p_tipo) / NULLIF(COUNT(*), 0) AS promedio
  FROM captura
  WHERE capturista = p_id_sucursales
    AND DATE(fecha_capturista) BETWEEN p_fecha_inicio AND p_fecha_fin;

DROP PROCEDURE IF EXISTS sp_obtiene_retencion;
CREATE PROCEDURE sp_obtiene_retencion(p_fecha_inicio DATE, p_fecha_fin DATE, p_id_sucursales INT, p_tipo INT)
  SELECT COUNT(*) AS promedio
  FROM captura
  WHERE capturista = p_id_sucursales AND id_estatus = p_tipo
    AND DATE(fecha_capturista) BETWEEN p_fecha_inicio AND p_fecha_fin;

DROP PROCEDURE IF EXISTS sp_obtiene_cuenta_captura;
CREATE PROCEDURE sp_obtiene_cuenta_captura(p_fecha_inicio DATE, p_fecha_fin DATE, p_id_sucursales INT)
  SELECT COUNT(*) AS cuenta
  FROM captura
  WHERE capturista = p_id_sucursales
    AND DATE(fecha_capturista) BETWEEN p_fecha_inicio AND p_fecha_fin;
