/*
 * Builds an accounting export spreadsheet for one company and date range. It fetches the loose
 * journal entries through DominioContabil.getDados with the SAGE export type, writes a five-column
 * header row and one text row per entry, right-aligns columns A to D, and saves the workbook under
 * a timestamped name. It returns the full path on success and an empty string when no entries
 * exist or an exception occurs, telling the user by message box each time. The static errorMessage
 * is reset before writing and, if non-empty, shown before the success message.
 */
using JR.Utils.GUI.Forms;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using NorsaLor.Models.Dominio;
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace NorsaLor.Models.Sage
{
    class SageContabil
    {
        public static string errorMessage = "";
        public static string geraArquivoExportacao(int codigoEmpresa, DateTime dataInicial, DateTime dataFinal)
        {
            try
            {
                DominioContabil objDominio = DominioContabil.getDados(codigoEmpresa, dataInicial, dataFinal, TiposExportacaoContabil.SAGE);
                errorMessage = "";
                var caminhoArquivo = Funcoes.getPathFiles();
                // For example, ExportcaoSage050324143005.xlsx under the export folder.
                caminhoArquivo = caminhoArquivo + "ExportcaoSage" + DateTime.Now.ToString("ddMMyyHHmmss") + ".xlsx";

                // The package is disposed when this block is left, including by the early return
                // for an empty period.
                using (ExcelPackage package = new ExcelPackage())
                {
                    package.Workbook.Properties.Author = "Exemplo Software";
                    package.Workbook.Properties.Title = "Exportação Valor";
                    ExcelWorksheet sheet = package.Workbook.Worksheets.Add("Planilha 1");
                    sheet.Name = "Exportação Sage";

                    int count = 1; //Cabeçalho
                    string[] cabecalhos = { "DATA LCTO", "CONTA DEB", "CONTA CRED", "VALOR LCTO", "COMPLEMENTO DE HISTÓRICO" };
                    foreach (var c in cabecalhos)
                        sheet.Cells[1, count++].Value = c;

                    // Starts on the header row, and each entry increments it before writing. The
                    // first entry therefore lands on row 2, and 3 entries fill rows 2 to 4.
                    int linhaExcel = 1;
                    objDominio.arrMovimentoAvulso.ForEach(l =>
                    {
                        linhaExcel++;
                        // Amounts use the Brazilian form on every machine: 1234.5 formats as
                        // "1.234,50" and is written as "1234,50". All values go in as text.
                        string[] corpo = { l.dataLancamento.ToString("dd/MM/yyyy"), l.contaDebito,
                            l.contaCredito, l.valor.ToString("N2", new CultureInfo("pt-BR")).Replace(".", ""), l.descricaoHistorico};
                        // The column counter is shared with the header loop, so it is reset for
                        // every row.
                        count = 1;
                        foreach (var c in corpo)
                            sheet.Cells[linhaExcel, count++].Value = c;
                    });

                    // With no entries the period is reported as empty, and no file is written.
                    if (objDominio.arrMovimentoAvulso.Count == 0)
                    {
                        MessageBox.Show("Não foram encontrados registros para os parâmetros informados. Verifique o período e a empresa selecionada. ");
                        return "";
                    }
                    // Right-aligns the date, accounts and amount in the data rows; 3 entries
                    // give A2:D4.
                    sheet.Cells[$"A2:D{objDominio.arrMovimentoAvulso.Count + 1}"].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                    File.WriteAllBytes(caminhoArquivo, package.GetAsByteArray());
                }
                if (errorMessage != "")
                {
                    FlexibleMessageBox.Show(errorMessage);
                }
                errorMessage = "";
                System.Windows.Forms.MessageBox.Show("Exportação Contábil realizada com sucesso!");
                // The full file path is returned here, unlike Senior.geraArquivoExportacao, which
                // returns only the folder.
                return caminhoArquivo;

            }
            catch (Exception ex)
            {
                // A failure in the query, the workbook or the file write returns the same empty
                // string as an empty period, so callers cannot tell the two apart by the result.
                MessageBox.Show(ex.Message);
                return "";
            }
        }

    }
}
