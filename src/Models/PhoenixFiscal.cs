/*
 * Writes a fixed-width ASCII file of service invoices for the Phoenix fiscal import.
 * gerarArquivoExportacao picks a company label, names the file after it and the start month, and
 * writes one line per record returned by getDados. getDados runs the output-invoice query and then
 * the input-invoice query on the shared connection. preencheExportacaoFiscal turns each row into a
 * PhoenixFiscal whose fields are already cut strings. FormatNumber renders money as unsigned
 * digits with two implied decimals.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace NorsaLor.Models
{
    class PhoenixFiscal
    {
        /// <summary>
        /// Every field is a string already cut or padded by preencheExportacaoFiscal; the writer
        /// pads several of them again to their fixed widths.
        /// </summary>
        public string DiaEmissao { get; set; }
        public string NumeroNota { get; set; }
        public string Cnpj { get; set; }
        public string RazaoSocial { get; set; }
        public string Estado { get; set; }
        public string Cidade { get; set; }
        public string Cep { get; set; }
        public string CodIBGE { get; set; }
        public string InscricaoEstadual { get; set; }
        public string ContaContabil { get; set; }
        public string Serie { get; set; }
        public string ContaExportacaoSubConta { get; set; }
        public string CodServico { get; set; }
        /// <summary>
        /// Money fields hold only digits with the last two as cents, as FormatNumber makes them, so
        /// 1234.50 is stored as 0000123450.
        /// </summary>
        public string ValorNota { get; set; }
        public string BaseISS { get; set; }
        public string AliquotaISS { get; set; }
        public string ValorISS { get; set; }
        public string ValorIRRF { get; set; }
        public string ValorPIS { get; set; }
        public string ValorCofins { get; set; }
        public string ValorCSLL { get; set; }
        public string ValorINSS { get; set; }
        public string Observacao { get; set; }
        
        /// <summary>
        /// The file name depends only on the company label and the start month, so company 1 with a
        /// March start writes ADB.T03. Opening the writer with append false replaces any earlier
        /// file of that name.
        /// </summary>
        public static void gerarArquivoExportacao(int codigoEmpresa, DateTime dtIni, DateTime dtFim)
        {
            try
            {
                var path = Funcoes.getPathFiles();
                string empresa = "";
                if (codigoEmpresa == 1)
                {
                    empresa = "ADB";
                }
                else if (codigoEmpresa == 2)
                {
                    empresa = "CPS2";
                }
                else
                {
                    // Codes other than 1 and 2 use that company's RazãoSocial from Empresas as the
                    // file name label.
                    empresa = Funcoes.pesquisa("RazãoSocial", "Empresas", "CodEmpresa = "+ codigoEmpresa).ToString();
                }
                path += empresa+".T"+ dtIni.Month.ToString().PadLeft(2, '0');

                var lista = getDados(dtIni, dtFim, codigoEmpresa);

                // ASCII encoding writes accented or other non-ASCII characters as '?', keeping one
                // byte per character so the fixed column positions hold in bytes too.
                using (StreamWriter sw = new StreamWriter(path, false, Encoding.ASCII))
                {
                    lista.ForEach(phoenix =>
                    {
                        StringBuilder sr = new StringBuilder();
                        // Fields go out in a fixed order with no separators, so each field's
                        // position depends on the widths of all fields before it; changing one
                        // width shifts the rest of the line.
                        sr.Append("CR1");
                        // Day of issue as two digits, so 5 becomes 05.
                        sr.Append(phoenix.DiaEmissao.PadLeft(2, '0'));
                        sr.Append(phoenix.NumeroNota);
                        sr.Append(phoenix.Cnpj);
                        sr.Append("NFS".PadRight(6));
                        sr.Append(phoenix.Serie.PadRight(4));
                        sr.Append(phoenix.ContaExportacaoSubConta.PadRight(12));
                        sr.Append(phoenix.CodServico.PadLeft(7, '0'));
                        // Not padded here, but FormatNumber already made it ten digits.
                        sr.Append(phoenix.ValorNota);
                        sr.Append(" ");
                        sr.Append(" ");
                        sr.Append(phoenix.BaseISS.PadLeft(10, '0'));
                        sr.Append(phoenix.AliquotaISS.PadLeft(4, '0'));
                        sr.Append(phoenix.ValorISS.PadLeft(10, '0'));
                        sr.Append("1");
                        sr.Append("1");
                        sr.Append(phoenix.ValorIRRF.PadLeft(10, '0')); 
                        // The PIS, COFINS and CSLL digit strings are parsed as integers, added and
                        // padded to ten digits: 0000001500, 0000006900 and 0000003000 give
                        // 0000011400. A part above 2147483647 cents makes Convert.ToInt32 throw
                        // OverflowException.
                        sr.Append((Convert.ToInt32(phoenix.ValorPIS) + Convert.ToInt32(phoenix.ValorCofins) + Convert.ToInt32(phoenix.ValorCSLL)).ToString().PadLeft(10, '0').Substring(0, 10)); //Total PIS, CSLL e COFINS
                        sr.Append(phoenix.ValorPIS.PadLeft(10, '0'));
                        sr.Append(phoenix.ValorCofins.PadLeft(10, '0'));
                        sr.Append(phoenix.ValorCSLL.PadLeft(10, '0'));
                        sr.Append(phoenix.ValorINSS.PadLeft(10, '0'));
                        // The invoice value appears twice more at the end of the tax block, ten
                        // digits each.
                        sr.Append(phoenix.ValorNota.PadLeft(10, '0'));
                        sr.Append(phoenix.ValorNota.PadLeft(10, '0'));
                        // Padding then Substring makes the observation exactly 30 characters,
                        // cutting longer text and filling shorter text with spaces.
                        sr.Append(phoenix.Observacao.PadRight(30).Substring(0, 30));
                        sr.Append(phoenix.RazaoSocial.PadRight(48).Substring(0, 48));
                        // The IBGE code is looked up per record while writing; the CEP passed
                        // holds only the two characters kept by preencheExportacaoFiscal.
                        sr.Append(Funcoes.buscaCodigoIBGE(phoenix.Cidade, phoenix.Estado,phoenix.Cep).PadLeft(8, '0'));
                        sr.Append(phoenix.Cidade.PadRight(25));
                        sr.Append(phoenix.Estado.PadRight(2));
                        sr.Append(phoenix.InscricaoEstadual.PadRight(16));
                        // ContaContabil is at most two characters after preencheExportacaoFiscal,
                        // padded back to two here as the last field.
                        sr.Append(phoenix.ContaContabil.PadRight(2));                        
                        sw.WriteLine(sr);
                    });



                }
                // Shown only after the writer closed without error; failures are rethrown to the
                // caller carrying only their message.
                MessageBox.Show("Exportação realizada com sucesso!");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Output invoices come first and input invoices after, which sets the order of the file.
        /// The entrada flag tells preencheExportacaoFiscal which account columns and tax rules
        /// apply. AddWithValue infers the parameter types from the DateTime and int values.
        /// </summary>
        private static List<PhoenixFiscal> getDados(DateTime dtIni, DateTime dtFim, int empresa)
        {
            List<PhoenixFiscal> listPhoenix = new List<PhoenixFiscal>();
            
            using (SqlCommand cmd = new SqlCommand(SqlSaida, Funcoes.connBanco))
            {
                cmd.Parameters.AddWithValue("@dtIni", dtIni);
                cmd.Parameters.AddWithValue("@dtFim", dtFim);
                cmd.Parameters.AddWithValue("@empresa", empresa);
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        listPhoenix.Add(preencheExportacaoFiscal(dr, false));
                    }
                }
                // Only the text changes, so the three parameters carry over to the input query,
                // which uses the same names.
                cmd.CommandText = SqlEntrada;
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        listPhoenix.Add(preencheExportacaoFiscal(dr, true));
                    }
                }

            }
            return listPhoenix;
        }

        /// <summary>
        /// Text fields are padded, cut to their fixed width with Substring, then trimmed, so each
        /// is at most that width but may be shorter.
        /// </summary>
        private static PhoenixFiscal preencheExportacaoFiscal(SqlDataReader dr,bool entrada)
        {
            PhoenixFiscal phoenix = new PhoenixFiscal();
            // Punctuation is stripped, so 11.222.333/0001-44 becomes 11222333000144.
            phoenix.Cnpj = dr["CNPJ"].ToString().Replace(".","").Replace("/","").Replace("-","");
            phoenix.RazaoSocial = dr["RazãoSocial"].ToString().PadRight(48).Substring(0, 48).Trim();
            phoenix.Cidade = dr["Município"].ToString().PadRight(25).Substring(0, 25);
            phoenix.Estado = dr["Uf"].ToString().PadRight(2).Substring(0, 2);
            // Only the first two characters of the CEP are kept.
            phoenix.Cep = dr["Cep"].ToString().PadRight(2).Substring(0, 2);
            phoenix.InscricaoEstadual = dr["InscriçãoEstadual"].ToString().PadRight(16).Substring(0, 16).Trim();
            // Output invoices take ContaContabil from the company's export account and
            // ContaExportacaoSubConta from the result center's; input invoices take them the other
            // way round.
            phoenix.ContaContabil = (Funcoes.dbNull(dr, entrada ? "ContaExportacao" : "ContaExportacaoEmpresa") ?? "").ToString().PadRight(2).Substring(0, 2).Trim();
            // Zero-padded to six then cut to the first six characters, so 461 becomes 000461 and a
            // seven-digit number loses its last digit.
            phoenix.NumeroNota = dr["Numero"].ToString().PadLeft(6, '0').Substring(0, 6).Trim();
            // The net effect is the first four characters of the series with spaces removed at the
            // ends, e.g. "1" stays "1".
            phoenix.Serie = dr["Serie"].ToString().PadLeft(4).Substring(0, 4).Trim();
            phoenix.DiaEmissao = Convert.ToDateTime(dr["DataEmissão"]).Day.ToString();
            phoenix.ValorNota = FormatNumber(dr, "ValorNota");
            phoenix.CodServico = dr["CodTipoServico"].ToString().PadLeft(7).Substring(0, 7).Trim();
            phoenix.Observacao = dr["Observacoes"].ToString();
            // Zero-padded to twelve and cut, so 3101 becomes 000000003101.
            phoenix.ContaExportacaoSubConta = (Funcoes.dbNull(dr, entrada ? "ContaExportacaoEmpresa" : "ContaExportacao") ?? "").ToString().PadLeft(12,'0').Substring(0, 12).Trim();
            /*
            *  Exportacao antiga
             *  Exportações de saida utilizavam DIF campos iss, ppis, colifins, cssl, pinss e pir, 
             *  esses campos levava o nome do fornecedor, portum como é saida sempre ficava em branco
             *  e o Phoenix não calculava se esses campos não estivessem.
             *  Hoje esses valores devem ser setados nos campos VIS, VPIS, VCOFINS, VCSLL, VINSS, VIRPF e suas divisoes, pois estavam sendo multiplicados
            *                         
            */
            if (!entrada)
            {
                // For output invoices each tax is sent only when its D flag column is true,
                // otherwise as "0", which the writer pads with zeros.
                phoenix.ValorISS = Convert.ToBoolean(dr["DISS"]) ? FormatNumber(dr, "iss") : "0";
                phoenix.BaseISS = Convert.ToBoolean(dr["DISS"]) ? FormatNumber(dr, "BaseISS") : "0";
                // The ISS rate uses width 4, so 5 percent becomes 0500.
                phoenix.AliquotaISS = Convert.ToBoolean(dr["DISS"]) ? FormatNumber(dr, "PercentualISS",4) : "0";                
                phoenix.ValorCofins = Convert.ToBoolean(dr["DCOFINS"]) ? FormatNumber(dr, "cofins") : "0";
                phoenix.ValorPIS = Convert.ToBoolean(dr["DPIS"]) ? FormatNumber(dr, "pis") : "0";
                phoenix.ValorCSLL = Convert.ToBoolean(dr["DCSLL"]) ? FormatNumber(dr, "csll") : "0";
                phoenix.ValorINSS = Convert.ToBoolean(dr["DINSS"]) ? FormatNumber(dr, "VINSS") : "0";
                phoenix.ValorIRRF = Convert.ToBoolean(dr["DIRPF"]) ? FormatNumber(dr, "VIRPF") : "0";
            }
            else
            {
                // Input invoices send every withheld tax as read; ISS base and rate go out only
                // when withheld ISS is above zero.
                phoenix.ValorISS = FormatNumber(dr, "iss");
                phoenix.BaseISS = Convert.ToDecimal(Funcoes.dbNull(dr, "iss")) > 0 ? FormatNumber(dr, "BaseISS") : "0";
                phoenix.AliquotaISS = Convert.ToDecimal(Funcoes.dbNull(dr, "iss")) > 0 ? FormatNumber(dr, "PercentualISS", 4) : "0";
                phoenix.ValorCofins = FormatNumber(dr, "cofins");
                phoenix.ValorPIS = FormatNumber(dr, "pis");
                phoenix.ValorCSLL = FormatNumber(dr, "csll");
                phoenix.ValorINSS = FormatNumber(dr, "VINSS");
                phoenix.ValorIRRF = FormatNumber(dr, "VIRPF");
            }            

            return phoenix;
        }

        private static string FormatNumber(SqlDataReader dr, string coluna, int tam = 10)
        {
            // N2 uses the current culture; stripping both '.' and ',' removes grouping and decimal
            // marks either way. So 1234.5 becomes 1,234.50 or 1.234,50, then 123450, then
            // 0000123450. Values wider than tam keep only their leftmost tam digits.
            return Convert.ToDecimal(Funcoes.dbNull(dr, coluna)).ToString("N2").Replace(".", "").Replace(",", "").PadLeft(tam, '0').Substring(0,tam);
        }

        #region QUERYs
        /// <summary>
        /// Both halves return the same column list and aliases, which UNION requires and
        /// preencheExportacaoFiscal reads by name; UNION also drops identical rows.
        /// </summary>
        private static string SqlSaida
        {
            get
            {
                // Output service invoices (CFOP 5933/6933) that have an issued NFS-e, taken once
                // through ordinary receivables and once through grouped receivables; an invoice
                // with grouped receivables comes only from the second. The participant is the
                // client.
                return @"SELECT nfs.DataEmissão, nfs.NúmeroNota Numero, nfs.Série Serie,nfs.ValorNF ValorNota,
	                 sc.ContaExportacao, nfs.CodTipoServiço CodTipoServico,
	                 nfs.VISS iss, nfs.DISS,nfs.ISS PercentualISS, nfs.BaseISS,
	                 nfs.DCOFINS, nfs.DPIS, nfs.DCSLL, nfs.DIRPF,  nfs.DINSS,
	                 nfs.VCOFINS cofins, nfs.VPIS pis, nfs.VCSLL csll,nfs.VIRPF,nfs.VINSS,
	                 c.CGCCPF CNPJ, c.Nome RazãoSocial, c.Cidade Município, c.Estado Uf,  c.CEP Cep, 
                    c.InscriçãoEstadual, e.ContaExportacao ContaExportacaoEmpresa,
                    (nfs.TextoNF1+nfs.TextoNF2+nfs.TextoNF3+nfs.TextoNF4+nfs.TextoNF5+
	                    nfs.TextoNF6+nfs.TextoNF7+nfs.TextoNF8+nfs.TextoNF9+nfs.TextoNF10) Observacoes

                    FROM NotasFiscaisSaída nfs
                    INNER JOIN ParametrosNfse pnfse ON (pnfse.CodEmpresa = nfs.Empresa) 
                    INNER JOIN RPS ON (RPS.NumeroRPS = nfs.NúmeroNota AND RPS.SerieRPS = nfs.Série AND RPS.NumeroNFSe IS NOT NULL )
                    INNER JOIN Clientes c ON (c.CodCliente = nfs.Cliente)
	                INNER JOIN Empresas e ON (e.CodEmpresa = nfs.Empresa)
                    LEFT JOIN ContasReceber cr ON (cr.Planílha = nfs.Planílha)
                    LEFT JOIN SubContas sc ON (sc.CodInterno = cr.CentroResultados)
                    WHERE nfs.Empresa = @empresa AND CFOP in (5933, 6933) AND nfs.ValorNota > 0
                        AND nfs.DataEmissão BETWEEN @dtIni AND @dtFim
                        AND NOT EXISTS (SELECT 1 FROM ContasReceberAgrupadas cra WHERE cra.Planílha = nfs.Planílha)

                    UNION

                    SELECT nfs.DataEmissão, nfs.NúmeroNota Numero, nfs.Série Serie, nfs.ValorNF ValorNota,
	                sc.ContaExportacao, nfs.CodTipoServiço CodTipoServico,
	                 nfs.VISS iss, nfs.DISS,nfs.ISS PercentualISS, nfs.BaseISS,
	                 nfs.DCOFINS, nfs.DPIS, nfs.DCSLL, nfs.DIRPF,  nfs.DINSS,
	                 nfs.VCOFINS cofins, nfs.VPIS pis, nfs.VCSLL csll,nfs.VIRPF, nfs.VINSS,
	                 c.CGCCPF CNPJ, c.Nome RazãoSocial, c.Cidade Município, c.Estado Uf,c.CEP Cep,
                    c.InscriçãoEstadual, e.ContaExportacao ContaExportacaoEmpresa,
                    (nfs.TextoNF1+nfs.TextoNF2+nfs.TextoNF3+nfs.TextoNF4+nfs.TextoNF5+
	                    nfs.TextoNF6+nfs.TextoNF7+nfs.TextoNF8+nfs.TextoNF9+nfs.TextoNF10) Observacoes
                    FROM NotasFiscaisSaída nfs
                    INNER JOIN ParametrosNfse pnfse ON (pnfse.CodEmpresa = nfs.Empresa) 
                    INNER JOIN Clientes c ON (c.CodCliente = nfs.Cliente)
                    INNER JOIN RPS ON (RPS.NumeroRPS = nfs.NúmeroNota AND RPS.SerieRPS = nfs.Série AND RPS.NumeroNFSe IS NOT NULL )
                    INNER JOIN ContasReceberAgrupadas cra ON (cra.Planílha = nfs.planílha)
	                INNER JOIN Empresas e ON (e.CodEmpresa = nfs.Empresa)
                    LEFT JOIN SubContas sc ON (sc.CodInterno = cra.CentroResultados)
                    WHERE nfs.Empresa = @empresa AND CFOP in (5933, 6933) AND nfs.ValorNota > 0
                        AND nfs.DataEmissão BETWEEN @dtIni AND @dtFim";
            }
        }

        /// <summary>
        /// Input service invoices with CFOP 1933 or 2933 that have a payable on the same sheet. The
        /// participant fields come from the company itself and there are no D flag columns, which
        /// is why preencheExportacaoFiscal skips the flags when entrada is true.
        /// </summary>
        private static string SqlEntrada
        {
            get
            {
                return @"SELECT 
	        nfe.DataEmissão, nfe.NotaFiscal Numero, nfe.Serie, nfe.ValorNota ,
	        sc.ContaExportacao,nfe.CodServiçoPrestado CodTipoServico,
	        nfe.ValorISSRetido iss, nfe.PercentualISS, nfe.BaseISS,
	        nfe.ValorCOFINSRetido cofins, nfe.ValorPISRetido pis, nfe.ValorCSLLRetido csll,
            nfe.Observações2 Observacoes,
	        nfe.ValorIRRFRetido VIRPF, nfe.ValorINSSRetido VINSS, 
	        e.CGC CNPJ, e.RazãoSocial, e.Município, e.Uf, e.Cep,
	        e.InscriçãoEstadual, e.ContaExportacao ContaExportacaoEmpresa
        FROM NotasFiscaisEntrada nfe
        INNER JOIN ContasPagar cp ON (cp.Planílha = nfe.Planilha)
        INNER JOIN Empresas e ON (e.CodEmpresa = nfe.Empresa)
        LEFT JOIN SubContas sc ON (sc.CodInterno = cp.CentroResultados)
        WHERE CFOP in(1933,2933) AND nfe.Empresa = @empresa AND 
            nfe.DataEmissão BETWEEN @dtIni AND @dtFim";
            }
        }
        #endregion
    }
}
