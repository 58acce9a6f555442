/*
 * Holds one tree: its id, nombrepp, problem text, and separate lists of effects, causes and
 * sub-causes. Nothing here links those list items to each other.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.Generic;

namespace Indicadores.Models.Indicador
{
    public class ArbolM
    {
        public int idarbol { get; set; }
        public string nombrepp { get; set; }
        public string problema1 { get; set; }
        public List<Efecto> listaefecto { get; set; }
        public List<Causa> listacausa { get; set; }
        public List<SubCausa> listasubcausa { get; set; }
    }
}
