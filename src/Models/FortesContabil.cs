/*
 * Writes a fixed-width accounting file for one company and period: a header line, three lines per
 * accounting entry from incoming notes and then from standalone movements, and a closing total
 * line. geraArquivoExportacao first reads the export account and establishment code, then calls
 * the writers in that order. The static countRows and sumValues are shared by all the writer
 * methods, so the header, entries and total must be written in that sequence within one export,
 * and two exports running at once would mix their counts.
 */
using NorsaLor.Models.Fortes;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace NorsaLor.Models
{
    public class FortesContabil
    {
        /// <summary>
        /// Public and static so other code can leave a message; the export shows it before its
        /// success message and then clears it.
        /// </summary>
        public static string mensagemErro = "";
        private int codContaExportacao;
        private int codEstabelecimento; 
        /// <summary>
        /// Counts every line written so far, header and total included, while sumValues adds each
        /// entry amount once.
        /// </summary>
        private static int countRows;
        private static CultureInfo ci = new CultureInfo("en-US");
        private static decimal sumValues;

        public static string geraArquivoExportacao(int codigoEmpresa, DateTime dataInicial, DateTime dataFinal)
        {
            try
            {
                string arquivo = Funcoes.getPathFiles();
                // The name carries the current time to the second.
                arquivo += "FortesContabil"+DateTime.Now.ToString("ddMMyyHHmmss")+".CT";
                // A run that failed part way leaves the counters filled, so they are reset here.
                countRows = 0;
                sumValues = 0;

                FortesContabil fc = retornaEstabelecimento(codigoEmpresa);

                List<MovimentoContabil> listaNE = MovimentoContabil.retornaNotasEntrada(codigoEmpresa, dataInicial, dataFinal);
                List<MovimentoContabil> listaAV = MovimentoContabil.retornaMovimentosAvulsos(codigoEmpresa, dataInicial, dataFinal);
                // Appends when a file of that name already exists.
                using (StreamWriter sw = new StreamWriter(arquivo, File.Exists(arquivo), System.Text.Encoding.Default))
                {
                    addCabecalho(sw, fc.codContaExportacao, dataInicial, dataFinal);

                    // Incoming-note entries are written before standalone movements; the
                    // parameterless overload then closes the file with the total line.
                    listaNE.ForEach(mc =>
                    {
                        addLancamentos(sw, mc, fc.codEstabelecimento, fc.codContaExportacao);
                    });

                    listaAV.ForEach(mc =>
                    {
                        addLancamentos(sw, mc, fc.codEstabelecimento, fc.codContaExportacao);
                    });
                    addLancamentos(sw);
                }

                if (mensagemErro != "")
                {
                    MessageBox.Show(mensagemErro);
                }
                MessageBox.Show("Exportação Contábil realizada com sucesso!");
                mensagemErro = "";
                return arquivo;
            }
            catch (Exception ex)
            {
                // Any failure is shown and returns an empty path instead of throwing; callers have
                // to check for it.
                MessageBox.Show(ex.Message);
                return "";
            }
        }

        public static void addCabecalho(StreamWriter sw, int codigoFortes, DateTime dtIni, DateTime dtFim)
        {
            // The export account is zero-padded to four digits, so 12 becomes "0012", followed by
            // both dates as yyyyMMdd and a description repeating them as dd/MM/yyyy.
            sw.WriteLine("08AC        SERVICE   "+codigoFortes.ToString().PadLeft(4, '0')+dtIni.ToString("yyyyMMdd")+dtFim.ToString("yyyyMMdd")+"Movimentacoes de " + 
                dtIni.ToString("dd/MM/yyyy")+" a "+dtFim.ToString("dd/MM/yyyy"));
            // The header counts toward the row count in the total line.
            countRows++;
        }

        public static void addLancamentos(StreamWriter sw, MovimentoContabil mc, int codigoEstabelecimento, int codContaExportacao)
        {
            // Entries lacking either account are skipped and add nothing to the count or the sum.
            if (mc.contaRecDesp != "" && mc.contaCaixa != "")
            {
                // 0040 line: date, fixed codes, the amount right-aligned in 14 characters and the
                // history padded or cut to exactly 40 characters.
                string linha = "1";
                linha += "0040";
                linha += mc.dataMovimento.ToString("yyyyMMdd");
                linha += "1".PadRight(10);
                linha += "".PadRight(10);
                linha += "0".PadRight(10);
                linha += mc.valor.ToString("F2", ci).PadLeft(14, ' ');
                linha += "".PadRight(11);
                linha += mc.complementoHistorico.PadRight(40).Substring(0, 40);
                sw.WriteLine(linha);
                // Only this line adds to the sum, so the total holds each amount once even though
                // it appears on three lines.
                sumValues += mc.valor;
                countRows++;

                linha = "1";
                linha += "0050";
                // Type "E" debits contaRecDesp here and credits contaCaixa in the next line; any
                // other type reverses both sides.
                linha += mc.tipo == "E" ? "D" : "C";
                linha += "1".PadRight(10);
                linha += mc.contaRecDesp.ToString().PadRight(15);
                // Establishment code zero-padded to four digits, so 3 becomes "0003".
                linha += codigoEstabelecimento.ToString().PadLeft(4, '0');
                linha += "001".ToString().PadRight(15);
                linha += "".PadRight(10);
                linha += mc.complementoHistorico.PadRight(40).Substring(0, 40);
                // Here the amount is right-aligned in 15 characters, so 1500.5 becomes "1500.50"
                // after eight spaces.
                linha += mc.valor.ToString("F2", ci).PadLeft(15, ' ');
                linha += "".PadRight(20);
                sw.WriteLine(linha);
                countRows++;

                linha = "1";
                linha += "0050";
                linha += mc.tipo == "E" ? "C" : "D";
                linha += "1".PadRight(10);
                linha += mc.contaCaixa.ToString().PadRight(15);
                linha += codigoEstabelecimento.ToString().PadLeft(4, '0');
                linha += "001".ToString().PadRight(15);
                linha += "".PadRight(10);
                linha += mc.complementoHistorico.PadRight(40).Substring(0, 40);
                linha += mc.valor.ToString("F2", ci).PadLeft(15, ' ');
                linha += "".PadRight(20);
                sw.WriteLine(linha);
                countRows++;
            }
        }

        public static void addLancamentos(StreamWriter sw)
        {
            // Incremented first so the count includes this line: a header and two entries give 1 +
            // 6 + 1 = 8, written as "0000000008".
            countRows++;
            string linha = "9";
            linha += countRows.ToString().PadLeft(10, '0');
            // Two entries of 1000 and 500.25 give "1500.25", right-aligned in 15 characters.
            linha += sumValues.ToString("F2", ci).PadLeft(15, ' ');
            sw.WriteLine(linha);
            // The static counters are reset here so that the next export starts from zero; if an
            // exception occurs before this point the next export resets them when it starts.
            countRows = 0;
            sumValues = 0;
        }

        public static FortesContabil retornaEstabelecimento(int codigoEmpresa)
        {
            using(SqlCommand comm = new SqlCommand("SELECT ContaExportacao,EstabelecimentoFortes, SimplesFederal FROM Empresas Where Codempresa = @empresa ", Funcoes.connBanco))
            {
                comm.Parameters.Add("@empresa", System.Data.SqlDbType.Int).Value = codigoEmpresa;
                // If no company row matches, both codes stay 0 and the export goes on with them.
                FortesContabil fc = new FortesContabil();
                using(SqlDataReader sr = comm.ExecuteReader())
                {
                    if (sr.Read())
                    {
                        try
                        {
                            // Any failure converting the value is replaced by the message below,
                            // and the original error is dropped.
                            fc.codContaExportacao = Convert.ToInt32(Funcoes.dbNull(sr, "ContaExportacao"));
                        }
                        catch
                        {
                            // If the account is not configured, the export stops and shows this.
                            throw new Exception("Conta exportação não configurada no cadastro da empresa "+codigoEmpresa);
                        }

                        try
                        {
                            fc.codEstabelecimento = Convert.ToInt32(Funcoes.dbNull(sr, "EstabelecimentoFortes"));
                        }
                        catch
                        {
                            throw new Exception("Código do estabelecimento não configurada no cadastro da empresa " + codigoEmpresa);
                        }
                    }
                    return fc;
                }
            }
        }
    }
}
