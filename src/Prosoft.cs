/*
 * Exports accounting entries for a date range and a set of companies to a semicolon-separated
 * file. Start first checks the retention configuration with ValidateServiceConfig, then GetData
 * runs thirteen queries on the shared Funcoes.connBanco connection. GetData maps each usable row
 * into a ProsoftModel and drops certain debit/credit pairs in ProcessarRetornoProsoft, and
 * SaveAsCSV writes what is left to disk. Rows that lack an export account are skipped, and a
 * message for each goes into an error list that Start shows in FormErros. That list is assigned
 * only inside GetData, so GetErrors returns null until GetData has run on the instance.
 */
using NorsaLor.Forms;
using NorsaLor.Models;
using NorsaLor.Models.Prosoft;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace NorsaLor
{
    /// <summary>
    /// Holds the parameters of one export run. GetData overwrites _errorsList each time it runs, so
    /// an instance can run again, but GetErrors only reflects the most recent run.
    /// </summary>
    public class Prosoft
    {
        /// <summary>
        /// Start of the period. Along with _dataFim and _empresas, it is passed unchanged to every
        /// ProsoftQueries method that GetData calls.
        /// </summary>
        private DateTime _dataIni;
        private DateTime _dataFim;
        /// <summary>
        /// Company selection, passed verbatim into every query builder. Its expected format is
        /// decided by ProsoftQueries, not here.
        /// </summary>
        private string _empresas;
        /// <summary>
        /// Messages about skipped rows from the last GetData run. It is null before the first run
        /// and an empty list when no row was skipped.
        /// </summary>
        private List<string> _errorsList;
        /// <summary>
        /// Supplies the SQL text for every command in this class. The results must contain the
        /// columns that GetData and ValidateServiceConfig read by name.
        /// </summary>
        ProsoftQueries _query = new ProsoftQueries();
        public Prosoft(DateTime dataIni, DateTime dataFim, string empresas)
        {
            _dataIni = dataIni;
            _dataFim = dataFim;
            _empresas = empresas;
        }

        /// <summary>
        /// Runs the whole export and reports the outcome through message boxes. Because
        /// ValidateServiceConfig runs before GetData, a missing retention configuration stops the
        /// run before any query or file write happens.
        /// </summary>
        public void Start()
        {
            try
            {
                ValidateServiceConfig();
                // GetData also assigns _errorsList, which the check a few lines below depends on.
                List<ProsoftModel> lista = GetData();
                // The count is taken after ProcessarRetornoProsoft has filtered the entries. If
                // every row was skipped or filtered out, the user sees the "nothing found" branch
                // and the skipped-row messages are not shown.
                if (lista.Count > 0)
                {
                    SaveAsCSV(lista);
                    if (_errorsList.Count > 0)
                    {
                        // The error form is built from the list GetData produced. It opens
                        // non-modally with Show, and only after the user confirms the warning box.
                        FormErros errForm = new FormErros(_errorsList);
                        DialogResult result = MessageBox.Show("Exportação realizada com alguns registros inconsistentes, verifique!", "Aviso", MessageBoxButtons.OK);
                        if (result.Equals(DialogResult.OK))
                        {
                            errForm.Show();
                        }
                    }
                    else
                    {
                        MessageBox.Show("Exportação realizada com sucesso!");
                    }
                }
                else
                {
                    MessageBox.Show("Nenhuma informação encontrada para exportação!", "Aviso", MessageBoxButtons.OK);
                }
            }
            catch (Exception ex)
            {
                // Catches failures from validation, the queries, date parsing and the file write.
                // Only the exception message is shown, so for ValidateServiceConfig the user sees
                // its full list of missing retention setups.
                MessageBox.Show(ex.Message, "Erro");
            }
        }

        /// <summary>
        /// Builds the entries in a fixed section order: payables posted and paid, receivables
        /// posted, received, fees and interest, then Danfe, Locação, Registro 1999, retentions and
        /// three kinds of manual movements. Each section adds a header line to errList, loads its
        /// query into a DataTable and maps every row that passes its checks. The order of sections
        /// is the order of lines in the CSV.
        /// </summary>
        public List<ProsoftModel> GetData()
        {
            // Collects entries from every section in query order. It is passed to
            // ProcessarRetornoProsoft before being returned.
            var lstordenada = new List<ProsoftModel>();
            var fatura = new ProsoftModel();
            // Starts with one header per section, so it always holds 13 lines even when nothing
            // was skipped. The threshold at the end of the method relies on this.
            List<string> errList = new List<string>();
            #region Contas a Pagar Compra

            // Payables posted in the period. The messages below treat an empty Debito as a result
            // account without an export mapping and an empty Credito as a supplier without one.
            using (SqlCommand commContasPagarCompra = new SqlCommand(_query.GetContasPagarLancadasQuery(_dataIni, _dataFim, _empresas), Funcoes.connBanco))
            {
                // CommandTimeout is in seconds, so 5000 allows roughly 83 minutes per query. The
                // other sections use the same value, except the transfers section.
                commContasPagarCompra.CommandTimeout = 5000;
                errList.Add("---------------Contas Pagar Lançadas---------------");
                DataTable dtfaturaCP = new DataTable();
                // The whole result set is buffered in memory before the loop, so the reader is
                // finished before the next section issues its own command on the same connection.
                dtfaturaCP.Load(commContasPagarCompra.ExecuteReader());

                foreach (DataRow rowFatura in dtfaturaCP.Rows)
                {
                    // A DBNull column converts to an empty string with ToString, so this catches
                    // both NULL and empty values. Only the first failing check is reported, so a
                    // row missing both accounts produces a single message.
                    if (string.IsNullOrEmpty(rowFatura["Debito"].ToString()))
                    {
                        errList.Add(string.Format("Não foi encontrado conta de exportação configurada para a conta de resultados {0}. Por favor, verifique!", rowFatura["ContaResultados"]));
                        continue;
                    }
                    if (string.IsNullOrEmpty(rowFatura["Credito"].ToString()))
                    {
                        errList.Add(string.Format("Não foi encontrado conta de exportação configurado para o fornecedor {0}. Por favor, verifique!", rowFatura["CodCli"]));
                        continue;
                    }
                    // FormataCPFCNPJ only strips '.', '-' and '/'. A value stored as
                    // "12.345.678/0001-90" is written as "12345678000190".
                    fatura.CNPJEmpresa = FormataCPFCNPJ(rowFatura["CNPJEmpresa"].ToString());
                    // The column is turned into text and parsed again with the current culture,
                    // then rewritten as dd/MM/yyyy. A stored value that the current culture cannot
                    // parse throws and aborts the whole export through the catch in Start.
                    fatura.Data = (DateTime.Parse(rowFatura["Data"].ToString())).ToString("dd/MM/yyyy");
                    // PadLeft adds zeros up to 8 characters and never truncates. A Debito of "15"
                    // becomes "00000015", and Credito "200" padded to 10 becomes "0000000200".
                    // ProcessarRetornoProsoft matches against exactly these padded forms.
                    fatura.Debito = rowFatura["Debito"].ToString().PadLeft(8, '0');
                    fatura.Credito = rowFatura["Credito"].ToString().PadLeft(10, '0');
                    // The "F" format uses the current culture's decimal separator and two decimals
                    // by default. For example, 1234.5 becomes "1234.50", or "1234,50" under a
                    // Portuguese culture.
                    fatura.Valor = String.Format("{0:F}", rowFatura["Valor"]);
                    fatura.NumeroDocumento = rowFatura["NumeroDocumento"].ToString();
                    fatura.Historico = rowFatura["Historico"].ToString();
                    // Padded to five digits, so "42" is written as "00042".
                    fatura.ContaResultados = rowFatura["ContaResultados"].ToString().PadLeft(5, '0');
                    fatura.CNPJParticipante = FormataCPFCNPJ(rowFatura["CNPJParticipante"].ToString());
                    lstordenada.Add(fatura);
                    // A new instance is needed after each Add. Reusing the same object would make
                    // every list entry point to the last row's values.
                    fatura = new ProsoftModel();
                }
            }
            #endregion

            #region Contas a Pagar Liquidadas

            fatura = new ProsoftModel();
            // Payables paid in the period. Here the roles swap: Credito comes from the cash
            // account (DescCaixa in the message) and Debito from the supplier.
            using (SqlCommand commContasPagarLiquidadas = new SqlCommand(_query.GetContasPagarLiquidadasQuery(_dataIni, _dataFim, _empresas), Funcoes.connBanco))
            {
                commContasPagarLiquidadas.CommandTimeout = 5000;
                errList.Add("---------------Contas Pagar Liquidadas---------------");
                DataTable dtfaturaCPLiq = new DataTable();
                dtfaturaCPLiq.Load(commContasPagarLiquidadas.ExecuteReader());

                foreach (DataRow rowFatura in dtfaturaCPLiq.Rows)
                {
                    // Credito is checked first in this section, so a row missing both accounts is
                    // reported as a cash-account problem.
                    if (string.IsNullOrEmpty(rowFatura["Credito"].ToString()))
                    {
                        errList.Add("Não foi encontrado conta de exportação configurada para a conta caixa " + rowFatura["DescCaixa"].ToString().Trim() + ". Por favor, verifique!");
                        continue;
                    }
                    if (string.IsNullOrEmpty(rowFatura["Debito"].ToString()))
                    {
                        errList.Add(string.Format("Não foi encontrado conta de exportação configurado para o fornecedor {0}. Por favor, verifique!", rowFatura["CodCli"]));
                        continue;
                    }
                    fatura.CNPJEmpresa = FormataCPFCNPJ(rowFatura["CNPJEmpresa"].ToString());
                    fatura.Data = (DateTime.Parse(rowFatura["Data"].ToString())).ToString("dd/MM/yyyy");
                    fatura.Debito = rowFatura["Debito"].ToString().PadLeft(8, '0');
                    fatura.Credito = rowFatura["Credito"].ToString().PadLeft(10, '0');
                    fatura.Valor = String.Format("{0:F}", rowFatura["Valor"]);
                    fatura.NumeroDocumento = rowFatura["NumeroDocumento"].ToString();
                    fatura.Historico = rowFatura["Historico"].ToString();
                    fatura.ContaResultados = rowFatura["ContaResultados"].ToString().PadLeft(5, '0');
                    fatura.CNPJParticipante = FormataCPFCNPJ(rowFatura["CNPJParticipante"].ToString());
                    lstordenada.Add(fatura);
                    fatura = new ProsoftModel();
                }
            }
            #endregion

            #region Contas a Receber Lançadas

            fatura = new ProsoftModel();
            // Receivables posted in the period. An empty Debito is reported against the client
            // (CodCli), and an empty Credito against the result account.
            using (SqlCommand commContasReceberLancadas = new SqlCommand(_query.GetContasReceberLancadasQuery(_dataIni, _dataFim, _empresas), Funcoes.connBanco))
            {
                commContasReceberLancadas.CommandTimeout = 5000;
                errList.Add("---------------Contas Receber Lançadas---------------");
                DataTable dtfaturaCR = new DataTable();
                dtfaturaCR.Load(commContasReceberLancadas.ExecuteReader());

                foreach (DataRow rowFatura in dtfaturaCR.Rows)
                {
                    if (string.IsNullOrEmpty(rowFatura["Debito"].ToString()))
                    {
                        errList.Add(string.Format("Não foi encontrado conta de exportação configurado para o cliente {0}. Por favor, verifique!", rowFatura["CodCli"]));
                        continue;
                    }
                    if (string.IsNullOrEmpty(rowFatura["Credito"].ToString()))
                    {
                        errList.Add(string.Format("Não foi encontrado conta de exportação configurada para a conta de resultados {0}. Por favor, verifique!", rowFatura["ContaResultados"]));
                        continue;
                    }

                    fatura.CNPJEmpresa = FormataCPFCNPJ(rowFatura["CNPJEmpresa"].ToString());
                    fatura.Data = (DateTime.Parse(rowFatura["Data"].ToString())).ToString("dd/MM/yyyy");
                    fatura.Debito = rowFatura["Debito"].ToString().PadLeft(8, '0');
                    fatura.Credito = rowFatura["Credito"].ToString().PadLeft(10, '0');
                    fatura.Valor = String.Format("{0:F}", rowFatura["Valor"]);
                    fatura.NumeroDocumento = rowFatura["NumeroDocumento"].ToString();
                    fatura.Historico = rowFatura["Historico"].ToString();
                    fatura.ContaResultados = rowFatura["ContaResultados"].ToString().PadLeft(5, '0');
                    fatura.CNPJParticipante = FormataCPFCNPJ(rowFatura["CNPJParticipante"].ToString());
                    lstordenada.Add(fatura);
                    fatura = new ProsoftModel();
                }
            }
            #endregion

            #region Contas a Receber Liquidadas

            fatura = new ProsoftModel();
            // Receivables received in the period. Credito is the client side and Debito the cash
            // account, the reverse of the posted receivables above.
            using (SqlCommand commContasReceberLiquidadas = new SqlCommand(_query.GetContasReceberLiquidadasQuery(_dataIni, _dataFim, _empresas), Funcoes.connBanco))
            {
                commContasReceberLiquidadas.CommandTimeout = 5000;

                errList.Add("---------------Contas Receber Liquidadas---------------");
                var dtfaturaCRLiq = new DataTable();
                dtfaturaCRLiq.Load(commContasReceberLiquidadas.ExecuteReader());

                foreach (DataRow rowFatura in dtfaturaCRLiq.Rows)
                {

                    if (string.IsNullOrEmpty(rowFatura["Credito"].ToString()))
                    {
                        errList.Add(string.Format("Não foi encontrado conta de exportação configurado para o cliente {0}. Por favor, verifique!", rowFatura["CodCli"]));
                        continue;
                    }
                    if (string.IsNullOrEmpty(rowFatura["Debito"].ToString()))
                    {
                        errList.Add("Não foi encontrado conta de exportação configurada para a conta caixa " + rowFatura["DescCaixa"].ToString().Trim() + ". Por favor, verifique!");
                        continue;
                    }

                    fatura.CNPJEmpresa = FormataCPFCNPJ(rowFatura["CNPJEmpresa"].ToString());
                    fatura.Data = (DateTime.Parse(rowFatura["Data"].ToString())).ToString("dd/MM/yyyy");
                    fatura.Debito = rowFatura["Debito"].ToString().PadLeft(8, '0');
                    fatura.Credito = rowFatura["Credito"].ToString().PadLeft(10, '0');
                    fatura.Valor = String.Format("{0:F}", rowFatura["Valor"]);
                    fatura.NumeroDocumento = rowFatura["NumeroDocumento"].ToString();
                    fatura.Historico = rowFatura["Historico"].ToString();
                    fatura.ContaResultados = rowFatura["ContaResultados"].ToString().PadLeft(5, '0');
                    fatura.CNPJParticipante = FormataCPFCNPJ(rowFatura["CNPJParticipante"].ToString());
                    lstordenada.Add(fatura);
                    fatura = new ProsoftModel();
                }
            }
            #endregion

            #region Contas a Receber Tarifas

            fatura = new ProsoftModel();
            // Fees on receivables. The cash-account message reads the DescContaCaixa column, not
            // DescCaixa, so this query must return that column name.
            using (SqlCommand commContasReceberTarifas = new SqlCommand(_query.GetContasReceberTarifasQuery(_dataIni, _dataFim, _empresas), Funcoes.connBanco))
            {
                commContasReceberTarifas.CommandTimeout = 5000;
                errList.Add("---------------Contas Receber Tarifas---------------");
                DataTable dtfaturaCRTarifas = new DataTable();
                dtfaturaCRTarifas.Load(commContasReceberTarifas.ExecuteReader());

                foreach (DataRow rowFatura in dtfaturaCRTarifas.Rows)
                {
                    if (string.IsNullOrEmpty(rowFatura["Debito"].ToString()))
                    {
                        errList.Add(string.Format("Não foi encontrado conta de exportação configurado para a Conta de Resultados  {0}. Por favor, verifique!", rowFatura["ContaResultados"]));
                        continue;
                    }
                    if (string.IsNullOrEmpty(rowFatura["Credito"].ToString()))
                    {
                        errList.Add("Não foi encontrado conta de exportação configurada para a conta de caixa " + rowFatura["DescContaCaixa"].ToString().Trim() + ". Por favor, verifique!");
                        continue;
                    }
                    fatura.CNPJEmpresa = FormataCPFCNPJ(rowFatura["CNPJEmpresa"].ToString());
                    fatura.Data = (DateTime.Parse(rowFatura["Data"].ToString())).ToString("dd/MM/yyyy");
                    fatura.Debito = rowFatura["Debito"].ToString().PadLeft(8, '0');
                    fatura.Credito = rowFatura["Credito"].ToString().PadLeft(10, '0');

                    fatura.Valor = String.Format("{0:F}", rowFatura["Valor"]);
                    fatura.NumeroDocumento = rowFatura["NumeroDocumento"].ToString();
                    fatura.Historico = rowFatura["Historico"].ToString();
                    fatura.ContaResultados = rowFatura["ContaResultados"].ToString().PadLeft(5, '0');
                    fatura.CNPJParticipante = FormataCPFCNPJ(rowFatura["CNPJParticipante"].ToString());
                    lstordenada.Add(fatura);
                    fatura = new ProsoftModel();
                }
            }
            #endregion

            #region Contas a Receber Juros

            fatura = new ProsoftModel();
            // Interest on receivables. The checks and messages follow the received-receivables
            // section: client on Credito, cash account on Debito.
            using (SqlCommand commContasReceberJuros = new SqlCommand(_query.GetContasReceberJurosQuery(_dataIni, _dataFim, _empresas), Funcoes.connBanco))
            {
                commContasReceberJuros.CommandTimeout = 5000;
                errList.Add("---------------Contas Receber Juros---------------");
                DataTable dtfaturaCRJuros = new DataTable();
                dtfaturaCRJuros.Load(commContasReceberJuros.ExecuteReader());

                foreach (DataRow rowFatura in dtfaturaCRJuros.Rows)
                {
                    if (string.IsNullOrEmpty(rowFatura["Credito"].ToString()))
                    {
                        errList.Add(string.Format("Não foi encontrado conta de exportação configurado para o cliente {0}. Por favor, verifique!", rowFatura["CodCli"]));
                        continue;
                    }
                    if (string.IsNullOrEmpty(rowFatura["Debito"].ToString()))
                    {
                        errList.Add("Não foi encontrado conta de exportação configurada para a conta caixa " + rowFatura["DescCaixa"].ToString().Trim() + ". Por favor, verifique!");
                        continue;
                    }
                    fatura.CNPJEmpresa = FormataCPFCNPJ(rowFatura["CNPJEmpresa"].ToString());
                    fatura.Data = (DateTime.Parse(rowFatura["Data"].ToString())).ToString("dd/MM/yyyy");
                    fatura.Debito = rowFatura["Debito"].ToString().PadLeft(8, '0');
                    fatura.Credito = rowFatura["Credito"].ToString().PadLeft(10, '0');
                    fatura.Valor = String.Format("{0:F}", rowFatura["Valor"]);
                    fatura.NumeroDocumento = rowFatura["NumeroDocumento"].ToString();
                    fatura.Historico = rowFatura["Historico"].ToString();
                    fatura.ContaResultados = rowFatura["ContaResultados"].ToString().PadLeft(5, '0');
                    fatura.CNPJParticipante = FormataCPFCNPJ(rowFatura["CNPJParticipante"].ToString());
                    lstordenada.Add(fatura);
                    fatura = new ProsoftModel();
                }
            }
            #endregion

            #region Danfe
            fatura = new ProsoftModel();
            // Danfe entries use the same checks and messages as posted payables: result account on
            // Debito, supplier on Credito.
            using (SqlCommand commDanfe = new SqlCommand(_query.GetDanfeProductsQuery(_dataIni, _dataFim, _empresas), Funcoes.connBanco))
            {
                commDanfe.CommandTimeout = 5000;
                errList.Add("---------------Danfes---------------");
                DataTable dtfaturasDanfe = new DataTable();
                dtfaturasDanfe.Load(commDanfe.ExecuteReader());

                foreach (DataRow rowFatura in dtfaturasDanfe.Rows)
                {
                    if (string.IsNullOrEmpty(rowFatura["Debito"].ToString()))
                    {
                        errList.Add(string.Format("Não foi encontrado conta de exportação configurada para a conta de resultados {0}. Por favor, verifique!", rowFatura["ContaResultados"]));
                        continue;
                    }
                    if (string.IsNullOrEmpty(rowFatura["Credito"].ToString()))
                    {
                        errList.Add(string.Format("Não foi encontrado conta de exportação configurado para o fornecedor {0}. Por favor, verifique!", rowFatura["CodCli"]));
                        continue;
                    }
                    fatura.CNPJEmpresa = FormataCPFCNPJ(rowFatura["CNPJEmpresa"].ToString());
                    fatura.Data = (DateTime.Parse(rowFatura["Data"].ToString())).ToString("dd/MM/yyyy");
                    fatura.Debito = rowFatura["Debito"].ToString().PadLeft(8, '0');
                    fatura.Credito = rowFatura["Credito"].ToString().PadLeft(10, '0');
                    fatura.Valor = String.Format("{0:F}", rowFatura["Valor"]);
                    fatura.NumeroDocumento = rowFatura["NumeroDocumento"].ToString();
                    fatura.Historico = rowFatura["Historico"].ToString();
                    fatura.ContaResultados = rowFatura["ContaResultados"].ToString().PadLeft(5, '0');
                    fatura.CNPJParticipante = FormataCPFCNPJ(rowFatura["CNPJParticipante"].ToString());
                    lstordenada.Add(fatura);
                    fatura = new ProsoftModel();
                }
            }
            #endregion

            #region Locacao
            fatura = new ProsoftModel();
            using (SqlCommand commLocacao = new SqlCommand(_query.GetLocacoesQuery(_dataIni, _dataFim, _empresas), Funcoes.connBanco))
            {
                commLocacao.CommandTimeout = 5000;
                errList.Add("---------------Locações---------------");
                DataTable dtfaturasLocacao = new DataTable();
                dtfaturasLocacao.Load(commLocacao.ExecuteReader());

                // No account checks run in this section. An empty Debito is written as "00000000"
                // and an empty Credito as "0000000000" by the padding below.
                foreach (DataRow rowFatura in dtfaturasLocacao.Rows)
                {
                    fatura.CNPJEmpresa = FormataCPFCNPJ(rowFatura["CNPJEmpresa"].ToString());
                    fatura.Data = (DateTime.Parse(rowFatura["Data"].ToString())).ToString("dd/MM/yyyy");
                    fatura.Debito = rowFatura["Debito"].ToString().PadLeft(8, '0');
                    fatura.Credito = rowFatura["Credito"].ToString().PadLeft(10, '0');
                    fatura.Valor = String.Format("{0:F}", rowFatura["Valor"]);
                    fatura.NumeroDocumento = rowFatura["NumeroDocumento"].ToString();
                    fatura.Historico = rowFatura["Historico"].ToString();
                    fatura.ContaResultados = rowFatura["ContaResultados"].ToString().PadLeft(5, '0');
                    fatura.CNPJParticipante = FormataCPFCNPJ(rowFatura["CNPJParticipante"].ToString());
                    lstordenada.Add(fatura);
                    fatura = new ProsoftModel();
                }
            }
            #endregion

            #region Registro 1999
            fatura = new ProsoftModel();
            // Registro 1999 rows are checked only for Debito. An empty Credito is exported as
            // "0000000000".
            using (SqlCommand cmdRegistro1999 = new SqlCommand(_query.Get1999Query(_dataIni, _dataFim, _empresas), Funcoes.connBanco))
            {
                cmdRegistro1999.CommandTimeout = 5000;
                errList.Add("---------------Registro1999---------------");
                DataTable dtbRegistro1999 = new DataTable();
                dtbRegistro1999.Load(cmdRegistro1999.ExecuteReader());

                foreach (DataRow rowFatura in dtbRegistro1999.Rows)
                {
                    if (string.IsNullOrEmpty(rowFatura["Debito"].ToString()))
                    {
                        errList.Add(string.Format("Não foi encontrado conta de exportação configurada para a conta de resultados {0}. Por favor, verifique!", rowFatura["ContaResultados"]));
                        continue;
                    }
                    fatura.CNPJEmpresa = FormataCPFCNPJ(rowFatura["CNPJEmpresa"].ToString());
                    fatura.Data = (DateTime.Parse(rowFatura["Data"].ToString())).ToString("dd/MM/yyyy");
                    fatura.Debito = rowFatura["Debito"].ToString().PadLeft(8, '0');
                    fatura.Credito = rowFatura["Credito"].ToString().PadLeft(10, '0');
                    fatura.Valor = String.Format("{0:F}", rowFatura["Valor"]);
                    fatura.NumeroDocumento = rowFatura["NumeroDocumento"].ToString();
                    fatura.Historico = rowFatura["Historico"].ToString();
                    fatura.ContaResultados = rowFatura["ContaResultados"].ToString().PadLeft(5, '0');
                    fatura.CNPJParticipante = FormataCPFCNPJ(rowFatura["CNPJParticipante"].ToString());
                    lstordenada.Add(fatura);
                    fatura = new ProsoftModel();
                }
            }
            #endregion

            #region Retenção
            fatura = new ProsoftModel();
            using (SqlCommand commRetencoes = new SqlCommand(_query.GetRetencoesQuery(_dataIni, _dataFim, _empresas), Funcoes.connBanco))
            {
                commRetencoes.CommandTimeout = 5000;
                errList.Add("---------------Retenções---------------");
                DataTable dtfaturasRetencao = new DataTable();
                dtfaturasRetencao.Load(commRetencoes.ExecuteReader());

                foreach (DataRow rowFatura in dtfaturasRetencao.Rows)
                {
                    // Retention rows are checked only for Credito. An empty Debito is exported as
                    // "00000000".
                    if (string.IsNullOrEmpty(rowFatura["Credito"].ToString()))
                    {
                        errList.Add(string.Format("Não foi encontrado conta de exportação configurada para a conta de resultados {0}. Por favor, verifique!", rowFatura["ContaResultados"]));
                        continue;
                    }
                    fatura.CNPJEmpresa = FormataCPFCNPJ(rowFatura["CNPJEmpresa"].ToString());
                    fatura.Data = (DateTime.Parse(rowFatura["Data"].ToString())).ToString("dd/MM/yyyy");
                    fatura.Debito = rowFatura["Debito"].ToString().PadLeft(8, '0');
                    fatura.Credito = rowFatura["Credito"].ToString().PadLeft(10, '0');
                    fatura.Valor = String.Format("{0:F}", rowFatura["Valor"]);
                    fatura.NumeroDocumento = rowFatura["NumeroDocumento"].ToString();
                    fatura.Historico = rowFatura["Historico"].ToString();
                    fatura.ContaResultados = rowFatura["ContaResultados"].ToString().PadLeft(5, '0');
                    fatura.CNPJParticipante = FormataCPFCNPJ(rowFatura["CNPJParticipante"].ToString());
                    lstordenada.Add(fatura);
                    fatura = new ProsoftModel();
                }
            }
            #endregion

            #region Movimentações avulsas sem transferencia
            fatura = new ProsoftModel();
            // Manual movements that are not transfers. The cash-account message reads
            // DescContaCaixa, and Debito is checked before Credito.
            using (SqlCommand commMovAvulsasSemTransferencia = new SqlCommand(_query.GetMovAvulsasSemTransferenciasQuery(_dataIni, _dataFim, _empresas), Funcoes.connBanco))
            {
                commMovAvulsasSemTransferencia.CommandTimeout = 5000;
                errList.Add("---------------Movimentações avulsas sem transferencia---------------");
                DataTable dtMovAvulsas = new DataTable();
                dtMovAvulsas.Load(commMovAvulsasSemTransferencia.ExecuteReader());


                foreach (DataRow rowFatura in dtMovAvulsas.Rows)
                {
                    if (string.IsNullOrEmpty(rowFatura["Debito"].ToString()))
                    {
                        errList.Add(string.Format("Não foi encontrado conta de exportação configurada para a conta de resultados {0}. Por favor, verifique!", rowFatura["ContaResultados"]));
                        continue;
                    }
                    if (string.IsNullOrEmpty(rowFatura["Credito"].ToString()))
                    {
                        errList.Add("Não foi encontrado conta de exportação configurada para a conta caixa " + rowFatura["DescContaCaixa"].ToString().Trim() + ". Por favor, verifique!");
                        continue;
                    }
                    fatura.CNPJEmpresa = FormataCPFCNPJ(rowFatura["CNPJEmpresa"].ToString());
                    fatura.Data = (DateTime.Parse(rowFatura["Data"].ToString())).ToString("dd/MM/yyyy");
                    fatura.Debito = rowFatura["Debito"].ToString().PadLeft(8, '0');
                    fatura.Credito = rowFatura["Credito"].ToString().PadLeft(10, '0');
                    fatura.Valor = String.Format("{0:F}", rowFatura["Valor"]);
                    fatura.NumeroDocumento = rowFatura["NumeroDocumento"].ToString();
                    // Line breaks are removed because each entry becomes a single line in
                    // SaveAsCSV. A break inside the history text would split the record across two
                    // lines.
                    fatura.Historico = rowFatura["Historico"].ToString().Replace("\r", "").Replace("\n", "");
                    fatura.ContaResultados = rowFatura["ContaResultados"].ToString().PadLeft(5, '0');
                    fatura.CNPJParticipante = FormataCPFCNPJ(rowFatura["CNPJParticipante"].ToString());
                    lstordenada.Add(fatura);
                    fatura = new ProsoftModel();
                }
            }
            #endregion

            #region Movimentações avulsas transferências
            fatura = new ProsoftModel();
            // Manual transfers between accounts. No CommandTimeout is set here, so the command
            // keeps SqlCommand's default timeout.
            using (SqlCommand commMovAvulsasTransferencia = new SqlCommand(_query.GetMovAvulsasTransferenciasQuery(_dataIni, _dataFim, _empresas), Funcoes.connBanco))
            {
                errList.Add("---------------Movimentações avulsas transferências---------------");
                DataTable dtMovAvulsasTrans = new DataTable();
                dtMovAvulsasTrans.Load(commMovAvulsasTransferencia.ExecuteReader());

                foreach (DataRow rowFatura in dtMovAvulsasTrans.Rows)
                {
                    // A fresh model is created at the top of every iteration in this section. On
                    // the error branch, the one created at the end of the else is simply replaced.
                    fatura = new ProsoftModel();

                    // Both accounts are tested in one condition, and one message naming the cash
                    // account covers either case.
                    if (string.IsNullOrEmpty(rowFatura["Debito"].ToString()) || string.IsNullOrEmpty(rowFatura["Credito"].ToString()))
                    {
                        errList.Add("Não foi encontrado conta de exportação configurado para a conta de caixa " + rowFatura["DescContaCaixa"].ToString().Trim() + ". Por favor, verifique!");
                    }
                    else
                    {
                        fatura.CNPJEmpresa = FormataCPFCNPJ(rowFatura["CNPJEmpresa"].ToString());
                        fatura.Data = (DateTime.Parse(rowFatura["Data"].ToString())).ToString("dd/MM/yyyy");
                        fatura.Debito = rowFatura["Debito"].ToString().PadLeft(8, '0');
                        fatura.Credito = rowFatura["Credito"].ToString().PadLeft(10, '0');
                        fatura.Valor = String.Format("{0:F}", rowFatura["Valor"]);
                        fatura.NumeroDocumento = rowFatura["NumeroDocumento"].ToString();
                        fatura.Historico = rowFatura["Historico"].ToString();
                        // In this section ContaResultados is written as returned by the query,
                        // without the five-digit padding used elsewhere.
                        fatura.ContaResultados = rowFatura["ContaResultados"].ToString();
                        fatura.CNPJParticipante = FormataCPFCNPJ(rowFatura["CNPJParticipante"].ToString());
                        lstordenada.Add(fatura);
                        fatura = new ProsoftModel();
                    }
                }
            }
            #endregion

            #region Movimentações avulsas retorno bancário
            fatura = new ProsoftModel();
            // Manual movements from bank returns. Either missing account gives one message naming
            // both the cash account and the sub-account, so the query must return DescContaCaixa
            // and DescSubConta.
            using (SqlCommand commMovAvulsasretornobancario = new SqlCommand(_query.GetMovAvuldoRetornoBancarioQuery(_dataIni, _dataFim, _empresas), Funcoes.connBanco))
            {
                commMovAvulsasretornobancario.CommandTimeout = 5000;
                errList.Add("---------------Movimentações avulsas retorno bancário---------------");
                DataTable dtMovAvulsasRetornoBancario = new DataTable();
                dtMovAvulsasRetornoBancario.Load(commMovAvulsasretornobancario.ExecuteReader());

                foreach (DataRow rowFatura in dtMovAvulsasRetornoBancario.Rows)
                {
                    if (string.IsNullOrEmpty(rowFatura["Debito"].ToString()) || string.IsNullOrEmpty(rowFatura["Credito"].ToString()))
                    {
                        errList.Add("Não foi encontrado conta de exportação configurado para a conta de caixa " + rowFatura["DescContaCaixa"].ToString().Trim() + " ou sub conta " + rowFatura["DescSubConta"].ToString().Trim() + ". Por favor, verifique!");
                    }
                    else
                    {
                        fatura.CNPJEmpresa = FormataCPFCNPJ(rowFatura["CNPJEmpresa"].ToString());
                        fatura.Data = (DateTime.Parse(rowFatura["Data"].ToString())).ToString("dd/MM/yyyy");
                        fatura.Debito = rowFatura["Debito"].ToString().PadLeft(8, '0');
                        fatura.Credito = rowFatura["Credito"].ToString().PadLeft(10, '0');
                        fatura.Valor = String.Format("{0:F}", rowFatura["Valor"]);
                        fatura.NumeroDocumento = rowFatura["NumeroDocumento"].ToString();
                        fatura.Historico = rowFatura["Historico"].ToString();
                        fatura.ContaResultados = rowFatura["ContaResultados"].ToString().PadLeft(5, '0');
                        fatura.CNPJParticipante = FormataCPFCNPJ(rowFatura["CNPJParticipante"].ToString());
                        lstordenada.Add(fatura);
                        fatura = new ProsoftModel();
                    }
                }
            }
            #endregion

            // errList always holds the 13 section headers. More than 13 lines means at least one
            // row was skipped; otherwise an empty list is stored, and Start shows the plain
            // success message.
            _errorsList = ((errList.Count > 13) ? errList : new List<string>());

            // The filter runs on the combined list, so the excluded pairs are dropped no matter
            // which section produced them.
            return ProcessarRetornoProsoft(lstordenada);
        }

        /// <summary>
        /// Lists the retention codes from GetValidaEntidadeQuery and collects one message for each
        /// code whose Descreve column is NULL. All messages are thrown together as a single
        /// exception, so the user sees every missing configuration at once rather than only the
        /// first.
        /// </summary>
        public void ValidateServiceConfig()
        {
            string retornoValidacao = "";
            using (SqlCommand cmdRetencoes = new SqlCommand(_query.GetValidaEntidadeQuery(), Funcoes.connBanco))
            {
                DataTable semEntidade = new DataTable();
                semEntidade.Load(cmdRetencoes.ExecuteReader());

                foreach (DataRow rowFatura in semEntidade.Rows)
                {

                    // A DataRow returns DBNull rather than null for an empty column.
                    if (rowFatura.IsNull("Descreve"))
                    {
                        // Messages are appended one after another, each ending in its own
                        // line-break characters, so the thrown message shows one code per line.
                        retornoValidacao += string.Format("É necessário configurar o centro de resultados para a retenção de {0}. Entre em contato com o suporte! \n\r", rowFatura["Codigo"]);
                    }
                }
            }
            if (!string.IsNullOrEmpty(retornoValidacao))
            {
                // Raised as a plain Exception. Start catches it before any data query runs and
                // shows its Message in the error box.
                throw new Exception(retornoValidacao);
            }
        }

        /// <summary>
        /// Returns the list instance itself, not a copy. It is null until GetData has run, and
        /// empty when only section headers were collected.
        /// </summary>
        public List<string> GetErrors()
        {
            return _errorsList;
        }

        /// <summary>
        /// Removes the punctuation of a formatted CPF or CNPJ and keeps everything else, including
        /// spaces. Callers pass DataRow.ToString results, so a DBNull column arrives as an empty
        /// string and comes back empty.
        /// </summary>
        public string FormataCPFCNPJ(string value)
        {
            value = value.Replace(".", "");
            value = value.Replace("-", "");
            value = value.Replace("/", "");
            return value;
        }

        /// <summary>
        /// Writes one header line with nine column names, then one line per entry with the same
        /// nine fields in the same order. Values are joined without quoting, so none of them may
        /// contain ';' or line breaks. GetData strips line breaks from history only in the
        /// non-transfer manual movements section.
        /// </summary>
        public void SaveAsCSV(List<ProsoftModel> lista)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("CNPJ Empresa;Data;Débito;Crédito;Valor;Nº Doc;Histórico;Conta de Resultado;CNPJ Participante");
            foreach (var prosoft in lista)
            {
                sb.AppendLine(prosoft.CNPJEmpresa + ";" + prosoft.Data + ";" + prosoft.Debito + ";" + prosoft.Credito + ";" + prosoft.Valor + ";" + prosoft.NumeroDocumento + ";" + prosoft.Historico + ";" + prosoft.ContaResultados + ";" + prosoft.CNPJParticipante);
            }
            // The file name carries only today's date, so a second export on the same day replaces
            // the first. The directory comes from Funcoes.getPathFiles.
            string path = Funcoes.getPathFiles() + "\\ExportacaoProsoft" + DateTime.Now.ToString("dd-MM-yyyy") + ".csv";
            if (File.Exists(path))
            {
                // The existing file is deleted first. WriteAllBytes would also overwrite it, so
                // the result is the same either way.
                File.Delete(path);
            }
            // Encoding.Unicode encodes the text as UTF-16 little-endian. GetBytes returns only the
            // encoded characters, without a byte-order mark.
            File.WriteAllBytes(path, Encoding.Unicode.GetBytes(sb.ToString()));
        }

        /// <summary>
        /// Removes, in place, every entry whose Debito and Credito match one of nine fixed pairs,
        /// and returns the same list instance. The pairs are compared against the zero-padded
        /// strings built in GetData (8 characters for Debito, 10 for Credito), so changing that
        /// padding would stop these pairs from matching.
        /// </summary>
        private static List<ProsoftModel> ProcessarRetornoProsoft(List<ProsoftModel> prosoftModels)
        {
            prosoftModels.RemoveAll(x =>
                (
                x.Debito == "00000015" && x.Credito == "0000000200")||

            (
                x.Debito == "00000015" && x.Credito == "0000070012")||

            (
                x.Debito == "00000033" && x.Credito == "0000000200")||

            (
                x.Debito == "00000391" && x.Credito == "0000000015")||

            (
                x.Debito == "00000392" && x.Credito == "0000000015")||

            (
                x.Debito == "00000014" && x.Credito == "0000000015")||

            (
                x.Debito == "00000414" && x.Credito == "0000000015")||

            (
                x.Debito == "00000250" && x.Credito == "0000000015")||

            (
                x.Debito == "00000216" && x.Credito == "0000000015")
            );

            return prosoftModels;
        }
    }
}
