using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System.Data.SqlClient;
using System.Data;
using System.Globalization;
using NorsaLor.Forms;
using NorsaLor.Models;
using NorsaLor.Models.Garravio;

namespace NorsaLor
{
    /// <summary>
    /// Builds one spreadsheet per company for the given date range from twelve query sections. Rows
    /// lacking an export account are left out and collected as inconsistency messages for the user.
    /// </summary>
    public class Garravio
    {
        /// <summary>
        /// _dataIni and _dataFim are passed unchanged to every section query and are the same for
        /// every company.
        /// </summary>
        private DateTime _dataIni;
        private DateTime _dataFim;       
        private string _empresa;
        private ExcelPackage _excelPackage;
        private ExcelWorkbook _workbook;
        private ExcelWorksheet _worksheet;
        private List<int> _empresas;
        private GarravioQueries _query = new GarravioQueries();
        /// <summary>
        /// Shared across all companies of one run and only ever appended to. GetErrors returns this
        /// same list.
        /// </summary>
        private List<string> _errorsList = new List<string>();

        /// <summary>
        /// The package made here is replaced by CreateSheet for every company before anything is
        /// written to it.
        /// empresas must not be null, or the loop in Start throws and only the message box is
        /// shown. An empty list writes no files and still reports success.
        /// </summary>
        public Garravio(DateTime dataIni, DateTime dataFim, List<int> empresas)
        {
            this._dataIni = dataIni;
            this._dataFim = dataFim;           
            this._empresas = empresas;
            this._excelPackage = new ExcelPackage();
        }

        #region Public Methods
        /// <summary>
        /// Runs the whole export and reports through message boxes. Any exception, including a
        /// failed service config check, ends the export and is shown as a single error message.
        /// </summary>
        public void Start()
        {
            try
            {
                var msg = new StringBuilder();
                // This runs before the loop, so a config problem stops the export before any
                // company file is written.
                // If it throws, no section query runs either.
                ValidateServiceConfig();
                
                // The order matters for each company. CreateSheet must come before SaveSheet,
                // because SaveSheet writes to the worksheet and package that CreateSheet last
                // created.
                foreach (var emp in _empresas)
                {
                    // _empresa must be set before CreateSheet, GetData and SaveSheet run, because
                    // all three read the field instead of taking a parameter.
                    this._empresa = emp.ToString();
                    CreateSheet();
                    var data = GetData();
                    // A company with no exportable rows gets no file and only a notice. Its
                    // inconsistency messages are still added to the error list by GetData.
                    // This also happens when every row it had was rejected for a missing mapping.
                    if (data.Count > 0)
                    {
                        SaveSheet(data);
                    }
                    else {
                        msg.AppendLine($"Nenhuma informação encontrada para exportação na empresa {_empresa}!");
                    }
                }
                // "No data" notices from all companies are gathered into one box after the loop
                // instead of one box per company.
                if (!String.IsNullOrEmpty(msg.ToString()))
                {
                    MessageBox.Show(msg.ToString(),"Aviso");
                }
                // _errorsList holds messages from every company processed in this run, so one
                // dialog covers them all.
                // Any entry switches the final message from success to the inconsistency warning.
                if (this._errorsList.Count > 0)
                {
                    FormErros formErros = new FormErros(this._errorsList);
                    // OK is the only button, so the error form is always shown once the box is
                    // closed.
                    // The form opens without blocking (Show), after the warning box.
                    if (MessageBox.Show("Exportação realizada com alguns registros inconsistentes, verifique!", "Aviso", MessageBoxButtons.OK).Equals(DialogResult.OK))
                    {
                        formErros.Show();
                    }
                }
                else
                {
                    MessageBox.Show("Exportação realizada com sucesso!");
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Erro");
            }

        }
        /// <summary>
        /// Starts a fresh package for each company so that each file holds only that company's
        /// rows. Row 1 holds the column titles and data rows start at row 2.
        /// The titles and their column order must match the columns written in SaveSheet. Column 5
        /// heads the default history code.
        /// </summary>
        public void CreateSheet()
        {            
            this._excelPackage?.Dispose();
            this._excelPackage = new ExcelPackage();
            this._workbook = this._excelPackage.Workbook;
            this._workbook.Properties.Author = "SollaNix";
            this._workbook.Properties.Title = "Exportação Garravio";            
            this._worksheet = this._workbook.Worksheets.Add("Exportação Garravio");
            this._worksheet.Cells[1, 1].Value = "Data";
            this._worksheet.Cells[1, 2].Value = "Débito";
            this._worksheet.Cells[1, 3].Value = "Crédito";
            this._worksheet.Cells[1, 4].Value = "Valor";
            this._worksheet.Cells[1, 5].Value = "Cod Historico Padrão";
            this._worksheet.Cells[1, 6].Value = "Histórico";
            this._worksheet.Cells[1, 7].Value = "Fixo";            
        }
        /// <summary>
        /// Runs twelve queries for the current _empresa and turns every row that has both accounts
        /// into an entry. A row missing an account adds one message to header instead of an entry.
        /// header starts with the company line and gets one title per section, 13 lines in all,
        /// which are only passed on to the error list when at least one message was added.
        /// The sections run in a fixed order, so the sheet rows come out grouped in that order.
        /// </summary>
        public List<GarravioModel> GetData()
        {
            var list = new List<GarravioModel>();
            // A new model is created after every add because the list keeps references. Reusing
            // one instance would make every entry show the values of the last row.
            var model = new GarravioModel();

            //Cabeçalho
            var header = new List<string>();
            header.Add($"---------------Empresa {_empresa}---------------");
            // Funcoes.connBanco is handed to SqlCommand as the connection and must already be open.
            // ExecuteReader on a closed connection throws, which aborts the whole run in Start.
            using (var cmd = new SqlCommand(this._query.GetContasPagarLancadasQuery(this._dataIni, this._dataFim,this._empresa), Funcoes.connBanco))
            {
                // Only some sections raise the timeout to 5000 seconds; the others keep the
                // SqlCommand default.
                // CommandTimeout is in seconds, so this allows 5000 s, about 83 minutes; only
                // sections 1, 3 and 10 raise it, the others keep the 30-second default.
                cmd.CommandTimeout = 5000;
                header.Add($"---------------Contas Pagar Lançadas---------------");
                var dtb = new DataTable();
                dtb.Load(cmd.ExecuteReader());
                foreach (DataRow row in dtb.Rows)
                {
                    // The checks run in order, so a row missing both accounts reports only the
                    // first one. Which column is checked first, and what the message names,
                    // differs between sections.
                    // Here credit is tested before debit, and a row with any missing mapping is
                    // left out of the sheet and only listed as an error.
                    if (String.IsNullOrEmpty(row["Credito"].ToString()))
                    {
                        header.Add($"Não foi encontrado conta de exportação configurado para o fornecedor {(row["Fornecedor"])}. Por favor, verifique!");
                    }
                    else if (String.IsNullOrEmpty(row["Debito"].ToString()))
                    {
                        header.Add($"Não foi encontrado conta de exportação configurada para a conta de resultados {(row["CentroResultados"])}. Por favor, verifique!");
                    }
                    else
                    {
                        // Parsing depends on the current culture's date format. The output is
                        // day/month/year, but '/' in the format is the current culture's date
                        // separator: "05/03/2024" under pt-BR, "05.03.2024" under de-DE.
                        model.Data = DateTime.Parse(row["Data"].ToString()).ToString("dd/MM/yyyy");
                        // The debit account is left-padded to eight digits, for example "4512"
                        // becomes "00004512". The credit account is written as it comes.
                        // Longer debit values are left as they are.
                        model.Debito = row["Debito"].ToString().PadLeft(8, '0');
                        model.Credito = row["Credito"].ToString();
                        // Invariant culture forces a dot as the decimal separator with two places
                        // whatever the machine locale is, for example 1234.5 becomes "1234.50".
                        // Valor is parsed as a decimal in the current culture, so no cents are lost;
                        // AllowThousands accepts grouping separators in the source text.
                        model.Valor = decimal.Parse(row["Valor"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands).ToString("F2", CultureInfo.InvariantCulture);
                        // Tabs and line breaks are removed and pipes become dashes, so the history
                        // text stays a single line with no pipe characters in it.
                        // For example "NF 12|3\r\n" becomes "NF 12-3".
                        model.Historico = row["Historico"].ToString().Replace("\t", "").Replace("\r", "").Replace("\n", "").Replace("|", "-");
                        model.CodHistoricoPadrao = row["CodHistoricoPadrao"].ToString();
                        model.Fixo = row["Fixo"].ToString();
                        list.Add(model);
                        model = new GarravioModel();
                    }
                }
            }
            // Every later section follows the same pattern, and each banner adds one of the fixed
            // lines counted at the end.
            model = new GarravioModel();
            // This section keeps the default command timeout.
            using (var cmd = new SqlCommand(this._query.GetContasPagarLiquidadasQuery(this._dataIni, this._dataFim, this._empresa), Funcoes.connBanco))
            {
                header.Add($"---------------Contas Pagar Liquidadas---------------");
                var dtb = new DataTable();
                dtb.Load(cmd.ExecuteReader());
                foreach (DataRow row in dtb.Rows)
                {
                    if (String.IsNullOrEmpty(row["Credito"].ToString()))
                    {
                        header.Add($"Não foi encontrado conta de exportação configurada para a conta caixa {row["DescCaixa"].ToString().Trim()}. Por favor, verifique!");
                    }
                    else if (String.IsNullOrEmpty(row["Debito"].ToString()))
                    {
                        header.Add($"Não foi encontrado conta de exportação configurado para o fornecedor {(row["CodCli"])}. Por favor, verifique!");
                    }
                    else
                    {
                        model.Data = DateTime.Parse(row["Data"].ToString()).ToString("dd/MM/yyyy");
                        model.Debito = row["Debito"].ToString().PadLeft(8, '0');
                        model.Credito = row["Credito"].ToString();
                        model.Valor = decimal.Parse(row["Valor"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands).ToString("F2", CultureInfo.InvariantCulture);
                        model.Historico = row["Historico"].ToString().Replace("\t", "").Replace("\r", "").Replace("\n", "").Replace("|", "-");
                        model.CodHistoricoPadrao = row["CodHistoricoPadrao"].ToString();
                        model.Fixo = row["Fixo"].ToString();
                        list.Add(model);
                        model = new GarravioModel();
                    }
                }
            }

            model = new GarravioModel();
            // For separate payments, the debit is checked first and a missing debit is reported
            // against the results account.
            using (var cmd = new SqlCommand(this._query.GetContasPagarLiquidadasAvulsaQuery(this._dataIni, this._dataFim, this._empresa), Funcoes.connBanco))
            {
                cmd.CommandTimeout = 5000;
                header.Add($"---------------Contas Pagar Liquidadas Avulsa---------------");
                var dtb = new DataTable();
                dtb.Load(cmd.ExecuteReader());
                foreach (DataRow row in dtb.Rows)
                {
                    if (String.IsNullOrEmpty(row["Debito"].ToString()))
                    {
                        header.Add($"Não foi encontrado conta de exportação configurada para a conta de resultados {(row["ContaResultados"])}. Por favor, verifique!");
                    }
                    else if (String.IsNullOrEmpty(row["Credito"].ToString()))
                    {
                        header.Add($"Não foi encontrado conta de exportação configurado para o fornecedor {(row["CodCli"])}. Por favor, verifique!");
                    }
                    else
                    {
                        model.Data = DateTime.Parse(row["Data"].ToString()).ToString("dd/MM/yyyy");
                        model.Debito = row["Debito"].ToString().PadLeft(8, '0');
                        model.Credito = row["Credito"].ToString();
                        model.Valor = decimal.Parse(row["Valor"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands).ToString("F2", CultureInfo.InvariantCulture);
                        model.Historico = row["Historico"].ToString().Replace("\t", "").Replace("\r", "").Replace("\n", "").Replace("|", "-");
                        model.CodHistoricoPadrao = row["CodHistoricoPadrao"].ToString();
                        model.Fixo = row["Fixo"].ToString();
                        list.Add(model);
                        model = new GarravioModel();
                    }
                }
            }

            model = new GarravioModel();
            using (var cmd = new SqlCommand(this._query.GetContasReceberLancadasQuery(this._dataIni, this._dataFim, this._empresa), Funcoes.connBanco))
            {
                header.Add($"---------------Contas Receber Lançadas---------------");
                var dtb = new DataTable();
                dtb.Load(cmd.ExecuteReader());
                foreach (DataRow row in dtb.Rows)
                {
                    // For receivables, a missing debit is reported against the customer code and a
                    // missing credit against the results account, the reverse of the payables
                    // sections.
                    if (String.IsNullOrEmpty(row["Debito"].ToString()))
                    {
                        header.Add($"Não foi encontrado conta de exportação configurado para o cliente {(row["CodCli"])}. Por favor, verifique!");
                    }
                    else if (String.IsNullOrEmpty(row["Credito"].ToString()))
                    {
                        header.Add($"Não foi encontrado conta de exportação configurada para a conta de resultados {(row["ContaResultados"])}. Por favor, verifique!");
                    }
                    else
                    {
                        model.Data = DateTime.Parse(row["Data"].ToString()).ToString("dd/MM/yyyy");
                        model.Debito = row["Debito"].ToString().PadLeft(8, '0');
                        model.Credito = row["Credito"].ToString();
                        model.Valor = decimal.Parse(row["Valor"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands).ToString("F2", CultureInfo.InvariantCulture);
                        model.Historico = row["Historico"].ToString().Replace("\t", "").Replace("\r", "").Replace("\n", "").Replace("|", "-");
                        model.CodHistoricoPadrao = row["CodHistoricoPadrao"].ToString();
                        model.Fixo = row["Fixo"].ToString();
                        list.Add(model);
                        model = new GarravioModel();
                    }
                }
            }

            model = new GarravioModel();
            using (var cmd = new SqlCommand(this._query.GetContasReceberLiquidadasQuery(this._dataIni, this._dataFim, this._empresa), Funcoes.connBanco))
            {
                header.Add($"---------------Contas Receber Liquidadas---------------");
                var dtb = new DataTable();
                dtb.Load(cmd.ExecuteReader());
                foreach (DataRow row in dtb.Rows)
                {
                    if (String.IsNullOrEmpty(row["Debito"].ToString()))
                    {
                        header.Add($"Não foi encontrado conta de exportação configurado para o cliente {(row["CodCli"])}. Por favor, verifique!");
                    }
                    else if (String.IsNullOrEmpty(row["Credito"].ToString()))
                    {
                        header.Add($"Não foi encontrado conta de exportação configurada para a conta de resultados {(row["ContaResultados"])}. Por favor, verifique!");
                    }
                    else
                    {
                        model.Data = DateTime.Parse(row["Data"].ToString()).ToString("dd/MM/yyyy");
                        model.Debito = row["Debito"].ToString().PadLeft(8, '0');
                        model.Credito = row["Credito"].ToString();
                        model.Valor = decimal.Parse(row["Valor"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands).ToString("F2", CultureInfo.InvariantCulture);
                        model.Historico = row["Historico"].ToString().Replace("\t", "").Replace("\r", "").Replace("\n", "").Replace("|", "-");
                        model.CodHistoricoPadrao = row["CodHistoricoPadrao"].ToString();
                        model.Fixo = row["Fixo"].ToString();
                        list.Add(model);
                        model = new GarravioModel();
                    }
                }
            }

            model = new GarravioModel();
            using (var cmd = new SqlCommand(this._query.GetContasReceberLiquidadasAvulsaQuery(this._dataIni, this._dataFim, this._empresa), Funcoes.connBanco))
            {
                header.Add($"---------------Contas Receber Liquidadas Avulsa---------------");
                var dtb = new DataTable();
                dtb.Load(cmd.ExecuteReader());
                foreach (DataRow row in dtb.Rows)
                {
                    if (String.IsNullOrEmpty(row["Debito"].ToString()))
                    {
                        header.Add($"Não foi encontrado conta de exportação configurado para o cliente {(row["CodCli"])}. Por favor, verifique!");
                    }
                    else if (String.IsNullOrEmpty(row["Credito"].ToString()))
                    {
                        header.Add($"Não foi encontrado conta de exportação configurada para a conta de resultados {(row["ContaResultados"])}. Por favor, verifique!");
                    }
                    else
                    {
                        model.Data = DateTime.Parse(row["Data"].ToString()).ToString("dd/MM/yyyy");
                        model.Debito = row["Debito"].ToString().PadLeft(8, '0');
                        model.Credito = row["Credito"].ToString();
                        model.Valor = decimal.Parse(row["Valor"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands).ToString("F2", CultureInfo.InvariantCulture);
                        model.Historico = row["Historico"].ToString().Replace("\t", "").Replace("\r", "").Replace("\n", "").Replace("|", "-");
                        model.CodHistoricoPadrao = row["CodHistoricoPadrao"].ToString();
                        model.Fixo = row["Fixo"].ToString();
                        list.Add(model);
                        model = new GarravioModel();
                    }
                }
            }

            model = new GarravioModel();
            using (var cmd = new SqlCommand(this._query.GetContasReceberJuros(this._dataIni, this._dataFim,this._empresa), Funcoes.connBanco))
            {
                header.Add($"---------------Contas Receber Juros---------------");
                var dtb = new DataTable();
                dtb.Load(cmd.ExecuteReader());
                foreach (DataRow row in dtb.Rows)
                {
                    if (String.IsNullOrEmpty(row["Debito"].ToString()))
                    {
                        header.Add($"Não foi encontrado conta de exportação configurado para o cliente {(row["CodCli"])}. Por favor, verifique!");
                    }
                    else if (String.IsNullOrEmpty(row["Credito"].ToString()))
                    {
                        header.Add($"Não foi encontrado conta de exportação configurada para a conta de resultados {(row["ContaResultados"])}. Por favor, verifique!");
                    }
                    else
                    {
                        model.Data = DateTime.Parse(row["Data"].ToString()).ToString("dd/MM/yyyy");
                        model.Debito = row["Debito"].ToString().PadLeft(8, '0');
                        model.Credito = row["Credito"].ToString();
                        model.Valor = decimal.Parse(row["Valor"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands).ToString("F2", CultureInfo.InvariantCulture);
                        model.Historico = row["Historico"].ToString().Replace("\t", "").Replace("\r", "").Replace("\n", "").Replace("|", "-");
                        model.CodHistoricoPadrao = row["CodHistoricoPadrao"].ToString();
                        model.Fixo = row["Fixo"].ToString();
                        list.Add(model);
                        model = new GarravioModel();
                    }
                }
            }

            model = new GarravioModel();
            // Retentions check only the credit column. A row with an empty debit is still
            // exported, padded to eight zeros.
            using (var cmd = new SqlCommand(this._query.GetRetencoesQuery(this._dataIni, this._dataFim, this._empresa), Funcoes.connBanco))
            {
                header.Add($"---------------Retenções---------------");
                var dtb = new DataTable();
                dtb.Load(cmd.ExecuteReader());
                foreach (DataRow row in dtb.Rows)
                {
                    if (String.IsNullOrEmpty(row["Credito"].ToString()))
                    {
                        header.Add($"Não foi encontrado conta exportação para o cliente {(row["CodCli"])}. Por favor, verifique!");
                    }
                    else
                    {
                        model.Data = DateTime.Parse(row["Data"].ToString()).ToString("dd/MM/yyyy");
                        model.Debito = row["Debito"].ToString().PadLeft(8, '0');
                        model.Credito = row["Credito"].ToString();
                        model.Valor = decimal.Parse(row["Valor"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands).ToString("F2", CultureInfo.InvariantCulture);
                        model.Historico = row["Historico"].ToString().Replace("\t", "").Replace("\r", "").Replace("\n", "").Replace("|", "-");
                        model.CodHistoricoPadrao = row["CodHistoricoPadrao"].ToString();
                        model.Fixo = row["Fixo"].ToString();
                        list.Add(model);
                        model = new GarravioModel();
                    }
                }
            }

            model = new GarravioModel();
            using (var cmd = new SqlCommand(this._query.GetMovimentacoesAvulsasQuery(this._dataIni, this._dataFim, this._empresa), Funcoes.connBanco))
            {
                header.Add($"---------------Movimentações avulsas---------------");
                var dtb = new DataTable();
                dtb.Load(cmd.ExecuteReader());
                foreach (DataRow row in dtb.Rows)
                {
                    // Either missing account gives the same message, naming the cash account.
                    // It does not say which side is missing.
                    if (String.IsNullOrEmpty(row["Debito"].ToString()) || String.IsNullOrEmpty(row["Credito"].ToString()))
                    {
                        header.Add($"Não foi encontrado conta de exportação configurado para a conta de caixa {row["DescContaCaixa"].ToString().Trim()}. Por favor, verifique!");
                    }
                    else
                    {
                        model.Data = DateTime.Parse(row["Data"].ToString()).ToString("dd/MM/yyyy");
                        model.Debito = row["Debito"].ToString().PadLeft(8, '0');
                        model.Credito = row["Credito"].ToString();
                        model.Valor = decimal.Parse(row["Valor"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands).ToString("F2", CultureInfo.InvariantCulture);
                        model.Historico = row["Historico"].ToString().Replace("\t", "").Replace("\r", "").Replace("\n", "").Replace("|", "-");
                        model.CodHistoricoPadrao = row["CodHistoricoPadrao"].ToString();
                        model.Fixo = row["Fixo"].ToString();
                        list.Add(model);
                        model = new GarravioModel();
                    }
                }
            }

            model = new GarravioModel();
            using (var cmd = new SqlCommand(this._query.GetNotasFiscaisEntradaQuery(this._dataIni, this._dataFim, this._empresa), Funcoes.connBanco))
            {
                cmd.CommandTimeout = 5000;
                header.Add($"---------------Notas Fiscais Entrada--------------");
                var dtb = new DataTable();
                dtb.Load(cmd.ExecuteReader());
                foreach (DataRow row in dtb.Rows)
                {
                    if (String.IsNullOrEmpty(row["Debito"].ToString()))
                    {
                        header.Add($"Não foi encontrado conta de exportação configurada para a conta de resultados {(row["ContaResultados"])}. Por favor, verifique!");
                    }
                    else if (String.IsNullOrEmpty(row["Credito"].ToString()))
                    {
                        header.Add($"Não foi encontrado conta de exportação configurado para o fornecedor {(row["CodCli"])}. Por favor, verifique!");
                    }
                    else
                    {
                        model.Data = DateTime.Parse(row["Data"].ToString()).ToString("dd/MM/yyyy");
                        model.Debito = row["Debito"].ToString().PadLeft(8, '0');
                        model.Credito = row["Credito"].ToString();
                        model.Valor = decimal.Parse(row["Valor"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands).ToString("F2", CultureInfo.InvariantCulture);
                        model.Historico = row["Historico"].ToString().Replace("\t", "").Replace("\r", "").Replace("\n", "").Replace("|", "-");
                        model.CodHistoricoPadrao = row["CodHistoricoPadrao"].ToString();
                        model.Fixo = row["Fixo"].ToString();
                        list.Add(model);
                        model = new GarravioModel();
                    }
                }
            }

            model = new GarravioModel();
            // For outgoing invoices the debit is tied to the customer and the credit to the
            // results account.
            using (var cmd = new SqlCommand(this._query.GetNotasFiscaisSaidaQuery(this._dataIni, this._dataFim,this._empresa), Funcoes.connBanco))
            {
                header.Add($"---------------Notas Fiscais Saida---------------");                
                var dtb = new DataTable();
                dtb.Load(cmd.ExecuteReader());
                foreach (DataRow row in dtb.Rows)
                {
                    if (String.IsNullOrEmpty(row["Debito"].ToString()))
                    {
                        header.Add($"Não foi encontrado conta de exportação configurado para o cliente {(row["CodCli"])}. Por favor, verifique!");
                    }
                    else if (String.IsNullOrEmpty(row["Credito"].ToString()))
                    {
                        header.Add($"Não foi encontrado conta de exportação configurada para a conta de resultados {(row["ContaResultados"])}. Por favor, verifique!");
                    }
                    else
                    {
                        model.Data = DateTime.Parse(row["Data"].ToString()).ToString("dd/MM/yyyy");
                        model.Debito = row["Debito"].ToString().PadLeft(8, '0');
                        model.Credito = row["Credito"].ToString();
                        model.Valor = decimal.Parse(row["Valor"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands).ToString("F2", CultureInfo.InvariantCulture);
                        model.Historico = row["Historico"].ToString().Replace("\t", "").Replace("\r", "").Replace("\n", "").Replace("|", "-");
                        model.CodHistoricoPadrao = row["CodHistoricoPadrao"].ToString();
                        model.Fixo = row["Fixo"].ToString();
                        list.Add(model);
                        model = new GarravioModel();
                    }
                }
            }

            model = new GarravioModel();
            // Transfers use the same either-side check as the loose movements above, keyed by the
            // cash account description.
            using (var cmd = new SqlCommand(this._query.GetMovimentacoesTransferenciasQuery(this._dataIni, this._dataFim, this._empresa), Funcoes.connBanco))
            {
                header.Add($"---------------Movimentações avulsas transferências---------------");
                var dtb = new DataTable();
                dtb.Load(cmd.ExecuteReader());
                foreach (DataRow row in dtb.Rows)
                {
                    if (String.IsNullOrEmpty(row["Debito"].ToString()) || String.IsNullOrEmpty(row["Credito"].ToString()))
                    {
                        header.Add($"Não foi encontrado conta de exportação configurado para a conta de caixa {row["DescContaCaixa"].ToString().Trim()}. Por favor, verifique!");
                    }
                    else
                    {
                        model.Data = DateTime.Parse(row["Data"].ToString()).ToString("dd/MM/yyyy");
                        model.Debito = row["Debito"].ToString().PadLeft(8, '0');
                        model.Credito = row["Credito"].ToString();
                        model.Valor = decimal.Parse(row["Valor"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands).ToString("F2", CultureInfo.InvariantCulture);
                        model.Historico = row["Historico"].ToString().Replace("\t", "").Replace("\r", "").Replace("\n", "").Replace("|", "-");
                        model.CodHistoricoPadrao = row["CodHistoricoPadrao"].ToString();
                        model.Fixo = row["Fixo"].ToString();
                        list.Add(model);
                        model = new GarravioModel();
                    }
                }
            }

            model = new GarravioModel();
            // 13 is the company line plus the twelve section titles. Only a count above that means
            // some row was skipped, and only then does the whole block, titles included, go to the
            // error list.
            // Adding or removing a section banner means changing this number.
            this._errorsList.AddRange(header.Count > 13 ? header : new List<string>());
            return list;
        }

        /// <summary>
        /// Raises one exception listing every retention code whose row has no "Descreve" value.
        /// Start relies on this to abort the export before any file is written.
        /// All failures are thrown together in one exception, so the user sees every code to
        /// configure at once; an empty result lets the export continue.
        /// </summary>
        public void ValidateServiceConfig()
        {
            string msg = "";
            using (SqlCommand cmd = new SqlCommand(this._query.GetValidaEntidadeQuery(), Funcoes.connBanco))
            {
                var dtb = new DataTable();
                dtb.Load(cmd.ExecuteReader());
                foreach (DataRow row in dtb.Rows)
                {
                    // A DataRow gives DBNull.Value, never null, for an empty column.
                    if (row.IsNull("Descreve"))
                    {
                        // The messages are concatenated, so several codes appear in a single error
                        // box, one per line.
                        msg += $"É necessário configurar o centro de resultados para a retenção de {row["Codigo"]}. Entre em contato com o suporte! \n\r";
                    }
                }
            }
            if (!String.IsNullOrEmpty(msg))
            {
                throw new Exception(msg);
            }
        }
        /// <summary>
        /// Writes the entries from row 2 down, with columns in the same order as the titles set in
        /// CreateSheet, then saves the package to disk.
        /// </summary>
        public void SaveSheet(List<GarravioModel> list)
        {
            var lastline = 2;
            foreach (var line in list)
            {
                this._worksheet.Cells[lastline, 1].Value = line.Data;
                // Data holds an already formatted string, so this number format does not change
                // how the cell shows it.
                this._worksheet.Cells[lastline, 1].Style.Numberformat.Format = "dd/MM/yyyy";
                this._worksheet.Cells[lastline, 2].Value = line.Debito;
                this._worksheet.Cells[lastline, 3].Value = line.Credito;
                this._worksheet.Cells[lastline, 4].Value = line.Valor;
                // CodHistoricoPadrao comes from the query column of the same name, which the
                // queries currently return empty.
                this._worksheet.Cells[lastline, 5].Value = line.CodHistoricoPadrao;
                this._worksheet.Cells[lastline, 6].Value = line.Historico;
                this._worksheet.Cells[lastline, 7].Value = line.Fixo;
                lastline++;
            }
            // The file name carries only the day and the company, so running again on the same day
            // for the same company writes to the same path.
            // For example company 7 gives "ExportacaoGarravio_<dd-MM-yyyy>_empresa7.xlsx". Dashes
            // are used because '/' cannot appear in a file name.
            var path = Funcoes.getPathFiles() + "\\ExportacaoGarravio_" + DateTime.Now.ToString("dd-MM-yyyy") + "_empresa"+_empresa.ToString()+".xlsx";
            // Any existing file is deleted first, so the new export replaces it.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            // The whole package is serialized here; nothing is written to disk before this line.
            File.WriteAllBytes(path, _excelPackage.GetAsByteArray());
        }
        /// <summary>
        /// Returns the live list rather than a copy, so it includes messages from every company
        /// exported so far.
        /// Changes made by the caller to the list affect what Start shows.
        /// </summary>
        public List<string> GetErrors()
        {
            return _errorsList;
        }
        #endregion
    }
}
