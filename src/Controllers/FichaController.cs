/*
 * Serves indicator sheets (Ficha) and their monthly plans (Calendario, with one DetalleCalendario
 * row per month) to MVC views and AJAX calls, plus catalog endpoints that fill the dropdowns on
 * those forms. Calendar, tree and category ids travel to and from the browser as tokens:
 * EncryptString makes them and DecryptString reads them back, both keyed by the text getkey reads
 * from the database. CreateCalendario inserts a sheet, then its calendar, then the twelve month
 * rows, and may link a tree node to the calendar; Updateficha rewrites the same three kinds of
 * row, and GetArbol and GetFicha prefill forms from existing rows. The controller's one context
 * and one log entity are shared by every action of a request, and writes are saved step by step,
 * so a failure partway leaves the earlier saves in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.IO;
using Indicadores.Models.Indicador;
using Indicadores.Models;
using Indicadores.Models.Tablas;
using Indicadores.Models.SistemaPostgreSql;
using System.Security.Cryptography;
using Indicadores.Models.Sistema;
using System.Text;
using Newtonsoft.Json;
using System.Data.Entity;
using Indicadores.Models.Catalogos;
using Indicadores.Models.Extensions;

namespace Indicadores.Controllers
{

    /// <summary>
    /// MVC creates a new controller for each request, so the context, its tracked entities and the
    /// shared log entity below live for one request only.
    /// </summary>
    public class FichaController : Controller
    {
        /// <summary>
        /// Every action reads and writes through this one context; an entity loaded by Find in one
        /// step is the same tracked object seen by later steps of the same action.
        /// </summary>
        private ApplicationDbConext db = new ApplicationDbConext();
        /// <summary>
        /// One log row per request: each action fills its fields and adds it once on the path it
        /// takes, and the catch blocks reuse the same object after a failure.
        /// </summary>
        private Bitacora bitacora = new Bitacora();
        /// <summary>
        /// Prefills the sheet form for one tree node, named by idarbol and idcampo. The node is
        /// looked up first among objective rows, then among activity rows; the sheet values come
        /// from the calendar linked to the tree's "fin1" row, whatever idcampo was asked for. When
        /// nothing matches, or the matched branch finds no data, the returned object keeps its
        /// default values.
        /// </summary>
        public JsonResult GetArbol(int idarbol, string idcampo)
        {
            // Sorted by key so that FirstOrDefault below takes the node's row with the lowest
            // idarbolobj.
            List<ArbolObjetivo> arbol = db.ArbolObjetivo.Where(x => x.idarbol == idarbol && x.idcampo == idcampo).OrderBy(x => x.idarbolobj).ToList();
            ObjetiboFicha ficha = new ObjetiboFicha();
            // Calendario is loaded with the rows so that Calendario.idficha can be read below;
            // this list feeds both branches, so an activity node also takes its sheet from the
            // "fin1" calendar.
            List<ArbolObjetivo> arbolCal = db.ArbolObjetivo.Include(x => x.Calendario).Where(x => x.idarbol == idarbol && x.idcampo == "fin1").ToList();
            // An objective node: when the tree has no "fin1" row, nothing is filled in and the
            // form comes back blank.
            if (arbol.Count > 0)
            {
                if (arbolCal.Count > 0)
                {
                    // A linked calendar means a sheet exists; the calendar must carry an idficha,
                    // since .Value on an empty nullable throws.
                    if (arbolCal.LastOrDefault().idcalendario != null)
                    {
                        int idficha = arbolCal.LastOrDefault().Calendario.idficha.Value;
                        Ficha tablaficha = db.Ficha.Find(idficha);
                        // Find gives null for a missing sheet, and then the object stays at its
                        // defaults.
                        if (tablaficha != null)
                        {
                            ficha.medios = tablaficha.mediosverificacion;
                            ficha.idarbolobj = arbol.FirstOrDefault().idarbolobj;
                            ficha.idarbol = idarbol;
                            ficha.iddireccion = tablaficha.iddireccion.Value;
                            // The secretaria comes from the signed-in user, not from the sheet.
                            ficha.idsecretaria = User.Identity.GetIdSecretaria();
                            // Without a strategic objective on the sheet, both the axis and the
                            // objective fall back to 0.
                            ficha.ideje = tablaficha.CatObj_Estrat?.ideje ?? 0;
                            ficha.idobjetivo = tablaficha.CatObj_Estrat?.idobjetiv ?? 0;
                            ficha.idnivelobjetivo = arbol.FirstOrDefault().idnivelobj.Value;
                            ficha.supuestos = tablaficha.supuestos;
                        }
                    }
                    else
                    {
                        // No calendar yet: only the node ids are set, with direction and axis at
                        // 0, so the form opens empty for a new sheet.
                        ficha.idarbolobj = arbol.FirstOrDefault().idarbolobj;
                        ficha.idarbol = idarbol;
                        ficha.iddireccion = 0;
                        ficha.idsecretaria = User.Identity.GetIdSecretaria();
                        ficha.ideje = 0;
                        ficha.idnivelobjetivo = arbol.FirstOrDefault().idnivelobj.Value;
                    }
                }
            }
            else
            {
                 // Not an objective node, so the same idarbol/idcampo pair is looked up among
                 // activity rows; idarboldet then stands in as idarbolobj.
                 List<DetActividad> actividad= db.DetActividad.Where(x => x.idarbol == idarbol && x.idcampo == idcampo).ToList();
                if (actividad.Count>0)
                {
                    // The ?. is needed here because arbolCal may be empty in this branch; then the
                    // condition is false and the blank-form path runs.
                    if (arbolCal.LastOrDefault()?.idcalendario != null)
                    {
                        int idficha = arbolCal.LastOrDefault().Calendario.idficha.Value;
                        Ficha tablaficha = db.Ficha.Find(idficha);
                        if (tablaficha != null)
                        {

                            ficha.idarbolobj = actividad.FirstOrDefault().idarboldet.Value;
                            ficha.idarbol = idarbol;
                            ficha.iddireccion = tablaficha.iddireccion.Value;
                            ficha.idsecretaria = User.Identity.GetIdSecretaria();
                            ficha.ideje = tablaficha.CatObj_Estrat?.ideje ?? 0;
                            ficha.idobjetivo = tablaficha.CatObj_Estrat?.idobjetiv ?? 0;
                            ficha.idnivelobjetivo = actividad.FirstOrDefault().idnivelobj.Value;
                            ficha.medios = tablaficha.mediosverificacion;
                            ficha.supuestos = tablaficha.supuestos;
                        }
                    }
                    else
                    {
                        // Same blank-form setup as for objectives, with the activity row's ids.
                        ficha.idarbolobj = actividad.FirstOrDefault().idarboldet.Value;
                        ficha.idarbol = idarbol;
                        ficha.iddireccion = 0;
                        ficha.idsecretaria = User.Identity.GetIdSecretaria();
                        ficha.ideje = 0;
                        ficha.idnivelobjetivo = actividad.FirstOrDefault().idnivelobj.Value;
                    }
                }

            }
            // Json without AllowGet answers POST requests; MVC refuses to return this JSON to a
            // GET.
            return Json(ficha);
        }

        /// <summary>
        /// Saves an edited sheet and its calendar. Order: load the sheet, copy its current
        /// descriptive values into anterior for the log, overwrite and save the sheet, overwrite
        /// and save the calendar, rewrite every month row of the calendar, then save a log row. The
        /// posted model comes back with activo true on success and false after any exception.
        /// </summary>
        [HttpPost]
        public JsonResult Updateficha(CalendarioM NuevoRegistro)
        {
            // Log payload only: the values the sheet held before this edit, resolved to catalog
            // descriptions where possible.
            CalendarioM anterior = new CalendarioM();
            string sentencia = "";
            int idficha = NuevoRegistro.idficha;
            // First() throws when no sheet has this id; that happens before the try, so it is not
            // logged here. Only the strategic objective and its axis are eagerly loaded.
            Ficha tablaficha = db.Ficha.Include(x => x.CatObj_Estrat.CatEje).Where(x => x.idficha == idficha).First();
            try
            {
                anterior.idpp = NuevoRegistro.idpp;
                anterior.idficha = NuevoRegistro.idficha;
                // These three navigations are read without null checks, so a sheet lacking a
                // category or direction throws here and ends in the catch.
                anterior.Categoria = tablaficha.CatCategoria.descripcion;
                anterior.Secretaria = tablaficha.CatDirecciones.CatSecretarias.descripcion;
                anterior.Direccion = tablaficha.CatDirecciones.descripcion;
                // The remaining catalogs are optional, so each description is copied only when the
                // link is present.
                if (tablaficha.CatObj_Estrat != null)
                {
                    anterior.eje = tablaficha.CatObj_Estrat.CatEje.descripcion.ToString();
                }
                if (tablaficha.CatObj_Estrat != null)
                {
                    anterior.objetivo = tablaficha.CatObj_Estrat.descripcion.ToString();
                }
                if (tablaficha.CatNivObjetiv != null)
                {
                    anterior.NivelObjetivo = tablaficha.CatNivObjetiv.descripcion.ToString();
                }
                if (tablaficha.CatMetodoCal != null)
                {
                    anterior.TipoCalculo = tablaficha.CatMetodoCal.descripcion.ToString();
                }
                if (tablaficha.CatTipoIndicador != null)
                {
                    anterior.TipoIndicador = tablaficha.CatTipoIndicador.descripcion.ToString();
                }
                if (tablaficha.CatDimension != null)
                {
                    anterior.Dimension = tablaficha.CatDimension.descripcion.ToString();
                }
                if (tablaficha.CatFrecuenciaMed != null)
                {
                    anterior.Frecuencia = tablaficha.CatFrecuenciaMed.descripcion.ToString();
                }

                anterior.nombindi = tablaficha.nombindi;
                anterior.descindicador = tablaficha.descindicador;
                anterior.obj_resnarr = tablaficha.obj_resnarr;
                anterior.variable1 = tablaficha.variable1;
                anterior.variable2 = tablaficha.variable2;
                anterior.unidadmedidavalor = tablaficha.unidadmedidavalor;
                anterior.metavalor = tablaficha.metavalor;
                // anio is nullable on the sheet; when it is empty, the snapshot keeps its default.
                if (tablaficha.anio != null)
                {
                    anterior.anio = tablaficha.anio.Value;
                }
                anterior.mediosverificacion = tablaficha.mediosverificacion;

                // From here on, the posted values replace the sheet's fields; the snapshot above
                // must be taken first or the log would show the new values.
                tablaficha.idpp = NuevoRegistro.idpp;
                tablaficha.idestatus = NuevoRegistro.idestaus;
                tablaficha.idcategoria = NuevoRegistro.idcategoria;
                tablaficha.idsecretaria = NuevoRegistro.idsecretaria;
                tablaficha.iddireccion = NuevoRegistro.iddireccion;
                tablaficha.idobjetiv = NuevoRegistro.idobjetiv;

                tablaficha.nombindi = NuevoRegistro.nombindi;
                tablaficha.descindicador = NuevoRegistro.descindicador;
                tablaficha.idnivelobj = NuevoRegistro.idnivelobj;
                tablaficha.obj_resnarr = NuevoRegistro.obj_resnarr;
                tablaficha.idmetcal = NuevoRegistro.idmetcal;
                tablaficha.variable1 = NuevoRegistro.variable1;
                tablaficha.variable2 = NuevoRegistro.variable2;
                tablaficha.idtipoind = NuevoRegistro.idtipoind;
                tablaficha.iddimensind = NuevoRegistro.iddimensind;
                tablaficha.idfrecuencia = NuevoRegistro.idfrecuencia;
                tablaficha.unidadmedidavalor = NuevoRegistro.unidadmedidavalor;
                tablaficha.metavalor = NuevoRegistro.metavalor;
                tablaficha.mediosverificacion = NuevoRegistro.mediosverificacion;
                tablaficha.anio = NuevoRegistro.anio;
                tablaficha.idsentido = NuevoRegistro.idsentido;

                tablaficha.valorcant = NuevoRegistro.valorcant;
                tablaficha.porcentaje = NuevoRegistro.porcentaje;
                tablaficha.verde = NuevoRegistro.verde;
                tablaficha.amarillo = NuevoRegistro.amarillo;
                tablaficha.rojo = NuevoRegistro.rojo;
                tablaficha.supuestos = NuevoRegistro.Supuestos;

                // The posted UnidadAdmnEje becomes the sheet's idejecutora.
                int idejecutora = NuevoRegistro.UnidadAdmnEje;
                tablaficha.idejecutora = idejecutora;

                // Saving an edit also reactivates a sheet that BorraRegistro had set inactive.
                tablaficha.activo = true;

                // Marking the entry Modified makes SaveChanges write every column, not only
                // changed ones; this save commits the sheet before the calendar is touched.
                db.Entry(tablaficha).State = EntityState.Modified;
                db.SaveChanges();
                // A missing calendar gives null here and the next line throws, after the sheet has
                // already been saved.
                Calendario calendariosave = db.Calendario.Find(NuevoRegistro.idcalendario);
                // Pairs each two-letter month code with its posted value; the month rows are
                // matched to it by descmes below.
                List<Meses> lista = new List<Meses>();

                calendariosave.porcentaje = NuevoRegistro.porcentaje;
                // The posted idficha is replaced by the calendar's own sheet id, so the response
                // and the log parameter carry that id.
                NuevoRegistro.idficha = calendariosave.idficha.Value;
                calendariosave.iddireccion = NuevoRegistro.iddireccion;
                calendariosave.idsecretaria = NuevoRegistro.idsecretaria;
                calendariosave.idobjetiv = NuevoRegistro.idobjetiv;
                calendariosave.unidadmedidameta = NuevoRegistro.unidadmedidavalor;
                calendariosave.meta = NuevoRegistro.metavalor;
                calendariosave.enero = NuevoRegistro.Enero;
                // float.Parse follows the server's current culture, and an empty or non-numeric
                // month throws FormatException, which lands in the catch after the sheet is saved.
                lista.Add(new Meses { Mes = "En", Val = float.Parse(NuevoRegistro.Enero) });
                calendariosave.febrero = NuevoRegistro.Febrero; lista.Add(new Meses { Mes = "Fb", Val = float.Parse(NuevoRegistro.Febrero) });
                calendariosave.marzo = NuevoRegistro.Marzo; lista.Add(new Meses { Mes = "Mz", Val = float.Parse(NuevoRegistro.Marzo) });
                calendariosave.abril = NuevoRegistro.Abril; lista.Add(new Meses { Mes = "Ab", Val = float.Parse(NuevoRegistro.Abril) });
                calendariosave.mayo = NuevoRegistro.Mayo; lista.Add(new Meses { Mes = "My", Val = float.Parse(NuevoRegistro.Mayo) });
                calendariosave.junio = NuevoRegistro.Junio; lista.Add(new Meses { Mes = "Jn", Val = float.Parse(NuevoRegistro.Junio) });
                calendariosave.julio = NuevoRegistro.Julio; lista.Add(new Meses { Mes = "Jl", Val = float.Parse(NuevoRegistro.Julio) });
                calendariosave.agosto = NuevoRegistro.Agosto; lista.Add(new Meses { Mes = "Ag", Val = float.Parse(NuevoRegistro.Agosto) });
                calendariosave.septiembre = NuevoRegistro.Septiembre; lista.Add(new Meses { Mes = "Sp", Val = float.Parse(NuevoRegistro.Septiembre) });
                calendariosave.octubre = NuevoRegistro.Octubre; lista.Add(new Meses { Mes = "Oc", Val = float.Parse(NuevoRegistro.Octubre) });
                calendariosave.noviembre = NuevoRegistro.Noviembre; lista.Add(new Meses { Mes = "Nv", Val = float.Parse(NuevoRegistro.Noviembre) });
                calendariosave.diciembre = NuevoRegistro.Diciembre; lista.Add(new Meses { Mes = "Dc", Val = float.Parse(NuevoRegistro.Diciembre) });
                calendariosave.idestatus = NuevoRegistro.idestaus;
                calendariosave.montosoli = NuevoRegistro.montosolicitado;
                calendariosave.idarbol = NuevoRegistro.idarbol;
                // Set here so the response reports success as soon as the calendar is stored.
                NuevoRegistro.activo = true;

                db.Entry(calendariosave).State = EntityState.Modified;
                db.SaveChanges();
                // These months are copied after the calendar was overwritten, so the snapshot
                // carries the values just submitted.
                anterior.Enero = calendariosave.enero;
                anterior.Febrero = calendariosave.febrero;
                anterior.Marzo = calendariosave.marzo;
                anterior.Abril = calendariosave.abril;
                anterior.Mayo = calendariosave.mayo;
                anterior.Junio = calendariosave.junio;
                anterior.Julio = calendariosave.julio;
                anterior.Agosto = calendariosave.agosto;
                anterior.Septiembre = calendariosave.septiembre;
                anterior.Octubre = calendariosave.octubre;
                anterior.Noviembre = calendariosave.noviembre;
                anterior.Diciembre = calendariosave.diciembre;

                // The log text is the snapshot wrapped in an object with a single property named
                // Json.
                sentencia = Newtonsoft.Json.JsonConvert.SerializeObject(new { Json = anterior });

                // The calendar's month rows, in the order the query returns them; contador counts
                // rows in that order and suma keeps the running total of planned values.
                List<DetalleCalendario> calendario = db.DetalleCalendario.Where(x => x.idcalendario == NuevoRegistro.idcalendario).ToList();
                int contador = 0;
                decimal suma = 0;
                foreach (var mes in calendario)
                {
                    int iddetA = mes.iddetcalen;
                    contador++;
                    DetalleCalendario save = db.DetalleCalendario.Find(iddetA);
                    Boolean valor = false;
                    // Matches the row by its month code; a row whose descmes is not one of the
                    // twelve codes gives null and throws on the next line.
                    Meses mesAct = lista.Where(x => x.Mes == mes.descmes).LastOrDefault();
                    // The float goes through its text form to a decimal, so 2.5f adds exactly 2.5.
                    // With January 10 and February 5, av2p becomes "10" and then "15".
                    suma += decimal.Parse(mesAct.Val.ToString());

                    // A month counts as captured only when its planned value is above zero; zero
                    // and negative values give false.
                    if (mesAct.Val > 0)
                    {
                        valor = true;
                    }
                    else
                    {
                        valor = false;
                    }
                    // Percentage plans keep no planned value or running total, so both are
                    // cleared.
                    if (NuevoRegistro.porcentaje)
                    {
                        save.v2p = null;
                        save.av2p = null;
                    }
                    else
                    {
                        save.v2p = mesAct.Val.ToString();
                        save.av2p = suma.ToString();
                    }

                    // The progress fields are reset: the first row processed gets empty strings,
                    // every later row gets nulls.
                    save.avance = "";
                    if (contador == 1)
                    {
                        save.avanceanio = "";
                        save.avancemesrep = "";
                    }
                    else
                    {
                        save.avanceanio = null;
                        save.avancemesrep = null;
                    }
                    save.capturado = valor;

                    // Each month row is saved on its own, so a failure midway leaves the earlier
                    // months rewritten.
                    db.Entry(save).State = EntityState.Modified;
                    db.SaveChanges();
                }
                // Success entry: type 2, JSON payload, the sheet id as parameter and the signed-in
                // user as author.
                bitacora.fecha = DateTime.Now; bitacora.idacceso = User.Identity.GetIdLogin(); bitacora.sentencia = sentencia; bitacora.parametro = NuevoRegistro.idficha.ToString(); bitacora.json = true; bitacora.tipo = 2; bitacora.componente = "Updateficha";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();

                NuevoRegistro.activo = true;
            }
            catch (Exception e)
            {
                // The failure entry carries the same snapshot, now with the exception message,
                // wrapped under an error property; its author id is fixed at 1.
                anterior.error = e.Message;
                sentencia = Newtonsoft.Json.JsonConvert.SerializeObject(new { error = anterior });
                NuevoRegistro.activo = false;
                anterior.activo = false;
                bitacora.fecha = DateTime.Now; bitacora.idacceso = 1; bitacora.sentencia =sentencia; bitacora.componente = "ErrorUpdateficha";
                // The change that failed is dropped, so that the log row below can be saved.
                db.ChangeTracker.Entries().ToList().ForEach(x => x.State = EntityState.Detached);
                // Adding again is needed because clearing the tracker above also detached this log
                // entity.
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
                
            }
            // The posted model is echoed back, with activo as the success flag.
            return base.Json(NuevoRegistro);
        }

        /// <summary>
        /// Opens the edit form for one calendar. codigo is a token from EncryptString; it is
        /// decrypted to an idcalendario, and the calendar and its sheet are flattened into a
        /// CalendarioM. Any exception (bad token, missing row, missing link) is swallowed and the
        /// view gets no model.
        /// </summary>
        [Autorizacion]
        public ActionResult Editar(string codigo)
        {
            try
            {
                CalendarioM cal = new CalendarioM();

                // A Base64 '+' becomes a space when it travels unescaped in a query string, so
                // spaces are turned back into '+'; for example "ab c" is read as "ab+c" before
                // decoding.
                codigo = codigo.Replace(' ', '+');
                // The token's plain text is the calendar id in decimal, for example "42", which
                // int.Parse turns into 42.
                string desencry = DecryptString(getkey(), codigo);
                int idcalendario = int.Parse(desencry);

                Calendario calendario = db.Calendario.Find(idcalendario);
               
                // Nullable sheet ids are flattened to 0 when empty, since the model's fields take
                // plain ints.
                cal.idpp = calendario.Ficha.idpp.HasValue? calendario.Ficha.idpp.Value: 0;
                cal.idficha = calendario.idficha.Value;
                cal.idcategoria = calendario.Ficha.idcategoria.HasValue? calendario.Ficha.idcategoria.Value:0;
                cal.idsecretaria =calendario.idsecretaria.HasValue? calendario.idsecretaria.Value:0;
                cal.iddireccion = calendario.Ficha.iddireccion.HasValue?calendario.Ficha.iddireccion.Value:0;
                // The objective comes from the calendar, not the sheet; its axis is read through
                // the calendar's objective link.
                if (calendario.idobjetiv != null)
                {
                    cal.idobjetiv = calendario.idobjetiv.Value;
                    cal.ideje = calendario.CatObj_Estrat.ideje;
                }
                cal.nombindi = calendario.Ficha.nombindi;
                cal.descindicador = calendario.Ficha.descindicador;
                cal.idnivelobj =calendario.Ficha.idnivelobj.HasValue? calendario.Ficha.idnivelobj.Value:0;
                cal.obj_resnarr = calendario.Ficha.obj_resnarr;
                cal.idtipoind = calendario.Ficha.idtipoind.HasValue? calendario.Ficha.idtipoind.Value:0;
                cal.iddimensind = calendario.Ficha.iddimensind.HasValue?calendario.Ficha.iddimensind.Value:0;
                cal.idfrecuencia = calendario.Ficha.idfrecuencia.HasValue ? calendario.Ficha.idfrecuencia.Value:0;
                cal.unidadmedidavalor = calendario.Ficha.unidadmedidavalor;
                cal.metavalor = calendario.Ficha.metavalor;
                cal.anio = calendario.Ficha.anio.HasValue ? calendario.Ficha.anio.Value : 0;
                cal.idsentido =calendario.Ficha.idsentido.HasValue? calendario.Ficha.idsentido.Value:0;
                cal.verde = calendario.Ficha.verde;
                cal.amarillo = calendario.Ficha.amarillo;
                cal.rojo = calendario.Ficha.rojo;
                cal.activo = true;

                cal.idmetcal = calendario.Ficha.idmetcal.HasValue? calendario.Ficha.idmetcal.Value:0;
                cal.variable1 = calendario.Ficha.variable1;
                cal.variable2 = calendario.Ficha.variable2;
                // A null porcentaje counts as false.
                if (calendario.porcentaje == true)
                {
                    cal.porcentaje = calendario.porcentaje.Value;
                }
                else
                {
                    cal.porcentaje = false;
                }
                cal.idcalendario = idcalendario;
                cal.mediosverificacion = calendario.Ficha.mediosverificacion;
                cal.montosolicitado = calendario.montosoli;

                cal.Enero = calendario.enero;
                cal.Febrero = calendario.febrero;
                cal.Marzo = calendario.marzo;
                cal.Abril = calendario.abril;
                cal.Mayo = calendario.mayo;
                cal.Junio = calendario.junio;
                cal.Julio = calendario.julio;
                cal.Agosto = calendario.agosto;
                cal.Septiembre = calendario.septiembre;
                cal.Octubre = calendario.octubre;
                cal.Noviembre = calendario.noviembre;
                cal.Diciembre = calendario.diciembre;

                // .Value throws for a calendar that has no tree, which sends the request to the
                // empty view.
                cal.idficha = calendario.idficha.Value;
                cal.idarbol = calendario.idarbol.Value;
                // Each call makes a new random IV, so the same id gives a different token on every
                // page load; DecryptString accepts any of them.
                ViewBag.idarbol = EncryptString(getkey(), cal.idarbol.ToString());
                ViewBag.idcategoria = EncryptString(getkey(), cal.idcategoria.ToString());
                cal.idcap = calendario.Ficha.idcap.HasValue?calendario.Ficha.idcap.Value: 0;
                cal.Supuestos = calendario.Ficha.supuestos;
                // A sheet with no idejecutora shows 0.
                int idejec = calendario.Ficha.idejecutora ?? 0;
                cal.UnidadAdmnEje = idejec;
                cal.valorcant = calendario.Ficha.valorcant;
                return View(cal);

            }
            catch (Exception)
            {

            }

            // Reached only after an exception; the view must cope with a null model.
            return View();
        }

        /// <summary>
        /// Opens the read-only view of one calendar; it takes the same token as Editar and fills
        /// the model the same way, but reads idobjetiv through the objective link, leaves idpp and
        /// idcap unset and puts no tokens in ViewBag. Failures are swallowed and give a view with
        /// no model.
        /// </summary>
        [Autorizacion]
        public ActionResult Vista(string codigo)
        {
            try
            {
                CalendarioM cal = new CalendarioM();

                // Restores the '+' characters a query string turned into spaces, as in Editar.
                codigo = codigo.Replace(' ', '+');
                string desencry = DecryptString(getkey(), codigo);
                int idcalendario = int.Parse(desencry);

                Calendario calendario = db.Calendario.Find(idcalendario);
                
                cal.idficha = calendario.idficha.Value;
                cal.idcategoria = calendario.Ficha.idcategoria.HasValue ? calendario.Ficha.idcategoria.Value : 0;
                cal.idsecretaria = calendario.idsecretaria.HasValue ? calendario.idsecretaria.Value : 0;
                cal.iddireccion = calendario.Ficha.iddireccion.HasValue ? calendario.Ficha.iddireccion.Value : 0;
                if (calendario.idobjetiv != null)
                {
                    // Read from the linked objective row rather than from the calendar's own
                    // column.
                    cal.idobjetiv = calendario.CatObj_Estrat.idobjetiv;
                    cal.ideje = calendario.CatObj_Estrat.ideje;
                }
                cal.nombindi = calendario.Ficha.nombindi;
                cal.descindicador = calendario.Ficha.descindicador;
                cal.idnivelobj = calendario.Ficha.idnivelobj.HasValue ? calendario.Ficha.idnivelobj.Value : 0;
                cal.obj_resnarr = calendario.Ficha.obj_resnarr;
                cal.idtipoind = calendario.Ficha.idtipoind.HasValue ? calendario.Ficha.idtipoind.Value : 0;
                cal.iddimensind = calendario.Ficha.iddimensind.HasValue ? calendario.Ficha.iddimensind.Value : 0;
                cal.idfrecuencia = calendario.Ficha.idfrecuencia.HasValue ? calendario.Ficha.idfrecuencia.Value : 0;
                cal.unidadmedidavalor = calendario.Ficha.unidadmedidavalor;
                cal.metavalor = calendario.Ficha.metavalor;
                cal.anio = calendario.Ficha.anio.HasValue ? calendario.Ficha.anio.Value : 0;
                cal.idsentido = calendario.Ficha.idsentido.HasValue ? calendario.Ficha.idsentido.Value : 0;
                cal.verde = calendario.Ficha.verde;
                cal.amarillo = calendario.Ficha.amarillo;
                cal.rojo = calendario.Ficha.rojo;
                cal.activo = true;

                cal.idmetcal = calendario.Ficha.idmetcal.HasValue ? calendario.Ficha.idmetcal.Value : 0;
                cal.variable1 = calendario.Ficha.variable1;
                cal.variable2 = calendario.Ficha.variable2;
                // A null porcentaje counts as false.
                if (calendario.porcentaje == true)
                {
                    cal.porcentaje = calendario.porcentaje.Value;
                }
                else
                {
                    cal.porcentaje = false;
                }
                cal.idcalendario = idcalendario;
                cal.mediosverificacion = calendario.Ficha.mediosverificacion;
                cal.montosolicitado = calendario.montosoli;


                cal.Enero = calendario.enero;
                cal.Febrero = calendario.febrero;
                cal.Marzo = calendario.marzo;
                cal.Abril = calendario.abril;
                cal.Mayo = calendario.mayo;
                cal.Junio = calendario.junio;
                cal.Julio = calendario.julio;
                cal.Agosto = calendario.agosto;
                cal.Septiembre = calendario.septiembre;
                cal.Octubre = calendario.octubre;
                cal.Noviembre = calendario.noviembre;
                cal.Diciembre = calendario.diciembre;

                cal.idficha = calendario.idficha.Value;
                // A calendar without a tree throws here and the view gets no model.
                cal.idarbol = calendario.idarbol.Value;
                cal.Supuestos = calendario.Ficha.supuestos;
                int idejec = calendario.Ficha.idejecutora ?? 0;
                cal.UnidadAdmnEje = idejec;
                cal.valorcant = calendario.Ficha.valorcant;
                return View(cal);

            }
            catch (Exception)
            {

            }

            return View();
        }

        /// <summary>
        /// Creates a sheet and its calendar from one form post. Steps, each saved on its own:
        /// advance the folio counter, insert the sheet, insert the calendar, insert twelve month
        /// rows, then link the tree node to the calendar when a tree is given. A failure at any
        /// step is logged and returns activo false, but rows saved before it stay.
        /// </summary>
        [HttpPost]
        public JsonResult CreateCalendario(CalendarioM NuevoRegistro)
        {
            Calendario updateCalendario = new Calendario();
            try
            {

                // The counter row is read, increased by one and saved first; the new value is the
                // folio of both the sheet and the calendar. A later failure leaves the counter
                // advanced, so that folio number is not used.
                Parametros param = db.Parametros.Find(3);
                param.valor = param.valor + 1;
                db.Entry(param).State = EntityState.Modified;
                db.SaveChanges();

                Ficha ficha = new Ficha();
                ficha.idcap = NuevoRegistro.idcap;
                ficha.idpp = NuevoRegistro.idpp;
                ficha.fecharegistro = DateTime.Now;
                ficha.idestatus = NuevoRegistro.idestaus;
                ficha.idcategoria = NuevoRegistro.idcategoria;
                ficha.idsecretaria = NuevoRegistro.idsecretaria;
                ficha.iddireccion = NuevoRegistro.iddireccion;
                ficha.idobjetiv = NuevoRegistro.idobjetiv;

                ficha.nombindi = NuevoRegistro.nombindi;
                ficha.descindicador = NuevoRegistro.descindicador;
                ficha.idnivelobj = NuevoRegistro.idnivelobj;
                ficha.obj_resnarr = NuevoRegistro.obj_resnarr;
                ficha.idmetcal = NuevoRegistro.idmetcal;
                ficha.variable1 = NuevoRegistro.variable1;
                ficha.variable2 = NuevoRegistro.variable2;
                ficha.idtipoind = NuevoRegistro.idtipoind;
                ficha.iddimensind = NuevoRegistro.iddimensind;
                ficha.idfrecuencia = NuevoRegistro.idfrecuencia;

                ficha.valorcant = NuevoRegistro.valorcant;
                ficha.porcentaje = NuevoRegistro.porcentaje;
                ficha.unidadmedidavalor = NuevoRegistro.unidadmedidavalor;
                ficha.metavalor = NuevoRegistro.metavalor;
                ficha.mediosverificacion = NuevoRegistro.mediosverificacion;
                ficha.anio = NuevoRegistro.anio;
                ficha.idsentido = NuevoRegistro.idsentido;
                ficha.verde = NuevoRegistro.verde;
                ficha.amarillo = NuevoRegistro.amarillo;
                ficha.rojo = NuevoRegistro.rojo;
                ficha.supuestos = NuevoRegistro.Supuestos;

                int idejecutora = NuevoRegistro.UnidadAdmnEje;
                ficha.idejecutora = idejecutora;

                ficha.orden = NuevoRegistro.orden;
                // The author comes from the signed-in user, not from the form.
                ficha.usuario = User.Identity.GetIdLogin();
                ficha.activo = true;
                ficha.folio = param.valor.Value;
                int contador = 0;
                // Sheets are numbered within each direction: the sheet with the highest idficha in
                // the same direction gives the last counter. This runs before the new sheet is
                // added, so the new one is not counted.
                var listaficha = db.Ficha.Where(x => x.iddireccion == ficha.iddireccion).OrderBy(x => x.idficha).ToList();
                // First sheet of a direction: numbering starts at 1.
                if (listaficha.Count == 0)
                {
                    contador = 1;

                }
                else
                {
                    var cont = listaficha.Last().contador;
                    string tmp = cont.ToString();
                    // A last sheet whose counter renders as empty text also restarts numbering at
                    // 1.
                    if (string.IsNullOrEmpty(tmp))
                    {
                        contador = 1;

                    }
                    else
                    {
                        // Otherwise one more than the last: a last counter of 7 gives 8.
                        contador = int.Parse(tmp) + 1;
                    }

                   
                }
                ficha.contador = contador;
                db.Ficha.Add(ficha);

                // Saving the sheet here gives it its key, which the calendar needs as idficha
                // below.
                db.SaveChanges();

                List<Meses> lista = new List<Meses>();


                int arbol = NuevoRegistro.idarbol;

                
                updateCalendario.idarbol = arbol;
                updateCalendario.iddireccion = NuevoRegistro.iddireccion;
                updateCalendario.idobjetiv = NuevoRegistro.idobjetiv;
                updateCalendario.unidadmedidameta = NuevoRegistro.unidadmedidavalor;
                updateCalendario.orden = NuevoRegistro.orden;
                updateCalendario.meta = NuevoRegistro.metavalor;
                updateCalendario.porcentaje = NuevoRegistro.porcentaje;
                updateCalendario.enero = NuevoRegistro.Enero;
                // Same parsing as in Updateficha: current culture, and an empty or non-numeric
                // month throws after the sheet is saved.
                lista.Add(new Meses { Mes = "En", Val = float.Parse(NuevoRegistro.Enero) });
                updateCalendario.febrero = NuevoRegistro.Febrero; lista.Add(new Meses { Mes = "Fb", Val = float.Parse(NuevoRegistro.Febrero) });
                updateCalendario.marzo = NuevoRegistro.Marzo; lista.Add(new Meses { Mes = "Mz", Val = float.Parse(NuevoRegistro.Marzo) });
                updateCalendario.abril = NuevoRegistro.Abril; lista.Add(new Meses { Mes = "Ab", Val = float.Parse(NuevoRegistro.Abril) });
                updateCalendario.mayo = NuevoRegistro.Mayo; lista.Add(new Meses { Mes = "My", Val = float.Parse(NuevoRegistro.Mayo) });
                updateCalendario.junio = NuevoRegistro.Junio; lista.Add(new Meses { Mes = "Jn", Val = float.Parse(NuevoRegistro.Junio) });
                updateCalendario.julio = NuevoRegistro.Julio; lista.Add(new Meses { Mes = "Jl", Val = float.Parse(NuevoRegistro.Julio) });
                updateCalendario.agosto = NuevoRegistro.Agosto; lista.Add(new Meses { Mes = "Ag", Val = float.Parse(NuevoRegistro.Agosto) });
                updateCalendario.septiembre = NuevoRegistro.Septiembre; lista.Add(new Meses { Mes = "Sp", Val = float.Parse(NuevoRegistro.Septiembre) });
                updateCalendario.octubre = NuevoRegistro.Octubre; lista.Add(new Meses { Mes = "Oc", Val = float.Parse(NuevoRegistro.Octubre) });
                updateCalendario.noviembre = NuevoRegistro.Noviembre; lista.Add(new Meses { Mes = "Nv", Val = float.Parse(NuevoRegistro.Noviembre) });
                updateCalendario.diciembre = NuevoRegistro.Diciembre; lista.Add(new Meses { Mes = "Dc", Val = float.Parse(NuevoRegistro.Diciembre) });
                // The key filled in by the save above.
                updateCalendario.idficha = ficha.idficha;
                updateCalendario.idestatus = NuevoRegistro.idestaus;
                updateCalendario.fecharegistro = DateTime.Now;
                updateCalendario.montosoli = NuevoRegistro.montosolicitado;
                updateCalendario.activo = true;
                updateCalendario.idusuario = User.Identity.GetIdLogin();
                updateCalendario.idsecretaria = NuevoRegistro.idsecretaria;

                // Same folio as the sheet, from the counter advanced at the start.
                updateCalendario.folio = param.valor.Value;
                NuevoRegistro.activo = true;
                db.Calendario.Add(updateCalendario);
                // Saving gives the calendar its key, which each month row needs.
                db.SaveChanges();


                // lista holds the months January to December, so contMeses runs 1 to 12; suma is
                // the running planned total and mesCurso marks that a non-zero month has been
                // seen.
                int contMeses = 0;
                decimal suma = 0;
                Boolean mesCurso = false;
                foreach (var item in lista)
                {
                    contMeses++;
                    DetalleCalendario tabla = new DetalleCalendario();
                    tabla.descmes = item.Mes;
                    tabla.idcalendario = updateCalendario.idcalendario;
                    // Running total of planned values: months of 10, 0 and 5 give av2p "10", "10"
                    // and "15".
                    suma = suma + decimal.Parse(item.Val.ToString());
                    decimal ValorMes = decimal.Parse(item.Val.ToString());
                    bool valor = false;
                    // Unlike Updateficha, any non-zero value, negative included, counts as
                    // captured. mesCurso latches at the first non-zero month and stays true: with
                    // January 0, February 0, March 5 and April 0 it is false, false, true, true.
                    if (ValorMes > 0 || ValorMes < 0)
                    {
                        valor = true;
                        mesCurso = true;
                    }

                    // Percentage plans keep no planned value or running total.
                    if (NuevoRegistro.porcentaje)
                    {
                        tabla.v2p = null;
                        tabla.av2p = null;
                    }
                    else
                    {

                        tabla.v2p = item.Val.ToString();
                        tabla.av2p = suma.ToString();
                    }
                 
                    tabla.avance = "";
                    // Only the first month gets empty strings for these two fields; the others get
                    // nulls.
                    if (contMeses == 1)
                    {
                        tabla.avanceanio = "";
                        tabla.avancemesrep = "";
                    }
                    else
                    {
                        tabla.avanceanio = null;
                        tabla.avancemesrep = null;
                    }
                    // Months before the first non-zero month start with an actual of "0".
                    if (!mesCurso)
                    {
                        tabla.av1r = "0";
                    }
                 
                    tabla.mescurso = mesCurso;
                    tabla.capturado = valor;
                    // The year is the server's current year, not the anio posted for the sheet.
                    tabla.anio = DateTime.Now.Year;
                    // The month number as two digits: 1 gives "01", 12 gives "12".
                    tabla.nomes = contMeses.ToString().PadLeft(2, '0').ToString();
                    db.DetalleCalendario.Add(tabla);
                    // Each month row is saved on its own.
                    db.SaveChanges();

                }    
              // Only plans started from a tree node are linked; the encrypted tree and category
              // ids go back so the page can build its next links.
              if (NuevoRegistro.idarbol != 0  )
                { 
                     NuevoRegistro.CrypArbol = EncryptString(getkey(), NuevoRegistro.idarbol.ToString());
                     NuevoRegistro.CrypCateg = EncryptString(getkey(), NuevoRegistro.idcategoria.ToString());
                    // The link is made only when the new sheet's status is 1.
                    if (ficha.idestatus == 1)
                    {
                        // The node is looked up as an objective first, by the same idcampo/idarbol
                        // pair; the first match gets the calendar and is marked as created.
                        var objetivos = db.ArbolObjetivo.Where(x => x.idcampo == NuevoRegistro.idcampo && x.idarbol == NuevoRegistro.idarbol).ToList();
                        if (objetivos.Count > 0)
                        {
                            int idarbolobj = objetivos.FirstOrDefault().idarbolobj;
                            ArbolObjetivo objetivo = db.ArbolObjetivo.Find(idarbolobj);
                            objetivo.idcalendario = updateCalendario.idcalendario;
                            objetivo.creado = true;
                            db.Entry(objetivo).State = EntityState.Modified;
                            db.SaveChanges();
                        }
                        else
                        {
                             // Otherwise it must be an activity; an empty result makes
                             // FirstOrDefault return null and the next line throws, after the
                             // sheet, calendar and months are already saved.
                             var actividades = db.DetActividad.Where(x => x.idcampo == NuevoRegistro.idcampo && x.idarbol == NuevoRegistro.idarbol).ToList();
                             int idactividad = actividades.FirstOrDefault().idactividad;
                            DetActividad actividad = db.DetActividad.Find(idactividad);
                            actividad.idcalendario = updateCalendario.idcalendario;
                            actividad.creado = true;
                            db.Entry(actividad).State = EntityState.Modified;
                            db.SaveChanges();
                        }
                    }
                     
                }
                
            }
            catch (Exception e)
            {
                // Failures are logged with the exception message, a fixed author id of 1 and this
                // method's name.
                NuevoRegistro.activo = false;
                bitacora.fecha = DateTime.Now; bitacora.idacceso = 1; bitacora.sentencia =e.Message; bitacora.componente = "CreateCalendario";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();

            }

            // The posted model is echoed back with activo as the success flag, and the two tokens
            // when a tree was given.
            return Json(NuevoRegistro);
        }

        /// <summary>
        /// Builds one Calendario2 item for every month row in the table, across all calendars, with
        /// the progress fields empty, id set to "E" and mescurso true. The same list is passed as
        /// the model and as ViewBag.Mes; on an exception, whatever was built so far is shown.
        /// </summary>
        public ActionResult Plantilla()
        {
            List<Calendario2> model = new List<Calendario2>();
          
            try
            {

                // Loads the whole month-row table into memory with no filter.
                var lista = db.DetalleCalendario.ToList();
                foreach (var item in lista)
                {
                    model.Add(new Calendario2
                    {
                        mes = item.descmes,
                        v1r = item.v1r,
                        v2p = item.v2p,
                        Av1r = item.av1r,
                        Av2p = item.av2p,
                        Avance = "",
                        AvanceMesRep = "",
                        Avanceanio = "",
                        id = "E",
                        mescurso = true
                    });
                }
                ViewBag.Mes = model;
            }
            catch (Exception)
            {

            }

            return View(model);
        }

        /// <summary>
        /// Returns its view with no model; the page gets its data elsewhere.
        /// </summary>
        [Autorizacion]
        public ActionResult ListaPlantillas()
        {
            return View();
        }


        /// <summary>
        /// Opens the full sheet form for one category, and optionally for one tree node.
        /// idcategoria is required and must be a token; idarbol is an optional token, and idcampo
        /// and orden are passed through as plain text. On an exception the view still renders, with
        /// whatever ViewBag entries were set before it.
        /// </summary>
        [Autorizacion]
        public ActionResult Completa(string idcategoria, string idarbol, string idcampo, string orden)
        {
            try
            {
                // Tokens for the texts "1" and "2", made fresh on each request, so their values
                // change every time.
                ViewBag.ok1 = EncryptString(getkey(), "1");
                ViewBag.ok2 = EncryptString(getkey(), "2");
                String idcatEncry = idcategoria;
                // Restores the '+' characters a query string turned into spaces before decoding.
                idcatEncry = idcatEncry.Replace(' ', '+');
                // A missing or bad category token throws here, so the view gets none of the
                // entries below.
                int categoriaid = int.Parse(DecryptString(getkey(), idcatEncry));
                int arbol = 0;
                if (!String.IsNullOrEmpty(idarbol))
                {
                     idarbol = idarbol.Replace(' ', '+');
                     arbol = int.Parse(DecryptString(getkey(), idarbol));
                }
               
                // Checked again on the already fixed text: the view gets the token in
                // hiddenidarbol and the decrypted id in idarbol, or idarbol 0 when no tree was
                // given.
                if (!String.IsNullOrEmpty(idarbol))
                {
                    ViewBag.hiddenidarbol = idarbol;
                    ViewBag.idarbol = arbol;
                    ViewBag.idcampo = idcampo;
                    ViewBag.orden = orden;
                }
                else
                {
                    ViewBag.idarbol = 0;
                }

                // The dropdown holds only the one category named by the token.
                List<CatCategoria> model = db.CatCategorias.Where(x=>x.idcategoria==categoriaid).OrderBy(s => s.descripcion).ToList();
                ViewBag.idcategoria = new SelectList(model, "idcategoria", "descripcion");

            }
            catch (Exception)
            {

            }


            return View();
        }

        /// <summary>
        /// Prefills a new sheet from an existing one: the catalog ids and texts are copied from the
        /// sheet named by idficha, empty nullable ids become 0, the status is set to 1, and the
        /// author and secretaria come from the signed-in user. Nothing is saved on the success
        /// path; a failure is logged and returns activo false.
        /// </summary>
        [HttpPost]
        public JsonResult GetFicha(Fichanueva NuevoRegistro)
        {

            // A missing id gives null, which throws inside the try and is logged under
            // "CreateFicha".
            Ficha f = db.Ficha.Find(NuevoRegistro.idficha);

            try {

                if (f.idcategoria != null)
                {
                    NuevoRegistro.idcategoria = f.idcategoria.Value;
                }
                else
                {
                    NuevoRegistro.idcategoria = 0;
                }
                if (f.iddireccion != null)
                {
                    NuevoRegistro.idDireccion = f.iddireccion.Value;
                }
                else
                {
                    NuevoRegistro.idDireccion = 0;
                }
                if (f.idobjetiv != null)
                {
                    NuevoRegistro.idobjetiv = f.idobjetiv.Value;
                }
                else
                {
                    NuevoRegistro.idobjetiv = 0;
                }
                // The program's description, or null when the sheet has none.
                NuevoRegistro.progmpresup = f.CatProgPres?.descripcion;
                NuevoRegistro.nombindi = f.nombindi;
                NuevoRegistro.descindicador = f.descindicador;
                NuevoRegistro.idnivelobj = f.idnivelobj ?? 0;
                if (f.idnivelobj != null)
                {
                    NuevoRegistro.idnivelobj = f.idnivelobj.Value;
                }
                else
                {
                    NuevoRegistro.idnivelobj = 0;
                }
                NuevoRegistro.obj_resnarr = f.obj_resnarr;
                if (f.idtipoind != null)
                {
                    NuevoRegistro.idtipoind = f.idtipoind.Value;
                }
                else
                {
                    NuevoRegistro.idtipoind = 0;
                }
                if (f.iddimensind != null)
                {
                    NuevoRegistro.iddimensind = f.iddimensind.Value;
                }
                else
                {
                    NuevoRegistro.iddimensind = 0;
                }
                if (f.idfrecuencia != null)
                {
                    NuevoRegistro.idfrecuencia = f.idfrecuencia.Value;
                }
                else
                {
                    NuevoRegistro.idfrecuencia = 0;
                }
                NuevoRegistro.unidadmedidavalor = f.unidadmedidavalor;
                NuevoRegistro.metavalor = f.metavalor;
                if (f.anio != null)
                {
                    NuevoRegistro.anio = f.anio.Value;
                }
                else {
                    NuevoRegistro.anio = 0;
                }
                if (f.idsentido != null)
                {
                    NuevoRegistro.idsentido = f.idsentido.Value;
                }
                else
                {
                    NuevoRegistro.idsentido = 0;
                }
                
                // The copy always starts at status 1, whatever the source sheet's status.
                NuevoRegistro.idestatus = 1;
                NuevoRegistro.verde = f.verde;
                NuevoRegistro.amarillo = f.amarillo;
                NuevoRegistro.rojo = f.rojo;
                 NuevoRegistro.mediosverificacion = f.mediosverificacion;
                NuevoRegistro.activo = true;
                NuevoRegistro.idmetcal = f.idmetcal ?? 0;
                NuevoRegistro.variable1 = f.variable1;
                NuevoRegistro.variable2 = f.variable2;
                // Author and secretaria belong to the user making the copy, not to the source
                // sheet.
                NuevoRegistro.usuario = User.Identity.GetIdLogin();
                NuevoRegistro.idsecretaria =User.Identity.GetIdSecretaria();
                f.activo = true;

            }
            catch (Exception e )
            {
                NuevoRegistro.activo = false;
                bitacora.fecha = DateTime.Now; bitacora.idacceso = 1; bitacora.sentencia =e.Message; bitacora.componente = "CreateFicha";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
                
            }


            return Json(NuevoRegistro);
        }

        /// <summary>
        /// Soft delete: the sheet row stays and only its activo flag is cleared, which a later
        /// Updateficha sets back. Answers "1" on success or "0" on failure, as a JSON string that
        /// GET requests may also read.
        /// </summary>
        [HttpPost]
        public JsonResult BorraRegistro(int id)
        {
            String result = "";
            try
            {
                // A missing id gives null and throws on the next line, so the answer is "0".
                Ficha  ficha = db.Ficha.Find(id);
                ficha.activo = false;
                db.Entry(ficha).State = EntityState.Modified;
                db.SaveChanges();
                // The log row records the user and the deleted sheet's id.
                bitacora.fecha = DateTime.Now; bitacora.idacceso = User.Identity.GetIdLogin(); bitacora.sentencia ="id ficha:"+id.ToString() ; bitacora.componente = "BorraRegistroFicha";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
                result = "1";
            }
            catch (Exception e)
            {
                result = "0";
                // The failure entry uses a fixed author id of 1 and its own component label.
                bitacora.fecha = DateTime.Now; bitacora.idacceso =1 ; bitacora.sentencia = e.Message; bitacora.componente = "BorraSecretaria";
                db.Bitacora.Add(bitacora);
                db.SaveChanges();
            }

            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Active indicator directions, sorted by description, for a dropdown.
        /// </summary>
        public JsonResult GetSentidoIndicador()
        {
     
            // The inner SelectList maps the entity columns to items; wrapping those items again by
            // Value and Text gives the list that is serialized.
            SelectList model = new SelectList(db.CatSentidoInd.Where(x => x.activo == true).OrderBy(s => s.descripcion), "idsentido", "descripcion");
            return Json(new SelectList(model.ToList(), "Value", "Text",JsonRequestBehavior.AllowGet));
        }
        /// <summary>
        /// Active indicator types sorted by description; when dolbe is 3, only types whose doble
        /// flag is 1 are kept, so dolbe 3 gives the short list and any other value the full list.
        /// </summary>
        public JsonResult GetTipoIndicador(int dolbe)
        {
            var lista = db.CatTipoIndicador.Where(x => x.activo == true);
            if (dolbe == 3)
            {
                lista = lista.Where(x => x.doble == 1);
            }
            SelectList model = new SelectList(lista.OrderBy(s => s.descripcion), "idtipoind", "descripcion");
            return Json(new SelectList(model.ToList(), "Value", "Text"), JsonRequestBehavior.AllowGet);

        }


        /// <summary>
        /// Active dimensions, sorted by description, as a Value/Text list for a dropdown.
        /// </summary>
        public JsonResult GetDimension()
        {

            SelectList model = new SelectList(db.CatDimensions.Where(x => x.activo == true).OrderBy(s => s.descripcion), "iddimensind", "descripcion");
            return Json(new SelectList(model.ToList(), "Value", "Text"), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Active measuring frequencies, sorted by id rather than by text, so the list keeps its
        /// stored order.
        /// </summary>
        public JsonResult GetFrecuencia()
        {

            SelectList model = new SelectList(db.CatFrecuenciaMeds.Where(x => x.activo == true)
                .OrderBy(s => s.idfrecuencia), "idfrecuencia", "descripcion");
            return Json(new SelectList(model.ToList(), "Value", "Text"), JsonRequestBehavior.AllowGet);
        }


        /// <summary>
        /// Active budget programs sorted by description; users whose group is 2 or higher see only
        /// their own secretaria's programs.
        /// </summary>
        public JsonResult GetProgramaPres()
        {
            List<CatProgPres> cat = db.CatProgPres.Where(x => x.activo == true).OrderBy(s => s.descripcion).ToList();
            // The group filter runs in memory on the list already loaded.
            if (User.Identity.GetIdGrupo() >= 2)
            {
                cat = cat.Where(x => x.idsecretaria == User.Identity.GetIdSecretaria()).ToList();
            }
            SelectList model = new SelectList(cat, "idpp", "descripcion");
            return Json(new SelectList(model.ToList(), "Value", "Text"), JsonRequestBehavior.AllowGet);
        }


        /// <summary>
        /// Active secretarias sorted by description; for users whose group is above 2 the list is
        /// cut down to the idsecretaria the caller passes, so group 2 still sees them all.
        /// </summary>
        public JsonResult GetSecretarias(int idsecretaria)
        {
            List<CatSecretarias> cat = db.CatSecretarias.Where(x => x.estatus == true).ToList();
            if (User.Identity.GetIdGrupo() > 2)
            {
                cat = cat.Where(x => x.idsecretaria == idsecretaria ).ToList();
            }
                

           
            SelectList model = new SelectList(cat.OrderBy(s => s.descripcion), "idSecretaria", "descripcion");

            return Json(new SelectList(model.ToList(), "Value", "Text"), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Active categories, sorted by description, as a Value/Text list.
        /// </summary>
        public JsonResult GetCategoria()
        {
        
            SelectList model = new SelectList(db.CatCategorias.Where(x => x.activo == true).OrderBy(s => s.descripcion), "idcategoria", "descripcion");
            return Json(new SelectList(model.ToList(), "Value", "Text",JsonRequestBehavior.AllowGet));
        }

        /// <summary>
        /// Active axes, sorted by id.
        /// </summary>
        public JsonResult GetEje()
        {
        
            SelectList model = new SelectList(db.CatEjes.Where(x => x.activo == true).OrderBy(s => s.ideje), "ideje", "descripcion");
            return Json(new SelectList(model.ToList(), "Value", "Text"), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Active spending chapters, sorted by id.
        /// </summary>
        public JsonResult GetCapGasto()
        {
        
            SelectList model = new SelectList(db.CatGasto.Where(x => x.activo == true).OrderBy(s => s.idcap), "idcap", "descripcion");
            return Json(new SelectList(model.ToList(), "Value", "Text"), JsonRequestBehavior.AllowGet);
        }




        /// <summary>
        /// Active strategic objectives of axis id, sorted by id; an unknown axis gives an empty
        /// list.
        /// </summary>
        public JsonResult GetObjetivos(int id)
        {

            SelectList model = new SelectList(db.CatObj_Estrat.Where(x => x.ideje == id && x.activo == true).OrderBy(s => s.idobjetiv), "idobjetiv", "descripcion");
            return Json(new SelectList(model.ToList(), "Value", "Text"), JsonRequestBehavior.AllowGet);
        }


        /// <summary>
        /// Active objective levels sorted by description; dolbe 3 keeps only the levels whose doble
        /// flag is 1, as in GetTipoIndicador.
        /// </summary>
        public JsonResult GetNivelObjetivos(int dolbe)
        {

            var lista = db.CatNivObjetiv.Where(x => x.activo == true);

            if (dolbe == 3)
            {
                lista = lista.Where(x => x.doble == 1);
            }
            SelectList model = new SelectList(lista.Where(x => x.activo == true).OrderBy(s => s.descripcion), "idnivelobj", "descripcion");
            return Json(new SelectList(model.ToList(), "Value", "Text"), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Active calculation methods, sorted by description, as a Value/Text list.
        /// </summary>
        public JsonResult GetMetodoCalc()
        {

            SelectList model = new SelectList(db.CatMetodoCal.Where(x => x.activo == true).OrderBy(s => s.descripcion), "idmetcal", "descripcion");
            return Json(new SelectList(model.ToList(), "Value", "Text"), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// The key text is the description of parameter row 2; EF's Find returns the tracked row
        /// without a new query once it has been loaded in this request. AES takes keys of 16, 24 or
        /// 32 bytes, so the text's UTF-8 length must be one of those; for example 32 ASCII
        /// characters give AES-256.
        /// </summary>
        public String getkey()
        {
            return db.Parametros.Find(2).descripcion;
        }

        /// <summary>
        /// Reads a token made by EncryptString. The Base64 text decodes to 16 bytes of IV, the
        /// ciphertext, then 32 trailing bytes; the token is checked first, and only the middle part
        /// is decrypted with AES in its default CBC mode with PKCS7 padding. A bad token throws,
        /// and every caller turns that into an empty or error response.
        /// </summary>
        public static string DecryptString(string key, string cipherText)
        {
            byte[] iv = new byte[16];
            // Text that is not Base64 throws FormatException here.
            byte[] buffer = Convert.FromBase64String(cipherText);

            using (var aes = Aes.Create())
            {
                // The key is the UTF-8 bytes of the text; a length AES does not accept throws
                // here.
                aes.Key = Encoding.UTF8.GetBytes(key);
                // The token is IV, ciphertext and an HMAC of both: a changed or forged token is refused
                // before anything is decrypted.
                IdToken.Check(aes.Key, buffer);
                // The first 16 bytes are the IV written by EncryptString.
                Array.Copy(buffer, iv, 16);
                aes.IV = iv;
                var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);


                // The ciphertext starts after the 16-byte IV and leaves out the last 32 bytes: an
                // 80-byte token gives 32 bytes of ciphertext at offsets 16 to 47.
                using (MemoryStream memoryStream = new MemoryStream(buffer, 16, buffer.Length - 48))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader streamReader = new StreamReader(cryptoStream))
                        {
                            // StreamReader reads UTF-8 by default, matching the StreamWriter that
                            // wrote the text.
                            return streamReader.ReadToEnd();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Makes a token for a short text such as an id: AES-encrypts it with the database key and
        /// a fresh IV, puts the IV in front, passes the result to IdToken.Sign, and returns it as
        /// Base64. DecryptString expects the signed result to be the IV, the ciphertext, then 32
        /// more bytes.
        /// </summary>
        public static string EncryptString(string key, string plainText)
        {
            byte[] iv;
            byte[] array;

            using (var aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(key);
                // A new random IV for each token; it goes in front of the ciphertext.
                iv = aes.IV;

                // Encrypts with the default CBC mode and PKCS7 padding, so a 2-character id such
                // as "15" becomes one 16-byte block.
                var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
                        {
                            // StreamWriter writes UTF-8 without a byte-order mark by default, so
                            // only the text's own bytes are encrypted.
                            streamWriter.Write(plainText);
                        }

                        // Read only after the writer is disposed, which also closes the
                        // CryptoStream and writes the final padded block; MemoryStream.ToArray
                        // still works on a closed stream.
                        array = memoryStream.ToArray();
                    }
                }
                // IV followed by ciphertext, then signed: a 2-character id gives 16 + 16 bytes
                // before signing.
                array = IdToken.Sign(aes.Key, iv.Concat(array).ToArray());
            }

            // Base64 can contain '+', '/' and '='; callers that read tokens from a query string
            // turn spaces back into '+'.
            return Convert.ToBase64String(array);
        }

        /// <summary>
        /// Active directions of secretaria id, sorted by description; an unknown id gives an empty
        /// list.
        /// </summary>
        public JsonResult GetDirecciones(int id)
        {
            SelectList model = new SelectList(db.CatDirecciones.Where(x => x.idsecretaria == id && x.estatus == true ).OrderBy(s => s.descripcion), "idDireccion", "descripcion");
            return Json(new SelectList(model.ToList(), "Value", "Text"), JsonRequestBehavior.AllowGet);
        }



    }

  
}
