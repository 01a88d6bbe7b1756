/*
 * Lists unpaid overdue receivables for one company within a due-date range and writes them to an
 * Excel sheet under the path from Funcoes.getPathFiles. It also marks each exported receivable as
 * sent to the collection agency. getDados loads the rows into ValorCobranca objects first.
 * geraArquivoExportacao then writes one sheet row per object and runs one UPDATE per object inside
 * a single transaction. That transaction is committed only after the file is saved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Windows.Forms;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace NorsaLor.Models
{
    /// <summary>
    /// One instance holds one receivable joined with its customer, with customer fields already
    /// flattened to text for the spreadsheet.
    /// </summary>
    class ValorCobranca
    {
        /// <summary>
        /// Holds CodInterno, the key the export UPDATE uses to mark this receivable; it is not
        /// written to the sheet.
        /// </summary>
        public int codigo;
        public string duplicata;
        public bool spcserasa;
        public string cpf;
        public string nome;
        public string endereco;
        public string complemento;
        public string bairro;
        public string cidade;
        public string uf;
        public string cep;
        public string fone;
        public string fone_empresa;
        public string fone2;
        public string fone3;
        public string email;
        public decimal valor;
        public DateTime vencimento;
        public string parcela;

        /// <summary>
        /// Returns the saved file's full path, or "" after any exception. In both cases the user
        /// has already seen a message box, so callers can test for "" instead of catching.
        /// </summary>
        public static string geraArquivoExportacao(int codigoEmpresa, DateTime dataInicial, DateTime dataFinal, bool vencimentoOriginal)
        {
            try
            {
                // The SELECT finishes and its reader is disposed before the transaction below
                // begins.
                List<ValorCobranca> dados = getDados(codigoEmpresa, dataInicial, dataFinal, vencimentoOriginal);

                string nomepath = Funcoes.getPathFiles();
                // The timestamp is to the second, so 05/03/24 14:07:09 gives
                // "CobrancaValor050324140709.xlsx".
                nomepath = nomepath + "CobrancaValor" + DateTime.Now.ToString("ddMMyyHHmmss") + ".xlsx";

                using (ExcelPackage excel = new ExcelPackage())
                {
                    excel.Workbook.Properties.Author = "Sistemas Exemplo";
                    excel.Workbook.Properties.Title = "Exportação Valor";

                    ExcelWorksheet workSheet = excel.Workbook.Worksheets.Add("Planilha 1");
                    workSheet.Name = "Exportação Valor";

                    // The order of these headers must match row_data position by position, since
                    // both are written from column 1 upward.
                    string[] cabecalho = new string[] {
                                "DUPLICATA", "SPC/SERASA", "CPF", "NOME", "ENDERECO",
                                "COMPLEMENTO", "BAIRRO", "CIDADE", "UF", "CEP",
                                "FONE", "FONE_EMPRESA", "FONE2", "FONE3", "EMAIL",
                                "VALOR", "VENCIMENTO", "PARCELA"};

                    int col = 1;
                    foreach (string item in cabecalho)
                    {
                        workSheet.Cells[1, col++].Value = item;
                    }

                    // Starts at 1 because row is incremented before each write, so data fills rows
                    // 2, 3, and so on under the header.
                    int row = 1;

                    SqlConnection con = Funcoes.connBanco;
                    // Every UPDATE joins this one transaction. If any update, cell write or the
                    // file write throws, Commit is never reached and disposing rolls it back.
                    using SqlTransaction trans = con.BeginTransaction(IsolationLevel.ReadUncommitted);

                    dados.ForEach(item =>
                    {
                        row++;

                        // Every cell is stored as text, including valor, which goes through N2 in
                        // the current culture. FONE_EMPRESA is always written empty, so the
                        // fone_empresa field is never used.
                        var row_data = new string[] {
                                    item.duplicata, (item.spcserasa ? "SIM" : "NÃO"), item.cpf, item.nome, item.endereco,
                                    item.complemento, item.bairro, item.cidade, item.uf, item.cep,
                                    item.fone, "", item.fone2, item.fone3, item.email,
                                    item.valor.ToString("N2"), item.vencimento.ToString("dd/MM/yyyy"), item.parcela};

                        // col is shared with the header loop and captured by the lambda, so it has
                        // to be reset for each row.
                        col = 1;
                        foreach (string val in row_data)
                        {
                            workSheet.Cells[row, col++].Value = val;
                        }

                        // The receivable is flagged in the same pass as its sheet row. With no
                        // rows, no UPDATE runs, and the commit saves a header-only file.
                        using (SqlCommand cmd_update = new SqlCommand("UPDATE ContasReceber SET NomeAssessoria='VALOR', Assessoria = 1 WHERE CodInterno = @codigo", con, trans))
                        {
                            cmd_update.Parameters.Add("@codigo", SqlDbType.Int).Value = item.codigo;
                            cmd_update.ExecuteNonQuery();
                        }
                    });

                    // The file is written before the commit, so a failure in WriteAllBytes
                    // leaves the rows as they were.
                    File.WriteAllBytes(nomepath, excel.GetAsByteArray());

                    trans.Commit();
                }

                MessageBox.Show("Exportação realizada com sucesso!");
                return nomepath;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return "";
            }

        }

        /// <summary>
        /// Reads through Funcoes.connBanco without a transaction. vencimentoOriginal chooses which
        /// due-date column is filtered and which one is returned as vencimento.
        /// </summary>
        private static List<ValorCobranca> getDados(int codigoEmpresa, DateTime dtInicio, DateTime dtFinal, bool vencimentoOriginal)
        {
            List<ValorCobranca> dados = new List<ValorCobranca>();

            // Only the column name is joined into the SQL, and only from two fixed literals; all
            // values are passed as parameters. A row must have Saldo > 0, and its chosen due date
            // must be both before now and within the range.
            using (SqlCommand cmdSelect = new SqlCommand(
                @"SELECT cr.CodInterno, 
                                cr.Número, cr.Protesto, cr.ValorDuplicata, cr.Vencimento, cr.VencimentoOriginal, cr.Letra,
                                c.CGCCPF, c.Nome, c.Fone1, c.Fone2, c.Celular, 
                                c.EndereçoCobrança, c.ComplementoEndCobrança, c.BairroCobrança, c.Praça, c.EstadoCobrança, c.CepCobrança, c.NumCasaCobrança, ISNULL(c.EmailCobrança, c.Email) email,
                                c.Endereço, c.ComplEndereço,c.Bairro, c.Cidade, c.Estado, c.CEP, c.NumCasa
                            FROM ContasReceber cr
                            INNER JOIN Clientes c ON (c.CodCliente = cr.Cliente)
                            WHERE cr.Empresa = @empresa AND cr.Saldo > 0 AND " + (vencimentoOriginal ? "cr.VencimentoOriginal" : "cr.Vencimento") + " < getDate()  AND " + (vencimentoOriginal ? "cr.VencimentoOriginal" : "cr.Vencimento") + " BETWEEN @dtIni AND @dtFim ", Funcoes.connBanco))
            {
                cmdSelect.Parameters.Add("@empresa", SqlDbType.Int).Value = codigoEmpresa;
                // With SqlDbType.Date the time of day is dropped, and BETWEEN includes both ends.
                // So a range of 01/03 to 31/03 includes receivables due on 31/03.
                cmdSelect.Parameters.Add("@dtIni", SqlDbType.Date).Value = dtInicio;
                cmdSelect.Parameters.Add("@dtFim", SqlDbType.Date).Value = dtFinal;

                using (SqlDataReader dr_dados = cmdSelect.ExecuteReader())
                {
                    while (dr_dados.Read())
                    {
                        ValorCobranca vc = new ValorCobranca();
                        vc.codigo = Convert.ToInt32(dr_dados["CodInterno"]);
                        vc.duplicata = Funcoes.dbNull(dr_dados, "Número", "0").ToString();
                        // A NULL Protesto falls back to the string "false", which
                        // Convert.ToBoolean turns into false, shown as "NÃO".
                        vc.spcserasa = Convert.ToBoolean(Funcoes.dbNull(dr_dados, "Protesto", "false"));
                        vc.cpf = Funcoes.dbNull(dr_dados, "CGCCPF", "").ToString();
                        vc.nome = Funcoes.dbNull(dr_dados, "Nome", "").ToString();
                        // A non-empty EndereçoCobrança selects the billing set for every address
                        // field below. That way street, number, complement, district, city, state
                        // and CEP all come from the same address. For example, "Rua A" with
                        // NumCasaCobrança "10" gives "Rua A , 10". If both streets are empty, the
                        // result is " , ".
                        vc.endereco = (Funcoes.dbNull(dr_dados, "EndereçoCobrança", "").ToString() != "" ? Funcoes.dbNull(dr_dados, "EndereçoCobrança", "").ToString() : Funcoes.dbNull(dr_dados, "Endereço", "").ToString()) + " , " + (Funcoes.dbNull(dr_dados, "EndereçoCobrança", "").ToString() != "" ? Funcoes.dbNull(dr_dados, "NumCasaCobrança", "").ToString() : Funcoes.dbNull(dr_dados, "NumCasa", "").ToString());
                        vc.complemento = Funcoes.dbNull(dr_dados, "EndereçoCobrança", "").ToString() != "" ? Funcoes.dbNull(dr_dados, "ComplementoEndCobrança", "").ToString() : Funcoes.dbNull(dr_dados, "ComplEndereço", "").ToString();
                        vc.bairro = Funcoes.dbNull(dr_dados, "EndereçoCobrança", "").ToString() != "" ? Funcoes.dbNull(dr_dados, "BairroCobrança", "").ToString() : Funcoes.dbNull(dr_dados, "Bairro", "").ToString();
                        vc.cidade = Funcoes.dbNull(dr_dados, "EndereçoCobrança", "").ToString() != "" ? Funcoes.dbNull(dr_dados, "Praça", "").ToString() : Funcoes.dbNull(dr_dados, "Cidade", "").ToString();
                        vc.uf = Funcoes.dbNull(dr_dados, "EndereçoCobrança", "").ToString() != "" ? Funcoes.dbNull(dr_dados, "EstadoCobrança", "").ToString() : Funcoes.dbNull(dr_dados, "Estado", "").ToString();
                        vc.cep = Funcoes.dbNull(dr_dados, "EndereçoCobrança", "").ToString() != "" ? Funcoes.dbNull(dr_dados, "CepCobrança", "").ToString() : Funcoes.dbNull(dr_dados, "CEP", "").ToString();
                        // The SQL alias falls back to Email only when EmailCobrança is NULL; an
                        // empty EmailCobrança stays empty.
                        vc.email = Funcoes.dbNull(dr_dados, "email", "").ToString();
                        vc.fone = Funcoes.dbNull(dr_dados, "Fone1", "").ToString();
                        vc.fone2 = Funcoes.dbNull(dr_dados, "Fone2", "").ToString();
                        vc.fone3 = Funcoes.dbNull(dr_dados, "Celular", "").ToString();
                        vc.valor = Convert.ToDecimal(Funcoes.dbNull(dr_dados, "ValorDuplicata", "0"));
                        // The date returned is the same column the WHERE clause filtered on, so
                        // the VENCIMENTO cell always falls inside the requested range.
                        vc.vencimento = !vencimentoOriginal ? Convert.ToDateTime(Funcoes.dbNull(dr_dados, "Vencimento")) : Convert.ToDateTime(Funcoes.dbNull(dr_dados, "VencimentoOriginal"));
                        vc.parcela = Funcoes.dbNull(dr_dados, "Letra", "0").ToString();
                        dados.Add(vc);
                    }
                }
            }

            return dados;
        }
    }
}
