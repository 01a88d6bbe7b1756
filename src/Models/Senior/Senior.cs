using OfficeOpenXml;
using OfficeOpenXml.Style;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace NorsaLor.Models.Senior
{
    /// <summary>
    /// One customer or supplier row read from the Clientes table, plus the static routines that
    /// export those rows in the ERP import layout.
    /// </summary>
    public class Senior
    {
        /// <summary>
        /// Read once, when the type is first used. File names are appended to it directly, with no
        /// separator added.
        /// Every export in the process therefore writes to the same folder, and a later change to
        /// the path is not picked up.
        /// </summary>
        private static string caminhoArquivo = Funcoes.getPathFiles();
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
        /// <summary>
        /// "C" exports customers to a spreadsheet. Any other value, null included, exports
        /// suppliers to a semicolon-separated file. Returns the folder, not the full path of the
        /// file.
        /// Executa a criação do arquivo de exportação (clientes em planilha, fornecedores em CSV)
        /// e retorna a pasta onde ele é gravado.
        /// </summary>
        /// <param name="tipo"> Tipo do arquivo a ser exportado. (C/F) </param>
        public static string geraArquivoExportacao(string tipo)
        {
            List<Senior> result = retornaDadosSenior(tipo);
            // The progress range equals the row count, and each exported row advances it by one.
            // Each exporter must therefore call Funcoes.progressIncrement exactly once per record.
            Funcoes.progressStart(result.Count);
            if (tipo == "C")
                exportarClientes(result);
            else
                exportarFornecedores(result);

            Funcoes.progressFinish();
            MessageBox.Show("Exportação realizada com sucesso!");
            // Only the folder is returned, because each exporter builds the timestamped file
            // name itself.
            return caminhoArquivo;
        }

        private static void exportarClientes(List<Senior> clientes)
        {
            using (ExcelPackage package = new ExcelPackage())
            {
                package.Workbook.Properties.Author = "Exemplo Software";
                package.Workbook.Properties.Title = "Exportação de Clientes - Sênior";
                ExcelWorksheet sheet = package.Workbook.Worksheets.Add("Planilha1");

                // Headers go across row 1: the first index stays at 1 while the second counts the
                // columns up.
                int excelLin = 1, excelCol = 1;
                foreach (var titulo in retornaTitulos("C"))
                    sheet.Cells[excelCol, excelLin++].Value = titulo;

                // The name has one-second resolution, and File.WriteAllBytes replaces an existing
                // file. Two exports in the same second therefore keep only the last.
                string fileName = "ClientesSenior" + DateTime.Now.ToString("ddMMyyHHmmss") + ".xlsx";
                sheet.Name = "CLIENTES";
                // excelLin is incremented before each row is written, so data starts at row 2,
                // under the headers.
                excelLin = excelCol = 1;
                clientes.ForEach(c =>
                {
                    // Dashes, parentheses and spaces are stripped, then the first two digits
                    // become the area code. For example, "(11) 3456-7890" gives DDD "11" and phone
                    // "34567890". A single digit goes entirely to DDD. If nothing is left, the
                    // phone stays as read and DDD stays null, which leaves that cell empty.
                    if (c.CliTel.Trim().Replace("-", "").Replace("(", "").Replace(")", "").Replace(" ", "").Length > 0)
                    {
                        c.CliTel = c.CliTel.Trim().Replace("-", "").Replace("(", "").Replace(")", "").Replace(" ", "");
                        c.CliDDD = c.CliTel.Length >= 2 ? c.CliTel.Substring(0, 2) : c.CliTel;
                        c.CliTel = c.CliTel.Length >= 2 ? c.CliTel.Substring(2) : "";
                    }

                    excelLin++;
                    // Positions must match retornaTitulos("C") one for one; both hold 42 entries.
                    // A true Inativo flag writes "I" and false writes "A". A default birth date
                    // (DateTime.MinValue) is left blank. A CPF/CNPJ longer than 14 characters
                    // counts as "J": "00.000.000/0000-00" (18) is J and "000.000.000-00" (14) is
                    // F. An F row gets the zero CNPJ in CLICGC and its own number in CLICPF. The
                    // billing IBGE code is looked up only when both the billing city and the
                    // billing CEP are present.
                    // Blank strings hold the places of the columns this export does not fill.
                    var data = new string[] { c.CliCodigo, c.CliNome, c.CliComRza, c.CliNomFan, (!c.CliStt ? "A" : "I"),
                        "\'\'", "", "", "", c.CliCont, (c.CliContNas > new DateTime() ? c.CliContNas.ToString("dd/MM/yyyy") : ""), "", c.CliDDD,
                        c.CliTel, "", c.CliEmail, c.CliEmailNF, c.CliCEP, Funcoes.buscaCodigoIBGE(c.Cidade, c.UF, c.CliCEP), c.CliBai, c.CliEnd, c.CliEndN,
                        c.CliEndCom, "", (c.CliCpfCnpj.Length > 14 ? "J" : "F"),
                        (c.CliCpfCnpj.Length > 14 ? c.CliCpfCnpj : "00.000.000/0000-00"), (c.CliCpfCnpj.Length > 14 ? "" : c.CliCpfCnpj),
                        c.CliIE, c.CliIM, "", c.CliCepCob, (c.CidadeCob.Trim() != "" && c.CliCepCob != "" ? Funcoes.buscaCodigoIBGE(c.CidadeCob, c.UFCob, c.CliCepCob) : ""),
                        c.CliBaiCob, c.CliEndCob, c.CliEndCobN, c.CliEndCobC, "", "", "", "C", "", c.CliDtCad.ToString("dd/MM/yyyy")};

                    // Each row starts again at column 1.
                    excelCol = 1;
                    foreach (var linha in data)
                        sheet.Cells[excelLin, excelCol++].Value = linha;
                    Funcoes.progressIncrement();
                });

                // The workbook is written only after every row is filled, so an exception in any
                // row leaves no file.
                File.WriteAllBytes(caminhoArquivo + fileName, package.GetAsByteArray());
            }
        }

        private static void exportarFornecedores(List<Senior> fornecedores)
        {
            // No title row is written, and the rows are not padded against retornaTitulos("F").
            string fileName = "FornecedoresSenior" + DateTime.Now.ToString("ddMMyyHHmmss") + ".csv";
            // The default StreamWriter encoding is UTF-8 without a byte order mark.
            // The append flag tests the folder, not the file, so it is always false: a file of the
            // same name (an export in the same second) is replaced, as in exportarClientes.
            using (StreamWriter sw = new StreamWriter(caminhoArquivo + fileName, File.Exists(caminhoArquivo)))
            {
                fornecedores.ForEach(f =>
                {
                    // The code, already padded to five digits when read, is padded again to six:
                    // "00042" becomes "000042". Fields are joined without quoting, so a semicolon
                    // inside a value adds a field. The last entry carries its own ";", so every
                    // line ends with a semicolon.
                    // The field order must stay aligned with the supplier titles in
                    // retornaTitulos("F"): 19 data fields, then 18 "Não" flags, 37 in all.
                    var data = new string[] { f.CliCodigo.ToString().PadLeft(6, '0'), /* Código Fornecedor*/
                        f.CliComRza, // Nome Fornecedor
                        f.CliNomFan, // Apelido Fornecedor
                        (f.CliCpfCnpj.Length > 14 ? "J" : "F"), /* Tipo Fornecedor F-Física ; J-Jurídica */
                        "I",
                        f.CliIE, // Inscrição Estadual Fornecedor
                        f.CliIM, // Inscrição Municipal Fornecedor
                        f.CliCpfCnpj, // CPF/CNPJ Fornecedor
                        f.CliEnd, // Endereço Fornecedor
                        f.CliEndCom, // Complemento Endereço Fornecedor
                        f.CliEndN, // Número Endereço Fornecedor
                        f.CliBai,  // Bairro Fornecedor
                        f.CliCEP, // Cep Fornecedor
                        f.Cidade, // Cidade Fornecedor
                        f.UF, // UF Fornecedor
                        f.CliTel, // Telefone Fornecedor
                        f.CliFax, // Fax Fornecedor
                        f.CliEmail, // E-mail Fornecedor
                        (!f.CliStt ? "A" : "I"), // A-Ativo I-Inativo
                        "Não", "Não", "Não", "Não", "Não", "Não",
                        "Não", "Não", "Não", "Não", "Não", "Não",
                        "Não", "Não", "Não", "Não", "Não",
                        "Não;",
                    };
                    // string.Join writes null entries, such as CliFax, which retornaDadosSenior
                    // never fills, as empty fields.
                    sw.WriteLine(string.Join(";", data));
                    Funcoes.progressIncrement();
                });
            }
        }

        /// <summary>
        ///     Algoritmo de captura da query e retorno de uma lista de models.
        /// </summary>
        /// <param name="tipo"> Tipo do arquivo a ser exportado. (C/F) </param>
        private static List<Senior> retornaDadosSenior(string tipo)
        {
            // For customers the filter becomes Tipo IN ('A', 'C'). For anything else it is Tipo IN
            // (@tipo). Only the literal is concatenated, and the caller's value always goes
            // through the parameter. The derived table keeps each customer's lowest active
            // CodContato, so the LEFT JOIN yields at most one contact per customer.
            string sqlStr = @"SELECT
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
			                    AND ISNULL(pcs.Inativo,0) = 0 
		                )
	                ) cc 
	                ON (cc.CodCliente = c.CodCliente) 
                WHERE Tipo in ( " + (tipo == "C" ? "'A' ," : "") + @" @tipo)
                ORDER BY c.CodCLiente";
            List<Senior> result = new List<Senior>();
            // ExecuteReader needs the shared connection, Funcoes.connBanco, to be open already;
            // this method neither opens nor closes it.
            using (SqlCommand cmd = new SqlCommand(sqlStr, Funcoes.connBanco))
            {
                // A null type is sent as an empty string.
                cmd.Parameters.AddWithValue("@tipo", tipo ?? "");
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // DBNull.ToString() returns "", so null text columns become empty strings,
                        // which the later Trim and Length calls rely on. CliNome and CliNomFan
                        // both come from Fantasia, trimmed and upper-cased.
                        Senior obj = new Senior()
                        {
                            // Codes are left-padded to 5 digits so that they sort and match as text.
                            CliCodigo = reader["CodCliente"].ToString().PadLeft(5, '0'),
                            CliComRza = reader["Nome"].ToString().Trim().ToUpper(),
                            CliNome = reader["Fantasia"].ToString().Trim().ToUpper(),
                            CliNomFan = reader["Fantasia"].ToString().Trim().ToUpper(),
                            // A NULL Inativo comes back as 1 from the ISNULL in the query, so
                            // records without a flag count as inactive.
                            CliStt = Convert.ToBoolean(reader["Inativo"]),
                            CliCont = reader["contNome"].ToString().Trim().ToUpper(),
                            // A missing contact birth date must convert to DateTime.MinValue,
                            // because the spreadsheet writes the date only when later than that.
                            CliContNas = Convert.ToDateTime(Funcoes.dbNull(reader, "contNascimento")),
                            CliTel = reader["Fone1"].ToString(),
                            CliEmail = reader["Email"].ToString(),
                            CliEmailNF = reader["EmailNF"].ToString(),
                            CliCEP = reader["CEP"].ToString(),
                            CliBai = reader["Bairro"].ToString(),
                            CliEnd = reader["Endereço"].ToString(),
                            CliEndN = reader["NumCasa"].ToString(),
                            CliEndCom = reader["ComplEndereço"].ToString(),
                            CliCpfCnpj = reader["CGCCPF"].ToString(),
                            CliIE = reader["IE"].ToString(),
                            CliIM = reader["InscriçãoMunicipal"].ToString(),
                            CliCepCob = reader["CEPCobrança"].ToString(),
                            CliBaiCob = reader["BairroCobrança"].ToString(),
                            CliEndCob = reader["EndereçoCobrança"].ToString(),
                            CliEndCobN = reader["NumCasaCobrança"].ToString(),
                            CliEndCobC = reader["ComplementoEndCobrança"].ToString(),
                            CliDtCad = Convert.ToDateTime(Funcoes.dbNull(reader, "DataCadastro")),
                            Cidade = reader["Cidade"].ToString(),
                            UF = reader["Estado"].ToString(),
                            // The billing city is read from the Praça column.
                            CidadeCob = reader["Praça"].ToString(),
                            UFCob = reader["EstadoCobrança"].ToString(),
                        };
                        // A blank Fantasia falls back to Nome for both name fields.
                        if (obj.CliNome == "")
                            obj.CliNome = obj.CliNomFan = obj.CliComRza;
                        result.Add(obj);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// "C" returns the 42 customer headers, in the same order as the row array built in
        /// exportarClientes. Any other value returns the supplier headers.
        /// The 37 supplier headers likewise follow the row array built in exportarFornecedores, so
        /// adding or moving a column means changing both places.
        /// Retorna um array de strings contendo os titulos das colunas do arquivo exportado.
        /// </summary>
        /// <param name="tipo"> Tipo do arquivo a ser exportado. (C/F) </param>
        private static string[] retornaTitulos(string tipo)
        {
            if (tipo == "C")
                return new string[] { "CLICODIGO",
                "CLINOME",
                "CLICOMRZA",
                "CLINOMFAN",
                "CLISTT",
                "CLIORICLI",
                "SETCODIGO",
                "CLICODCON",
                "ADMCOD",
                "CLICONT",
                "CLICONTNAS",
                "CliDDI",
                "CLIDDD",
                "CLITEL",
                "CLIARAM",
                "CLIEMAIL",
                "CLIEMAILNF",
                "CLICEP",
                "MUCODIGO",
                "CLIBAI",
                "CLIEND",
                "CLIENDN",
                "CLIENDCOM",
                "CLIENDAUX",
                "CLIFJ",
                "CLICGC",
                "CLICPF",
                "CLIIE",
                "CLIIM",
                "CLICEI",
                "CLICEPCOB",
                "cliCidCobCod",
                "cliBaiCob",
                "cliEndCob",
                "CliEndCobN",
                "CliEndCobC",
                "SEGCLICOD",
                "GRCCLICOD",
                "VENCODIGO",
                "CLICP",
                "CLICODCRM",
                "CLIDTCAD"};
            return new string[] { "CODFOR",
                "NOMFOR",
                "APEFOR",
                "TIPFOR",
                "TIPMER",
                "INSEST",
                "INSMUN",
                "CGCCPF",
                "ENDFOR",
                "CPLEND",
                "NENFOR",
                "BAIFOR",
                "CEPFOR",
                "CIDFOR",
                "SIGUFS",
                "FONFOR",
                "FAXFOR",
                "INTNET",
                "SITFOR",
                "CODTRI",
                "IDEFOR",
                "RECPIS",
                "RECCOF",
                "RECIPI",
                "RECICM",
                "RETPIS",
                "RETCOF",
                "RETCSL",
                "RETIRF",
                "RETOUR",
                "TRIICM",
                "TRIIPI",
                "RETPRO",
                "INDFOR",
                "CODRTR",
                "REGEST",
                "PERICM" };
        }
    }
}
