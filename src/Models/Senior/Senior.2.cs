using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace NorsaLor.Models.Senior
{
    /// <summary>
    /// One class serves both as the row model for customer and supplier records and as the exporter
    /// that writes them to the import files.
    /// </summary>
    public class Senior
    {
        /// <summary>
        /// Resolved once, when the type first loads, so every export in the process writes to the
        /// same folder. A change to the path after that point is not picked up.
        /// </summary>
        private static string caminhoArquivo = Funcoes.getPathFiles();

        #region Properties
        public string CliCodigo { get; set; }
        public string CliNome { get; set; }
        public string CliComRza { get; set; }
        public string CliNomFan { get; set; }
        public bool CliStt { get; set; }
        public string CliCont { get; set; }
        public DateTime CliContNas { get; set; }
        public string CliDDD { get; set; }
        public string CliTel { get; set; }
        public string CliFax { get; set; }
        public string CliEmail { get; set; }
        public string CliEmailNF { get; set; }
        public string CliCEP { get; set; }
        public string MuCodigo { get; set; }
        public string CliBai { get; set; }
        public string CliEnd { get; set; }
        public string CliEndN { get; set; }
        public string CliEndCom { get; set; }
        public string CliCpfCnpj { get; set; }
        public string CliIE { get; set; }
        public string CliIM { get; set; }
        public string CliCepCob { get; set; }
        public string CliCodCobCod { get; set; }
        public string CliBaiCob { get; set; }
        public string CliEndCob { get; set; }
        public string CliEndCobN { get; set; }
        public string CliEndCobC { get; set; }
        public DateTime CliDtCad { get; set; }
        public string Cidade { get; set; }
        public string UF { get; set; }
        public string CidadeCob { get; set; }
        public string UFCob { get; set; }
        #endregion

        /// <summary>
        ///     Executa a criação do arquivo de exportação no formato excel e retorna o caminho do arquivo.
        /// </summary>
        /// <param name="tipo"> Tipo do arquivo a ser exportado. (C/F) </param>
        /// <returns></returns>
        public static string geraArquivoExportacao(string tipo)
        {
            // Type "C" picks customers and writes a spreadsheet. Any other value is treated as
            // suppliers and written as a semicolon-separated file.
            List<Senior> dados = retornaDadosSenior(tipo);
            // The progress total is the row count, so each exporter must increment exactly once
            // per record.
            Funcoes.progressStart(dados.Count);

            if (tipo == "C")
                exportarClientes(dados);
            else
                exportarFornecedores(dados);

            Funcoes.progressFinish();
            MessageBox.Show("Exportação realizada com sucesso!");
            // Returns the folder only, not the full file name, because the name with its timestamp
            // is built inside each exporter.
            return caminhoArquivo;
        }

        private static void exportarClientes(List<Senior> clientes)
        {
            Byte[] fileBytes;
            using (var package = new OfficeOpenXml.ExcelPackage())
            {
                package.Workbook.Properties.Author = "Fornecedor Exemplo";
                package.Workbook.Properties.Title = "Exportação de Clientes - Sênior";
                var sheet = package.Workbook.Worksheets.Add("Planilha1");
                int col = 1;
                foreach (string item in retornaTitulos("C"))
                    sheet.Cells[1, col++].Value = item;

                string nomeArquivo = "ClientesSenior" + DateTime.Now.ToString("ddMMyyHHmmss") + ".xls";
                sheet.Name = "CLIENTES";
                int row = 1;
                col = 1;

                #region foreach clientes
                clientes.ForEach(c =>
                {
                    // Phone numbers are stripped of dashes, parentheses and spaces before
                    // splitting. For "(11) 3456-7890" this gives "1134567890", so CliDDD becomes
                    // "11" and CliTel becomes "34567890". An empty or symbol-only phone is left
                    // untouched, and CliDDD stays null.
                    if (c.CliTel.Trim().Replace("-", "").Replace("(", "").Replace(")", "").Replace(" ", "").Length > 0)
                    {
                        c.CliTel = c.CliTel.Trim().Replace("-", "").Replace("(", "").Replace(")", "").Replace(" ", "");
                        c.CliDDD = c.CliTel.Length >= 2 ? c.CliTel.Substring(0, 2) : c.CliTel;
                        c.CliTel = c.CliTel.Length >= 2 ? c.CliTel.Substring(2) : "";
                    }

                    // Row 1 holds the titles, so data starts at row 2.
                    int i = ++row;
                    // The order must match retornaTitulos("C") one-to-one, with 42 columns. Blank
                    // strings hold the places of columns this export does not fill. CliStt holds
                    // the "Inativo" flag, so false maps to "A" and true maps to "I". A CPF/CNPJ
                    // longer than 14 characters is taken as a formatted CNPJ ("J"), which fills
                    // CLICGC and leaves CLICPF blank. Anything shorter is treated as a CPF ("F"),
                    // with a zeroed CNPJ placeholder.
                    string[] arrDados = { c.CliCodigo, c.CliNome, c.CliComRza, c.CliNomFan, c.CliStt == false ? "A":"I", "''", "", "", "", c.CliCont, c.CliContNas > DateTime.MinValue ? c.CliContNas.ToString("dd/MM/yyyy") : "", "", c.CliDDD, c.CliTel, "", c.CliEmail, c.CliEmailNF, c.CliCEP, Funcoes.buscaCodigoIBGE(c.Cidade, c.UF, c.CliCEP), c.CliBai, c.CliEnd, c.CliEndN, c.CliEndCom, "", c.CliCpfCnpj.Length > 14 ? "J" : "F", c.CliCpfCnpj.Length > 14 ? c.CliCpfCnpj : "00.000.000/0000-00", c.CliCpfCnpj.Length > 14 ? "" : c.CliCpfCnpj, c.CliIE, c.CliIM, "", c.CliCepCob, c.CidadeCob.Trim() != "" && c.CliCepCob != "" ? Funcoes.buscaCodigoIBGE(c.CidadeCob, c.UFCob, c.CliCepCob) : "", c.CliBaiCob, c.CliEndCob, c.CliEndCobN, c.CliEndCobC, "", "", "", "C", "", c.CliDtCad.ToString("dd/MM/yyyy") };
                    col = 1;
                    foreach (string item in arrDados)
                        sheet.Cells[i, col++].Value = item;

                    Funcoes.progressIncrement();
                });
                #endregion
                // The workbook is written whole in one call, after every row is filled.
                fileBytes = package.GetAsByteArray();
                System.IO.File.WriteAllBytes(caminhoArquivo + nomeArquivo, fileBytes);
            }
        }
        private static void exportarFornecedores(List<Senior> fornecedores)
        {
            // No title row is written, and the rows are not padded against retornaTitulos("F").
            string nomeArquivo = "FornecedoresSenior" + DateTime.Now.ToString("ddMMyyHHmmss") + ".csv";
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(caminhoArquivo + nomeArquivo, System.IO.File.Exists(caminhoArquivo)))
            {
                fornecedores.ForEach(f =>
                {
                    // The code is padded to 6 digits. It arrives already padded to 5 by
                    // retornaDadosSenior, so "123" becomes "00123" and then "000123". The final
                    // "Não;" puts a trailing semicolon at the end of each line. The field order
                    // must stay aligned with the supplier titles.
                    sw.WriteLine(string.Join(";", new string[] { f.CliCodigo.ToString().PadLeft(6, '0'), f.CliComRza, f.CliNomFan, f.CliCpfCnpj.Length > 14 ? "J" : "F", "I", f.CliIE, f.CliIM, f.CliCpfCnpj, f.CliEnd, f.CliEndCom, f.CliEndN, f.CliBai, f.CliCEP, f.Cidade, f.UF, f.CliTel, f.CliFax, f.CliEmail, f.CliStt == false ? "A" : "I", "Não", "Não", "Não", "Não", "Não", "Não", "Não", "Não", "Não", "Não", "Não", "Não", "Não", "Não", "Não", "Não", "Não", "Não;" }));
                    Funcoes.progressIncrement();
                });
            }
        }

        /// <summary>
        ///     Algoritmo de captura da query e retorno de uma lista de models.
        /// </summary>
        /// <param name="tipo"> Tipo do arquivo a ser exportado. (C/F) </param>
        /// <returns></returns>
        private static List<Senior> retornaDadosSenior(string tipo)
        {
            // For customers the filter becomes Tipo IN ('A', 'C'). For anything else it is Tipo IN
            // (@tipo). Only the literal is concatenated, and the caller's value always goes
            // through the parameter. The derived table keeps each customer's lowest CodContato, so
            // the LEFT JOIN yields at most one contact per customer.
            string strSql = @"SELECT
	                c.CodCliente,
	                c.Fantasia,
	                c.Nome,
	                ISNull(c.Inativo,1) AS Inativo,
	                c.Fone1,
	                c.Email,
	                ISNULL(c.EmailNotaDigital,c.Email) EmailNF,
	                c.CEP,
                    c.Cidade,
                    c.Estado,
	                c.Bairro,
	                c.Endereço,
	                c.NumCasa,
	                c.ComplEndereço,
	                c.CGCCPF,
	                ISNULL(c.InscriçãoEstadual,'ISENTO') IE,
	                c.InscriçãoMunicipal, 
	                c.CEPCobrança,
	                c.BairroCobrança,
	                c.EndereçoCobrança,
	                c.NumCasaCobrança,
	                c.ComplementoEndCobrança,
	                c.DataCadastro,
	                cc.Nome contNome,
	                cc.Nascimento contNascimento,
                    c.EstadoCobrança,
                    c.Praça
                FROM Clientes c
                LEFT JOIN (
	                SELECT * FROM ProspectsContatos pc
	                WHERE pc.CodContato = 
		                (
                            SELECT MIN(pcs.CodContato)
			                FROM ProspectsContatos pcs
			                WHERE pcs.CodCliente = pc.CodCliente
			                    AND ISNULL(pc.Inativo,0) = 0 
		                )
	                ) cc 
	                ON (cc.CodCliente = c.CodCliente) 
                WHERE Tipo in ( " + (tipo == "C" ? "'A' ," : "") + @" @tipo)
                ORDER BY c.CodCLiente";

            List<Senior> retorno = new List<Senior>();
            // The shared connection must already be open before this command runs.
            using (SqlCommand command = new SqlCommand(strSql, Funcoes.connBanco))
            {
                command.Parameters.AddWithValue("@tipo", tipo ?? "");
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Senior dados = new Senior();
                        // Codes are left-padded to 5 digits so that they sort and match as text.
                        dados.CliCodigo = reader["CodCliente"].ToString().PadLeft(5, '0');
                        dados.CliComRza = reader["Nome"].ToString().Trim().ToUpper();
                        dados.CliNome = reader["Fantasia"].ToString().Trim().ToUpper();
                        dados.CliNomFan = reader["Fantasia"].ToString().Trim().ToUpper();
                        // When there is no trade name, the legal name stands in for both name
                        // fields.
                        if (dados.CliNome == "")
                        {
                            dados.CliNome = dados.CliNomFan = dados.CliComRza;
                        }
                        // A NULL Inativo comes back as 1 from the ISNULL in the query, so records
                        // without a flag count as inactive.
                        dados.CliStt = Convert.ToBoolean(reader["Inativo"]);
                        dados.CliCont = reader["contNome"].ToString().Trim().ToUpper();
                        // A missing contact birth date must convert to DateTime.MinValue, because
                        // the spreadsheet writes the date only when it is later than that value.
                        dados.CliContNas = Convert.ToDateTime(Funcoes.dbNull(reader,"contNascimento"));
                        dados.CliTel = reader["Fone1"].ToString();
                        dados.CliEmail = reader["Email"].ToString();
                        dados.CliEmailNF = reader["EmailNF"].ToString();
                        dados.CliCEP = reader["CEP"].ToString();
                        dados.CliBai = reader["Bairro"].ToString();
                        dados.CliEnd = reader["Endereço"].ToString();
                        dados.CliEndN = reader["NumCasa"].ToString();
                        dados.CliEndCom = reader["ComplEndereço"].ToString();
                        dados.CliCpfCnpj = reader["CGCCPF"].ToString();
                        dados.CliIE = reader["IE"].ToString();
                        dados.CliIM = reader["InscriçãoMunicipal"].ToString();
                        dados.CliCepCob = reader["CEPCobrança"].ToString();
                        dados.CliBaiCob = reader["BairroCobrança"].ToString();
                        dados.CliEndCob = reader["EndereçoCobrança"].ToString();
                        dados.CliEndCobN = reader["NumCasaCobrança"].ToString();
                        dados.CliEndCobC = reader["ComplementoEndCobrança"].ToString();
                        dados.CliDtCad = Convert.ToDateTime(Funcoes.dbNull(reader,"DataCadastro"));
                        dados.Cidade = reader["Cidade"].ToString();
                        dados.UF = reader["Estado"].ToString();
                        // The collection city is read from the Praça column.
                        dados.CidadeCob = reader["Praça"].ToString();
                        dados.UFCob = reader["EstadoCobrança"].ToString();

                        retorno.Add(dados);
                    }
                }
            }
            return retorno;
        }
        /// <summary>
        ///     Retorna um array de strings contendo os titulos das colunas da planilha.
        /// </summary>
        /// <param name="tipo"> Tipo do arquivo a ser exportado. (C/F) </param>
        private static string[] retornaTitulos(string tipo)
        {
            // These headers match the column order of the arrays built in exportarClientes and
            // exportarFornecedores. Adding or moving a column means changing both places.
            if (tipo == "C")
            {
                return new string[] { "CLICODIGO", "CLINOME", "CLICOMRZA", "CLINOMFAN", "CLISTT", "CLIORICLI", "SETCODIGO", "CLICODCON", "ADMCOD", "CLICONT", "CLICONTNAS", "CliDDI", "CLIDDD", "CLITEL", "CLIARAM", "CLIEMAIL", "CLIEMAILNF", "CLICEP", "MUCODIGO", "CLIBAI", "CLIEND", "CLIENDN", "CLIENDCOM", "CLIENDAUX", "CLIFJ", "CLICGC", "CLICPF", "CLIIE", "CLIIM", "CLICEI", "CLICEPCOB", "cliCidCobCod", "cliBaiCob", "cliEndCob", "CliEndCobN", "CliEndCobC", "SEGCLICOD", "GRCCLICOD", "VENCODIGO", "CLICP", "CLICODCRM", "CLIDTCAD" };
            }
            else
            {
                return new string[] { "CODFOR", "NOMFOR", "APEFOR", "TIPFOR", "TIPMER", "INSEST", "INSMUN", "CGCCPF", "ENDFOR", "CPLEND", "NENFOR", "BAIFOR", "CEPFOR", "CIDFOR", "SIGUFS", "FONFOR", "FAXFOR", "INTNET", "SITFOR", "CODTRI", "IDEFOR", "RECPIS", "RECCOF", "RECIPI", "RECICM", "RETPIS", "RETCOF", "RETCSL", "RETIRF", "RETOUR", "TRIICM", "TRIIPI", "RETPRO", "INDFOR", "CODRTR", "REGEST", "PERICM" };
            }
        }               
    }
}
