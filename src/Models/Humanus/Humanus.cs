/*
 * Exports INSS totals from service invoices into the Humanus database and writes a log of what was
 * exported and what failed. geraArquivoExportacao resets the static lists and calls getDados,
 * which reads notes through RetornaSqlHumanus and groups them by the Humanus company-client pair
 * configured on each client. It then calls atualizaDadosHumanus, which writes each total with one
 * UPDATE per pair, and finally gerarRelatorioExportacao, which writes the log through the add*
 * helpers. The static lists are shared state: getDados and atualizaDadosHumanus append to them and
 * the report reads them, so they only line up when that order follows the reset.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Security.AccessControl;
using System.Windows.Forms;
using System.IO;
using System.Text;

namespace NorsaLor.Models.Humanus
{
    public class Humanus
    {
        /// <summary>
        /// Sum of TINSS over every note grouped into this Humanus pair; formataValor turns it into
        /// the text sent to the UPDATE and written to the log.
        /// </summary>
        public decimal INSS;
        /// <summary>
        /// Humanus company code kept as the raw text before the dash in the client configuration;
        /// it is parsed back with Convert.ToInt32 when grouping and by the Int parameter on update.
        /// </summary>
        public string EmpresaHumanus;
        /// <summary>
        /// Humanus client code taken from after the dash; in clientesSemEmpresa entries it holds
        /// the service client code instead.
        /// </summary>
        public int ClienteHumanus;
        /// <summary>
        /// One entry per note folded into this pair. getDados always creates it with one element,
        /// so atualizaDadosHumanus can read index 0; it stays null for clientesSemEmpresa entries.
        /// </summary>
        public List<SubItemService> ClienteService;

        /// <summary>
        /// Per-note detail written under each exported pair in the log.
        /// </summary>
        public struct SubItemService
        {
            public int clienteService;
            public int empresaService;
            public int codNFS;
            public decimal inssNota;
        }

        /// <summary>
        /// Result and error lists shared between the steps of an export; geraArquivoExportacao
        /// recreates them before each run, and insertions check for an existing entry first.
        /// </summary>
        public static List<Humanus> clientesSemEmpresa = new List<Humanus>();
        public static List<int> empresasSemConfiguracao = new List<int>();
        public static List<int> clientesSemConfiguracao = new List<int>();
        public static List<int> clientesErroConfiguracao = new List<int>();
        public static List<string> clientesErroUpdate = new List<string>();
        public static List<string> clienteNaoEncontradoHumanus = new List<string>();
        /// <summary>
        /// Pairs read by getDados; atualizaDadosHumanus replaces it with only the pairs whose
        /// UPDATE touched a row.
        /// </summary>
        public static List<Humanus> dados = new List<Humanus>();

        /// <summary>
        /// Returns the timestamped path built below when the update step runs. It returns "" when
        /// there is nothing to export, when the Humanus settings are missing or when any exception
        /// occurs; each exit path closes the progress bar and shows a MessageBox.
        /// </summary>
        public static String geraArquivoExportacao(List<int> codigoEmpresa,DateTime dataInicial,DateTime dataFinal)
        {
            try
            {
                string _outFilePath = Funcoes.getPathFiles();
                _outFilePath += "HumanusINSS" + DateTime.Now.ToString("ddMMyyHHmmss") + ".txt";

                // Reset before getDados so the lists carry no entries from an earlier export in
                // the same process.
                clientesSemEmpresa = new List<Humanus>();
                empresasSemConfiguracao = new List<int>();
                clientesSemConfiguracao = new List<int>();
                clientesErroConfiguracao = new List<int>();
                clientesErroUpdate = new List<string>();
                clienteNaoEncontradoHumanus = new List<string>();

                dados = getDados(codigoEmpresa, dataInicial, dataFinal);
                // Progress range is the number of pairs; atualizaDadosHumanus advances it once per
                // pair.
                Funcoes.progressStart(dados.Count);

                // Stops early only when getDados found no pairs and recorded no configuration
                // problem. The two update lists are still empty here because only
                // atualizaDadosHumanus fills them. If only errors exist, the run continues so they
                // reach the log.
                if (!dados.Any())
                    if(!clientesSemEmpresa.Any())
                        if(!empresasSemConfiguracao.Any())
                            if(!clientesSemConfiguracao.Any())
                                if(!clientesErroConfiguracao.Any())
                                {
                                    MessageBox.Show("Não há dados para os filtros informados.");
                                    Funcoes.progressFinish();
                                    return "";
                                }

                // False only when both Humanus settings are empty; failures on individual pairs
                // still give true and end up in the log.
                if (atualizaDadosHumanus(dados))
                {
                    // dados is read again here, after atualizaDadosHumanus reassigned it, so the
                    // log and the count in the message cover only pairs whose UPDATE affected a
                    // row.
                    string relatorio = gerarRelatorioExportacao(codigoEmpresa, dataInicial, dataFinal, dados,clientesSemEmpresa, empresasSemConfiguracao, clientesSemConfiguracao, clientesErroConfiguracao, clientesErroUpdate,clienteNaoEncontradoHumanus);
                    Funcoes.progressFinish();
                    MessageBox.Show(string.Format("Exportação realizada com sucesso, {0} clientes exportados!\nVerifique o log das alterações em:{1}", dados.Count,relatorio));
                    return _outFilePath;
                }
                else
                {
                    MessageBox.Show("Não foi possível atualizar os dados no sistema Humanus verifique as configurações.");
                    Funcoes.progressFinish();
                    return "";
                }

            }
            catch (Exception exportacaoEx)
            {
                // Exceptions from getDados and atualizaDadosHumanus arrive here carrying only
                // their message.
                MessageBox.Show(exportacaoEx.Message);
                Funcoes.progressFinish();
                return "";
            }
        }

        /// <summary>
        /// Reads one row per note and folds the rows into Humanus pairs; rows that can't be mapped
        /// are sorted into the shared error lists instead.
        /// </summary>
        public static List<Humanus> getDados(List<int> empresasSelecionadas, DateTime dataInicial, DateTime dataFinal)
        {
            try
            {
                // Company codes are joined as text, e.g. [1, 4] gives "1,4", which is pasted into
                // the IN clause; the dates travel as parameters.
                string empresas = string.Join(",", empresasSelecionadas);

                List<Humanus> humanusList = new List<Humanus>();

                using (SqlCommand cmdHumanus = new SqlCommand(RetornaSqlHumanus(empresas), Funcoes.connBanco))
                {
                    cmdHumanus.Parameters.AddWithValue("@DataInicial", dataInicial);
                    cmdHumanus.Parameters.AddWithValue("@DataFinal", dataFinal);

                    using (SqlDataReader dr = cmdHumanus.ExecuteReader())
                        while (dr.Read())
                        {
                            // ContaExportacao holds the client's configuration as
                            // semicolon-separated "company-client" entries, e.g. "3-120;5-77";
                            // ISNULL in the query turns missing values into "".
                            string dadosHumanus = dr["ClienteHumanus"].ToString().Trim();

                            if (!string.IsNullOrEmpty(dadosHumanus))
                            {
                                // EstabelecimentoFortes of the note's company is the Humanus
                                // company the note belongs to. A value Convert.ToInt32 can't parse
                                // throws out of the read loop into the outer catch.
                                if (!string.IsNullOrEmpty(dr["EmpresaHumanus"].ToString()))
                                {
                                    List<string> empresasHumanus = dadosHumanus.Split(';').ToList();
                                    int codigoEmpresaHumanusNota = Convert.ToInt32(dr["EmpresaHumanus"].ToString());

                                    //Variável usada para poder ter a opção de pegar a empresa configurada com o codigo da empresa da nota
                                    bool configuracaoEncontrada = false;

                                    // Picks the entry whose company matches the note's Humanus
                                    // company: with "3-120;5-77" and note company 5, the row goes
                                    // to pair 5-77. Entries after the match are still parsed, so a
                                    // bad later entry can list the client under configuration
                                    // errors even though the row was exported.
                                    empresasHumanus.ForEach(config =>
                                    {
                                        // Empty pieces, such as the one after a trailing ";", are
                                        // skipped without error.
                                        if (string.IsNullOrEmpty(config.Trim()))
                                        {
                                            return;
                                        }

                                        // Only the first dash splits the entry. "3-1-2" gives
                                        // "1-2" for the client, which fails to convert and lands
                                        // in the catch below; "-5" gives an empty company, which
                                        // also fails.
                                        int idPosicaoTraco = config.IndexOf("-");
                                        
                                        if (idPosicaoTraco >= 0)
                                        {
                                            try
                                            {
                                                int codigoClienteHumanus = Convert.ToInt32(config.Substring(idPosicaoTraco + 1));
                                                int codigoEmpresaHumanusCliente = Convert.ToInt32(config.Substring(0, idPosicaoTraco));

                                                // A zero in either code counts as a configuration
                                                // error for the service client, and the entry is
                                                // dropped.
                                                if(codigoClienteHumanus == 0 || codigoEmpresaHumanusCliente == 0)
                                                {
                                                    int codCliente = Convert.ToInt32(dr["Cliente"]);
                                                    if (!clientesErroConfiguracao.Any(c => c == codCliente))
                                                    {
                                                        clientesErroConfiguracao.Add(codCliente);
                                                    }
                                                    return;
                                                }

                                                //Validação para só retornar valor da empresa separada por ; que bate com a empresa informada na Nota
                                                if (codigoEmpresaHumanusCliente == codigoEmpresaHumanusNota && !configuracaoEncontrada)
                                                {

                                                    //Variável setada como true para que o sistema saiba que já encontrou uma configuração caso tenha mais de uma
                                                    //Se encontrar mais de uma ele pega somente a primeira configuração
                                                    configuracaoEncontrada = true;

                                                    // Notes from different service clients or companies
                                                    // that map to the same Humanus pair share one
                                                    // object. E.g. notes with TINSS 100.00 and 50.50,
                                                    // both mapped to 5-77, give INSS 150.50 and two
                                                    // sub-items.
                                                    int indexValor = humanusList.FindIndex(h => h.ClienteHumanus == codigoClienteHumanus && Convert.ToInt32(h.EmpresaHumanus) == codigoEmpresaHumanusCliente);
                                                    if (indexValor > -1)
                                                    {
                                                        humanusList[indexValor].INSS = humanusList[indexValor].INSS + Convert.ToDecimal(Funcoes.dbNull(dr, "TINSS"));
                                                        humanusList[indexValor].ClienteService.Add(new SubItemService()
                                                        {
                                                            clienteService = Convert.ToInt32(dr["Cliente"]),
                                                            empresaService = Convert.ToInt32(dr["Empresa"]),
                                                            codNFS = Convert.ToInt32(dr["NúmeroNota"]),
                                                            inssNota = Convert.ToDecimal(dr["TINSS"])
                                                        });
                                                    }
                                                    else
                                                    {
                                                        // First note for this pair. EmpresaHumanus keeps the
                                                        // raw text before the dash, so " 5" keeps its space,
                                                        // while the comparison above parses it to 5.
                                                        humanusList.Add(new Humanus()
                                                        {
                                                            ClienteHumanus = codigoClienteHumanus,
                                                            EmpresaHumanus = config.Substring(0, idPosicaoTraco),
                                                            INSS = Convert.ToDecimal(Funcoes.dbNull(dr, "TINSS")),
                                                            ClienteService = new List<SubItemService>()
                                                            {
                                                                new SubItemService()
                                                                {
                                                                    clienteService = Convert.ToInt32(dr["Cliente"]),
                                                                    empresaService = Convert.ToInt32(dr["Empresa"]),
                                                                    codNFS = Convert.ToInt32(dr["NúmeroNota"]),
                                                                    inssNota = Convert.ToDecimal(dr["TINSS"])
                                                                }
                                                            }
                                                        });
                                                    }
                                                }
                                            }
                                            catch (Exception)
                                            {
                                                // Any parse or conversion failure for this entry
                                                // flags the service client once and moves on to the
                                                // next entry.
                                                int codCliente = Convert.ToInt32(dr["Cliente"]);
                                                if (!clientesErroConfiguracao.Any(c => c == codCliente))
                                                {
                                                    clientesErroConfiguracao.Add(codCliente);
                                                }
                                            };
                                        }
                                        else
                                        {
                                            // An entry with no dash is a configuration error.
                                            int codCliente = Convert.ToInt32(dr["Cliente"]);
                                            if (!clientesErroConfiguracao.Any(c => c == codCliente))
                                            {
                                                clientesErroConfiguracao.Add(codCliente);
                                            }
                                        }
                                    });
                                    // No entry matched the note's Humanus company, including when
                                    // every entry was invalid. The client is listed once, with the
                                    // first company seen for it, and the note is left out of the
                                    // export.
                                    if (!configuracaoEncontrada)
                                    {
                                        int codCliente = Convert.ToInt32(dr["Cliente"]);
                                        if (!clientesSemEmpresa.Any(c => c.ClienteHumanus == codCliente))
                                        {
                                            clientesSemEmpresa.Add(new Humanus()
                                            {
                                                ClienteHumanus = codCliente,
                                                EmpresaHumanus = codigoEmpresaHumanusNota.ToString()
                                            });
                                        }
                                    }

                                }
                                else
                                {
                                    // The note's company has no Humanus code, so it is recorded by
                                    // its service company code.
                                    int codEmpresa = Convert.ToInt32(dr["Empresa"]);
                                    if (!empresasSemConfiguracao.Any(e => e == codEmpresa))
                                    {
                                        empresasSemConfiguracao.Add(codEmpresa);
                                    }
                                }
                            }
                            else
                            {
                                // The client has no Humanus configuration at all.
                                if (!clientesSemConfiguracao.Any(v => v == Convert.ToInt32(dr["Cliente"])))
                                {
                                    clientesSemConfiguracao.Add(Convert.ToInt32(dr["Cliente"]));
                                }
                            }
                        }
                }
                return humanusList;
            }
            catch (Exception exportacaoEx)
            {
                // Rethrown with only the message, which geraArquivoExportacao shows to the user.
                throw new Exception(exportacaoEx.Message);
            }
        }

        /// <summary>
        /// Returns one row per note, grouped by client, company and note number, with TINSS = sum
        /// of VINSS + RetComINSS. Filters keep status 'A', the chosen companies, an emission date
        /// between both bounds inclusive, clients without the NãoGuias flag, and notes with
        /// non-zero DINSS and positive VINSS.
        /// </summary>
        private static string RetornaSqlHumanus(string empresas)
        {
            string queryHumanus = @"SELECT 
                    nfs.Cliente, 
                    nfs.Empresa, 
                    nfs.NúmeroNota,
                    ISNULL(emp.EstabelecimentoFortes,'') EmpresaHumanus, 
                    ISNULL(cli.ContaExportacao,'') ClienteHumanus,
                    SUM(Isnull(nfs.VINSS, 0) + Isnull(nfs.RetComINSS, 0)) As TINSS
            FROM NotasFiscaisSaída nfs
            INNER JOIN Clientes cli ON(cli.codCliente = nfs.Cliente)
            INNER JOIN Empresas emp ON (emp.CodEmpresa = nfs.Empresa)
            WHERE nfs.Status = 'A'
                AND nfs.Empresa IN(" + empresas + @")
                AND nfs.DataEmissão >= @DataInicial
                AND nfs.DataEmissão <= @DataFinal
                AND ISNULL(cli.NãoGuias, 0) = 0
                AND ISNULL(nfs.DINSS, 0) <> 0 AND ISNULL(nfs.VINSS, 0) > 0
            GROUP BY 
                nfs.Cliente, 
                nfs.Empresa,
                nfs.NúmeroNota,
                ISNULL(emp.EstabelecimentoFortes,''), 
                ISNULL(cli.ContaExportacao,'')";



            return queryHumanus;
        }

        /// <summary>
        /// Writes the log and returns its path. The name is timestamped to the second and an
        /// existing file is appended to, so two runs in the same second share one file. Sections
        /// appear in a fixed order, each error section only when its list has entries, while the
        /// "ERROS" heading is always written.
        /// </summary>
        public static string gerarRelatorioExportacao(List<int> codigoEmpresa,DateTime dataInicial,DateTime dataFinal, List<Humanus> clientesExportados, List<Humanus> clientesSemEmpresa,List<int> empresasSemConfiguracao,List<int> clientesSemConfiguracao, List<int> clientesErroConfiguracao, List<string> clientesErroUpdate, List<string> clienteNaoEncontradoHumanus)
        {
            var arquivoRelatorio = Funcoes.getPathFiles();
            arquivoRelatorio += "LogExportacaoHumanus_" + DateTime.Now.ToString("ddMMyyHHmmss") + ".txt";

            using (StreamWriter sw = new StreamWriter(arquivoRelatorio, File.Exists(arquivoRelatorio), System.Text.Encoding.Default))
            {
                addCabecalho(sw,String.Join(",",codigoEmpresa),dataInicial,dataFinal);

                addValoresExportados(sw,clientesExportados);

                sw.WriteLine("ERROS");

                if (clientesSemEmpresa.Any())
                {
                    addClientesSemEmpresa(sw,clientesSemEmpresa);
                }

                if(empresasSemConfiguracao.Any())
                {
                    addEmpresasSemConfiguracao(sw,empresasSemConfiguracao);
                }

                if(clientesSemConfiguracao.Any())
                {
                    addClientesSemConfiguracao(sw, clientesSemConfiguracao);
                }

                if (clientesErroConfiguracao.Any())
                {
                    addClientesErroConfiguracao(sw, clientesErroConfiguracao);
                }

                if(clienteNaoEncontradoHumanus.Any())
                {
                    addClientesNaoEncontrados(sw, clienteNaoEncontradoHumanus);
                }

                if (clientesErroUpdate.Any())
                {
                    addClientesErroUpdate(sw, clientesErroUpdate);
                }
            }

            return arquivoRelatorio;
        }

        private static void addCabecalho(StreamWriter sw,String empresas,DateTime dataInicial,DateTime dataFinal)
        {
            sw.WriteLine(string.Format("Exportação Humanus: {0}",DateTime.Now));
            sw.WriteLine("Empresas: " + empresas);
            // The period line carries an extra NewLine, leaving a blank line before the exported
            // values.
            sw.WriteLine(@"Período: " + dataInicial.ToString("dd/MM/yyyy") + " até " + dataFinal.ToString("dd/MM/yyyy") + sw.NewLine);
        }

        /// <summary>
        /// Writes one header line per pair followed by one "&gt; " line per note, e.g.
        /// "5|77|150.50" then "&gt; 812|0003|4521|100.00".
        /// </summary>
        private static void addValoresExportados(StreamWriter sw, List<Humanus> clientesExportados)
        {
            sw.WriteLine("Valores Exportados");
            sw.WriteLine("EMP | CLI | INSS");
            sw.WriteLine("> CODCLI | EMPCLI | NFS | INSSNOTA");
            // EmpresaHumanus is text, so ordering is by string and "10" sorts before "9".
            clientesExportados.OrderBy(h=>h.EmpresaHumanus).ThenBy(h=>h.ClienteHumanus).ToList().ForEach(h =>
            {
                sw.WriteLine(string.Format("{0}|{1}|{2}", h.EmpresaHumanus, h.ClienteHumanus, formataValor(h.INSS)));
                h.ClienteService.ForEach(c => {
                    sw.WriteLine(string.Format("> {0}|{1}|{2}|{3}",c.clienteService,c.empresaService.ToString().PadLeft(4,'0'),c.codNFS,formataValor(c.inssNota)));
                });
            });

            sw.WriteLine("");
        }

        /// <summary>
        /// Each line pads the service client to 6 digits and the Humanus company to 2, e.g. 123 and
        /// "5" give "000123|05".
        /// </summary>
        private static void addClientesSemEmpresa(StreamWriter sw, List<Humanus> clientesSemEmpresa)
        {
            sw.WriteLine("CLIENTES SEM EMPRESA ESPECIFICA HUMANUS");
            sw.WriteLine("CLIENTES SERVICE | EMPRESA HUMANUS ");

            clientesSemEmpresa.ForEach(h =>
            {
                sw.WriteLine(h.ClienteHumanus.ToString().PadLeft(6,'0') + "|" + h.EmpresaHumanus.ToString().PadLeft(2,'0'));
            });
        }

        private static void addEmpresasSemConfiguracao(StreamWriter sw, List<int> empresasSemConfiguracao)
        {
            sw.WriteLine("EMPRESAS NÃO CONFIGURADAS");
            empresasSemConfiguracao.ForEach(e =>
            {
                sw.WriteLine(e.ToString().PadLeft(4, '0'));
            });
        }
        private static void addClientesSemConfiguracao(StreamWriter sw, List<int> clientesSemConfiguracao)
        {
            sw.WriteLine("CLIENTES NÃO CONFIGURADOS");
            clientesSemConfiguracao.ForEach(c =>
            {
                sw.WriteLine(c.ToString().PadLeft(6, '0'));
            });
        }
        private static void addClientesErroConfiguracao(StreamWriter sw, List<int> clientesErroConfiguracao)
        {
            sw.WriteLine("CLIENTES COM ERRO NA CONFIGURACAO");
            clientesErroConfiguracao.ForEach(c =>
            {
                sw.WriteLine(c.ToString());
            });
        }

        /// <summary>
        /// Entries hold "client-company" plus a newline and the exception message, so each error
        /// spans at least two lines; PadLeft only changes texts shorter than six characters.
        /// </summary>
        private static void addClientesErroUpdate(StreamWriter sw, List<string> clientesErroUpdate)
        {
            sw.WriteLine("CLIENTES COM ERRO NO MOMENTO DE ATUALIZAR NO BD HUMANUS");
            clientesErroUpdate.ForEach(c =>
            {
                sw.WriteLine(c.ToString().PadLeft(6, '0'));
            });
        }

        /// <summary>
        /// Entries are "serviceClient|humanusClient-humanusCompany", as built by
        /// atualizaDadosHumanus.
        /// </summary>
        private static void addClientesNaoEncontrados(StreamWriter sw, List<string> clientesNaoEncontrados)
        {
            sw.WriteLine("CLIENTES NÃO ENCONTRADOS NO BD HUMANUS");
            sw.WriteLine("CLIENTE SERVICE | CONFIGURACAO HUMANUS");
            clientesNaoEncontrados.ForEach(c =>
            {
                sw.WriteLine(c);
            });
        }

        /// <summary>
        /// Sends one UPDATE per pair to the Humanus GPRS table through the main connection. It
        /// returns false only when both settings are empty; otherwise it returns true even if every
        /// pair failed, with failures recorded in clienteNaoEncontradoHumanus or
        /// clientesErroUpdate.
        /// </summary>
        private static bool atualizaDadosHumanus(List<Humanus> listaHumanus)
        {
            try
            {
                SqlConnection cnn = Funcoes.connBanco;

                List<Humanus> temp = new List<Humanus>();

                Properties.Settings settingsServico = new Properties.Settings();
                // These settings give the linked server and database names, which are concatenated
                // into the SQL text rather than passed as parameters.
                string bd_linkedServer = settingsServico.bdLinkedServerHm;
                string bd_nome = settingsServico.bdNomeHm;

                if(String.IsNullOrEmpty(bd_linkedServer) && String.IsNullOrEmpty(bd_nome))
                {
                    return false;
                }

                for (int i = 0; i < listaHumanus.Count; i++)
                {
                    Humanus humanusInss = listaHumanus[i];

                    // Only the table name is built from settings; the value, company and client go
                    // as parameters.
                    StringBuilder strComandoHumanus = new StringBuilder()
                    .AppendLine("UPDATE " + bd_linkedServer + ".." + bd_nome + ".GPRS SET grpVAlorRet=@inssValor WHERE GRPCODEMPRESA = @empresa AND GRPCODGRPS = @cliente");

                    using (SqlCommand cmdHumanus = new SqlCommand(strComandoHumanus.ToString(), cnn))
                    {
                        // The amount is sent as text from formataValor. empresa is an Int
                        // parameter holding the EmpresaHumanus string, converted when the command
                        // runs, so text that isn't a number fails there and is caught below.
                        cmdHumanus.Parameters.AddWithValue("@inssValor", formataValor(humanusInss.INSS));
                        cmdHumanus.Parameters.Add("@empresa", System.Data.SqlDbType.Int).Value = humanusInss.EmpresaHumanus;
                        cmdHumanus.Parameters.Add("@cliente", System.Data.SqlDbType.Int).Value = humanusInss.ClienteHumanus;
                        try
                        {
                            // Zero rows means no GPRS row exists for this company and client code.
                            // The entry uses the first note's service client, e.g. "812|77-5";
                            // index 0 exists because getDados always creates ClienteService with
                            // one item.
                            if (cmdHumanus.ExecuteNonQuery() == 0)
                            {

                                string txtErro = humanusInss.ClienteService[0].clienteService + "|" + humanusInss.ClienteHumanus + "-" + humanusInss.EmpresaHumanus;

                                if (!clienteNaoEncontradoHumanus.Any(c => c.Equals(txtErro)))
                                {
                                    clienteNaoEncontradoHumanus.Add(txtErro);
                                }
                                
                            }
                            else
                            {
                                // Only pairs that updated a row are kept for the report.
                                temp.Add(humanusInss);
                            }
                        }
                        catch (Exception exportacaoEx)
                        {
                            // On a failed UPDATE the pair and the exception message are recorded,
                            // and the loop continues with the next pair.
                            if(!clientesErroUpdate.Any(c => c == humanusInss.ClienteHumanus + "-" + humanusInss.EmpresaHumanus))
                            {
                                clientesErroUpdate.Add(humanusInss.ClienteHumanus + "-" + humanusInss.EmpresaHumanus + "\n" + exportacaoEx.Message);
                            }
                        };
                    }

                    // Advances the progress bar started with dados.Count, once per pair whether it
                    // succeeded or not.
                    Funcoes.progressIncrement();
                }

                // Replaces the shared dados so the caller reports only the pairs kept above.
                dados = temp;

                return true;

            }
            catch (Exception exportacaoEx)
            {
                throw new Exception(exportacaoEx.Message);
            }
        }

        /// <summary>
        /// Formats to two decimals using the current culture, then normalizes the separators. With
        /// a culture that writes 1234.5 as "1.234,50" (group '.', decimal ','), removing '.' and
        /// turning ',' into '.' gives "1234.50". The result depends on the culture's separators.
        /// </summary>
        private static string formataValor(decimal valor)
        {
            return valor.ToString("N2").Replace(".", "").Replace(',', '.');
        }
    }
}
