/*
 * One report row: direction, indicator, goal, unit, done and programmed amounts, monthly and
 * yearly progress, and a Semaforo value, all as display strings.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Indicadores.Models.Indicador
{
    public class Informe
    {
        public string Direccion { get; set; }
        public string Indicador { get; set; }
        public string Meta { get; set; }
        public string UnidadDeMedida { get; set; }
        public string Realizado { get; set; }
        public string Programado { get; set; }
        public string AvanceMes { get; set; }
        public string AvanceAnual { get; set; }
        public string Semaforo { get; set; }
    }

}
