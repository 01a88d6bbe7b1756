/*
 * Carries service-order transport data from the sheet "DadosTransporte" into OrdensServiço.
 * ProcessarPlanilha reads the sheet into a list of OrdemServico. AtualizarOSs writes one order
 * back by its number over Funcoes.connBanco, stamping the current user and time. NotasFiscaisSaida
 * also calls ProcessarPlanilha to collect the invoice numbers of the same orders. It relies on the
 * list never being null.
 */
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;

namespace NorsaLor.Models
{
    /// <summary>
    /// The transport data of one service order, read from the sheet "DadosTransporte" and written
    /// to its row in OrdensServiço, keyed by the order number.
    /// </summary>
    public class OrdemServico
    {
        /// <summary>
        /// Column A. AtualizarOSs writes it to OrdensServiço.CodEtapa.
        /// </summary>
        public int CodEtapa { get; set; }
        /// <summary>
        /// Column B. It is read for display only, because AtualizarOSs does not write it.
        /// </summary>
        public string EtapaService { get; set; }
        public int NumeroOs { get; set; }
        public string Awb { get; set; }
        /// <summary>
        /// Column E. NotasFiscaisSaida keeps only numbers above 0 from this column.
        /// </summary>
        public int NotaFiscal { get; set; }
        public DateTime? DataColeta { get; set; }
        public DateTime? PrevisaoEntrega { get; set; }
        public DateTime? DataEntrega { get; set; }
        public string Transportadora { get; set; }
        public string LinkRastreio { get; set; }
        public string RecebidoPor { get; set; }
        /// <summary>
        /// These two are not filled by ProcessarPlanilha, and AtualizarOSs does not read them: it
        /// sends the current user and DateTime.Now instead.
        /// </summary>
        public string UltUsuarioAlteracao { get; set; }
        public DateTime? DataUltAlteracao { get; set; }

        /// <summary>
        /// Reads the sheet "DadosTransporte" from row 2 up to the first row without an order number:
        /// columns A to K in the grid's order. Returns an empty list when the sheet is missing.
        /// </summary>
        public static List<OrdemServico> ProcessarPlanilha(string arquivo)
        {
            var lista = new List<OrdemServico>();
            using (ExcelPackage excelPackage = new ExcelPackage())
            {
                using (FileStream stream = File.OpenRead(arquivo))
                {
                    excelPackage.Load(stream);
                }

                var worksheet = excelPackage.Workbook.Worksheets["DadosTransporte"];
                // An empty list, not null, is returned here, so
                // NotasFiscaisSaida.ProcessarPlanilha can call Select on the result without a
                // check.
                if (worksheet == null || worksheet.Dimension == null)
                    return lista;

                for (int i = 2; i <= worksheet.Dimension.End.Row; i++)
                {
                    // Column C holds the order number, and the first row where it is blank ends
                    // the read. For example, with rows 2–4 filled, row 5 blank and row 6 filled,
                    // three orders are returned.
                    if (string.IsNullOrWhiteSpace(worksheet.Cells[i, 3].Text))
                        break;

                    try
                    {
                        // The dates are read as DateTime? so that a cell without a date can stay
                        // null, which AtualizarOSs sends as DBNull.
                        lista.Add(new OrdemServico
                        {
                            CodEtapa = worksheet.Cells[i, 1].GetValue<int>(),
                            EtapaService = worksheet.Cells[i, 2].Text.Trim(),
                            NumeroOs = worksheet.Cells[i, 3].GetValue<int>(),
                            Awb = worksheet.Cells[i, 4].Text.Trim(),
                            NotaFiscal = worksheet.Cells[i, 5].GetValue<int>(),
                            DataColeta = worksheet.Cells[i, 6].GetValue<DateTime?>(),
                            PrevisaoEntrega = worksheet.Cells[i, 7].GetValue<DateTime?>(),
                            DataEntrega = worksheet.Cells[i, 8].GetValue<DateTime?>(),
                            Transportadora = worksheet.Cells[i, 9].Text.Trim(),
                            LinkRastreio = worksheet.Cells[i, 10].Text.Trim(),
                            RecebidoPor = worksheet.Cells[i, 11].Text.Trim()
                        });
                    }
                    catch (Exception ex)
                    {
                        // The row number in the message is the 1-based sheet row, and the
                        // converter's own message is appended.
                        throw new Exception("Existem dados que não podem ser lidos na linha " + i + ", verifique o arquivo selecionado :" + ex.Message);
                    }
                }
            }
            return lista;
        }

        /// <summary>
        /// Writes the order's stage and transport data, stamped with the signed-in user and the time.
        /// </summary>
        public static void AtualizarOSs(OrdemServico os)
        {
            // The order is matched on NúmeroOS only. An order number absent from the table updates
            // nothing, and no error is raised because the affected-row count is ignored.
            using (var cmd = new SqlCommand(@"UPDATE OrdensServiço SET CodEtapa = @CodEtapa, Awb = @Awb, NotaFiscal = @NotaFiscal,
                        DataColeta = @DataColeta, PrevisãoEntrega = @PrevisaoEntrega, DataEntrega = @DataEntrega,
                        Transportadora = @Transportadora, LinkRastreio = @LinkRastreio, RecebidoPor = @RecebidoPor,
                        UltUsuárioAlteração = @Usuario, DataUltAlteração = @Data
                    WHERE NúmeroOS = @NumeroOs", Funcoes.connBanco))
            {
                cmd.Parameters.AddWithValue("@CodEtapa", os.CodEtapa);
                // These strings come from Text.Trim(), so an empty cell is written as empty text
                // rather than NULL.
                cmd.Parameters.AddWithValue("@Awb", os.Awb);
                cmd.Parameters.AddWithValue("@NotaFiscal", os.NotaFiscal);
                // ADO.NET treats a parameter whose value is null as not supplied and fails the
                // command, so a missing date is sent as DBNull.Value.
                cmd.Parameters.AddWithValue("@DataColeta", (object)os.DataColeta ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@PrevisaoEntrega", (object)os.PrevisaoEntrega ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@DataEntrega", (object)os.DataEntrega ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Transportadora", os.Transportadora);
                cmd.Parameters.AddWithValue("@LinkRastreio", os.LinkRastreio);
                cmd.Parameters.AddWithValue("@RecebidoPor", os.RecebidoPor);
                cmd.Parameters.AddWithValue("@Usuario", Program.vNOMEUsuario);
                // The time comes from the local clock of the machine running the program.
                cmd.Parameters.AddWithValue("@Data", DateTime.Now);
                cmd.Parameters.AddWithValue("@NumeroOs", os.NumeroOs);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
