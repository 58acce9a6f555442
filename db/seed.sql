-- Indicadores: minimal data the code needs. Load after schema.sql.

-- Parametros: 2 = AES key (exactly 16 ASCII chars), 3 = folio counter (seeded sheets use 1001-1005).
INSERT INTO parametros (idparametro, valor, descripcion, activo) VALUES
 (2, NULL, 'Ind1cad0r3sClav3', true),
 (3, 1005, 'Folio consecutivo de fichas', true);

-- Catalogs (all active: every controller lists activo/estatus = true only)
INSERT INTO cat_secretarias (idsecretaria, descripcion, estatus) VALUES
 (13, 'Secretaría de Administración', true),
 (14, 'Secretaría de Obras Públicas', true),
 (15, 'Tesorería Municipal', true);
INSERT INTO cat_direcciones (iddireccion, descripcion, abrev, estatus, idsecretaria, orden) VALUES
 (1, 'Dirección de Recursos Humanos', 'DRH', true, 13, 1),
 (2, 'Dirección de Tecnologías de la Información', 'DTI', true, 13, 2),
 (3, 'Dirección de Obras', 'DO', true, 14, 3),
 (4, 'Dirección de Mantenimiento Urbano', 'DMU', true, 14, 4),
 (5, 'Dirección de Ingresos', 'DI', true, 15, 5),
 (6, 'Dirección de Egresos', 'DE', true, 15, 6);
INSERT INTO cat_categoria (idcategoria, descripcion, activo) VALUES
 (1, 'PMD', true), (2, 'PP', true), (3, 'POA', true);
INSERT INTO cat_metodocalc (idmetcal, descripcion, activo) VALUES
 (1, 'Porcentaje de avance (V1/V2)*100', true),
 (2, 'Tasa de variación ((V1/V2)-1)*100', true),
 (3, 'Promedio (V1/V2)', true);
-- 3/4/5 are the PMD frequencies (PlanMunicipal: 3 quarterly, 4 half-yearly, 5 yearly)
INSERT INTO cat_frecuenciamed (idfrecuencia, descripcion, activo) VALUES
 (1, 'Mensual', true), (2, 'Bimestral', true), (3, 'Trimestral', true), (4, 'Semestral', true), (5, 'Anual', true);
INSERT INTO cat_dimensionind (iddimensind, descripcion, activo) VALUES
 (1, 'Eficacia', true), (2, 'Eficiencia', true), (3, 'Calidad', true), (4, 'Economía', true);
INSERT INTO cat_sentidoind (idsentido, descripcion, activo) VALUES
 (1, 'Ascendente', true), (2, 'Descendente', true);
-- ids as ArbolController writes them (1 actividad, 2 componente, 3 fin, 4 propósito);
-- doble = 1: offered when Ficha/GetNivelObjetivos|GetTipoIndicador get dolbe = 3 (POA)
INSERT INTO cat_nivobjetiv (idnivelobj, descripcion, activo, doble) VALUES
 (1, 'Actividad', true, 1), (2, 'Componente', true, 1), (3, 'Fin', true, 0), (4, 'Propósito', true, 0);
INSERT INTO cat_tipoindicador (idtipoind, descripcion, activo, doble) VALUES
 (1, 'Estratégico', true, 0), (2, 'Gestión', true, 1);
INSERT INTO cat_eje_estrat (ideje, descripcion, activo) VALUES
 (1, 'Eje 1. Gobierno eficiente y transparente', true),
 (2, 'Eje 2. Desarrollo urbano sostenible', true),
 (3, 'Eje 3. Finanzas sanas', true);
INSERT INTO cat_obj_estrat (idobjetiv, descripcion, activo, ideje) VALUES
 (1, 'Profesionalizar al personal municipal', true, 1),
 (2, 'Digitalizar los trámites municipales', true, 1),
 (3, 'Mantener en buen estado la red vial', true, 2),
 (4, 'Incrementar la recaudación propia', true, 3);
INSERT INTO cat_progpres (idpp, descripcion, activo, idsecretaria) VALUES
 (1, 'E001 Administración de recursos humanos', true, 13),
 (2, 'E002 Gobierno digital', true, 13),
 (3, 'K001 Infraestructura vial', true, 14),
 (4, 'E003 Recaudación de ingresos', true, 15);
INSERT INTO cat_capgasto (idcap, descripcion, activo) VALUES
 (1, '1000 Servicios personales', true), (2, '2000 Materiales y suministros', true),
 (3, '3000 Servicios generales', true), (4, '5000 Bienes muebles e intangibles', true),
 (5, '6000 Inversión pública', true);
INSERT INTO cat_estatus (idestatus, descripcion, activo) VALUES
 (0, 'Sin validar', true), (1, 'Validado', true), (2, 'Rechazado', true);

-- Users: group 1 passes every [Autorizacion]; group 2 needs permiso rows; group 6 sees "Por definir"
INSERT INTO grupo (idgrupo, descripcion, activo) VALUES
 (1, 'Administrador', true), (2, 'Capturista', true), (6, 'Por definir', true);
INSERT INTO empleado (idempleado, nombre, apellidopaterno, apellidomaterno, activo, fecha, iddireccion) VALUES
 (1, 'Usuario', 'Ejemplo', '', true, LOCALTIMESTAMP(0), 1),
 (2, 'Capturista', 'Uno', '', true, LOCALTIMESTAMP(0), 1);
-- password stays empty: the directory (Samba AD) checks it
INSERT INTO acceso (idacceso, usuario, fecha, idempleado, idgrupo, password) VALUES
 (1, 'usuario@correo.example', LOCALTIMESTAMP(0), 1, 1, ''),
 (2, 'capturista', LOCALTIMESTAMP(0), 2, 2, '');

-- Resources: controller carries the "Controller" suffix (Models/Sistema/Autorizacion.cs)
INSERT INTO recurso (idrecurso, url, controller, action, activo) VALUES
 (1, '/Home/Index', 'HomeController', 'Index', true),
 (2, '/Home/BarChart', 'HomeController', 'BarChart', true),
 (3, '/Calendario/Lista', 'CalendarioController', 'Lista', true),
 (4, '/Calendario/ListaPp', 'CalendarioController', 'ListaPp', true),
 (5, '/Calendario/Plantilla', 'CalendarioController', 'Plantilla', true),
 (6, '/Calendario/EditaPlantilla', 'CalendarioController', 'EditaPlantilla', true),
 (7, '/Calendario/PlantillaPorcentaje', 'CalendarioController', 'PlantillaPorcentaje', true),
 (8, '/Ficha/Completa', 'FichaController', 'Completa', true),
 (9, '/Ficha/Editar', 'FichaController', 'Editar', true),
 (10, '/Ficha/Vista', 'FichaController', 'Vista', true),
 (11, '/Ficha/ListaPlantillas', 'FichaController', 'ListaPlantillas', true),
 (12, '/Arbol/Objetivos', 'ArbolController', 'Objetivos', true),
 (13, '/Arbol/ArbolFicha', 'ArbolController', 'ArbolFicha', true),
 (14, '/Categoria/Inicio', 'CategoriaController', 'Inicio', true),
 (15, '/DimensionIndicador/Inicio', 'DimensionIndicadorController', 'Inicio', true),
 (16, '/Direcciones/Inicio', 'DireccionesController', 'Inicio', true),
 (17, '/FrecuenciaMed/Inicio', 'FrecuenciaMedController', 'Inicio', true),
 (18, '/MetodoCalculo/Inicio', 'MetodoCalculoController', 'Inicio', true),
 (19, '/NivelObjetivo/Inicio', 'NivelObjetivoController', 'Inicio', true),
 (20, '/ObjetivoEstrategico/Inicio', 'ObjetivoEstrategicoController', 'Inicio', true),
 (21, '/Secretarias/Inicio', 'SecretariasController', 'Inicio', true),
 (22, '/SentidoIndicador/Inicio', 'SentidoIndicadorController', 'Inicio', true),
 (23, '/Bitacora/Index', 'BitacoraController', 'Index', true);
-- group 2: dashboard, sheet lists/forms, progress capture, tree; NOT catalogs (14-22) nor Bitacora (23).
-- group 6: Home/Index only (without it Home/Index redirects to itself).
INSERT INTO permiso (idpermiso, idgrupo, idrecurso)
 SELECT r, 2, r FROM generate_series(1, 13) r;
INSERT INTO permiso (idpermiso, idgrupo, idrecurso) VALUES (14, 6, 1);

-- Bitacora/GetData templates (BitacoraController: Find(1) = monthly progress, Find(2) = sheet)
INSERT INTO tb_htmls (idhtml, cuerpo, activo, descripcion) VALUES
(1, '<table class="table table-bordered table-sm"><thead><tr><th colspan="2">@Titulo (registro @Id)</th></tr></thead><tbody>
<tr><td>Valor real del mes (V1)</td><td>@RV1</td></tr>
<tr><td>Valor programado del mes (V2)</td><td>@PV2</td></tr>
<tr><td>Real acumulado (V1)</td><td>@ARV1</td></tr>
<tr><td>Programado acumulado (V2)</td><td>@APV2</td></tr>
<tr><td>Avance del mes %</td><td>@Avance</td></tr>
<tr><td>Avance acumulado al mes %</td><td>@AMes</td></tr>
<tr><td>Avance anual %</td><td>@AAnio</td></tr>
<tr><td>Fecha</td><td>@date</td></tr></tbody></table>', true, 'Detalle mensual de avance'),
(2, '<table class="table table-bordered table-sm"><thead><tr><th colspan="2">@Titulo (ficha @Id)</th></tr></thead><tbody>
<tr><td>Categoría</td><td>@Cat</td></tr>
<tr><td>Secretaría</td><td>@Secr</td></tr>
<tr><td>Dirección</td><td>@Dire</td></tr>
<tr><td>Eje estratégico</td><td>@Eje</td></tr>
<tr><td>Objetivo estratégico</td><td>@Objetivo</td></tr>
<tr><td>Programa presupuestario</td><td>@NombProg</td></tr>
<tr><td>Nombre del indicador</td><td>@Actividad</td></tr>
<tr><td>Resumen narrativo</td><td>@Def</td></tr>
<tr><td>Nivel del objetivo</td><td>@Nivel</td></tr>
<tr><td>Método de cálculo</td><td>@TipoC</td></tr>
<tr><td>Variable 1</td><td>@v1</td></tr>
<tr><td>Variable 2</td><td>@v2</td></tr>
<tr><td>Tipo de indicador</td><td>@TipInd</td></tr>
<tr><td>Dimensión</td><td>@DimInd</td></tr>
<tr><td>Frecuencia de medición</td><td>@FrecMed</td></tr>
<tr><td>Meta institucional</td><td>@MetaPorc</td></tr>
<tr><td>Unidad de medida</td><td>@UnidMed</td></tr>
<tr><td>Meta</td><td>@Meta</td></tr>
<tr><td>Valor programado</td><td>@VP</td></tr>
<tr><td>Valor en cantidad</td><td>@VC</td></tr>
<tr><td>Año</td><td>@Anio</td></tr>
<tr><td>Medios de verificación</td><td>@Evidencia</td></tr>
<tr><td>Fecha</td><td>@date</td></tr></tbody></table>', true, 'Ficha técnica del indicador');

-- Sheets: 1-3 POA (idcategoria 3, calendario.idarbol 0), 4-5 PP (idcategoria 2, idarbol 1).
-- Last reported avancemesrep: 1 -> 45 (riesgo), 2 -> 65 (progreso), 3 -> 90 (aceptable),
-- 4 -> 85 (aceptable), 5 -> none (no programado).
INSERT INTO tb_ficha (idficha, idcategoria, idsecretaria, iddireccion, idobjetiv, nombindi, descindicador,
  idnivelobj, obj_resnarr, idtipoind, iddimensind, idfrecuencia, unidadmedidavalor, metavalor, anio,
  idsentido, idestatus, verde, amarillo, rojo, mediosverificacion, fecharegistro, activo, usuario,
  idmetcal, variable1, variable2, supuestos, idejecutora, valorcant, orden, folio, contador, idcap, idpp, porcentaje)
SELECT v.id, v.cat, v.sec, v.dir, v.obj, v.nom, 'Mide ' || lower(v.nom), v.niv, v.res, v.tipo, 1, 1, v.um, '240',
  EXTRACT(YEAR FROM LOCALTIMESTAMP)::int, 1, 1, '>=80%', '>50% & <80%', '<=50%', 'Reporte mensual de la dirección',
  LOCALTIMESTAMP(0), true, v.usr, v.met, v.um || ' realizadas', v.um || ' programadas', 'Se cuenta con presupuesto',
  v.dir, '240', v.ord, 1000 + v.id, v.cont, 1, v.pp, false
FROM (VALUES
 (1, 3, 13, 1, 1, 'Capacitaciones impartidas al personal', 1, 'Personal capacitado', 2, 'Capacitaciones', 2, 1, NULL, 1, 1),
 (2, 3, 13, 2, 2, 'Trámites digitalizados', 1, 'Trámites en línea', 2, 'Trámites', 2, 1, NULL, 1, 2),
 (3, 3, 14, 3, 3, 'Metros cuadrados de bacheo', 1, 'Calles rehabilitadas', 2, 'Metros cuadrados', 1, 1, NULL, 1, 3),
 (4, 2, 13, 1, 1, 'Tasa de variación del personal certificado', 3, 'Contribuir a un gobierno eficiente', 1, 'Personas', 2, 2, '1', 2, 1),
 (5, 2, 13, 1, 1, 'Porcentaje de áreas con plantilla actualizada', 4, 'Las áreas cuentan con plantilla actualizada', 1, 'Áreas', 2, 1, '2', 3, 1)
) AS v(id, cat, sec, dir, obj, nom, niv, res, tipo, um, usr, met, ord, cont, pp);

INSERT INTO tb_calendario (idcalendario, enero, febrero, marzo, abril, mayo, junio, julio, agosto, septiembre,
  octubre, noviembre, diciembre, montosoli, idficha, idestatus, idusuario, idobjetiv, meta, unidadmedidameta,
  activo, idsecretaria, iddireccion, porcentaje, idarbol, padre, cambio, orden, folio, fecharegistro)
SELECT f.idficha, '20', '20', '20', '20', '20', '20', '20', '20', '20', '20', '20', '20', '50000',
  f.idficha, 1, f.usuario, f.idobjetiv, f.metavalor, f.unidadmedidavalor, true, f.idsecretaria, f.iddireccion,
  false, CASE WHEN f.idcategoria = 2 THEN 1 ELSE 0 END, NULL, false, f.orden, f.folio, LOCALTIMESTAMP(0)
FROM tb_ficha f;

-- 12 months per calendar, shaped like FichaController.CreateCalendario (descmes En..Dc, nomes 01..12,
-- v2p monthly / av2p cumulative plan, month 1 avancemesrep/avanceanio '' until reported);
-- months 1-3 reported with v1r = 20 * pct / 100.
INSERT INTO detallecalendario (idcalendario, descmes, v1r, v2p, av1r, av2p, avance, avancemesrep, avanceanio,
  comentarios, mescurso, anio, nomes, capturado)
SELECT c.idcal, (ARRAY['En','Fb','Mz','Ab','My','Jn','Jl','Ag','Sp','Oc','Nv','Dc'])[m],
  CASE WHEN rep THEN (c.pct / 5)::text END, '20',
  CASE WHEN rep THEN (c.pct / 5 * m)::text END, (20 * m)::text,
  CASE WHEN rep THEN c.pct::text ELSE '' END,
  CASE WHEN rep THEN c.pct::text WHEN m = 1 THEN '' END,
  CASE WHEN rep THEN round(c.pct / 5.0 * m * 100 / 240, 2)::text WHEN m = 1 THEN '' END,
  NULL, true, EXTRACT(YEAR FROM LOCALTIMESTAMP)::int, lpad(m::text, 2, '0'), true
FROM (VALUES (1, 45), (2, 65), (3, 90), (4, 85), (5, NULL)) AS c(idcal, pct),
  generate_series(1, 12) AS m,
  LATERAL (SELECT c.pct IS NOT NULL AND m <= 3 AS rep) r
ORDER BY c.idcal, m;

-- Objective tree of the PP sheets (Arbol/ArbolFicha, Home/ValidaFicha)
INSERT INTO tb_arbol (idarbol, fecharegistro, activo, fechaupdate, cambio, idpp) VALUES
 (1, LOCALTIMESTAMP(0), true, LOCALTIMESTAMP(0), false, 1);
INSERT INTO tb_arbolobjet (idarbolobj, idarbol, descripcion, idcampo, fila, idnivelobj, creado, idcalendario, orden) VALUES
 (1, 1, 'Contribuir a un gobierno eficiente', 'fin1', 'fin', 3, true, 4, '1'),
 (2, 1, 'Las áreas cuentan con plantilla actualizada', 'proposito1', 'proposito', 4, true, 5, '2');

-- Municipal plan (schema pmd): one half-yearly indicator with the rows PlanMunicipal/NuevoRegistro writes
INSERT INTO pmd.tb_indicador (idindicador, idfrecuencia, ideje, idsecretaria, programa, nombreindicador, lineabase,
  aniobase, meta, idsentido, resultado, resulvariacion, observaciones, medioverificacion, path, fecharegistro,
  idacceso, activo, borrado, aniometa, guids, nombrearchivo, tipo, descindicador, idobjetiv, obj_resnarr)
VALUES (1, 4, 1, 13, 'E002 Gobierno digital', 'Porcentaje de trámites en línea', 20, 2021, 60, 1, NULL, NULL, '',
  'Reporte del portal de trámites', NULL, LOCALTIMESTAMP(0), 1, true, false, 2024,
  'a1b2c3d4-0000-4000-8000-000000000001', NULL, NULL, 'Trámites disponibles en línea entre trámites totales', 2,
  'Digitalizar los trámites municipales');
INSERT INTO pmd.detalleindicador (idindicador, resultado, resulvariacion, observaciones, mescurso, activo,
  fecharegistro, guid, descmes)
SELECT 1, 0, 0, '', v.m, true, LOCALTIMESTAMP(0), ('a1b2c3d4-0000-4000-8000-00000000010' || v.n)::uuid, v.d
FROM (VALUES (1, 6, 'Jn2022'), (2, 12, 'Dc2022'), (3, 6, 'Jn2023'), (4, 12, 'Dc2023')) AS v(n, m, d);

-- Reset every serial sequence past the explicit ids
DO $$
DECLARE r record;
BEGIN
  FOR r IN SELECT table_schema, table_name, column_name FROM information_schema.columns
           WHERE table_schema IN ('public', 'pmd') AND column_default LIKE 'nextval(%' LOOP
    EXECUTE format('SELECT setval(pg_get_serial_sequence(%L, %L), COALESCE((SELECT max(%I) FROM %I.%I), 0) + 1, false)',
                   r.table_schema || '.' || r.table_name, r.column_name, r.column_name, r.table_schema, r.table_name);
  END LOOP;
END $$;
