/*
 * Builds a fixed-width text export of accounting entries for one company and date range, and
 * reports the outcome in a message box. geraArquivoExportacao calls getDados, which loads the
 * company name, the export account and five lists of MovimentoContabil. If the export account is
 * empty, no file is written and an error is reported. Otherwise it writes one header line, then
 * every entry of each list in a fixed order. addLinha and addLinhaNotaFiscalSaida share one column
 * layout, and the static errorMessage decides which message box is shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using JR.Utils.GUI.Forms;
using NorsaLor.Models.Lider;


namespace NorsaLor.Models
{
    class LiderContabil
    {
        /// <summary>
        /// Entry-invoice movements, written with addLinha straight after the header; list order is
        /// output order.
        /// </summary>
        public List<MovimentoContabil> listaMovimentosNF = new List<MovimentoContabil>();
        /// <summary>
        /// Output-invoice movements, the only list written through addLinhaNotaFiscalSaida, so one
        /// item may produce two lines.
        /// </summary>
        public List<MovimentoContabil> listaMovimentosNFS = new List<MovimentoContabil>();
        public List<MovimentoContabil> listaMovimentos = new List<MovimentoContabil>();
        public List<MovimentoContabil> listaMovimentosAvulsos = new List<MovimentoContabil>();
        public List<MovimentoContabil> listaTranferenciaCaixa = new List<MovimentoContabil>();

        /// <summary>
        /// getDados reads this through ISNULL(...,''), so an unset column arrives as "" and blocks
        /// the export.
        /// </summary>
        public string contaExportacao;
        public string razaoSocial;

        /// <summary>
        /// Static and shared across calls: cleared at the start of each export, and any text left
        /// in it after writing shows the error box instead of the success message.
        /// </summary>
        public static String errorMessage = "";

        /// <summary>
        /// Returns the built path even when nothing was written because the account is missing;
        /// returns "" when any step throws, after showing the exception message instead of
        /// rethrowing.
        /// </summary>
        public static string geraArquivoExportacao(int codigoEmpresa, DateTime dataInicial, DateTime dataFinal)
        {
            try
            {

                errorMessage = "";
                string path = Funcoes.getPathFiles();
                // The name carries a twelve-digit day-month-year-hour-minute-second stamp, so two
                // exports within the same second get the same file name.
                path = path + @"LiderContabil" + DateTime.Now.ToString("ddMMyyHHmmss") + ".txt";

                LiderContabil lc = getDados(codigoEmpresa, dataInicial, dataFinal);

                if (lc.contaExportacao == "")
                {
                    errorMessage = errorMessage + "Conta Exportação não configurada para empresa selecionada!\n";
                }
                else
                {
                    // The second argument appends when the file already exists and creates it
                    // otherwise; the using block flushes and closes the file before any message
                    // box appears.
                    using (StreamWriter sw = new StreamWriter(path, System.IO.File.Exists(path)))
                    {
                        addCabecalho(sw, lc.contaExportacao, lc.razaoSocial, dataInicial, dataFinal);
                        lc.listaMovimentosNF.ForEach(m => { addLinha(sw, m); });
                        lc.listaMovimentosNFS.ForEach(m => { addLinhaNotaFiscalSaida(sw, m); });
                        lc.listaMovimentos.ForEach(m => { addLinha(sw, m); });
                        lc.listaMovimentosAvulsos.ForEach(m => { addLinha(sw, m); });
                        lc.listaTranferenciaCaixa.ForEach(m => { addLinha(sw, m); });
                    }
                }

                if (errorMessage != "")
                {
                    FlexibleMessageBox.Show(errorMessage);
                }
                else
                {
                    MessageBox.Show("Exportação Contábil realizada com sucesso!");
                }

                return path;


            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return "";
            }
        }

        /// <summary>
        /// Every list comes from a MovimentoContabil query for the same company and range; any
        /// failure is rethrown as a plain Exception carrying only the message, which
        /// geraArquivoExportacao then shows.
        /// </summary>
        private static LiderContabil getDados(int codigoEmpresa, DateTime dtIni, DateTime dtFim)
        {

            try
            {
                return new LiderContabil
                {
                    razaoSocial = Funcoes.pesquisa("RazãoSocial", @"Empresas", @"CodEmpresa = " + codigoEmpresa.ToString()).ToString(),
                    contaExportacao = Funcoes.pesquisa(@"ISNULL(ContaExportacao,'')", @"Empresas", @"CodEmpresa = " + codigoEmpresa.ToString()).ToString(),
                    listaMovimentosNF = MovimentoContabil.buscaNotasEntrada(dtIni, dtFim, codigoEmpresa),
                    listaMovimentosNFS = MovimentoContabil.buscaNotasSaida(dtIni, dtFim, codigoEmpresa),
                    listaMovimentos = MovimentoContabil.buscaMovimentos(codigoEmpresa, dtIni, dtFim),
                    listaMovimentosAvulsos = MovimentoContabil.BuscarMovimentosAvulsos(codigoEmpresa, dtIni, dtFim),
                    listaTranferenciaCaixa = MovimentoContabil.BuscarTransferenciaCaixa(codigoEmpresa, dtIni, dtFim)

                };

            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }
        /// <summary>
        /// Header layout is '*', 3 chars of account, 40 chars of accent-free company name, start
        /// and end dates as 8 digits each, then a fixed 7-char tag: 67 characters in all.
        /// </summary>
        private static void addCabecalho(StreamWriter sw, String contaExportacao, string razaoSocial, DateTime dataInicial, DateTime dataFinal)
        {
            try
            {
                // PadRight followed by Substring forces an exact width: "12" becomes "12 " and
                // "12345" becomes "123".
                sw.WriteLine("*" + contaExportacao.PadRight(3, ' ').Substring(0, 3)
                    + Funcoes.RemoveAccents(razaoSocial).PadRight(40, ' ').Substring(0, 40)
                    + dataInicial.ToString("ddMMyyyy")
                    + dataFinal.ToString("ddMMyyyy")
                    + "INSIDE "
                    );
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }
        /// <summary>
        /// Record layout widths in order: date 8, debit 22, credit 22, blank 22, blank 22, value
        /// 18, blanks 30 and 30, history 250, fixed date 8, operation 1, key 100, filler 6, giving
        /// 539 characters.
        /// </summary>
        private static void addLinha(StreamWriter sw, MovimentoContabil mc)
        {
            try
            {
                string dtMov = mc.dataMovimento.ToString("ddMMyyyy");
                string cDebito = mc.contaDebito.PadRight(22).Substring(0, 22);
                string cCredito = mc.contaCredito.PadRight(22).Substring(0, 22);
                string cdcVirtual = "".PadRight(22);
                string d1 = "".PadRight(22);
                // N2 inserts the current culture's group and decimal separators; stripping both
                // '.' and ',' leaves the amount in cents, e.g. 1234.5 gives "1,234.50" or
                // "1.234,50", then "123450", then zero-padded to 18 digits.
                string valor = mc.valor.ToString("N2").Replace(".", "").Replace(",", "").PadLeft(18, '0');
                string d2 = "".PadRight(30);
                string d3 = "".PadRight(30);
                // Accents are removed and the text is trimmed before fixing it at 250 characters,
                // so leading spaces do not consume the field.
                string hist = Funcoes.RemoveAccents(mc.historico).Trim().PadRight(250).Substring(0, 250);
                // The same fixed date literal is written on every line, whatever the movement
                // date.
                string dtBaixa = "10112004";
                string op = "I".PadRight(1);
                // The key is padded but not cut, so a key longer than 100 characters makes the
                // line longer than 539.
                string chave = mc.chave.PadRight(100);
                string d4 = "".PadRight(6);

                sw.WriteLine(dtMov + cDebito + cCredito + cdcVirtual + d1 + valor + d2 + d3 + hist + dtBaixa + op + chave + d4);

            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// The entry splits into two lines only when it has a linked service order (codigoInterno
        /// &gt; 0) that is not faturadoServico, has plaService equal to 0 and valorProdutos above
        /// 0. Otherwise it writes one line in addLinha's layout, with the credit account picked by
        /// cfop. mc.ordemServico is read in every case, so it must not be null.
        /// </summary>
        private static void addLinhaNotaFiscalSaida(StreamWriter sw, MovimentoContabil mc)
        {
            try
            {

                StringBuilder linha = null;

                if (mc.ordemServico.codigoInterno > 0 && !mc.ordemServico.faturadoServico && mc.ordemServico.plaService == 0 && mc.ordemServico.valorProdutos > 0)
                {

                    // Pass 1 carries valorProdutos with the usual credit account. Pass 2 carries
                    // valorServicos with a credit account picked by cfopServico.
                    for (int a = 1; a <= 2; a++)
                    {
                        linha = new StringBuilder();

                        linha.Append(mc.dataMovimento.ToString("ddMMyyyy")); // Data do Movimento
                        linha.Append(mc.contaDebito.PadRight(22).Substring(0, 22)); // Conta Débito
                        if (a == 1)
                        {
                            linha.Append(mc.contaCredito.PadRight(22).Substring(0, 22)); // Conta Crédito
                        }
                        else
                        {
                            // Any of the four listed codes replaces the credit account with the
                            // fixed account literal; every other code keeps contaCredito.
                            switch (mc.cfopServico)
                            {
                                case "5933":
                                case "6933":
                                case "5949":
                                case "6949":
                                    linha.Append("4.1.1.01.00001".PadRight(22).Substring(0, 22));
                                    break;

                                default:
                                    linha.Append(mc.contaCredito.PadRight(22).Substring(0, 22)); // Conta Crédito
                                    break;
                            }
                        }

                        linha.Append("".PadRight(22)); // CDC Virtual

                        linha.Append("".PadRight(22)); // Reservado 1
                        // The second line is written even when valorServicos is 0, giving a value
                        // field of eighteen zeros.
                        linha.Append((a == 1 ? mc.ordemServico.valorProdutos : mc.ordemServico.valorServicos).ToString("N2").Replace(".", "").Replace(",", "").PadLeft(18, '0')); // Valor Lançamento
                        linha.Append("".PadRight(30)); // Reservado 2
                        linha.Append("".PadRight(30)); // Reservado 3
                        linha.Append(Funcoes.RemoveAccents(mc.historico).Trim().PadRight(250).Substring(0, 250)); // Histórico
                        linha.Append("10112004"); // Data Baixa
                        linha.Append("I".PadRight(1)); // Operacao Incluir/Excluir
                        linha.Append(mc.chave.PadRight(100)); // Chave
                        linha.Append("".PadRight(6)); // Filler
                        sw.WriteLine(linha.ToString());
                    }



                }
                else
                {
                    linha = new StringBuilder();

                    linha.Append(mc.dataMovimento.ToString("ddMMyyyy")); // Data do Movimento
                    linha.Append(mc.contaDebito.PadRight(22).Substring(0, 22)); // Conta Débito
                    // This is the same switch as in the split branch, but it tests cfop instead of
                    // cfopServico.
                    switch (mc.cfop)
                    {
                        case "5933":
                        case "6933":
                        case "5949":
                        case "6949":
                            linha.Append("4.1.1.01.00001".PadRight(22).Substring(0, 22));
                            break;

                        default:
                            linha.Append(mc.contaCredito.PadRight(22).Substring(0, 22)); // Conta Crédito
                            break;
                    }

                    linha.Append("".PadRight(22)); // CDC Virtual

                    linha.Append("".PadRight(22)); // Reservado 1
                    linha.Append(mc.valor.ToString("N2").Replace(".", "").Replace(",", "").PadLeft(18, '0')); // Valor Lançamento
                    linha.Append("".PadRight(30)); // Reservado 2
                    linha.Append("".PadRight(30)); // Reservado 3
                    linha.Append(Funcoes.RemoveAccents(mc.historico).Trim().PadRight(250).Substring(0, 250)); // Histórico
                    linha.Append("10112004"); // Data Baixa
                    linha.Append("I".PadRight(1)); // Operacao Incluir/Excluir
                    linha.Append(mc.chave.PadRight(100)); // Chave
                    linha.Append("".PadRight(6)); // Filler
                    sw.WriteLine(linha.ToString());
                }




            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }


    }
}
