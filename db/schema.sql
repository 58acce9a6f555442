-- Indicadores: one table per [Table] entity of src/Models/{Tablas,Catalogos,SistemaPostgreSql,PDM}.
-- Column names = property names; keys are serial; no navigation columns: every navigation
-- property has its FK property in the class (EF6 finds it by the target's key name).
-- FK constraints only where the code always writes an existing parent (ids 0 and soft deletes
-- elsewhere would trip them).

-- schema public exists in every new database
CREATE SCHEMA IF NOT EXISTS pmd;

-- Sistema (Models/SistemaPostgreSql/Acceso.cs)
CREATE TABLE public.grupo (
  idgrupo serial PRIMARY KEY,
  descripcion text,
  activo boolean NOT NULL
);
CREATE TABLE public.empleado (
  idempleado serial PRIMARY KEY,
  nombre text,
  apellidopaterno text,
  apellidomaterno text,
  activo boolean NOT NULL,
  fecha timestamp NOT NULL,
  iddireccion integer
);
CREATE TABLE public.acceso (
  idacceso serial PRIMARY KEY,
  usuario text,
  fecha timestamp NOT NULL,
  idempleado integer NOT NULL,
  idgrupo integer NOT NULL,
  password text
);
CREATE TABLE public.bitacoramovimiento (
  id serial PRIMARY KEY,
  fecha timestamp NOT NULL,
  idacceso integer NOT NULL,
  sentencia text,
  componente text,
  parametro text,
  json boolean NOT NULL,
  tipo integer NOT NULL
);
CREATE TABLE public.modulo (
  idmodulo serial PRIMARY KEY,
  nombre text
);
CREATE TABLE public.parametros (
  idparametro serial PRIMARY KEY,
  valor bigint,
  descripcion text,
  activo boolean NOT NULL
);
CREATE TABLE public.recurso (
  idrecurso serial PRIMARY KEY,
  url text,
  controller text,
  action text,
  activo boolean NOT NULL
);
CREATE TABLE public.permiso (
  idpermiso serial PRIMARY KEY,
  idgrupo integer NOT NULL REFERENCES public.grupo,
  idrecurso integer NOT NULL REFERENCES public.recurso
);
CREATE TABLE public.tb_htmls (
  idhtml serial PRIMARY KEY,
  cuerpo text,
  activo boolean NOT NULL,
  descripcion text
);

-- Catalogos
CREATE TABLE public.cat_categoria (idcategoria serial PRIMARY KEY, descripcion text, activo boolean NOT NULL);
CREATE TABLE public.cat_dimensionind (iddimensind serial PRIMARY KEY, descripcion text, activo boolean NOT NULL);
CREATE TABLE public.cat_secretarias (idsecretaria serial PRIMARY KEY, descripcion text, estatus boolean NOT NULL);
CREATE TABLE public.cat_direcciones (
  iddireccion serial PRIMARY KEY,
  descripcion text,
  abrev text,
  estatus boolean NOT NULL,
  idsecretaria integer NOT NULL,
  orden integer
);
CREATE TABLE public.cat_eje_estrat (ideje serial PRIMARY KEY, descripcion text, activo boolean NOT NULL);
CREATE TABLE public.cat_estatus (idestatus serial PRIMARY KEY, descripcion text, activo boolean NOT NULL);
CREATE TABLE public.cat_frecuenciamed (idfrecuencia serial PRIMARY KEY, descripcion text, activo boolean NOT NULL);
CREATE TABLE public.cat_capgasto (idcap serial PRIMARY KEY, descripcion text, activo boolean NOT NULL);
CREATE TABLE public.cat_metodocalc (idmetcal serial PRIMARY KEY, descripcion text, activo boolean NOT NULL);
CREATE TABLE public.cat_nivobjetiv (idnivelobj serial PRIMARY KEY, descripcion text, activo boolean NOT NULL, doble integer NOT NULL);
CREATE TABLE public.cat_obj_estrat (idobjetiv serial PRIMARY KEY, descripcion text, activo boolean NOT NULL, ideje integer NOT NULL);
CREATE TABLE public.cat_progpres (idpp serial PRIMARY KEY, descripcion text, activo boolean NOT NULL, idsecretaria integer NOT NULL);
CREATE TABLE public.cat_sentidoind (idsentido serial PRIMARY KEY, descripcion text, activo boolean NOT NULL);
CREATE TABLE public.cat_tipoindicador (idtipoind serial PRIMARY KEY, descripcion text, activo boolean NOT NULL, doble integer NOT NULL);

-- Tablas (Ficha.cs, Calendario.cs, Arbol.cs)
CREATE TABLE public.tb_ficha (
  idficha serial PRIMARY KEY,
  idcategoria integer,
  idsecretaria integer,
  iddireccion integer,
  idobjetiv integer,
  nombindi text,
  descindicador text,
  idnivelobj integer,
  obj_resnarr text,
  idtipoind integer,
  iddimensind integer,
  idfrecuencia integer,
  unidadmedidavalor text,
  metavalor text,
  anio integer,
  idsentido integer,
  idestatus integer,
  verde text,
  amarillo text,
  rojo text,
  mediosverificacion text,
  fecharegistro timestamp NOT NULL,
  fechamodificacion timestamp,
  fechaeliminacion timestamp,
  activo boolean,
  usuario integer,
  idmetcal integer,
  variable1 text,
  variable2 text,
  supuestos text,
  idejecutora integer,
  valorcant text,
  orden text,
  folio bigint,
  contador integer,
  idcap integer,
  idpp integer,
  porcentaje boolean
);
CREATE TABLE public.tb_calendario (
  idcalendario serial PRIMARY KEY,
  enero text, febrero text, marzo text, abril text, mayo text, junio text,
  julio text, agosto text, septiembre text, octubre text, noviembre text, diciembre text,
  montosoli text,
  idficha integer REFERENCES public.tb_ficha,
  idestatus integer,
  idusuario integer,
  idobjetiv integer,
  meta text,
  unidadmedidameta text,
  activo boolean,
  idsecretaria integer,
  iddireccion integer,
  porcentaje boolean,
  idarbol integer,
  padre boolean,
  cambio boolean,
  orden text,
  folio bigint,
  fecharegistro timestamp NOT NULL
);
CREATE TABLE public.detallecalendario (
  iddetcalen serial PRIMARY KEY,
  idcalendario integer NOT NULL REFERENCES public.tb_calendario,
  descmes text,
  v1r text,
  v2p text,
  av1r text,
  av2p text,
  avance text,
  avancemesrep text,
  avanceanio text,
  comentarios text,
  mescurso boolean NOT NULL,
  anio integer NOT NULL,
  nomes text,
  capturado boolean NOT NULL
);
CREATE INDEX detallecalendario_idcalendario ON public.detallecalendario (idcalendario);
CREATE TABLE public.detactividad (
  idactividad serial PRIMARY KEY,
  idarboldet integer,
  descripcion text,
  idcampo text,
  idnivelobj integer,
  idarbol integer,
  creado boolean,
  idcalendario integer,
  orden text
);
CREATE TABLE public.detsubcausa (
  idsubcausa serial PRIMARY KEY,
  idarboldet integer NOT NULL,
  descripcion text,
  fila text,
  idcampo text
);
CREATE TABLE public.tbcomentario (
  idcomentario serial PRIMARY KEY,
  comentario text,
  idcalendario integer,
  usuario integer,
  contestado boolean,
  fecha timestamp,
  comentario2 text,
  fecharespuesta timestamp
);
CREATE TABLE public.tb_arbol (
  idarbol serial PRIMARY KEY,
  fecharegistro timestamp NOT NULL,
  activo boolean,
  fechaupdate timestamp NOT NULL,
  cambio boolean NOT NULL,
  idpp integer NOT NULL
);
CREATE TABLE public.tb_arboldet (
  idarboldet serial PRIMARY KEY,
  idarbol integer,
  descripcion text,
  idcampo text,
  fila text,
  total integer
);
CREATE TABLE public.tb_arbolobjet (
  idarbolobj serial PRIMARY KEY,
  idarbol integer,
  descripcion text,
  idcampo text,
  fila text,
  idnivelobj integer,
  creado boolean,
  idcalendario integer,
  orden text
);

-- Plan Municipal de Desarrollo (Models/PDM)
CREATE TABLE pmd.tb_indicador (
  idindicador serial PRIMARY KEY,
  idfrecuencia integer NOT NULL,
  ideje integer NOT NULL,
  idsecretaria integer,
  programa text,
  nombreindicador text,
  lineabase double precision NOT NULL,
  aniobase integer NOT NULL,
  meta double precision NOT NULL,
  idsentido integer,
  resultado double precision,
  resulvariacion double precision,
  observaciones text,
  medioverificacion text,
  path text,
  fecharegistro timestamp NOT NULL,
  idacceso integer NOT NULL,
  activo boolean NOT NULL,
  borrado boolean,
  aniometa double precision NOT NULL,
  guids uuid,
  nombrearchivo text,
  tipo text,
  descindicador text,
  idobjetiv integer,
  obj_resnarr text
);
CREATE TABLE pmd.detalleindicador (
  iddetindic serial PRIMARY KEY,
  idindicador integer NOT NULL REFERENCES pmd.tb_indicador,
  resultado double precision NOT NULL,
  resulvariacion double precision NOT NULL,
  observaciones text,
  mescurso integer NOT NULL,
  activo boolean NOT NULL,
  fecharegistro timestamp NOT NULL,
  path text,
  guid uuid,
  nombrearchivo text,
  tipo text,
  descmes text
);

-- Called by Models/Indicador/CnnDataPostgreSql.cs (CommandType.StoredProcedure -> SELECT * FROM
-- sp_getcalendario(...)); one row per tb_calendario of the ficha, 28 columns read by position.
CREATE OR REPLACE FUNCTION public.sp_getcalendario(ficha integer)
RETURNS TABLE (
  idficha integer, nombindi text, eje text, objetivo text, progmpresup text,
  unidadmedida text, metainstitu text, unidadmedidavalor text, metavalor text, valor text,
  anio integer, verde text, amarillo text, rojo text,
  enero text, febrero text, marzo text, abril text, mayo text, junio text,
  julio text, agosto text, septiembre text, octubre text, noviembre text, diciembre text,
  montosoli text, idcalendario integer)
LANGUAGE sql STABLE AS $$
  SELECT f.idficha, f.nombindi, e.descripcion, o.descripcion, pp.descripcion,
         c.unidadmedidameta, c.meta, f.unidadmedidavalor, f.metavalor, f.valorcant,
         COALESCE(f.anio, EXTRACT(YEAR FROM c.fecharegistro)::integer), f.verde, f.amarillo, f.rojo,
         c.enero, c.febrero, c.marzo, c.abril, c.mayo, c.junio,
         c.julio, c.agosto, c.septiembre, c.octubre, c.noviembre, c.diciembre,
         c.montosoli, c.idcalendario
  FROM public.tb_ficha f
  JOIN public.tb_calendario c ON c.idficha = f.idficha
  LEFT JOIN public.cat_obj_estrat o ON o.idobjetiv = COALESCE(c.idobjetiv, f.idobjetiv)
  LEFT JOIN public.cat_eje_estrat e ON e.ideje = o.ideje
  LEFT JOIN public.cat_progpres pp ON pp.idpp = f.idpp
  WHERE f.idficha = $1
  ORDER BY c.idcalendario
$$;
