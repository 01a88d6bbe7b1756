using NorsaLor.Models.Dominio;
using System;
using System.Windows.Forms;

namespace NorsaLor.Models.Sage
{
    /// <summary>
    /// Writes the loose accounting entries for a company and period to a spreadsheet. On success it
    /// returns the full file path, and on any exception it returns an empty string after showing
    /// the message.
    /// </summary>
    class SageContabil
    {
        /// <summary>
        /// Static and shared, so concurrent exports would overwrite each other's messages. It is
        /// cleared before and after each run.
        /// </summary>
        public static string errorMessage = "";
        /// <summary>
        /// Executa a criação do arquivo de exportação no formato excel e retorna o caminho do arquivo.
        /// </summary>
        /// <returns></returns>
        public static string geraArquivoExportacao(int codigoEmpresa, DateTime dataInicial, DateTime dataFinal)
        {
            try
            {
                DominioContabil dados = DominioContabil.getDados(codigoEmpresa, dataInicial, dataFinal, TiposExportacaoContabil.SAGE);
                errorMessage = "";

                string caminhoArquivo = Funcoes.getPathFiles();
                string nomeArquivo = "ExportcaoSage" + DateTime.Now.ToString("ddMMyyHHmmss");
                caminhoArquivo += nomeArquivo + ".xls";

                Byte[] fileBytes;
                using (var package = new OfficeOpenXml.ExcelPackage())
                {
                    package.Workbook.Properties.Author = "Fornecedor Exemplo";
                    package.Workbook.Properties.Title = "Exportação Valor";
                    var sheet = package.Workbook.Worksheets.Add("Planilha 1");
                    sheet.Name = "Exportação Sage";

                    string[] arrCabecalho = { "DATA LCTO", "CONTA DEB", "CONTA CRED", "VALOR LCTO", "COMPLEMENTO DE HISTÓRICO" };
                    int col = 1;
                    foreach (string str in arrCabecalho)
                        sheet.Cells[1, col++].Value = str;

                    int row = 1;

                    dados.arrMovimentoAvulso.ForEach(l =>
                    {
                        int i = ++row;
                        // "N2" uses the current culture, and the "." is removed afterwards. Under
                        // a Brazilian culture, 1234.5 becomes "1.234,50" and then "1234,50". Under
                        // a culture that uses "." as the decimal point, the decimal separator
                        // itself would be removed instead.
                        string[] arrDados = { l.dataLancamento.ToString("dd/MM/yyyy"), l.contaDebito, l.contaCredito, l.valor.ToString("N2").Replace(".", ""), l.descricaoHistorico };
                        col = 1;
                        foreach (string str in arrDados)
                            sheet.Cells[i, col++].Value = str;
                    });                    

                    // Right-aligns the date, account and value columns. With zero entries the
                    // range becomes A2:D1, which falls back to the header row.
                    sheet.Cells[string.Format("A2:D{0}",dados.arrMovimentoAvulso.Count+1)].Style.HorizontalAlignment = OfficeOpenXml.Style.ExcelHorizontalAlignment.Right;
                    fileBytes = package.GetAsByteArray();
                    System.IO.File.WriteAllBytes(caminhoArquivo, fileBytes);
                }
                if (errorMessage != "")
                {
                    JR.Utils.GUI.Forms.FlexibleMessageBox.Show(errorMessage);
                }
                errorMessage = "";
                MessageBox.Show("Exportação Contábil realizada com sucesso!");
                return caminhoArquivo;
            }
            catch (Exception ex)
            {
                // Any failure, including in the data fetch, is reported here and turns into an
                // empty return.
                MessageBox.Show(ex.Message);
                return "";
            }
        }
    }
}
