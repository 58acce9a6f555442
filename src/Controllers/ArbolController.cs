/*
 * Stores and serves the problem tree and objective tree of a budget program. Problemas saves a new
 * tree (effects, a central problem, causes and their sub-causes) and redirects to Objetivos.
 * Objetivos turns the same posted fields into fin, propósito, componente and actividad objectives,
 * and for the fin it creates a Ficha, a Calendario and twelve monthly rows. EditarArbol rewrites
 * stored descriptions, and the JSON actions read rows back, building HTML table fragments for the
 * sub-causes or activities under each cause or component. Tree and calendar ids reach the browser
 * as EncryptString tokens, which actions decrypt with the key from getkey.
 */
using Indicadores.Models;
using Indicadores.Models.Catalogos;
using Indicadores.Models.Extensions;
using Indicadores.Models.Indicador;
using Indicadores.Models.SistemaPostgreSql;
using Indicadores.Models.Sistema;
using Indicadores.Models.Tablas;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace Indicadores.Controllers
{
    public class ArbolController : Controller
    {
        /// <summary>
        /// One context per controller instance is shared by every action and by getkey, so all
        /// reads and SaveChanges calls in a request go through it.
        /// </summary>
        ApplicationDbConext db = new ApplicationDbConext();
        Bitacora bitacora = new Bitacora();


        //Vistas del árbol
        public ActionResult Otro()
        {
            return View();
        }
        /// <summary>
        /// The GET only passes the raw tokens to the view; nothing is decrypted here.
        /// </summary>
        public ActionResult EditarArbol(string idarbol, string idcategoria)
        {
            ViewBag.idarbol = idarbol;
            ViewBag.idcategoria = idcategoria;
            return View();
        }
       /// <summary>
       /// Updates the descriptions of an existing tree by matching each posted field name to the
       /// idcampo given to it in Problemas.
       /// </summary>
       [HttpPost]
        public ActionResult EditarArbol(string idarbol, string idcategoria,FormCollection Arbol)
        {
            ViewBag.idarbol = idarbol;
            ViewBag.idcategoria = idcategoria;
            // Query-string decoding turns the '+' characters of a Base64 token into spaces, so
            // they are restored before Convert.FromBase64String sees the text.
            idarbol = idarbol.Replace(' ', '+');
            int arbiolid = int.Parse(DecryptString(getkey(), idarbol));

            // totalefecto is the number of posted efectoN fields; when it is absent, no effect
            // rows are touched.
            string efecto = Arbol["totalefecto"];

            int totalefecto = 0;

            if (efecto != null)
            {
                totalefecto = int.Parse(efecto);
                for (int ft = 1; ft <= totalefecto; ft++)
                {
                    string effect = Arbol["efecto"+ft];
                    // Rows are found by tree id plus idcampo, so each posted efectoN needs a
                    // stored row with that idcampo for the update to have a target.
                    ArbolDet Updateefcto = db.ArbolDet.Where(x => x.idarbol == arbiolid && x.idcampo == "efecto"+ft).FirstOrDefault();
                    Updateefcto.descripcion = effect;
                    db.SaveChanges();
                }
            }

            string problema = Arbol["problema"];
            // The text comes from the field named "problema", but it is written to the row whose
            // idcampo is "problema1".
            ArbolDet UpdateProblema = db.ArbolDet.Where(x => x.idarbol == arbiolid && x.idcampo == "problema1").FirstOrDefault();
            UpdateProblema.descripcion = problema;
            db.SaveChanges();
         

            // subcausas is a comma-separated list of two-character codes: the first digit is the
            // cause number and the second is how many sub-causes it has. For "12,23", causa1 gets
            // subcausa11 and subcausa12, and causa2 gets subcausa21 to subcausa23. Each part is a
            // single digit.
            string subcausastotal = Arbol["subcausas"];
            string[] subcausas = subcausastotal.Split(',');
            foreach (string item in subcausas)
            {
                int Fila = int.Parse(item.ToString().Substring(0, 1));
                string causa = Arbol["causa" + Fila];
                int filashija = int.Parse(item.ToString().Substring(1, 1));
                ArbolDet UpdateCausa = db.ArbolDet.Where(x => x.idarbol == arbiolid && x.idcampo == "causa" + Fila).FirstOrDefault();
                UpdateCausa.descripcion = causa;
                db.SaveChanges();
               
                    for (int k = 1; k <= filashija; k++)
                    {
                        string ShijaCausa = Arbol["subcausa" + Fila + k];
                        // Sub-causes are looked up through the cause's idarboldet, so the cause
                        // row has to be read before its children.
                        DetSubCausa UpdateShijaCausa = db.DetSubCausa.Where(x => x.idarboldet == UpdateCausa.idarboldet && x.idcampo == "subcausa" + Fila + k).FirstOrDefault();
                        UpdateShijaCausa.descripcion = ShijaCausa;
                        db.SaveChanges();
                    }


            }

            return View();
        }

        public ActionResult Problemas()
        {
            return View();
        }

        [HttpPost]
        public ActionResult Problemas(FormCollection Arbol)
        {
            // This level value only travels on, encrypted, as idnivel in the redirect.
            int idnivelobjetivo = 2;

            string idpp = Arbol["idpp"];

            Arbol arbol = new Arbol();
            arbol.idpp = int.Parse(idpp);
            arbol.fecharegistro = DateTime.Now;
            arbol.activo = true;

            // Saving first makes the database assign arbol.idarbol, which every detail row below
            // refers to.
            db.Arbol.Add(arbol);
            db.SaveChanges();

            ArbolDet arboldeta = new ArbolDet();

            //Efecto
            string efecto = Arbol["totalefecto"];
            int totalefecto = 0;

            if (efecto != null)
            {
                totalefecto = int.Parse(efecto);
                for (int j = 1; j <= totalefecto; j++)
                {
                    arboldeta.idarbol = arbol.idarbol;
                    arboldeta.descripcion = Arbol["efecto" + j];
                    arboldeta.idcampo = "efecto" + j;
                    arboldeta.fila = "efecto";

                    db.ArbolDet.Add(arboldeta);
                    db.SaveChanges();
                }
            }

            //Problema
            arboldeta.idarbol = arbol.idarbol;
            arboldeta.descripcion = Arbol["problema1"];
            arboldeta.idcampo = "problema1";
            arboldeta.fila = "problema";

            db.ArbolDet.Add(arboldeta);
            db.SaveChanges();

            // Uses the same two-digit code list as EditarArbol: "12,23" stores causa1 with total 1
            // and causa2 with total 3.
            string subcausastotal = Arbol["subcausas"];
            string[] subcausas = subcausastotal.Split(',');

            //Causa + Subcausa
            int totalcausa = 0;
            DetSubCausa subcausa = new DetSubCausa();
            foreach (string item in subcausas)
            {
                int Fila = int.Parse(item.ToString().Substring(0, 1));
                string causa = Arbol["causa" + Fila];
                int filahija = int.Parse(item.ToString().Substring(1, 1));
                totalcausa = totalcausa + Fila;

                //Causa
                arboldeta.idarbol = arbol.idarbol;
                arboldeta.descripcion = Arbol["causa" + Fila];
                arboldeta.idcampo = "causa" + Fila;
                arboldeta.fila = "causa";
                // total keeps the sub-cause count taken from the code's second digit.
                arboldeta.total = filahija;

                db.ArbolDet.Add(arboldeta);
                db.SaveChanges();

                //obtenemos el id con el que se guardo la causa.
                int iddetarbol = arboldeta.idarboldet;
                //Subcausa

                for (int k = 1; k <= filahija; k++)
                {
                    subcausa.idarboldet = iddetarbol;
                    subcausa.descripcion = Arbol["subcausa" + Fila + k];
                    subcausa.idcampo = "subcausa" + Fila + k;

                    db.DetSubCausa.Add(subcausa);
                    db.SaveChanges();
                }


            }

            // The redirect carries tokens instead of plain ids; Objetivos reads the idarbol and
            // idpp tokens back from its form.
            var Iidnivel = EncryptString(getkey(), idnivelobjetivo.ToString());
            var Iidarbol = EncryptString(getkey(), arbol.idarbol.ToString());
            var Iidpp = EncryptString(getkey(), arbol.idpp.ToString());


            return RedirectToAction("Objetivos", "Arbol", new { idnivel = Iidnivel, idarbol = Iidarbol, idpp = Iidpp });
        }


        [Autorizacion]
        public ActionResult Objetivos(string idarbol, string idcategoria,string idpp)
        {
            ViewBag.idarbol = idarbol;
            ViewBag.idcategoria = idcategoria;
            ViewBag.idpp = idpp;
            return View();
        }

        [HttpPost]
        public ActionResult Objetivos(FormCollection Arbol)
        {
            string idpp = Arbol["idpp"];
            idpp = idpp.Replace(' ', '+');
            // The program id is only needed for the Ficha; the tree id ties every new objective to
            // the existing tree.
            int idprogpres = int.Parse(DecryptString(getkey(), idpp));


            string idarbol = Arbol["idarbol"];
            idarbol = idarbol.Replace(' ', '+');
            int arbiolid = int.Parse(DecryptString(getkey(), idarbol));

            //Fin
            ArbolObjetivo arbolobj = new ArbolObjetivo();
            arbolobj.idarbol = arbiolid;
            arbolobj.descripcion = Arbol["efecto1"];
            arbolobj.idcampo = "fin1";
            arbolobj.fila = "fin";
            arbolobj.orden = "1";
            // Level numbers set in this method are 3 for fin, 4 for propósito, 2 for componente
            // and 1 for actividad.
            arbolobj.idnivelobj = 3;
            // Only the fin is marked as created here; ValidaFicha reads this flag to decide
            // whether the objective has an indicator sheet.
            arbolobj.creado = true;

            db.ArbolObjetivo.Add(arbolobj);
            db.SaveChanges();

            // The id is kept so the fin can be reloaded and linked once its calendar exists.
            int idarbolobjetivo = arbolobj.idarbolobj;

            // Parameter row 3 is a running folio counter. It is incremented and saved before use,
            // so a stored 41 becomes 42, and 42 is the folio given to both the Ficha and the
            // Calendario.
            Parametros parametros = db.Parametros.Find(3);
            parametros.valor = parametros.valor + 1;
            db.Entry(parametros).State = EntityState.Modified;
            db.SaveChanges();

            Arbol tabarbol = db.Arbol.Find(arbiolid);

            //Ficha
            Ficha ficha = new Ficha();
            ficha.idpp = idprogpres;
            ficha.fecharegistro = DateTime.Now;
            ficha.idestatus = 0;  //Sin validar
            ficha.idcategoria = 2;
            ficha.idsecretaria = User.Identity.GetIdSecretaria();
            ficha.iddireccion = User.Identity.GetIdDireccion();
            ficha.idobjetiv = null;
            ficha.idnivelobj = 3;
            ficha.nombindi = arbolobj.descripcion;
            ficha.metavalor = "0";
            ficha.idejecutora = 0; //Cat
            // The green, yellow and red thresholds are stored as display text, not as numbers.
            ficha.verde = ">=80%";
            ficha.amarillo = ">50% & <80%";
            ficha.rojo = "<=50%";
            ficha.orden = arbolobj.orden;
            ficha.usuario = User.Identity.GetIdLogin(); 
            ficha.activo = true;
            ficha.folio = parametros.valor.Value;

            db.Ficha.Add(ficha);
            db.SaveChanges();


            //Calendario
            Calendario calendario = new Calendario();
            calendario.idarbol = arbiolid;
            calendario.iddireccion = User.Identity.GetIdDireccion(); 
            calendario.idsecretaria = User.Identity.GetIdSecretaria(); 
            calendario.orden = arbolobj.orden;
            calendario.idobjetiv = null;
            calendario.unidadmedidameta = "";
            calendario.meta = "0";
            // With porcentaje false, the monthly loop below takes the branch that fills v2p and
            // av2p.
            calendario.porcentaje = false; //cantida absoluta       
            calendario.idestatus = 0;
            calendario.fecharegistro = DateTime.Now;
            // The Ficha has to be saved before this point, because its generated idficha is copied
            // into the calendar.
            calendario.idficha = ficha.idficha;
            calendario.folio = parametros.valor.Value;
            calendario.activo = true;
            calendario.montosoli = "";
            calendario.idusuario = User.Identity.GetIdLogin();

            db.Calendario.Add(calendario);
            db.SaveChanges();

            // The fin is reloaded and linked to the calendar only after the calendar is saved,
            // since idcalendario exists only from then on.
            ArbolObjetivo fin = db.ArbolObjetivo.Find(idarbolobjetivo);
            fin.idcalendario = calendario.idcalendario;
            db.Entry(fin).State = EntityState.Modified;
            db.SaveChanges();


            // Twelve month abbreviations in calendar order, each starting with a value of 0.
            List<Meses> listameses = new List<Meses>();
            listameses.Add(new Meses { Mes = "En", Val = 0 });
            listameses.Add(new Meses { Mes = "Fb", Val = 0 });
            listameses.Add(new Meses { Mes = "Mz", Val = 0 });
            listameses.Add(new Meses { Mes = "Ab", Val = 0 });
            listameses.Add(new Meses { Mes = "My", Val = 0 });
            listameses.Add(new Meses { Mes = "Jn", Val = 0 });
            listameses.Add(new Meses { Mes = "Jl", Val = 0 });
            listameses.Add(new Meses { Mes = "Ag", Val = 0 });
            listameses.Add(new Meses { Mes = "Sp", Val = 0 });
            listameses.Add(new Meses { Mes = "Oc", Val = 0 });
            listameses.Add(new Meses { Mes = "Nv", Val = 0 });
            listameses.Add(new Meses { Mes = "Dc", Val = 0 });
            int contador = 0;
            decimal avanceporcentaje = 0;

            foreach (var item in listameses)
            {
                contador++;
                DetalleCalendario deta = new DetalleCalendario();
                deta.descmes = item.Mes;
                deta.idcalendario = calendario.idcalendario;

                // av2p is a running total: month n holds the sum of Val for months 1 to n. With
                // every Val at 0, each month stores "0".
                avanceporcentaje = avanceporcentaje + decimal.Parse(item.Val.ToString());


                if (Convert.ToBoolean(calendario.porcentaje))
                {
                    deta.v2p = null;
                    deta.av2p = null;
                }
                else
                {
                    deta.v2p = (item.Val).ToString();
                    deta.av2p = avanceporcentaje.ToString();
                }

                deta.avance = "";

                // Only January gets empty strings for avanceanio and avancemesrep; later months
                // get null. ValidaFicha takes the last non-null avancemesrep, so on a new calendar
                // it finds January's "" and treats it as no progress.
                if (contador == 1)
                {
                    deta.avanceanio = "";
                    deta.avancemesrep = "";
                }
                else
                {
                    deta.avanceanio = null;
                    deta.avancemesrep = null;
                }

                deta.capturado = false;

                deta.anio = DateTime.Now.Year;
                // Month numbers are zero-padded to two characters (1 becomes "01", 12 stays "12"),
                // and the year is the current one.
                deta.nomes = contador.ToString().PadLeft(2, '0').ToString();

                db.DetalleCalendario.Add(deta);
                db.SaveChanges();
            }



            //Proposito
            ArbolObjetivo arbolobjprop = new ArbolObjetivo();

            arbolobjprop.idarbol = arbiolid;
            arbolobjprop.descripcion = Arbol["problema1"];
            arbolobjprop.idcampo = "proposito1";
            arbolobjprop.fila = "proposito"; 
            // orden is "1" for the fin and "2" for the propósito. A componente gets 2 + its cause
            // number, and an actividad appends its own index. For Fila 3 and k 2, that gives
            // componente "5" and actividad "52".
            arbolobjprop.orden = "2";
            arbolobjprop.idnivelobj = 4;

            db.ArbolObjetivo.Add(arbolobjprop);
            db.SaveChanges();

            string subcausastotal = Arbol["subcausas"];
            string[] subcausas = subcausastotal.Split(',');

            //Causa + Subcausa
            int totalcausa = 0;
            DetActividad actividad = new DetActividad();
            foreach (string item in subcausas)
            {
                int Fila = int.Parse(item.ToString().Substring(0, 1));
                string causa = Arbol["causa" + Fila];
                int filahija = int.Parse(item.ToString().Substring(1, 1));
                totalcausa = totalcausa + Fila;

                //Componente
                ArbolObjetivo arbolobjcom = new ArbolObjetivo();
                arbolobjcom.idarbol = arbiolid;
                arbolobjcom.descripcion = Arbol["causa" + Fila];
                arbolobjcom.idcampo = "componente" + Fila;
                arbolobjcom.fila = "componente";
                arbolobjcom.idnivelobj = 2;
                // Cause 1 becomes orden "3" and cause 2 becomes "4", so components sort after fin
                // and propósito.
                arbolobjcom.orden = (2 + Fila).ToString(); 

                db.ArbolObjetivo.Add(arbolobjcom);
                db.SaveChanges();

                //Subcausa

                for (int k = 1; k <= filahija; k++)
                {
                    // For activities, idarboldet holds the componente's ArbolObjetivo id, not an
                    // ArbolDet id; GetArbol looks activities up by this value.
                    actividad.idarboldet = arbolobjcom.idarbolobj;
                    actividad.descripcion = Arbol["subcausa" + Fila + k];
                    actividad.idcampo = "actividad" + Fila + k;
                    actividad.idnivelobj = 1;
                    actividad.idarbol = arbiolid;
                    actividad.orden = (2 + Fila).ToString() + k; 

                    db.DetActividad.Add(actividad);
                    db.SaveChanges();
                }


            }


           

            // The tokens posted with the form are passed on unchanged, so ArbolFicha receives the
            // same encrypted tree id.
            return RedirectToAction("ArbolFicha", "Arbol", new { idarbol = Arbol["idarbol"], idcategoria = Arbol["idcategoria"] });
        }

        /// <summary>
        /// Rebuilds the problem tree for the objective form. Effects become Fin entries, causes
        /// become Componentes with an HTML fragment of empty textareas for their sub-causes, and
        /// the problem text is returned separately.
        /// </summary>
        public JsonResult CargaArbolProblema(string idarbol)
        {
            idarbol = idarbol.Replace(' ', '+');
            int arbolid = int.Parse(DecryptString(getkey(), idarbol));

            ArbolObjetivoM ArbolAll = new ArbolObjetivoM();

            // Ordering by the generated id keeps rows in the order Problemas inserted them.
            List<ArbolDet> lsArbol = db.ArbolDet.Where(x => x.idarbol == arbolid).OrderBy(s => s.idarboldet).ToList();

            List<Fin> Listfin = new List<Fin>();
            List<Componentes> Listcomponentes = new List<Componentes>();
            List<Actividades> Listactividades = new List<Actividades>();

            string problema1 = "";

            foreach (var item in lsArbol)
            {
                switch (item.fila)
                {
                    case "efecto":
                        Listfin.Add(new Fin { id = item.idcampo, desc = item.descripcion });
                        break;
                    case "causa":
                        // The cause's number is its idcampo with "causa" removed ("causa2" gives
                        // "2"); it names the cell class and the nested table id.
                        string tdsubcausa = "<td class='tdsubcausa" + (item.idcampo).Replace("causa", "") + " totalsubcausa' > " +
                            "<table id='tableSub" + (item.idcampo).Replace("causa", "") + "' class='display responsive nowrap '> ";

                        List<DetSubCausa> lsDetSubCausa = db.DetSubCausa.Where(x => x.idarboldet == item.idarboldet).ToList();
                        foreach (var itemsub in lsDetSubCausa)
                        {
                            // Each textarea is left empty, gets the sub-cause number as its id
                            // ("subcausa23" gives "23") and keeps the full idcampo as its name, so
                            // the posted field names match what Objetivos reads.
                            tdsubcausa = tdsubcausa + "<tr class='tabletrSub" + (item.idcampo).Replace("causa", "") + "'" +
                                " id='tabletrSub" + (itemsub.idcampo).Replace("subcausa", "") + "'>" +
                                "<td> <textarea class='form-control subcausa subcausa" + (item.idcampo).Replace("causa", "") + "'  " +
                                "id='" + (itemsub.idcampo).Replace("subcausa", "") + "' name='" + (itemsub.idcampo) + "'  rows='3'></textarea> </td></tr>";
                        }

                        tdsubcausa = tdsubcausa + "</table></td>";

                        Listcomponentes.Add(new Componentes { id = item.idcampo, desc = item.descripcion, total = tdsubcausa });
                        break;
                    case "problema":
                        problema1 = item.descripcion;
                        break;

                }
            }

            ArbolAll.listafin = Listfin;
            ArbolAll.listacomponente = Listcomponentes;
            ArbolAll.problema1 = problema1;
            // No code in this action adds to this list, so it is sent empty.
            ArbolAll.listaactividad = Listactividades;



            // Without JsonRequestBehavior.AllowGet, ASP.NET MVC refuses this JSON on GET requests,
            // so this action only answers POSTs.
            return Json(ArbolAll);
        }

        [Autorizacion]
        public ActionResult ArbolFicha(string idarbol, string idcategoria)
        {
            ViewBag.idarbol = idarbol;
            ViewBag.idcategoria = idcategoria;
            return View();
        }

        /// <summary>
        /// Reads the objective tree. Fin, componente and propósito rows come from ArbolObjetivo,
        /// and each componente carries an HTML fragment listing its activities.
        /// </summary>
        public JsonResult GetArbol(string idarbol)
        {
            idarbol = idarbol.Replace(' ', '+');
            int arbolid = int.Parse(DecryptString(getkey(), idarbol));

            ArbolObjetivoM ArbolAll = new ArbolObjetivoM();

            List<ArbolObjetivo> lsArbolOjetivo = db.ArbolObjetivo.Where(x => x.idarbol == arbolid).OrderBy(s => s.idarbolobj).ToList();

            List<Fin> Listfin = new List<Fin>();
            List<Componentes> Listcomponentes = new List<Componentes>();
            List<Actividades> Listactividades = new List<Actividades>();
            List<Proposito> Listproposito = new List<Proposito>();

            string icono = "";

            foreach (var item in lsArbolOjetivo)
            {

                switch (item.fila)
                {
                    case "fin":
                        Listfin.Add(new Fin { id = item.idcampo, desc = item.descripcion, idcalendario = item.idcalendario.ToString(), orden = item.orden });
                        break;
                    case "componente":
                        // The componente number is its idcampo with "componente" removed, so
                        // "componente2" gives the suffix "2".
                        string tdsubcausa = "<td class='tdsubcausa" + (item.idcampo).Replace("componente", "") + " totalsubcausa' > " +
                            "<table id='tableSub" + (item.idcampo).Replace("componente", "") + "' class='display responsive nowrap '> ";

                        // Activities are matched on the componente's idarbolobj, the value
                        // Objetivos stored in DetActividad.idarboldet.
                        List<DetActividad> lsDetActividad = db.DetActividad.Where(x => x.idarboldet == item.idarbolobj).OrderBy(x => x.idactividad).ToList();
                        foreach (var itemsub in lsDetActividad)
                        {
                            icono = "";

                                // A green check marks an activity with a linked calendar;
                                // otherwise a red warning says it has no technical sheet.
                                if (itemsub.idcalendario != null)                               
                                    icono = "<strong data-toggle='tooltip' data-placement='top'  ><i class='fa fa fa-check-circle' style='color:green;'></i></strong>";
                                else
                                    icono = "<strong data-toggle='tooltip' data-placement='top' title='Este indicador no cuenta con ficha técnica'><i class='fa fa fa-exclamation-circle' style='color:red;'></i></strong>";


                            // The textarea is read-only, and a double click calls GetFicha with
                            // its id and the activity's orden. The description is HTML-encoded
                            // before it is placed inside the markup.
                            tdsubcausa = tdsubcausa + "<tr class='tabletrSub" + (item.idcampo).Replace("componente", "") + "'" +
                                      " id='tabletrSub" + (itemsub.idcampo).Replace("actividad", "") + "'>" +
                                      "<td>" + icono + " <textarea  ondblclick='GetFicha(this.id ," + itemsub.orden + ")' readonly class='form-control subcausa subcausa" + (item.idcampo).Replace("componente", "") + "'  " +
                                      "id='" + (itemsub.idcampo) + "' name='" + (itemsub.idcampo) + "'  rows='3'>" +
                                       HttpUtility.HtmlEncode(itemsub.descripcion) + "</textarea> </td></tr>";

                        }
                        tdsubcausa = tdsubcausa + "</table></td>";

                        // For a null idcalendario, the nullable value's ToString gives an empty
                        // string.
                        Listcomponentes.Add(new Componentes { id = item.idcampo, desc = item.descripcion, total = tdsubcausa, idcalendario = item.idcalendario.ToString(), orden = item.orden });
                        break;
                    case "proposito":
                        Listproposito.Add(new Proposito { id = item.idcampo, desc = item.descripcion, idcalendario = item.idcalendario.ToString(), orden = item.orden });
                        break;

                }
            }

            ArbolAll.listafin = Listfin;
            ArbolAll.listacomponente = Listcomponentes;
            ArbolAll.listaproposito = Listproposito;
            ArbolAll.listaactividad = Listactividades;


            return Json(ArbolAll);
        }

        /// <summary>
        /// Rebuilds the problem tree for editing. Unlike CargaArbolProblema, the sub-cause
        /// textareas are filled with encoded descriptions and use the full idcampo as their id. The
        /// problem is also returned as a propósito entry.
        /// </summary>
        public JsonResult GetDataArbol(string idarbol)
        {
            idarbol = idarbol.Replace(' ', '+');
            int arbolid = int.Parse(DecryptString(getkey(), idarbol));

            ArbolObjetivoM ArbolAll = new ArbolObjetivoM();

            List<ArbolDet> lsArbol = db.ArbolDet.Where(x => x.idarbol == arbolid).OrderBy(s => s.idarboldet).ToList();

            List<Fin> Listfin = new List<Fin>();
            List<Componentes> Listcomponentes = new List<Componentes>();
            List<Actividades> Listactividades = new List<Actividades>();
            List<Proposito> Listproposito = new List<Proposito>();

            string problema1 = "";

            foreach (var item in lsArbol)
            {
                switch (item.fila)
                {
                    case "efecto":
                        // idarbol is the plain numeric tree id, not a token.
                        Listfin.Add(new Fin { id = item.idcampo, desc = item.descripcion, idarbol = item.idarbol.ToString() });
                        break;
                    case "causa":
                        string tdsubcausa = "<td class='tdsubcausa" + (item.idcampo).Replace("causa", "") + " totalsubcausa' > " +
                            "<table id='tableSub" + (item.idcampo).Replace("causa", "") + "' class='display responsive nowrap '> ";

                        List<DetSubCausa> lsDetSubCausa = db.DetSubCausa.Where(x => x.idarboldet == item.idarboldet).ToList();
                        foreach (var itemsub in lsDetSubCausa)
                        {
                            tdsubcausa = tdsubcausa + "<tr class='tabletrSub" + (item.idcampo).Replace("causa", "") + "'" +
                                " id='tabletrSub" + (itemsub.idcampo).Replace("subcausa", "") + "'>" +
                                "<td> <textarea class='form-control subcausa subcausa" + (item.idcampo).Replace("causa", "") + "'  " +
                                "id='" + (itemsub.idcampo) + "' name='" + (itemsub.idcampo) + "'  rows='3'>" + HttpUtility.HtmlEncode(itemsub.descripcion) + "</textarea></td></tr>";
                        }

                        tdsubcausa = tdsubcausa + "</table></td>";

                        Listcomponentes.Add(new Componentes { id = item.idcampo, desc = item.descripcion, total = tdsubcausa });
                        break;
                    case "problema":
                        problema1 = item.descripcion;
                        // For this entry, idcalendario carries the tree id, not a calendar id.
                        Listproposito.Add(new Proposito { id = item.idcampo, desc = item.descripcion, idcalendario = item.idarbol.ToString() });
                        break;


                }
            }

            ArbolAll.listafin = Listfin;
            ArbolAll.listacomponente = Listcomponentes;
            ArbolAll.listaproposito = Listproposito;
            ArbolAll.listaactividad = Listactividades;

            return Json(ArbolAll);
        }


        /// <summary>
        /// Tells the client whether an objective or activity has a sheet. val1 is "0" when it has
        /// none, "" when it has one with no reported progress, and "1" when a month has progress;
        /// in the last two cases val2 is the encrypted calendar id.
        /// </summary>
        public JsonResult ValidaFicha(string idarbol, string idcampo)
        {
            ValidaFicha valida = new ValidaFicha();

            try
            {

                idarbol = idarbol.Replace(' ', '+');
                int arbolid = int.Parse(DecryptString(getkey(), idarbol));


                // An objective (fin, propósito or componente) is searched first; when none has
                // this idcampo, the search moves on to DetActividad.
                List<ArbolObjetivo> lsArbol = db.ArbolObjetivo.Where(x => x.idarbol == arbolid && x.idcampo == idcampo).ToList();

                if (lsArbol.Count() > 0)
                {


                    // With several matches, the last row in the list decides.
                    bool? creado = lsArbol.LastOrDefault().creado;
                    if (creado == true)
                    {

                        /////established 1 is avaible to edit first info
                        string avance = lsArbol.LastOrDefault().Calendario.DetalleCalendario.Where(x => x.avancemesrep != null).LastOrDefault()?.avancemesrep;
                        if (!string.IsNullOrEmpty(avance))//<> null
                        {
                            valida.val1 = "1";

                            valida.val2 = EncryptString(getkey(), lsArbol.LastOrDefault().idcalendario.ToString());
                        }
                        else
                        {
                            valida.val1 = "";

                            valida.val2 = EncryptString(getkey(), lsArbol.LastOrDefault().idcalendario.ToString());
                        }

                    }
                    else
                    {
                        /////established 0 is avaible to edit first info
                        valida.val1 = "0";
                        valida.val2 = "";
                    }


                    return Json(valida, JsonRequestBehavior.AllowGet);
                }
                else
                {

                    // When no activity matches either, LastOrDefault gives null, the next line
                    // throws, and the catch leads to the "0" reply below.
                    List<DetActividad> lsDArbol = db.DetActividad.Include(x => x.Calendario).Where(x => x.idarbol == arbolid && x.idcampo == idcampo).OrderBy(x => x.idactividad).ToList();

                    bool? creado = lsDArbol.LastOrDefault().creado;
                    if (creado == true)
                    {


                        /////established 1 is avaible to edit first info
                        string avance = lsDArbol.LastOrDefault().Calendario.DetalleCalendario.Where(x => x.avancemesrep != null).LastOrDefault()?.avancemesrep;
                        if (!string.IsNullOrEmpty(avance))//<> null
                        {
                            valida.val1 = "1";

                            valida.val2 = EncryptString(getkey(), lsDArbol.LastOrDefault().idcalendario.ToString());
                        }
                        else
                        {
                            valida.val1 = "";

                            valida.val2 = EncryptString(getkey(), lsDArbol.LastOrDefault().idcalendario.ToString());
                        }


                    }
                    else
                    {
                        /////established 0 is avaible to edit first info
                        valida.val1 = "0";
                        valida.val2 = "";
                    }

                    return Json(valida, JsonRequestBehavior.AllowGet);
                }




            }
            catch (Exception ex)
            {

            }

            // Only reached after an exception, so any failure, including a token that cannot be
            // decrypted, reads as "no sheet".
            valida.val1 = "0";
            valida.val2 = "";
            return Json(valida, JsonRequestBehavior.AllowGet);

        }


        /// <summary>
        /// Returns a token for the given category in Var1; if encryption throws, Var1 is left
        /// unset.
        /// </summary>
        [System.Web.Mvc.Authorize]
        public JsonResult Encript(string idcategoria)
        {
            Encrip s = new Encrip();
            try
            {
                s.Var1 = EncryptString(getkey(), idcategoria);


                return Json(s);
            }
            catch (Exception ex)
            {
            }


            return Json(s);
        }

        /// <summary>
        /// Each call draws a new IV, so the same id gives a different token every time. The result
        /// is Base64 of what IdToken.Sign returns for IV plus ciphertext.
        /// </summary>
        public static string EncryptString(string key, string plainText)
        {
            byte[] iv;
            byte[] array;

            using (Aes aes = Aes.Create())
            {
                // AES accepts only 16, 24 or 32-byte keys, so the UTF-8 length of the stored key
                // must be one of these.
                aes.Key = Encoding.UTF8.GetBytes(key);
                // A new random IV for each token; it goes in front of the ciphertext.
                iv = aes.IV;

                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
                        {
                            streamWriter.Write(plainText);
                        }

                        // The array is read after the StreamWriter has been disposed. That also
                        // disposes the CryptoStream, which writes the final padded block;
                        // MemoryStream.ToArray still works after the stream is closed.
                        array = memoryStream.ToArray();
                    }
                }
                array = IdToken.Sign(aes.Key, iv.Concat(array).ToArray());
            }

            return Convert.ToBase64String(array);
        }

        /// <summary>
        /// The key is read from parameter row 2 on every call, and EncryptString and DecryptString
        /// must both get this same value.
        /// </summary>
        public string getkey()
        {
            return db.Parametros.Find(2).descripcion;
        }


        /// <summary>
        /// Expects the layout built by EncryptString: 16 IV bytes, then ciphertext, then 32
        /// trailing bytes that are not decrypted.
        /// </summary>
        public static string DecryptString(string key, string cipherText)
        {
            byte[] iv = new byte[16];
            byte[] buffer = Convert.FromBase64String(cipherText);

            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(key);
                // The token is IV, ciphertext and an HMAC of both: a changed or forged token is refused
                // before anything is decrypted.
                IdToken.Check(aes.Key, buffer);
                // The IV is the token's first 16 bytes.
                Array.Copy(buffer, iv, 16);
                aes.IV = iv;
                ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                // The ciphertext starts after the 16-byte IV and stops before the last 32 bytes.
                // For example, a 64-byte token gives 64 − 48 = 16 bytes of ciphertext, one AES
                // block.
                using (MemoryStream memoryStream = new MemoryStream(buffer, 16, buffer.Length - 48))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader streamReader = new StreamReader(cryptoStream))
                        {
                            return streamReader.ReadToEnd();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists active budget programs sorted by description. Users with a group id of 2 or more
        /// see only the programs of their own secretaría.
        /// </summary>
        public JsonResult GetProgramaPres()
        {
            
           
            List<CatProgPres> ProgramProg = db.CatProgPres .Where(x=>x.activo==true).OrderBy(s => s.descripcion).ToList();

            if (User.Identity.GetIdGrupo() >= 2)
            {
                ProgramProg = ProgramProg.Where(x => x.idsecretaria == User.Identity.GetIdSecretaria()).ToList();
            }


            SelectList SLEjecutora = new SelectList(ProgramProg, "idpp", "descripcion");

            // The list is rebuilt as Value/Text pairs (program id and description) and, unlike the
            // tree actions, is also served on GET.
            return Json(new SelectList(SLEjecutora.ToList(), "Value", "Text"), JsonRequestBehavior.AllowGet);

        }
    }
}
