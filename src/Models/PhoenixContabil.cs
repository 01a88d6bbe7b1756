/*
 * Builds an .xlsx sheet of cash movements for the Phoenix accounting export. buscaMovimentos reads
 * two kinds of rows through the shared connection Funcoes.connBanco and turns each into a
 * MovimentosPhoenix: payable and receivable settlements first, then cash entries with no linked
 * settlement. It picks the debit and credit accounts from whether the row is an inflow or an
 * outflow. geraArquivoExportacao calls it, writes one worksheet row per movement with EPPlus, and
 * saves the workbook under the folder from Funcoes.getPathFiles. retornaDescricao composes the
 * history text for settlement rows only.
 */
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace NorsaLor.Models
{
    /// <summary>
    /// Every method here is static, so the class is used without an instance; its only shared state
    /// is errorList.
    /// </summary>
    public class PhoenixContabil
    {
        /// <summary>
        /// One exported ledger entry; being a struct, each row is filled in a fresh local and then
        /// copied into the list.
        /// </summary>
        public struct MovimentosPhoenix
        {
            public DateTime dataLancamento; //Data
            public string contaCredito;
            public string contaDebito;
            /// <summary>
            /// The amount carries no direction of its own; direction shows only in which account is
            /// debited and which is credited.
            /// </summary>
            public decimal valor;
            public string descricaoHistorico;
        }

        /// <summary>
        /// Static and shared by all callers: buscaMovimentos clears it at the start of each run and
        /// appends one line per settlement row whose cash account code reads "0".
        /// </summary>
        static string errorList;
        /// <summary>
        /// Returns the full path of the written workbook. It returns an empty string when no rows
        /// are found or any step throws, and the user has already seen a message box in both of
        /// those cases.
        /// </summary>
        public static string geraArquivoExportacao(int codigoEmpresa, DateTime dataInicial, DateTime dataFinal)
        {
            try
            {
                                NumberFormatInfo nfi =
                    new CultureInfo("pt-BR", false).NumberFormat;

                // Query failures arrive here rewrapped by buscaMovimentos with only their message
                // and end in the catch below.
                List<MovimentosPhoenix> movimentosList = buscaMovimentos(codigoEmpresa, dataInicial, dataFinal);

                if (!movimentosList.Any())
                {
                    MessageBox.Show("Sem dados para exportar!");
                    return "";
                }

                // Any code other than 1 gets the CPS2 label, so codes 2 and 7 both produce CPS2
                // file names.
                var empresa = codigoEmpresa == 1 ? "ADB" : "CPS2";

                var path = Funcoes.getPathFiles();

                // The shared export counter is raised before the workbook is built, so it advances
                // even when a later step throws.
                Funcoes.propriedades.expPhoenixContabilCont++;
                // The file name holds only the company label and the year of the end date, so two
                // exports ending in the same year overwrite each other. Example: company 1 ending
                // in a 2023 month gives "ADB_2023_Lctos.xlsx".
                path += string.Format("{0}_{1}_Lctos.xlsx", empresa, dataFinal.Year);

                // The workbook lives only in memory until File.WriteAllBytes below; disposing the
                // package at the end of the block releases it.
                using (var package = new ExcelPackage())
                {
                    package.Workbook.Properties.Author = "Northwind Software";
                    package.Workbook.Properties.Title = "Exportação Valor";

                    // Add a new worksheet to the empty workbook
                    var worksheet = package.Workbook.Worksheets.Add("Planilha 1"); //Worksheet name
                    // Renames the sheet just added, so the name passed to Add never reaches the
                    // saved file.
                    worksheet.Name = "Exportação Phoenix";

                    //First add the headers
                    string[] cellHeading = { "Lançamento", "Data", "Debito", "Credito", "Valor",
                        "Histórico Padrão", "Complemento", "CCDB", "CCCR" };

                    int j = 1;
                    foreach (var titulo in cellHeading)
                        worksheet.Cells[1, j++].Value = titulo;

                    // i starts on the header row and is raised before each write, so the first
                    // movement lands in row 2 with sequence number 1 in column A. The lambda
                    // captures i, which depends on List.ForEach walking the list in order.
                    int i = 1;
                    movimentosList.ForEach(m =>
                    {
                        i++;

                        worksheet.Cells[i, 1].Value = i - 1;
                        worksheet.Cells[i, 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        worksheet.Cells[i, 2].Value = m.dataLancamento;
                        // Only day and month are displayed; the full date value stays stored in
                        // the cell.
                        worksheet.Cells[i, 2].Style.Numberformat.Format = "dd/mm";
                        worksheet.Cells[i, 2].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                        worksheet.Cells[i, 3].Value = m.contaDebito;
                        worksheet.Cells[i, 3].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                        worksheet.Cells[i, 4].Value = m.contaCredito;
                        worksheet.Cells[i, 4].Style.HorizontalAlignment = ExcelHorizontalAlignment.Right;
                        // Stored as a decimal so the cell stays numeric; the format adds grouping
                        // and two decimals, so 1234.5 shows as 1,234.50 under an English locale.
                        worksheet.Cells[i, 5].Value = m.valor;
                        worksheet.Cells[i, 5].Style.Numberformat.Format = "#,##0.00";
                        worksheet.Cells[i, 6].Value = "";
                        worksheet.Cells[i, 6].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        worksheet.Cells[i, 7].Value = m.descricaoHistorico;
                        worksheet.Cells[i, 8].Value = "";
                        worksheet.Cells[i, 9].Value = "";

                    });

                    // GetAsByteArray produces an Open XML workbook, hence the .xlsx extension.
                    File.WriteAllBytes(path, package.GetAsByteArray());

                }
                // Reached only after WriteAllBytes returned, so success is announced only once the
                // file is on disk.
                MessageBox.Show("Exportação realizada com sucesso!");
                return path;

            }
            catch (Exception e)
            {
                // Errors from the query, the sheet or the disk write all end here as a message and
                // an empty path.
                MessageBox.Show(e.Message);
                return "";
            }
        }

        /// <summary>
        /// Runs two queries in turn on one command, adding settlement rows first and unlinked cash
        /// rows after, which fixes their order in the sheet. Funcoes.connBanco must already be
        /// open, since ExecuteReader is called here without opening it.
        /// </summary>
        public static List<MovimentosPhoenix> buscaMovimentos(int codigoEmpresa, DateTime dtIni, DateTime dtFim)
        {
            try
            {
                // Cleared per call, so the messages describe only the latest run.
                errorList = "";
                var list = new List<MovimentosPhoenix>();

                // UNION ALL keeps two equal movements on the same date as two rows. Value takes the
                // outflow when the inflow is 0, and Tipo is 'E' for any non-zero inflow.
                string sql = @"SELECT cm.DataMovimento, (case mc.Entrada when 0 then mc.Saída else mc.Entrada end ) Valor,
                                    ISNULL(ISNULL(sc.ContaExportacao, c.ContaExportacao ),'') ContaExportacao, 
                                    cm.RecPag , (case mc.Entrada when 0 then 'S' else 'E' end ) Tipo,
                                    ISNULL(cc.ContaExportacao,'') ContaCaixa,cc.CodCaixa,cc.Descreve,  mc.complemento,
                                    c.CodCliente, c.Nome, cp.Letra,hc.Histórico, nfe.NotaFiscal
                                FROM ContasMovimento cm
                                    INNER JOIN ContasPagar cp ON (cp.CodInterno = cm.Duplicata)
	                                INNER JOIN Clientes c ON (c.CodCliente = cp.Fornecedor)
	                                INNER JOIN MovimentoCaixa mc ON (mc.Planílha = cm.PlanílhaCaixa)
	                                INNER JOIN ContasCaixa cc ON (cc.CodCaixa = mc.Caixa)
	                                INNER JOIN HistóricosCaixa hc ON (mc.Histórico = hc.CodHistórico)
                                    LEFT JOIN NotasFiscaisEntrada nfe ON (nfe.Planilha = cp.Planílha)
	                                LEFT JOIN SubContas sc ON (hc.CentroResultados = sc.CodInterno)
                                WHERE cm.DataMovimento BETWEEN @dtIni AND @dtFim 
                                AND cm.RecPag = 'P' AND cp.Empresa = @empresa
                                UNION ALL
                                SELECT cm.DataMovimento, (case mc.Entrada when 0 then mc.Saída else mc.Entrada end ) Valor,
                                    ISNULL(ISNULL(sc.ContaExportacao, c.ContaExportacao ),'') ContaExportacao, 
                                    cm.RecPag, (case mc.Entrada when 0 then 'S' else 'E' end ) Tipo, 
                                    ISNULL(cc.ContaExportacao,'') ContaCaixa,cc.CodCaixa,cc.Descreve, mc.complemento,
                                    c.CodCliente, c.Nome, cr.Letra, hc.Histórico, nfs.NúmeroNota NotaFiscal
                                FROM ContasMovimento cm
                                    INNER JOIN ContasReceber cr ON (cr.CodInterno = cm.Duplicata)
	                                INNER JOIN Clientes c ON (c.CodCliente = cr.Cliente)
	                                INNER JOIN MovimentoCaixa mc ON (mc.Planílha = cm.PlanílhaCaixa)
	                                INNER JOIN ContasCaixa cc ON (cc.CodCaixa = mc.Caixa)
	                                INNER JOIN HistóricosCaixa hc ON (mc.Histórico = hc.CodHistórico)
                                    LEFT JOIN NotasFiscaisSaída nfs ON (nfs.Planílha = cr.Planílha)
	                                LEFT JOIN SubContas sc ON (hc.CentroResultados = sc.CodInterno)
                                WHERE cm.DataMovimento BETWEEN @dtIni AND @dtFim 
                                AND cm.RecPag = 'R' AND cr.Empresa = @empresa";

                // The three parameters are added once and kept for the second query, which uses
                // the same names.
                using (SqlCommand cmd = new SqlCommand(sql, Funcoes.connBanco))
                {
                    cmd.Parameters.Add("@empresa", System.Data.SqlDbType.Int).Value = codigoEmpresa;
                    // Both date bounds are sent as SqlDbType.Date, carrying no time part.
                    cmd.Parameters.Add("@dtIni", System.Data.SqlDbType.Date).Value = dtIni;
                    cmd.Parameters.Add("@dtFim", System.Data.SqlDbType.Date).Value = dtFim;
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            MovimentosPhoenix mp = new MovimentosPhoenix();
                            mp.dataLancamento = Convert.ToDateTime(Funcoes.dbNull(dr, "DataMovimento"));
                            mp.valor = Convert.ToDecimal(Funcoes.dbNull(dr, "Valor", "0"));
                            // Tipo 'E' marks an inflow: the counter account is credited and the
                            // cash account debited, with 'S' swapping them. Example: a receipt
                            // into cash account 1.1.01 whose client account is 2.1.05 gives debit
                            // 1.1.01 and credit 2.1.05.
                            mp.contaCredito = (dr["Tipo"].ToString() == "E") ?
                                Funcoes.dbNull(dr, "ContaExportacao").ToString() :
                                Funcoes.dbNull(dr, "ContaCaixa").ToString();

                            mp.contaDebito = (dr["Tipo"].ToString() == "E") ?
                                Funcoes.dbNull(dr, "ContaCaixa").ToString() :
                                Funcoes.dbNull(dr, "ContaExportacao").ToString();

                            // A cash account coded "0" is still exported but also logged with its
                            // code and description, once per affected row, so one account can be
                            // listed several times.
                            if (Funcoes.dbNull(dr, "ContaCaixa").ToString() == "0")
                            {
                                errorList += "Conta caixa " + dr["CodCaixa"].ToString().Trim() + "-" + dr["Descreve"].ToString() + " sem conta exportação configurada.\n";
                            }
                            // NotaFiscal is read directly because the LEFT JOINs leave it NULL
                            // when no invoice exists; DBNull.ToString gives an empty string, which
                            // retornaDescricao treats as no invoice.
                            mp.descricaoHistorico = retornaDescricao(
                                Funcoes.dbNull(dr, "RecPag").ToString(),
                                Funcoes.dbNull(dr, "Histórico").ToString(),
                                dr["NotaFiscal"].ToString(),
                                Funcoes.dbNull(dr, "Nome").ToString(),
                                Funcoes.dbNull(dr, "Letra").ToString(),
                                Funcoes.dbNull(dr,"Complemento").ToString()
                                );

                            list.Add(mp);
                        }
                    }
                    //buscando movimentos sem vinculos contas pagar/receber
                    cmd.CommandText = @"SELECT ISNULL(cc.ContaExportacao,'') ContaCaixa,ISNULL(sc.ContaExportacao,'') ContaRecDesp, mc.Movimento, mc.Complemento,
                                    (case mc.Entrada when 0 then mc.Saída else mc.Entrada end ) valor, (case mc.Entrada when 0 then 'S' else 'E' end ) tipo,
                                    mc.Caixa, cc.Descreve, mc.CentroResultados, sc.Descrição
                                    FROM MovimentoCaixa mc
                                    LEFT JOIN ContasCaixa cc ON (cc.CodCaixa = mc.Caixa)
                                    LEFT JOIN SubContas sc ON (sc.CodInterno = mc.CentroResultados)
                                    WHERE mc.Empresa = @empresa AND mc.Movimento BETWEEN @dtIni AND @dtFim 
                                        AND Isnull(mc.Eliminado,0)= 0 AND
                                        (Select Count(CodInterno)
	                                    FROM ContasMovimento cm
                                        WHERE cm.PlanílhaCaixa = mc.Planílha) = 0 
                                            AND Isnull(mc.CentroResultados,0) <> 0 AND mc.Caixa<>0";

                    // Second pass: cash movements of the company in the range that are not deleted
                    // and have a non-zero result center and cash account. No ContasMovimento row
                    // may point to them, so none was returned by the first query. Their counter
                    // account is only the result center's export code, or '' when missing.
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            MovimentosPhoenix mp = new MovimentosPhoenix();
                            mp.dataLancamento = Convert.ToDateTime(Funcoes.dbNull(dr, "Movimento"));
                            mp.valor = Convert.ToDecimal(Funcoes.dbNull(dr, "Valor", "0"));
                            // The query aliases these columns in lower case; the reader indexer
                            // falls back to a case-insensitive name match, so "Tipo" still finds
                            // them.
                            mp.contaCredito = (dr["Tipo"].ToString() == "E") ?
                                Funcoes.dbNull(dr, "ContaRecDesp").ToString() :
                                Funcoes.dbNull(dr, "ContaCaixa").ToString();

                            mp.contaDebito = (dr["Tipo"].ToString() == "E") ?
                                Funcoes.dbNull(dr, "ContaCaixa").ToString() :
                                Funcoes.dbNull(dr, "ContaRecDesp").ToString();

                            // History is a fixed prefix by direction plus the result center's
                            // description, so an outflow under "Energia" reads "Ref PAGTO
                            // Energia".
                            mp.descricaoHistorico = ((dr["Tipo"].ToString() == "E") ? "Ref RECTO " : "Ref PAGTO ")+
                                Funcoes.dbNull(dr, "Descrição").ToString();                                                            

                            list.Add(mp);
                        }
                    }
                }



                return list;
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception carrying only the original message.
                throw new Exception(ex.Message);
            }
        }

        //Ref DOC 000461 Parcela C a CLIENTE 
        private static string retornaDescricao(string entSai, string historico, string nota,string cliente,string letra, string complemento)
        {
            try
            {
                // The kind word is chosen in order: "desconto" in the history wins over "juros",
                // which wins over the P/R flag, and no match adds none. Example: RecPag "P",
                // history "Pagamento", nota "461", letra "C", cliente "acme" gives "Ref PAGTO DOC
                // 00461 Parcela C a ACME".
                StringBuilder sb = new StringBuilder("Ref ");
                if (historico.ToLower().Contains("desconto"))
                {
                    sb.Append("DESCONTO ");
                }
                else if (historico.ToLower().Contains("juros"))
                {
                    sb.Append("JUROS ");
                }
                else if (entSai.ToUpper() == "P")
                {
                    sb.Append("PAGTO ");
                }
                else if (entSai.ToUpper() == "R")
                {
                    sb.Append("RECTO ");
                }

                // With no invoice only the cash complement follows, so a receipt with complement
                // "Adiantamento" reads "Ref RECTO Adiantamento".
                if (nota == null || nota =="")
                {
                    sb.Append(complemento);
                }
                else
                {
                    // Only an exact "P" adds the installment letter; receipts go straight to "a"
                    // and the upper-cased client name. PadLeft only lengthens, so numbers over
                    // five digits are kept whole.
                    sb.Append("DOC " + nota.PadLeft(5, '0') + " " + (entSai == "P" ? "Parcela " + letra + " " : "") + "a " + cliente.ToUpper());
                }

                return sb.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
    }
}
