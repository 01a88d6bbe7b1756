/*
 * Turns the CONTAS_PAGAR sheet of a workbook into ContaPagar objects and inserts each one as a row
 * of ContasPagar. ProcessarPlanilha only reads the file and touches no database;
 * ImportarContasPagar writes a single object through the shared Funcoes.connBanco connection.
 * Reading stops at the first blank supplier cell, and any unreadable cell aborts the whole read,
 * so no partial list is returned.
 */
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;

namespace NorsaLor.Models
{
    /// <summary>
    /// One payable of the sheet CONTAS_PAGAR, imported into ContasPagar as an open (unpaid) title.
    /// </summary>
    public class ContaPagar
    {
        /// <summary>
        /// Sheet column 1, stored in the Fornecedor column; properties in sheet order run from
        /// column 1 to 12.
        /// </summary>
        public int CodPessoa { get; set; }
        public int Empresa { get; set; }
        public DateTime DataEmissao { get; set; }
        public string NumeroDuplicata { get; set; }
        /// <summary>
        /// Column 5, stored in the Letra column.
        /// </summary>
        public string Parcela { get; set; }
        public string Serie { get; set; }
        public string Operacao { get; set; }
        public DateTime DataVencimento { get; set; }
        public decimal ValorDuplicata { get; set; }
        public string Observacao { get; set; }
        public string FormaPagamento { get; set; }
        public int CentroResultado { get; set; }

        /// <summary>
        /// Reads the sheet CONTAS_PAGAR, columns in the grid's order from row 2 on, up to the first
        /// row without a supplier. Returns null when the workbook has no such sheet.
        /// </summary>
        public static List<ContaPagar> ProcessarPlanilha(string arquivo)
        {
            // The file stream is closed as soon as Load has read it; the worksheet is then read
            // from the package alone.
            using (ExcelPackage excelPackage = new ExcelPackage())
            {
                using (FileStream stream = File.OpenRead(arquivo))
                {
                    excelPackage.Load(stream);
                }

                var worksheet = excelPackage.Workbook.Worksheets["CONTAS_PAGAR"];
                // A missing or empty sheet gives null, while a sheet whose row 2 has no supplier
                // gives an empty list, so callers must handle both.
                if (worksheet == null || worksheet.Dimension == null)
                    return null;

                var lista = new List<ContaPagar>();
                // Row 1 holds the headers; reading starts at row 2.
                for (int i = 2; i <= worksheet.Dimension.End.Row; i++)
                {
                    // Example: rows 2 to 5 filled, row 6 blank and row 7 filled gives four items;
                    // row 7 is never read.
                    if (string.IsNullOrWhiteSpace(worksheet.Cells[i, 1].Text))
                        break;

                    // Any failure reading a cell is rewrapped with the row number, so a bad value
                    // in row 4 names row 4 and the rows already read are discarded.
                    try
                    {
                        lista.Add(new ContaPagar
                        {
                            CodPessoa = worksheet.Cells[i, 1].GetValue<int>(),
                            Empresa = worksheet.Cells[i, 2].GetValue<int>(),
                            DataEmissao = worksheet.Cells[i, 3].GetValue<DateTime>(),
                            NumeroDuplicata = worksheet.Cells[i, 4].Text.Trim(),
                            Parcela = worksheet.Cells[i, 5].Text.Trim(),
                            Serie = worksheet.Cells[i, 6].Text.Trim(),
                            Operacao = worksheet.Cells[i, 7].Text.Trim(),
                            DataVencimento = worksheet.Cells[i, 8].GetValue<DateTime>(),
                            ValorDuplicata = worksheet.Cells[i, 9].GetValue<decimal>(),
                            Observacao = worksheet.Cells[i, 10].Text.Trim(),
                            FormaPagamento = worksheet.Cells[i, 11].Text.Trim(),
                            CentroResultado = worksheet.Cells[i, 12].GetValue<int>()
                        });
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Existem dados que não podem ser lidos na linha " + i + ", verifique o arquivo selecionado :" + ex.Message);
                    }
                }

                return lista;
            }
        }

        /// <summary>
        /// Inserts the payable as open: Pago 0, no payment date and nothing paid yet.
        /// </summary>
        public static void ImportarContasPagar(ContaPagar conta)
        {
            // The connection comes from Funcoes.connBanco and must already be open; each call is
            // its own insert with no transaction, so a failure midway through a batch leaves
            // earlier rows written.
            using (var cmd = new SqlCommand(@"INSERT INTO ContasPagar (Fornecedor, Empresa, DataEmissão, Número, Letra, Série, Operação, DataVencimento,
                        ValorDuplicata, Observações, FormaPgto, CentroResultados, Pago, DataPagamento, Debito)
                    VALUES (@Fornecedor, @Empresa, @DataEmissao, @Numero, @Letra, @Serie, @Operacao, @DataVencimento,
                        @ValorDuplicata, @Observacoes, @FormaPgto, @CentroResultados, 0, NULL, 0)", Funcoes.connBanco))
            {
                // AddWithValue takes the SQL type from each .NET value, so dates go as dates and
                // ValorDuplicata as a decimal, not as text.
                cmd.Parameters.AddWithValue("@Fornecedor", conta.CodPessoa);
                cmd.Parameters.AddWithValue("@Empresa", conta.Empresa);
                cmd.Parameters.AddWithValue("@DataEmissao", conta.DataEmissao);
                cmd.Parameters.AddWithValue("@Numero", conta.NumeroDuplicata);
                cmd.Parameters.AddWithValue("@Letra", conta.Parcela);
                cmd.Parameters.AddWithValue("@Serie", conta.Serie);
                cmd.Parameters.AddWithValue("@Operacao", conta.Operacao);
                cmd.Parameters.AddWithValue("@DataVencimento", conta.DataVencimento);
                cmd.Parameters.AddWithValue("@ValorDuplicata", conta.ValorDuplicata);
                cmd.Parameters.AddWithValue("@Observacoes", conta.Observacao);
                cmd.Parameters.AddWithValue("@FormaPgto", conta.FormaPagamento);
                cmd.Parameters.AddWithValue("@CentroResultados", conta.CentroResultado);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
