/*
 * Groups an objective tree's levels (lists of Fin, Proposito, Componentes and Actividades items)
 * under the tree id, idpp and nombrepp. Nothing here creates the lists, so each stays null until a
 * caller assigns it.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.Generic;

namespace Indicadores.Models.Indicador
{
    public class ArbolObjetivoM
    {
        public int idarbol { get; set; }
        public int idpp { get; set; }
        public string nombrepp { get; set; }
        public string problema1 { get; set; }

        public List<Fin> listafin { get; set; }
        public List<Componentes> listacomponente { get; set; }
        public List<Actividades> listaactividad { get; set; }
        public List<Proposito> listaproposito { get; set; }

        /// <summary>
        /// Private property, so code outside this class can neither set nor read it.
        /// </summary>
        private string idcalendario { get; set; }
    }
}
