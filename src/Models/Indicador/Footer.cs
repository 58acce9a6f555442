/*
 * Page event that iText calls at the end of each page. It draws a one-cell, borderless table
 * holding fixed right-aligned text in 8-point Helvetica near the bottom of the page.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Web;

namespace Indicadores.Models.Indicador
{
    public class Footer: PdfPageEventHelper
    {
        public override void OnEndPage(PdfWriter writer, iTextSharp.text.Document doc)
        {
            Font Infofont = new Font(Font.HELVETICA, 8, Font.NORMAL, BaseColor.Black);

            PdfPTable table = new PdfPTable(1);
            // WriteSelectedRows needs a total width, so it is set before the rows are written.
            table.TotalWidth = 611f;
            PdfPCell cell = new PdfPCell(new Phrase("SELDARIO-PEP-23 01/08/22", Infofont));
            cell.HorizontalAlignment = Element.ALIGN_RIGHT;
            cell.PaddingRight = 10;
            cell.PaddingBottom = 5;
            cell.BorderColor = BaseColor.White;
            table.AddCell(cell);
            // Writes every row with its top-left corner at x 0, y 20 on the page's direct content,
            // so the footer's position does not depend on the document margins.
            table.WriteSelectedRows(0, -1, 0, 20, writer.DirectContent);
        }
    }

}
