using OfficeOpenXml;
using NorsaLor.Forms;
using NorsaLor.Models;
using NorsaLor.Models.Garravio;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace NorsaLor
{
    /// <summary>
    /// Builds one accounting-entry spreadsheet per company for the given date range. Rows lacking
    /// an export account mapping are collected as errors instead of being written.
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
        private GarravioQueries _query = new GarravioQueries();
        /// <summary>
        /// Shared across all companies of one run and only ever appended to. GetErrors returns this
        /// same list.
        /// </summary>
        private List<string> _errorsList = new List<string>();
        private List<int> _empresas;

        /// <summary>
        /// empresas must not be null, or the loop in Start throws and only the message box is
        /// shown. An empty list writes no files and still reports success.
        /// </summary>
        public Garravio(DateTime dataIni, DateTime dataFim, List<int> empresas)
        {
            _dataIni = dataIni;
            _dataFim = dataFim;
            _empresas = empresas;
            _excelPackage = new ExcelPackage();
        }
        public void Start()
        {
            try
            {
                StringBuilder semInformacao = new StringBuilder();

                // Runs once, before any company. If it throws, no query is run and no file is
                // written.
                ValidateServiceConfig();
                foreach (int emp in _empresas)
                {
                    // _empresa must be set before CreateSheet, GetData and SaveSheet run, because
                    // all three read the field instead of taking a parameter.
                    _empresa = emp.ToString();
                    // Each company gets a brand-new package, so its file holds only its own rows.
                    // CreateSheet must run before SaveSheet, which writes into _worksheet and
                    // _excelPackage.
                    CreateSheet();
                    List<GarravioModel> list = GetData();

                    if (list.Count > 0)
                    {
                        SaveSheet(list);
                    }
                    else
                    {
                        // A company with no exportable rows gets no file. This also happens when
                        // every row it had was rejected for a missing mapping; those rows then
                        // still appear in the error list.
                        semInformacao.AppendLine("Nenhuma informação encontrada para exportação na empresa " + _empresa + "!");
                    }

                }
                // "No data" warnings from all companies are gathered into one box after the loop
                // instead of one box per company.
                if (!string.IsNullOrEmpty(semInformacao.ToString()))
                {
                    MessageBox.Show(semInformacao.ToString(), "Aviso");
                }
                // _errorsList holds blocks from every company processed. Any entry switches the
                // final message from success to the inconsistency warning.
                if (_errorsList.Count > 0)
                {
                    FormErros formErros = new FormErros(_errorsList);
                    var dialogResult = MessageBox.Show("Exportação realizada com alguns registros inconsistentes, verifique!", "Aviso", MessageBoxButtons.OK);
                    if (dialogResult.Equals(DialogResult.OK))
                    {
                        // The error form is opened without blocking, after the warning box is
                        // dismissed.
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
        /// The header texts and their column order must match the columns written in SaveSheet.
        /// Column 5 heads the default history code.
        /// </summary>
        public void CreateSheet()
        {
            _excelPackage = new ExcelPackage();
            _workbook = _excelPackage.Workbook;
            _workbook.Properties.Author = "Contoso Software";
            _workbook.Properties.Title = "Exportação Garravio";

            _worksheet = _workbook.Worksheets.Add("Exportação Garravio");

            _worksheet.Cells[1, 1].Value = "Data";
            _worksheet.Cells[1, 2].Value = "Débito";
            _worksheet.Cells[1, 3].Value = "Crédito";
            _worksheet.Cells[1, 4].Value = "Valor";
            _worksheet.Cells[1, 5].Value = "Cod Historico Padrão";
            _worksheet.Cells[1, 6].Value = "Histórico";
            _worksheet.Cells[1, 7].Value = "Fixo";

        }

        /// <summary>
        /// Runs the twelve section queries in a fixed order, so sheet rows come out grouped in that
        /// order. Rows with a complete mapping go into the returned list, and the rest become
        /// messages under their section banner. The messages are kept only when at least one
        /// exists.
        /// </summary>
        public List<GarravioModel> GetData()
        {
            List<GarravioModel> list = new List<GarravioModel>();
            GarravioModel _queryResult = new GarravioModel();
            List<string> errorsList = new List<string>();

            // Company banner; it counts as one of the 13 fixed lines tested at the end.
            errorsList.Add("---------------Empresa " + _empresa + "---------------");
            // Program.strConn1 is handed to SqlCommand as the connection and must already be open.
            // ExecuteReader on a closed connection throws, which aborts the whole run in Start.
            using (SqlCommand cmd11 = new SqlCommand(_query.GetContasPagarLancadasQuery(_dataIni, _dataFim, _empresa), Program.strConn1))
            {
                // CommandTimeout is in seconds, so this allows 5000 s, about 83 minutes. Only this
                // query, the loose payables query and the incoming invoices query raise it. The
                // others keep the 30-second default.
                cmd11.CommandTimeout = 5000;

                errorsList.Add("---------------Contas Pagar Lançadas---------------");
                DataTable resultQueryTable = new DataTable();
                resultQueryTable.Load(cmd11.ExecuteReader());
                foreach (DataRow item in resultQueryTable.Rows)
                {
                    // Credit is tested before debit, so a row missing both mappings reports only
                    // the credit one. A row with any missing mapping is left out of the sheet and
                    // only listed as an error. The test order and the message attached to each
                    // side differ from section to section.
                    if (string.IsNullOrEmpty(item["Credito"].ToString()))
                    {
                        errorsList.Add(string.Format("Não foi encontrado conta de exportação configurada para a conta de resultados {0}. Por favor, verifique!", item["CentroResultados"]));

                    }
                    else if (string.IsNullOrEmpty(item["Debito"].ToString()))
                    {
                            errorsList.Add(string.Format("Não foi encontrado conta de exportação configurado para o fornecedor {0}. Por favor, verifique!", item["Fornecedor"]));
                    }
                    else
                    {
                        // The date is read and written through the current culture. The '/' in the
                        // custom format is that culture's date separator, so the output separator
                        // follows the machine's settings.
                        _queryResult.Data = DateTime.Parse(item["Data"].ToString()).ToString("dd/MM/yyyy");
                        // Only the debit account is left-padded with zeros to eight characters,
                        // e.g. "1234" becomes "00001234". Longer values are left as they are, and
                        // the credit account is never padded.
                        _queryResult.Debito = item["Debito"].ToString().PadLeft(8, '0');
                        _queryResult.Credito = item["Credito"].ToString();
                        // Valor is parsed with the current culture and written with the invariant
                        // culture and two decimals. The point is always the decimal separator,
                        // e.g. 1234.5 becomes "1234.50". Grouping separators in the source text
                        // are accepted by AllowThousands.
                        _queryResult.Valor = decimal.Parse(item["Valor"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands).ToString("F2", CultureInfo.InvariantCulture);
                        // Tabs, carriage returns and line feeds are removed and '|' becomes '-',
                        // so each history stays on one line with no pipe in it, e.g. "NF 12|3\r\n"
                        // becomes "NF 12-3".
                        _queryResult.Historico = item["Historico"].ToString().Replace("\t", "").Replace("\r", "").Replace("\n", "").Replace("|", "-");
                        _queryResult.Fixo = item["Fixo"].ToString();
                        // The object just added is replaced by a fresh one on the next line.
                        // Without that, every list entry would be the same instance and show only
                        // the last row's values.
                        list.Add(_queryResult);
                        _queryResult = new GarravioModel();
                    }

                }
            }
            // The first banner and query of each later section follow the same pattern. Each
            // banner adds one of the fixed lines counted at the end.
            _queryResult = new GarravioModel();

            using (SqlCommand cmd11 = new SqlCommand(_query.GetContasPagarLiquidadasQuery(_dataIni, _dataFim, _empresa), Program.strConn1))
            {
                errorsList.Add("---------------Contas Pagar Liquidadas---------------");
                DataTable resultQueryTable = new DataTable();
                resultQueryTable.Load(cmd11.ExecuteReader());
                foreach (DataRow item in resultQueryTable.Rows)
                {
                    if (string.IsNullOrEmpty(item["Credito"].ToString()))
                    {
                        errorsList.Add("Não foi encontrado conta de exportação configurada para a conta caixa " + item["DescCaixa"].ToString().Trim() +". Por favor, verifique!");
                    }
                    else if (string.IsNullOrEmpty(item["Debito"].ToString()))
                    {
                            errorsList.Add(string.Format("Não foi encontrado conta de exportação configurado para o fornecedor {0}. Por favor, verifique!", item["CodCli"]));
                    }
                    else
                    {
                        _queryResult.Data = DateTime.Parse(item["Data"].ToString()).ToString("dd/MM/yyyy");
                        _queryResult.Debito = item["Debito"].ToString().PadLeft(8, '0');
                        _queryResult.Credito = item["Credito"].ToString();
                        _queryResult.Valor = decimal.Parse(item["Valor"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands).ToString("F2", CultureInfo.InvariantCulture);
                        _queryResult.Historico = item["Historico"].ToString().Replace("\t", "").Replace("\r", "").Replace("\n", "").Replace("|", "-");
                        _queryResult.Fixo = item["Fixo"].ToString();
                        list.Add(_queryResult);
                        _queryResult = new GarravioModel();
                    }

                }
            }

            _queryResult = new GarravioModel();

            using (SqlCommand cmd11 = new SqlCommand(_query.GetContasPagarLiquidadasAvulsaQuery(_dataIni, _dataFim, _empresa), Program.strConn1))
            {
                cmd11.CommandTimeout = 5000;

                errorsList.Add("---------------Contas Pagar Liquidadas Avulsa---------------");
                DataTable resultQueryTable = new DataTable();
                resultQueryTable.Load(cmd11.ExecuteReader());
                foreach (DataRow item in resultQueryTable.Rows)
                {
                    if (string.IsNullOrEmpty(item["Debito"].ToString()))
                    {
                        errorsList.Add(string.Format("Não foi encontrado conta de exportação configurada para a conta de resultados {0}. Por favor, verifique!", item["ContaResultados"]));

                    }
                    else if (string.IsNullOrEmpty(item["Credito"].ToString()))
                    {
                            errorsList.Add(string.Format("Não foi encontrado conta de exportação configurado para o fornecedor {0}. Por favor, verifique!", item["CodCli"]));
                    }
                    else
                    {
                        _queryResult.Data = DateTime.Parse(item["Data"].ToString()).ToString("dd/MM/yyyy");
                        _queryResult.Debito = item["Debito"].ToString().PadLeft(8, '0');
                        _queryResult.Credito = item["Credito"].ToString();
                        _queryResult.Valor = decimal.Parse(item["Valor"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands).ToString("F2", CultureInfo.InvariantCulture);
                        _queryResult.Historico = item["Historico"].ToString().Replace("\t", "").Replace("\r", "").Replace("\n", "").Replace("|", "-");
                        _queryResult.Fixo = item["Fixo"].ToString();
                        list.Add(_queryResult);
                        _queryResult = new GarravioModel();
                    }

                }
            }

            _queryResult = new GarravioModel();

            using (SqlCommand cmd11 = new SqlCommand(_query.GetContasReceberLancadasQuery(_dataIni, _dataFim, _empresa), Program.strConn1))
            {
                errorsList.Add("---------------Contas Receber Lançadas---------------");
                DataTable resultQueryTable = new DataTable();
                resultQueryTable.Load(cmd11.ExecuteReader());
                foreach (DataRow item in resultQueryTable.Rows)
                {
                    if (string.IsNullOrEmpty(item["Debito"].ToString()))
                    {
                            errorsList.Add(string.Format("Não foi encontrado conta de exportação configurado para o fornecedor {0}. Por favor, verifique!", item["CodCli"]));
                    }
                    else if (string.IsNullOrEmpty(item["Credito"].ToString()))
                    {
                        errorsList.Add(string.Format("Não foi encontrado conta de exportação configurada para a conta de resultados {0}. Por favor, verifique!", item["ContaResultados"]));
                    }
                    else
                    {

                        _queryResult.Data = DateTime.Parse(item["Data"].ToString()).ToString("dd/MM/yyyy");
                        _queryResult.Debito = item["Debito"].ToString().PadLeft(8, '0');
                        _queryResult.Credito = item["Credito"].ToString();
                        _queryResult.Valor = decimal.Parse(item["Valor"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands).ToString("F2", CultureInfo.InvariantCulture);
                        _queryResult.Historico = item["Historico"].ToString().Replace("\t", "").Replace("\r", "").Replace("\n", "").Replace("|", "-");
                        _queryResult.Fixo = item["Fixo"].ToString();
                        list.Add(_queryResult);
                        _queryResult = new GarravioModel();
                    }

                }
            }

            _queryResult = new GarravioModel();

            using (SqlCommand cmd11 = new SqlCommand(_query.GetContasReceberLiquidadasQuery(_dataIni, _dataFim, _empresa), Program.strConn1))
            {
                errorsList.Add("---------------Contas Receber Liquidadas---------------");
                DataTable resultQueryTable = new DataTable();
                resultQueryTable.Load(cmd11.ExecuteReader());
                foreach (DataRow item in resultQueryTable.Rows)
                {
                    if (string.IsNullOrEmpty(item["Debito"].ToString()))
                    {
                            errorsList.Add(string.Format("Não foi encontrado conta de exportação configurado para o fornecedor {0}. Por favor, verifique!", item["CodCli"]));
                    }
                    else if (string.IsNullOrEmpty(item["Credito"].ToString()))
                    {
                        errorsList.Add(string.Format("Não foi encontrado conta de exportação configurada para a conta de resultados {0}. Por favor, verifique!", item["ContaResultados"]));
                    }
                    else
                    {

                        _queryResult.Data = DateTime.Parse(item["Data"].ToString()).ToString("dd/MM/yyyy");
                        _queryResult.Debito = item["Debito"].ToString().PadLeft(8, '0');
                        _queryResult.Credito = item["Credito"].ToString();
                        _queryResult.Valor = decimal.Parse(item["Valor"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands).ToString("F2", CultureInfo.InvariantCulture);
                        _queryResult.Historico = item["Historico"].ToString().Replace("\t", "").Replace("\r", "").Replace("\n", "").Replace("|", "-");
                        _queryResult.Fixo = item["Fixo"].ToString();
                        list.Add(_queryResult);
                        _queryResult = new GarravioModel();
                    }

                }
            }

            _queryResult = new GarravioModel();

            using (SqlCommand cmd11 = new SqlCommand(_query.GetContasReceberLiquidadasAvulsaQuery(_dataIni, _dataFim, _empresa), Program.strConn1))
            {
                errorsList.Add("---------------Contas Receber Liquidas Avulso---------------");
                DataTable resultQueryTable = new DataTable();
                resultQueryTable.Load(cmd11.ExecuteReader());
                foreach (DataRow item in resultQueryTable.Rows)
                {
                    if (string.IsNullOrEmpty(item["Debito"].ToString()))
                    {
                        errorsList.Add(string.Format("Não foi encontrado conta de exportação configurado para o fornecedor {0}. Por favor, verifique!", item["CodCli"]));
                    }
                    else if (string.IsNullOrEmpty(item["Credito"].ToString()))
                    {
                        errorsList.Add(string.Format("Não foi encontrado conta de exportação configurada para a conta de resultados {0}. Por favor, verifique!", item["ContaResultados"]));
                    }
                    else
                    {

                        _queryResult.Data = DateTime.Parse(item["Data"].ToString()).ToString("dd/MM/yyyy");
                        _queryResult.Debito = item["Debito"].ToString().PadLeft(8, '0');
                        _queryResult.Credito = item["Credito"].ToString();
                        _queryResult.Valor = decimal.Parse(item["Valor"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands).ToString("F2", CultureInfo.InvariantCulture);
                        _queryResult.Historico = item["Historico"].ToString().Replace("\t", "").Replace("\r", "").Replace("\n", "").Replace("|", "-");
                        _queryResult.Fixo = item["Fixo"].ToString();
                        list.Add(_queryResult);
                        _queryResult = new GarravioModel();
                    }

                }
            }

            _queryResult = new GarravioModel();

            using (SqlCommand cmd11 = new SqlCommand(_query.GetContasReceberJuros(_dataIni, _dataFim, _empresa), Program.strConn1))
            {
                errorsList.Add("---------------Contas Receber Juros---------------");
                DataTable resultQueryTable = new DataTable();
                resultQueryTable.Load(cmd11.ExecuteReader());
                foreach (DataRow item in resultQueryTable.Rows)
                {
                    if (string.IsNullOrEmpty(item["Debito"].ToString()))
                    {
                        errorsList.Add(string.Format("Não foi encontrado conta de exportação configurado para o fornecedor {0}. Por favor, verifique!", item["CodCli"]));
                    }
                    else if (string.IsNullOrEmpty(item["Credito"].ToString()))
                    {
                        errorsList.Add(string.Format("Não foi encontrado conta de exportação configurada para a conta de resultados {0}. Por favor, verifique!", item["ContaResultados"]));
                    }
                    else
                    {

                        _queryResult.Data = DateTime.Parse(item["Data"].ToString()).ToString("dd/MM/yyyy");
                        _queryResult.Debito = item["Debito"].ToString().PadLeft(8, '0');
                        _queryResult.Credito = item["Credito"].ToString();
                        _queryResult.Valor = decimal.Parse(item["Valor"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands).ToString("F2", CultureInfo.InvariantCulture);
                        _queryResult.Historico = item["Historico"].ToString().Replace("\t", "").Replace("\r", "").Replace("\n", "").Replace("|", "-");
                        _queryResult.Fixo = item["Fixo"].ToString();
                        list.Add(_queryResult);
                        _queryResult = new GarravioModel();
                    }

                }
            }
            _queryResult = new GarravioModel();

            using (SqlCommand cmd11 = new SqlCommand(_query.GetRetencoesQuery(_dataIni, _dataFim, _empresa), Program.strConn1))
            {
                errorsList.Add("---------------Retenções---------------");
                DataTable resultQueryTable = new DataTable();
                resultQueryTable.Load(cmd11.ExecuteReader());
                foreach (DataRow item in resultQueryTable.Rows)
                {
                    // Only the credit mapping is required in this section. Debito goes straight to
                    // the padding, so an empty value would be written as "00000000".
                    if (string.IsNullOrEmpty(item["Credito"].ToString()))
                    {
                            errorsList.Add(string.Format("Não foi encontrado conta exportação para o cliente {0}. Por favor, verifique!", item["CodCli"]));
                    }
                    else
                    {
                        _queryResult.Data = DateTime.Parse(item["Data"].ToString()).ToString("dd/MM/yyyy");
                        _queryResult.Debito = item["Debito"].ToString().PadLeft(8, '0');
                        _queryResult.Credito = item["Credito"].ToString();
                        _queryResult.Valor = decimal.Parse(item["Valor"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands).ToString("F2", CultureInfo.InvariantCulture);
                        _queryResult.Historico = item["Historico"].ToString().Replace("\t", "").Replace("\r", "").Replace("\n", "").Replace("|", "-");
                        _queryResult.Fixo = item["Fixo"].ToString();
                        list.Add(_queryResult);
                        _queryResult = new GarravioModel();
                    }

                }
            }
            _queryResult = new GarravioModel();

            using (SqlCommand cmd11 = new SqlCommand(_query.GetMovimentacoesAvulsasQuery(_dataIni, _dataFim, _empresa), Program.strConn1))
            {
                errorsList.Add("---------------Movimentações avulsas---------------");
                DataTable resultQueryTable = new DataTable();
                resultQueryTable.Load(cmd11.ExecuteReader());
                foreach (DataRow item in resultQueryTable.Rows)
                {
                    // Both sides are checked together, and either one missing gives the same
                    // message naming the cash account. It does not say which side is absent.
                    if (string.IsNullOrEmpty(item["Debito"].ToString()) || string.IsNullOrEmpty(item["Credito"].ToString()))
                    {
                        errorsList.Add("Não foi encontrado conta de exportação configurado para a conta de caixa " + item["DescContaCaixa"].ToString().Trim() + ". Por favor, verifique!");
                    }
                    else
                    {
                        _queryResult.Data = DateTime.Parse(item["Data"].ToString()).ToString("dd/MM/yyyy");
                        _queryResult.Debito = item["Debito"].ToString().PadLeft(8, '0');
                        _queryResult.Credito = item["Credito"].ToString();
                        _queryResult.Valor = decimal.Parse(item["Valor"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands).ToString("F2", CultureInfo.InvariantCulture);
                        _queryResult.Historico = item["Historico"].ToString().Replace("\t", "").Replace("\r", "").Replace("\n", "").Replace("|", "-");
                        _queryResult.Fixo = item["Fixo"].ToString();
                        list.Add(_queryResult);
                        _queryResult = new GarravioModel();
                    }

                }
            }

            _queryResult = new GarravioModel();
            using (SqlCommand cmd11 = new SqlCommand(_query.GetNotasFiscaisEntradaQuery(_dataIni, _dataFim, _empresa), Program.strConn1))
            {
                cmd11.CommandTimeout = 5000;
                errorsList.Add("---------------Notas Fiscais Entrada--------------");
                DataTable resultQueryTable = new DataTable();
                resultQueryTable.Load(cmd11.ExecuteReader());
                foreach (DataRow item in resultQueryTable.Rows)
                {
                    if (string.IsNullOrEmpty(item["Debito"].ToString()))
                    {
                            errorsList.Add(string.Format("Não foi encontrado conta de exportação configurada para a conta de resultados {0}. Por favor, verifique!", item["ContaResultados"]));
                    }
                    else if (string.IsNullOrEmpty(item["Credito"].ToString()))
                    {
                        errorsList.Add(string.Format("Não foi encontrado conta de exportação configurado para o fornecedor {0}. Por favor, verifique!", item["CodCli"]));
                    }
                    else
                    {
                        _queryResult.Data = DateTime.Parse(item["Data"].ToString()).ToString("dd/MM/yyyy");
                        _queryResult.Debito = item["Debito"].ToString().PadLeft(8, '0');
                        _queryResult.Credito = item["Credito"].ToString();
                        _queryResult.Valor = decimal.Parse(item["Valor"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands).ToString("F2", CultureInfo.InvariantCulture);
                        _queryResult.Historico = item["Historico"].ToString().Replace("\t", "").Replace("\r", "").Replace("\n", "").Replace("|", "-");
                        _queryResult.Fixo = item["Fixo"].ToString();
                        list.Add(_queryResult);
                        _queryResult = new GarravioModel();
                    }
                }
            }

            _queryResult = new GarravioModel();
            using (SqlCommand cmd11 = new SqlCommand(_query.GetNotasFiscaisSaidaQuery(_dataIni, _dataFim, _empresa), Program.strConn1))
            {
                errorsList.Add("---------------Notas Fiscais Saida---------------");
                DataTable resultQueryTable = new DataTable();
                resultQueryTable.Load(cmd11.ExecuteReader());
                foreach (DataRow item in resultQueryTable.Rows)
                {
                    if (string.IsNullOrEmpty(item["Debito"].ToString()))
                    {
                            errorsList.Add(string.Format("Não foi encontrado conta de exportação configurado para o cliente {0}. Por favor, verifique!", item["CodCli"]));
                    }
                    else if (string.IsNullOrEmpty(item["Credito"].ToString()))
                    {
                        errorsList.Add(string.Format("Não foi encontrado conta de exportação configurada para a conta de resultados {0}. Por favor, verifique!", item["ContaResultados"]));
                    }
                    else
                    {
                        _queryResult.Data = DateTime.Parse(item["Data"].ToString()).ToString("dd/MM/yyyy");
                        _queryResult.Debito = item["Debito"].ToString().PadLeft(8, '0');
                        _queryResult.Credito = item["Credito"].ToString();
                        _queryResult.Valor = decimal.Parse(item["Valor"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands).ToString("F2", CultureInfo.InvariantCulture);
                        _queryResult.Historico = item["Historico"].ToString().Replace("\t", "").Replace("\r", "").Replace("\n", "").Replace("|", "-");
                        _queryResult.Fixo = item["Fixo"].ToString();
                        list.Add(_queryResult);
                        _queryResult = new GarravioModel();
                    }
                }
            }

            _queryResult = new GarravioModel();

            using (SqlCommand cmd11 = new SqlCommand(_query.GetMovimentacoesTransferenciasQuery(_dataIni, _dataFim, _empresa), Program.strConn1))
            {
                errorsList.Add("---------------Movimentações avulsas---------------");
                DataTable resultQueryTable = new DataTable();
                resultQueryTable.Load(cmd11.ExecuteReader());
                foreach (DataRow item in resultQueryTable.Rows)
                {
                    // Transfers use the same both-or-nothing check as the loose movements above,
                    // keyed by the cash account description.
                    if (string.IsNullOrEmpty(item["Debito"].ToString()) || string.IsNullOrEmpty(item["Credito"].ToString()))
                    {
                        errorsList.Add("Não foi encontrado conta de exportação configurado para a conta de caixa " + item["DescContaCaixa"].ToString().Trim() + ". Por favor, verifique!");
                    }
                    else
                    {
                        _queryResult.Data = DateTime.Parse(item["Data"].ToString()).ToString("dd/MM/yyyy");
                        _queryResult.Debito = item["Debito"].ToString().PadLeft(8, '0');
                        _queryResult.Credito = item["Credito"].ToString();
                        _queryResult.Valor = decimal.Parse(item["Valor"].ToString(), NumberStyles.Float | NumberStyles.AllowThousands).ToString("F2", CultureInfo.InvariantCulture);
                        _queryResult.Historico = item["Historico"].ToString().Replace("\t", "").Replace("\r", "").Replace("\n", "").Replace("|", "-");
                        _queryResult.Fixo = item["Fixo"].ToString();
                        list.Add(_queryResult);
                        _queryResult = new GarravioModel();
                    }

                }
            }
            

            _queryResult = new GarravioModel();

            // errorsList always starts with 13 fixed lines: the company banner plus the 12 section
            // banners. A count of exactly 13 means no row lacked a mapping, so nothing is kept.
            // Any count above 13 carries the whole block, banners included, into _errorsList.
            // Adding or removing a section banner means changing this number.
            _errorsList.AddRange(errorsList.Count > 13 ? errorsList : new List<string>());

            return list;
        }

        /// <summary>
        /// Every row failing the check adds one message. They are all thrown together in one
        /// exception, so the user sees every code to configure at once. Start shows that text and
        /// exports nothing.
        /// </summary>
        public void ValidateServiceConfig()
        {
            string results = "";
            using (SqlCommand cmd11 = new SqlCommand(_query.GetValidaEntidadeQuery(), Program.strConn1))
            {
                DataTable resultQueryTable = new DataTable();
                resultQueryTable.Load(cmd11.ExecuteReader());
                foreach (DataRow item in resultQueryTable.Rows)
                {
                    if (item["Descreve"] == null)
                        results += string.Format("É necessário configurar o centro de resultados para a retenção de {0}. Entre em contato com o suporte! \n\r", item["Codigo"]);
                }
            }
            // Only thrown when at least one row failed the check; an empty result lets the export
            // continue.
            if (!string.IsNullOrEmpty(results))
                throw new Exception(results);
        }

        public void SaveSheet(List<GarravioModel> list)
        {
            // Data starts at row 2 because row 1 holds the headers from CreateSheet.
            int row = 2;

            foreach (GarravioModel item in list)
            {
                _worksheet.Cells[row, 1].Value = item.Data;
                _worksheet.Cells[row, 1].Style.Numberformat.Format = "dd/MM/yyyy";
                _worksheet.Cells[row, 2].Value = item.Debito;
                _worksheet.Cells[row, 3].Value = item.Credito;
                _worksheet.Cells[row, 4].Value = item.Valor;
                _worksheet.Cells[row, 5].Value = item.CodHistoricoPadrao;
                _worksheet.Cells[row, 6].Value = item.Historico;
                _worksheet.Cells[row, 7].Value = item.Fixo;

                row++;
            }

            // The file name is built from the run day and the company, e.g. company 7 gives
            // "ExportacaoGarravio_<dd-MM-yyyy>_empresa7.xls". Dashes are used because '/' cannot
            // appear in a file name. A second run for the same company on the same day replaces
            // the earlier file.
            string filePath = Funcoes.getPathFiles() + "\\ExportacaoGarravio_" + DateTime.Now.ToString("dd-MM-yyyy") + "_empresa" +  _empresa.ToString() +".xls";
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            // The whole package is serialized at this point. Nothing is written to disk before
            // this line.
            File.WriteAllBytes(filePath, _excelPackage.GetAsByteArray());
        }

        /// <summary>
        /// Returns the accumulated list itself, not a copy, so changes by the caller affect what
        /// Start shows.
        /// </summary>
        public List<string> GetErrors()
        {
            return _errorsList;
        }
    }
}
