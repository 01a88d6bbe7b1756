/*
 * Loads budget-forecast rows from an Excel workbook with EPPlus and writes them to the database
 * one row at a time. ProcessarPlanilha turns each used row of the sheet into an object with a
 * decimal amount per month. ImportarPrevisaoOrcamentaria takes one such object, checks its result
 * centre in SubContas and then updates or inserts one PrevisãoOrçamentária row per month. Both
 * database steps share the connection Funcoes.connBanco, which has to be open before either method
 * runs its commands.
 */
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Windows.Forms;

namespace NorsaLor.Models
{
    /// <summary>
    /// One row of the sheet PREVISAO_ORCAMENTARIA: a result centre's planned amounts for each month
    /// of a year. Every public property is a column of the preview grid.
    /// </summary>
    public class LancamentoPrevisaoOrcamentaria
    {
        public string CentroResultados { get; set; }
        public string Ano { get; set; }
        public decimal Janeiro { get; set; }
        public decimal Fevereiro { get; set; }
        public decimal Marco { get; set; }
        public decimal Abril { get; set; }
        public decimal Maio { get; set; }
        public decimal Junho { get; set; }
        public decimal Julho { get; set; }
        public decimal Agosto { get; set; }
        public decimal Setembro { get; set; }
        public decimal Outubro { get; set; }
        public decimal Novembro { get; set; }
        public decimal Dezembro { get; set; }

        /// <summary>
        /// Reads the sheet PREVISAO_ORCAMENTARIA from row 2 to the last used row: column A the result
        /// centre, B the year, C to N January to December. Returns null when the sheet is missing.
        /// </summary>
        public static List<LancamentoPrevisaoOrcamentaria> ProcessarPlanilha(string arquivo)
        {
            using (ExcelPackage excelPackage = new ExcelPackage())
            {
                // Load copies the workbook into the package, so the file stream can be closed
                // before the sheet is read.
                using (FileStream stream = File.OpenRead(arquivo))
                {
                    excelPackage.Load(stream);
                }

                var worksheet = excelPackage.Workbook.Worksheets["PREVISAO_ORCAMENTARIA"];
                // Dimension is null when the sheet has no used cells, so an existing but empty
                // sheet also gives null.
                if (worksheet == null || worksheet.Dimension == null)
                    return null;

                var lista = new List<LancamentoPrevisaoOrcamentaria>();
                // Row 1 is the header. Unlike the order sheet, reading does not stop at a blank
                // row: every row up to the last used one becomes an object, and a row whose year
                // text is empty is later rejected by ImportarPrevisaoOrcamentaria because it does
                // not parse.
                for (int i = 2; i <= worksheet.Dimension.End.Row; i++)
                {
                    try
                    {
                        lista.Add(new LancamentoPrevisaoOrcamentaria
                        {
                            CentroResultados = worksheet.Cells[i, 1].Text.Trim(),
                            Ano = worksheet.Cells[i, 2].Text.Trim(),
                            Janeiro = worksheet.Cells[i, 3].GetValue<decimal>(),
                            Fevereiro = worksheet.Cells[i, 4].GetValue<decimal>(),
                            Marco = worksheet.Cells[i, 5].GetValue<decimal>(),
                            Abril = worksheet.Cells[i, 6].GetValue<decimal>(),
                            Maio = worksheet.Cells[i, 7].GetValue<decimal>(),
                            Junho = worksheet.Cells[i, 8].GetValue<decimal>(),
                            Julho = worksheet.Cells[i, 9].GetValue<decimal>(),
                            Agosto = worksheet.Cells[i, 10].GetValue<decimal>(),
                            Setembro = worksheet.Cells[i, 11].GetValue<decimal>(),
                            Outubro = worksheet.Cells[i, 12].GetValue<decimal>(),
                            Novembro = worksheet.Cells[i, 13].GetValue<decimal>(),
                            Dezembro = worksheet.Cells[i, 14].GetValue<decimal>()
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
        /// Writes the row to PrevisãoOrçamentária, one amount per month, replacing the amounts already
        /// there for the same centre and year. An unknown result centre or year is shown and returns false.
        /// </summary>
        public static bool ImportarPrevisaoOrcamentaria(LancamentoPrevisaoOrcamentaria linha)
        {
            int centro, ano;
            // COUNT(1) only tests whether the centre exists in SubContas.
            using (var cmd = new SqlCommand("SELECT COUNT(1) FROM SubContas WHERE CodInterno = @CentroResultados", Funcoes.connBanco))
            {
                // A centre that is not an integer is sent as 0, so it passes only if SubContas has
                // a CodInterno of 0.
                cmd.Parameters.AddWithValue("@CentroResultados", int.TryParse(linha.CentroResultados, out centro) ? centro : 0);
                // The year only has to parse as an integer and is not looked up anywhere. Because
                // || short-circuits, the count query runs only when the year parses.
                if (!int.TryParse(linha.Ano, out ano) || Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                {
                    MessageBox.Show($"Centro de resultados {linha.CentroResultados} / ano {linha.Ano} não encontrado, verifique a planilha! A importação foi interrompida.", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // A false result lets the caller stop before the next rows, as the message
                    // says.
                    return false;
                }
            }

            // The index is mes - 1, so month 1 reads Janeiro and month 12 reads Dezembro.
            var meses = new[] { linha.Janeiro, linha.Fevereiro, linha.Marco, linha.Abril, linha.Maio, linha.Junho, linha.Julho, linha.Agosto, linha.Setembro, linha.Outubro, linha.Novembro, linha.Dezembro };
            for (int mes = 1; mes <= 12; mes++)
            {
                using (var cmd = new SqlCommand("UPDATE PrevisãoOrçamentária SET Valor = @Valor WHERE CentroResultados = @CentroResultados AND Ano = @Ano AND Mês = @Mes", Funcoes.connBanco))
                {
                    cmd.Parameters.AddWithValue("@CentroResultados", centro);
                    cmd.Parameters.AddWithValue("@Ano", ano);
                    cmd.Parameters.AddWithValue("@Mes", mes);
                    cmd.Parameters.AddWithValue("@Valor", meses[mes - 1]);
                    // ExecuteNonQuery returns the number of rows updated. A count of 0 means that
                    // centre, year and month has no row yet, so the same command, with its four
                    // parameters kept, is rerun as an INSERT. The twelve months are not in one
                    // transaction, so an exception partway leaves the earlier months written.
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        cmd.CommandText = "INSERT INTO PrevisãoOrçamentária (CentroResultados, Ano, Mês, Valor) VALUES (@CentroResultados, @Ano, @Mes, @Valor)";
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            return true;
        }
    }
}
