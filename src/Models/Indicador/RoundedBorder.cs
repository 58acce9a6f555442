/*
 * Cell event that strokes a rounded rectangle with corner radius 4 inside each cell it is attached
 * to, drawn on the table's background canvas.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Web;

namespace Indicadores.Models.Indicador
{
    public class RoundedBorder : IPdfPCellEvent
    {
        public void CellLayout(PdfPCell cell, Rectangle rect, PdfContentByte[] canvas)
        {
            PdfContentByte cb = canvas[PdfPTable.BACKGROUNDCANVAS];
            // Inset by 1.5 points on each side, so width and height shrink by 3. For example, a
            // 100 by 20 cell gets a 97 by 17 outline that stays inside the cell.
            cb.RoundRectangle(rect.Left + 1.5f, rect.Bottom + 1.5f, rect.Width - 3, rect.Height - 3, 4);
            cb.Stroke();
        }
    }
}
