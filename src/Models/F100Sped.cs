/*
 * Exports active rental invoices of one company and period as a comma-separated text file, one
 * line per invoice. gerarArquivoExportacao calls getDados, which runs a single query and turns
 * each row into an F100Sped whose values are already formatted as text. The export then writes
 * each object as a fixed sequence of 34 columns, mostly constants, with two tax amounts computed
 * from the rental value. Both methods use the shared connection from Funcoes and rethrow any
 * failure as a plain Exception.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace NorsaLor.Models
{
    class F100Sped
    {
        private string cgcCpf;
        private string dataEmissao;
        private int numeroNota;
        /// <summary>
        /// Rental value as text with two decimals and a dot separator, such as "1000.00"; it fills
        /// three columns and is parsed back to compute both tax amounts.
        /// </summary>
        private string valorDuplicata;
        private double basePis;
        private string aliquotaPis;
        private string valorPis;
        private double baseCofins;
        private string aliquotaCofins;
        private string valorCofins;
        private string textoRecibo;
        private string inscricao;
        private string uf;

        public static void gerarArquivoExportacao(int codigoEmpresa, DateTime dtIni, DateTime dtFim)
        {
            try
            {
                // Parsing and formatting use en-US so decimals carry a dot; under a comma culture
                // an amount such as 6,50 would add an extra column to the comma-separated line.
                CultureInfo ci = new CultureInfo("en-US");
                string arquivo = Funcoes.getPathFiles();
                // The name is the current time to the second; since the writer does not append, a
                // second export within the same second overwrites the first file.
                arquivo += DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt";
                List<F100Sped> listaDados = getDados(dtIni, dtFim, codigoEmpresa);

                using (StreamWriter sw = new StreamWriter(arquivo, false, Encoding.UTF8))
                {
                    listaDados.ForEach(d =>
                    {
                        string campo1 = "36";
                        string campo2 = "1";
                        string campo3 = "\"" + d.cgcCpf + "\"";
                        string campo4 = "";
                        string campo5 = "\"" + d.dataEmissao + "\"";
                        int campo6 = d.numeroNota;
                        string campo7 = "\"O\"";
                        string campo8 = d.valorDuplicata;
                        string campo9 = "";
                        string campo10 = "";
                        string campo11 = "\"01\"";
                        string campo12 = d.valorDuplicata;
                        string campo13 = "0.65";
                        // The tax uses the fixed 0.65% written in the previous column: a value of
                        // "1000.00" gives 1000 * 0.0065 = 6.5, written as "6.50".
                        string campo14 = (Convert.ToDouble(d.valorDuplicata, ci) * 0.0065).ToString("F2", ci);
                        string campo15 = "\"01\"";
                        string campo16 = d.valorDuplicata;
                        string campo17 = "3.00";
                        // Same calculation at 3%: "1000.00" gives 30, written as "30.00".
                        string campo18 = (Convert.ToDouble(d.valorDuplicata, ci) * 0.03).ToString("F2", ci);
                        string campo19 = "\"06\"";
                        string campo20 = "0";
                        string campo21 = "\"" + d.textoRecibo + "\"";
                        string campo22 = "";
                        string campo23 = "";
                        string campo24 = "";
                        string campo25 = "";
                        string campo26 = "";
                        string campo27 = "";
                        string campo28 = "";
                        string campo29 = "00";
                        string campo30 = "\"" + d.inscricao + "\"";
                        string campo31 = "\"" + d.uf + "\"";
                        string campo32 = "\"834\"";
                        string campo33 = "";
                        string campo34 = "";
                        // Placeholders {0} to {33} match the 34 values in order; text values are
                        // wrapped in double quotes, and empty strings leave adjacent commas so the
                        // column positions stay fixed.
                        string linha = String.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12},{13},{14},{15},{16},{17},{18},{19},{20},{21},{22},{23},{24},{25},{26},{27},{28},{29},{30},{31},{32},{33}", campo1, campo2, campo3, campo4, campo5, campo6, campo7, campo8, campo9, campo10, campo11, campo12, campo13, campo14, campo15, campo16, campo17, campo18, campo19, campo20, campo21, campo22, campo23, campo24, campo25, campo26, campo27, campo28, campo29, campo30, campo31, campo32, campo33, campo34);
                        sw.WriteLine(linha);
                    });
                }
                // Reached only after the writer is disposed, so the file is complete; an empty
                // result still creates an empty file and shows this message.
                MessageBox.Show("Exportação realizada com sucesso!");
            }
            catch (Exception ex)
            {
                // Callers receive a new Exception carrying only the original message.
                throw new Exception(ex.Message);
            }
        }

        private static List<F100Sped> getDados(DateTime dtIni, DateTime dtFim, int empresa)
        {
            try
            {
                List<F100Sped> listaDados = new List<F100Sped>();
                CultureInfo ci = new CultureInfo("en-US");
                // Only invoices with a positive Locação and status 'A' are read, newest internal
                // code first. The left joins link each invoice to its receivables by Planílha and
                // then to the client, so an invoice with several receivables rows appears once per
                // row, and one without a client yields empty CGCCPF and Estado.
                using (SqlCommand comm = new SqlCommand(@"SELECT 
	                            c.CGCCPF, nfs.DataEmissão, nfs.NúmeroNota, nfs.Locação,  
	                            nfs.BPIS BasePIS, nfs.PIS AliquotaPIS, nfs.VPIS ValorPis, nfs.BCOFINS BaseCOFINS, nfs.COFINS AliquotaCOFINS, nfs.COFINS,
	                            nfs.TextoReciboLocação, nfs.Inscrição, c.codCliente, c.nome, c.Estado
                            FROM NotasFiscaisSaída nfs 
                            LEFT JOIN ContasReceber cr ON (cr.Planílha = nfs.Planílha)
                            LEFT JOIN CLientes  c ON  ( c.CodCliente = cr.Cliente)
                            WHERE nfs.Empresa = @empresa  AND 
                                    nfs.Locação > 0 AND 
                                    nfs.Status = 'A' AND
                            (nfs.DataEmissão BETWEEN @dtIni AND @dtFim)
                            ORDER BY nfs.CodInterno  DESC", Funcoes.connBanco))
                {
                    // BETWEEN includes both bounds, after they pass through Funcoes.TruncateData.
                    comm.Parameters.AddWithValue("@dtIni", Funcoes.TruncateData(dtIni, true));
                    comm.Parameters.AddWithValue("@dtFim", Funcoes.TruncateData(dtFim, false));
                    comm.Parameters.AddWithValue("@empresa", empresa);
                    using (SqlDataReader sr = comm.ExecuteReader())
                    {
                        while (sr.Read())
                        {
                            F100Sped fp = new F100Sped();
                            // Dots, slashes and hyphens are stripped, so "12.345.678/0001-90"
                            // becomes "12345678000190".
                            fp.cgcCpf = sr["CGCCPF"].ToString().Replace(".", "").Replace("/", "").Replace("-", "");
                            fp.dataEmissao = Convert.ToDateTime(sr["DataEmissão"]).ToString("yyyyMMdd");
                            fp.numeroNota = Convert.ToInt32(sr["NúmeroNota"]);
                            // Decimals are formatted with en-US and two places, so 1234.5 gives
                            // "1234.50"; a DBNull in this or the other numeric columns makes the
                            // conversion throw and ends the whole read.
                            fp.valorDuplicata = Convert.ToDecimal(sr["Locação"]).ToString("F2", ci);
                            fp.basePis = Convert.ToDouble(sr["BasePIS"]);
                            fp.aliquotaPis = Convert.ToDecimal(sr["AliquotaPIS"]).ToString("F2", ci);
                            fp.valorPis = Convert.ToDecimal(sr["ValorPis"]).ToString("F2", ci);
                            fp.baseCofins = Convert.ToDouble(sr["BaseCOFINS"]);
                            fp.aliquotaCofins = Convert.ToDecimal(sr["AliquotaCOFINS"]).ToString("F2", ci);
                            fp.valorCofins = Convert.ToDecimal(sr["COFINS"]).ToString("F2", ci);
                            // Text columns use ToString, so a DBNull coming from the left joins
                            // becomes an empty string instead of failing.
                            fp.textoRecibo = sr["TextoReciboLocação"].ToString();
                            fp.inscricao = sr["Inscrição"].ToString().Replace(".", "").Replace("/", "").Replace("-", "");
                            fp.uf = sr["Estado"].ToString();
                            listaDados.Add(fp);
                        }
                    }
                }
                return listaDados;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

    }
}
