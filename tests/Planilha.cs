/*
 * Builds each workbook in memory with EPPlus and saves it in the fixture's folder under a random
 * name, then returns the path for the form's text box.
 */
using OfficeOpenXml;
using System;
using System.IO;

namespace NorsaLor.Tests
{
    /// <summary>
    /// Writes the spreadsheets the import tests attach: one sheet, one row per array (row 1 the header).
    /// </summary>
    public static class Planilha
    {
        public static string Gravar(BancoDeTeste banco, string aba, params object[][] linhas)
        {
            // A GUID file name keeps workbooks from different tests apart within the same folder.
            string arquivo = Path.Combine(banco.Pasta, Guid.NewGuid().ToString("N") + ".xlsx");
            using (var pacote = new ExcelPackage())
            {
                var folha = pacote.Workbook.Worksheets.Add(aba);
                for (int i = 0; i < linhas.Length; i++)
                    for (int j = 0; j < linhas[i].Length; j++)
                    {
                        // EPPlus cells are 1-based, so element [0][0] lands in A1 and row 1 holds
                        // the header.
                        folha.Cells[i + 1, j + 1].Value = linhas[i][j];
                        // Dates get a day/month/year display format so the sheet shows them as
                        // dates rather than as serial numbers.
                        if (linhas[i][j] is DateTime)
                            folha.Cells[i + 1, j + 1].Style.Numberformat.Format = "dd/mm/yyyy";
                    }
                pacote.SaveAs(new FileInfo(arquivo));
            }
            return arquivo;
        }
    }
}
