/*
 * Calls the data layer directly, without HTTP, checking that Sp_GetCalendario(1) yields exactly
 * one row whose ids and amounts match tb_calendario and whose eje and noviembre differ.
 */
using System.Linq;
using Indicadores.Models.Indicador;
using Xunit;

namespace Indicadores.Tests
{
    public class DataTests
    {
        [Fact]
        public void StoredProcedureReturnsASeededSheetWithEveryColumnInItsPlace()
        {
            var row = new CnnDataPostgreSql().Sp_GetCalendario(1).Single();
            Assert.Equal(1, row.idficha);
            Assert.Equal("1", row.idcalendario);
            Assert.Equal(App.Scalar("SELECT diciembre FROM tb_calendario WHERE idcalendario = 1"), row.diciembre);
            Assert.Equal(App.Scalar("SELECT montosoli FROM tb_calendario WHERE idcalendario = 1"), row.montosoli);
            Assert.NotEqual(row.eje, row.noviembre);
        }
    }
}
