/*
 * Writes a pipe-delimited export of a company's fiscal documents for a period.
 * geraArquivoExportacao resets the static state and calls getDados, which reads the company's
 * settings and loads received-service, issued-service, merchandise and RDD notes. It then writes
 * records in a fixed order: CAB, PAR, GRP, UND, NOP, PRO with OUM, ESI, DSS, NFM, RDD and finally
 * TRA. Each add method writes one line, bumps the static line counter and may call child writers
 * for items, instalments and their movements. Messages collected in the static mensagemErro are
 * checked after loading and again after writing; a non-empty one makes the export report it and
 * return an empty path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Data.SqlClient;
using NorsaLor.Models.Fortes;
using System.Globalization;

namespace NorsaLor.Models
{
    /// <summary>
    /// Instances only carry the data getDados loads for one export; all writing is done by static
    /// methods that receive the StreamWriter and the company flags as arguments.
    /// </summary>
    public class FortesFiscal
    {
        /// <summary>
        /// Filled by ParticipantesDoc.listaDadosParticipantes from codigoParticipantes and written
        /// as PAR records before anything else but the header.
        /// </summary>
        private List<ParticipantesDoc> arrParticipantes = new List<ParticipantesDoc>();
        /// <summary>
        /// Written as UND records right after the single GRP record.
        /// </summary>
        private List<Produtos.UnidadeMedida> arrUnidadesMendida = new List<Produtos.UnidadeMedida>();
        private List<Produtos> arrProdutos = new List<Produtos>();
        /// <summary>
        /// Received-service notes, each written as an ESI block.
        /// </summary>
        private List<NotasFiscais> arrNotasEntradaServico = new List<NotasFiscais>();
        /// <summary>
        /// Issued-service notes, each written as a DSS block.
        /// </summary>
        private List<NotasFiscais> arrNotasSaidaServico = new List<NotasFiscais>();
        /// <summary>
        /// Merchandise notes. One containing any item with cfop 9999 is skipped when writing,
        /// although getDados has already collected its participant and its NOP.
        /// </summary>
        private List<NotasFiscais> arrNotasMercadoria = new List<NotasFiscais>();
        /// <summary>
        /// Notes from NotasFiscais.preencheRDD, each written as an RDD line followed by an FDD
        /// block when it has instalments.
        /// </summary>
        private List<NotasFiscais> arrRDD = new List<NotasFiscais>();
        /// <summary>
        /// Distinct NOP entries derived from the merchandise notes' cfop; an entry with codigo 0 is
        /// never added.
        /// </summary>
        private List<NOP> arrNop = new List<NOP>();
        /// <summary>
        /// Participant code of every loaded note in load order, duplicates included, since getDados
        /// adds one per note without checking.
        /// </summary>
        private List<int> codigoParticipantes = new List<int>();

        /// <summary>
        /// Read from ContaExportacao; addCAB pads it to four digits, so 7 becomes 0007.
        /// </summary>
        private int codFortes;
        /// <summary>
        /// Read from SimplesFederal and passed down as optanteSimples or simples. It switches
        /// between the CST and CSOSN columns, picks regime code 7 or 1, and decides whether X
        /// records follow movements.
        /// </summary>
        private bool empresaSimples;
        /// <summary>
        /// Read from EstabelecimentoFortes and padded to four digits in the ESI, DSS, NFM and RDD
        /// lines and in the X records.
        /// </summary>
        private int codigoEstabelecimento;
        /// <summary>
        /// True when TipoLucro is 0; only addRDD reads it, to put 2 in the last field.
        /// </summary>
        private bool lucroPresumido;
        /// <summary>
        /// True only when LucroRealCumulativo is set and TipoLucro is 0, so it implies
        /// lucroPresumido; it reaches validaCSTs through addNFM and addPNM.
        /// </summary>
        private bool lucroRealCumulativo;
        public static List<int> codProdutos = new List<int>();
        public static List<string> uniMedidas = new List<string>();

        /// <summary>
        /// The line counter is static and grows with every record written across all the add
        /// methods. addTRA resets it, and so does the start of every export.
        /// </summary>
        private static int quantidadeLinhas;
        /// <summary>
        /// Start and end of the header period. geraArquivoExportacao sets them to the requested
        /// range, ValidaDataCabecalho can widen them, and addCAB writes them.
        /// </summary>
        private static DateTime dataInicialCabecalho;
        private static DateTime dataFinalCabecalho;
        /// <summary>
        /// mensagemErro is static and accumulates messages during data loading and writing. The
        /// export clears it when it starts and after reporting.
        /// </summary>
        public static string mensagemErro = "";

        /// <summary>
        /// Money fields use "F2" with this culture, so the decimal separator is a dot whatever the
        /// machine's culture: 1234.5 is written as 1234.50.
        /// </summary>
        private static CultureInfo ci = new CultureInfo("en-US");

        /// <summary>
        /// Returns the full path of the new file on success. It returns an empty string when
        /// loading or writing left messages or when an exception was thrown. Every outcome is also
        /// shown in a MessageBox.
        /// </summary>
        public static string geraArquivoExportacao(int codigoEmpresa, DateTime dataInicial, DateTime dataFinal)
        {
            try
            {
                string caminhoArq = Funcoes.getPathFiles();
                // The timestamp goes down to the second, and the writer below opens in append mode
                // when the file already exists, so two exports started in the same second write
                // into one file.
                caminhoArq += "FortesFiscal" + DateTime.Now.ToString("ddMMyyHHmmss") + ".fs";

                // Set before loading, so that any ValidaDataCabecalho call made during this run
                // compares against this run's range and not the previous run's.
                dataInicialCabecalho = dataInicial;
                dataFinalCabecalho = dataFinal;
                // A run that failed part way leaves the statics filled, so they are reset here.
                quantidadeLinhas = 0;
                mensagemErro = "";
                uniMedidas = new List<string>();
                codProdutos = new List<int>();

                FortesFiscal dados = FortesFiscal.getDados(codigoEmpresa, dataInicial, dataFinal);

                // Checked before the file is opened, so a loading error leaves no file behind.
                if (mensagemErro != "")
                {
                    MessageBox.Show(mensagemErro + "O arquivo não pode ser gerado corretamente.");
                    mensagemErro = "";
                    return "";
                }

                // Geração do arquivo
                using (StreamWriter sw = new StreamWriter(caminhoArq, File.Exists(caminhoArq)))
                {
                    // addCAB runs after getDados, so the header's period fields carry the window
                    // as it stands after loading.
                    addCAB(sw, dados.codFortes, dataInicial, dataFinal);

                    foreach (var x in dados.arrParticipantes)
                    {
                        addPAR(sw, x);
                        // DoEvents lets the form process pending messages between records while
                        // the whole export runs on the calling thread.
                        Application.DoEvents();
                    }

                    // Exactly one GRP line is written ahead of the units, however many units there
                    // are, including none.
                    addGRP(sw);
                    foreach (var x in dados.arrUnidadesMendida)
                    {
                        addGPR(sw, x);
                        Application.DoEvents();
                    }

                    // NOP lines come before PRO and the notes. Each NFM line later carries a NOP
                    // code, which matches one of these lines unless its cfop has no mapping.
                    dados.arrNop.ForEach(nop =>
                    {
                        addNOP(sw, nop);
                    });

                    foreach (var x in dados.arrProdutos)
                    {
                        addPRO(sw, x, dados.empresaSimples);
                        Application.DoEvents();
                    }

                    foreach (var x in dados.arrNotasEntradaServico)
                    {
                        addESI(sw, x, dados.codigoEstabelecimento, dados.empresaSimples);
                        Application.DoEvents();
                    }
                    foreach (var x in dados.arrNotasSaidaServico)
                    {
                        addDSS(sw, x, dados.codigoEstabelecimento, dados.empresaSimples);
                        Application.DoEvents();
                    }
                    foreach (var x in dados.arrNotasMercadoria)
                    {
                        // A note with any item whose cfop is 9999 produces no lines at all, not
                        // even the NFM line.
                        if (x.arrItensNota.Where(i => i.cfop == "9999").Count() == 0)
                        {
                            FortesFiscal.addNFM(sw, x, dados.codigoEstabelecimento, dados.empresaSimples, dados.lucroRealCumulativo);
                        }

                        Application.DoEvents();
                    }
                    dados.arrRDD.ForEach(x =>
                    {
                        FortesFiscal.addRDD(sw, x, dados.codigoEstabelecimento, dados.empresaSimples, dados.lucroPresumido);
                    });

                    // TRA closes the file with the total line count, TRA itself included, and
                    // resets the counter.
                    addTRA(sw);
                }

                // Messages added while writing, such as a missing CST code reported by addPNM, are
                // checked only after the file is complete. The file stays on disk, but the caller
                // gets an empty path.
                if (mensagemErro != "")
                {
                    MessageBox.Show(mensagemErro + "O arquivo pode não ter sido gerado corretamente.");
                    mensagemErro = "";
                    return "";
                }

                // codProdutos and uniMedidas are static and are read by getDados to build the PRO
                // and UND records. They are cleared here and again when the next export starts.
                uniMedidas = new List<string>();
                codProdutos = new List<int>();

                MessageBox.Show("Exportação realizada com sucesso!");
                return caminhoArq;
            }
            catch (Exception ex)
            {
                // Any exception from loading or writing ends here. Lines already written stay in
                // the file, because the using block has disposed of the writer.
                MessageBox.Show(ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Reads the company row, then loads the four note lists in order, collecting each note's
        /// participant code, and finally builds participants, units and products. When no company
        /// row is found, the note loaders still run, with every flag false and both codes 0.
        /// </summary>
        public static FortesFiscal getDados(int codigoEmpresa, DateTime dtIni, DateTime dtFim)
        {
            try
            {
                FortesFiscal ff = new FortesFiscal();
                /// buscando as informações na tabela de empressa
                using (SqlCommand cmdEmpresa = new SqlCommand("SELECT ContaExportacao,EstabelecimentoFortes, SimplesFederal, LucroREalCumulativo, TipoLucro FROM Empresas Where Codempresa = @empresa ", Funcoes.connBanco))
                {

                    cmdEmpresa.Parameters.Add("@empresa", System.Data.SqlDbType.Int).Value = codigoEmpresa;
                    using (SqlDataReader rEmp = cmdEmpresa.ExecuteReader())
                    {
                        if (rEmp.Read())
                        {

                            try
                            {
                                // A missing or non-numeric value makes the conversion throw. The
                                // error goes into mensagemErro, which stops the export, and ff
                                // returns with no documents loaded.
                                ff.codFortes = Convert.ToInt32(Funcoes.dbNull(rEmp, "ContaExportacao"));
                            }
                            catch
                            {
                                mensagemErro = mensagemErro + "Conta exportação não configurada no cadastro da empresa " + codigoEmpresa + "\n";
                                return ff;
                            }

                            try
                            {
                                ff.codigoEstabelecimento = Convert.ToInt32(Funcoes.dbNull(rEmp, "EstabelecimentoFortes"));
                            }
                            catch
                            {
                                mensagemErro = mensagemErro + "Código do estabelecimento não configurada no cadastro da empresa " + codigoEmpresa + "\n";
                                return ff;
                            }

                            // Unlike the two codes above, these conversions have no catch of their
                            // own. A failure reaches the outer catch and is rethrown.
                            ff.empresaSimples = Convert.ToBoolean(Funcoes.dbNull(rEmp, "SimplesFederal"));
                            ff.lucroPresumido = Convert.ToInt32(Funcoes.dbNull(rEmp, "TipoLucro")) == 0;
                            // Both parts need TipoLucro 0, so lucroRealCumulativo can only be true
                            // when lucroPresumido is true as well.
                            ff.lucroRealCumulativo = (Convert.ToBoolean(Funcoes.dbNull(rEmp, "LucroRealCumulativo")) && (Convert.ToInt32(Funcoes.dbNull(rEmp, "TipoLucro")) == 0));
                        }
                    }
                }

                ff.arrNotasEntradaServico = NotasFiscais.preencheESI(dtIni, dtFim, codigoEmpresa);
                Application.DoEvents();
                ff.arrNotasEntradaServico.ForEach(x =>
                {
                    ff.codigoParticipantes.Add(x.codigoParticipante);
                });


                ff.arrNotasSaidaServico = NotasFiscais.preencheDSS(dtIni, dtFim, codigoEmpresa);
                Application.DoEvents();
                ff.arrNotasSaidaServico.ForEach(x =>
                {
                    ff.codigoParticipantes.Add(x.codigoParticipante);
                });


                // empresaSimples is passed in, so this load depends on the company row read above.
                ff.arrNotasMercadoria = NotasFiscais.preencheNFM(dtIni, dtFim, codigoEmpresa, ff.empresaSimples);
                Application.DoEvents();
                ff.arrNotasMercadoria.ForEach(x =>
                {
                    ff.codigoParticipantes.Add(x.codigoParticipante);
                    // retornaNop returns codigo 0 for an unmapped cfop, and those are skipped. The
                    // Any check keeps each codigo once, so notes with cfop 5102 and 6102 both map
                    // to codigo 1 and add a single NOP.
                    var nop = FortesFiscal.retornaNop(x.cfop);
                    if (nop.codigo != 0 && !ff.arrNop.Any(n => n.codigo == nop.codigo))
                    {
                        ff.arrNop.Add(nop);
                    }
                });


                ff.arrRDD = NotasFiscais.preencheRDD(dtIni,dtFim,codigoEmpresa);
                ff.arrRDD.ForEach(x =>
                {
                    ff.codigoParticipantes.Add(x.codigoParticipante);
                });

                // Every note's participant code is passed, repeats included.
                ff.arrParticipantes = ParticipantesDoc.listaDadosParticipantes(ff.codigoParticipantes);
                Application.DoEvents();

                // These read the static uniMedidas and codProdutos as they stand after the note
                // loaders ran; geraArquivoExportacao emptied both before calling getDados.
                ff.arrUnidadesMendida = Produtos.listaUnidadesMedida(FortesFiscal.uniMedidas);
                ff.arrProdutos = Produtos.listaProdutos(FortesFiscal.codProdutos);
              
                return ff;
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception holding only the message text, which
                // geraArquivoExportacao shows in its own catch.
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Widens the header window to include data. A later date moves the end forward, and an
        /// earlier one moves the start back. Dates on or before 1 Feb 1900 never move the start, so
        /// a default DateTime leaves it alone; the end has no such bound.
        /// </summary>
        public static void ValidaDataCabecalho(DateTime data)
        {
            if (data > dataFinalCabecalho)
            {
                dataFinalCabecalho = data;
            }
            if (data < dataInicialCabecalho && data > new DateTime(1900, 02, 01))
            {
                dataInicialCabecalho = data;
            }
        }

        /// <summary>
        /// Writes the single header line. codFortes is padded to four digits and the generation
        /// date is today. The two period fields come from the static window, while the description
        /// text uses dtIni and dtFim as passed; they differ only if the window was widened.
        /// </summary>
        private static void addCAB(StreamWriter sw, int codFortes, DateTime dtIni, DateTime dtFim)
        {
            try
            {
                string c = "CAB";
                string d = "149";
                string e = "Service";
                string f = DateTime.Now.ToString("yyyyMMdd");
                string g = codFortes.ToString().PadLeft(4, '0');
                string h = dataInicialCabecalho.ToString("yyyyMMdd");
                string i = dataFinalCabecalho.ToString("yyyyMMdd");
                string j = "Movimentacoes de " + dtIni.ToString("dd/MM/yyyy") + " a " + dtFim.ToString("dd/MM/yyyy");
                string k = "N";

                // Every writer increments the counter just before its WriteLine, so the TRA total
                // equals the number of lines written.
                quantidadeLinhas++;
                sw.WriteLine(c + "|" + d + "|" + e + "|" + f + "|" + g + "|" + h + "|" + i + "|" + j + "|" + k);
            }
            catch (Exception ex)
            {
                throw new Exception("ERRO AO GERAR CABEÇALHO ( CAB )\n" +
                                                       "ERRO => " + ex.Message);
            }
        }
        /// <summary>
        /// Writes one participant line. Text fields are cut to fixed lengths, and the characters .
        /// - / are stripped from the document numbers and the CEP.
        /// </summary>
        private static void addPAR(StreamWriter sw, ParticipantesDoc par)
        {
            string c = "PAR";
            string d = par.codigo.ToString();
            string e = par.nome.Trim().Length > 100 ? par.nome.Substring(0, 100).Trim() : par.nome.Trim();
            string f = par.uf;
            string q = par.cnpjCpf.Replace(".", "").Replace("-", "").Replace("/", "");
            string g = par.ie.Replace(".", "").Replace("-", "").Replace("/", "");
            string h = par.im.Replace(".", "").Replace("-", "").Replace("/", "");
            string i = "N";
            string j = "N";
            string l = "N";
            string m = "N";
            // Only an atividade equal, after ToUpper, to ÓRGÃOS PÚBLICOS sets this flag to S.
            string n = par.atividade.ToUpper() == "ÓRGÃOS PÚBLICOS" ? "S" : "N";
            string o = "N";
            string p = "N";
            string k = "N";
            string r = par.endereco.Trim().Length > 60 ? par.endereco.Trim().Substring(0, 60) : par.endereco.Trim();
            // A non-numeric street number is written as empty.
            string s = Funcoes.isNumeric(par.enderecoNumero) ? par.enderecoNumero : "";
            // Accents are removed before measuring, so the 20-character cut applies to the
            // accent-free text.
            string t = Funcoes.RemoveAccents(par.complemento).Trim().Length > 20 ? Funcoes.RemoveAccents(par.complemento).Trim().Substring(0, 20) : Funcoes.RemoveAccents(par.complemento).Trim();
            string u = par.bairro.Trim().Length > 50 ? par.bairro.Trim().Substring(0, 50) : par.bairro.Trim();
            string v = par.cep.Replace(".", "").Replace("-", "");
            // An IBGE code of 0 is written as an empty field.
            string w = Funcoes.buscaCodigoIBGE(par.municipio, par.uf, par.cep);
            string z = w == "0" ? "" : w;

            string aa = par.ddd;
            string ab = par.telefone;
            string ac = "N";
            // contaExportacao lands in one of two columns according to tipoCadastro: F fills ad
            // and C fills ae. Any other value leaves both empty.
            string ad = par.tipoCadastro == "F" ? par.contaExportacao : "";
            string ae = par.tipoCadastro == "C" ? par.contaExportacao : "";
            string af = "1058";
            string ag = "N";
            // The class comes from the length of the raw cnpjCpf, punctuation included. More than
            // 14 characters gives 1, or 2 when ie is ISENTO; 14 or fewer gives 3.
            string ah = (par.cnpjCpf.Length > 14 ? (par.ie != "ISENTO" ? "1" : "2") : "3");
            // For classes 2 and 3 the IE column is blanked, so ISENTO never reaches the file.
            g = (ah == "2" || ah == "3") ? "" : g;
            string ai = par.email;
            string aj = "N";
            string al = "N";
            string am = "";
            string kj = "N";
            quantidadeLinhas++;
            // Each doubled || writes an empty field between groups. Column positions depend on
            // these, so adding or removing a field shifts every later one.
            sw.WriteLine(c + "|" + d + "|" + e + "|" + f + "|" + q + "|" + g + "|" + h + "|" + i + "|" + j + "|" + l + "|" + m + "|" + n + "|" + o + "|" + p + "|" + k + "||" +
                                                                              r + "|" + s + "|" + t + "||" + u + "|" + v + "|" + z + "|" + aa + "|" + ab + "||" +
                                                                             ac + "|" + ad + "|" + ae + "|" + af + "|" + ag + "|" + ah + "|" + ai + "|" + aj + "|" + al + "|" + am + "|" + kj);
            
        }
        /// <summary>
        /// Writes the single GRP line with the fixed code 999, the same group code addPRO puts on
        /// every product.
        /// </summary>
        private static void addGRP(StreamWriter sw)
        {
            try
            {
                string c = "GRP";
                string d = "999";
                string e = "Geral";
                string f = "";
                string g = "";
                string h = "";
                quantidadeLinhas++;
                sw.WriteLine(c + "|" + d + "|" + e + "|" + f + "|" + g + "|" + h);              
            }
            catch (Exception ex)
            {
                throw new Exception("ERRO AO GERAR GRP \n" +
                                                       "ERRO => " + ex.Message);
            }
        }
        /// <summary>
        /// Writes one UND line per unit, with code and description trimmed.
        /// </summary>
        private static void addGPR(StreamWriter sw, Produtos.UnidadeMedida um)
        {
            try
            {
                string c = "UND";
                string d = um.codigo.Trim();
                string e = um.descricao.Trim();
                quantidadeLinhas++;
                sw.WriteLine(c + "|" + d + "|" + e);          
            }
            catch (Exception ex)
            {
                throw new Exception("ERRO AO GERAR GPR \n" +
                                                       "ERRO => " + ex.Message);
            }
        }
        /// <summary>
        /// Writes one NOP line. The code is padded to eight digits, so codigo 4 becomes 00000004.
        /// </summary>
        private static void addNOP(StreamWriter sw, NOP nop)
        {
            try
            {
                string c = "NOP";
                string d = nop.codigo.ToString().PadLeft(8, '0');
                // PadRight(60) followed by Substring(0, 60) cuts longer descriptions to 60
                // characters without throwing on short ones, and Trim removes the padding again.
                // The multi-sentence descriptions lose everything after their 60th character.
                string e = Funcoes.RemoveAccents(nop.descricao).PadRight(60).Substring(0, 60).Trim();
                string f = "N";
                quantidadeLinhas++;
                sw.WriteLine(c + "|" + d + "|" + e + "|" + f );
            }
            catch (Exception ex)
            {
                throw new Exception("ERRO AO GERAR NOP \n" +
                                                       "ERRO => " + ex.Message);
            }
        }
        /// <summary>
        /// Writes a product line followed by its OUM line. Most columns are fixed values or empty,
        /// and the runs of || hold the positions of unused fields.
        /// </summary>
        private static void addPRO(StreamWriter sw, Produtos pro, bool empresaSimples)
        {
            string c = "PRO";
            string d = pro.codigo.ToString();
            string e = pro.descricao.Trim().Length > 60 ? pro.descricao.Trim().Substring(0, 60) : pro.descricao.Trim();
            string f = pro.codigo.ToString();
            string g = pro.ncm;
            string h = pro.unidadeMedida;
            string i = "999";
            string j = pro.codigoBarras;
            string k = "0.00";
            // The flag is the inverse of ativo: an active product writes N and an inactive one
            // writes S.
            string l = pro.ativo ? "N" : "S";
            string m = "0.00";
            string n = "1";
            string o = "2";
            string p = "18.00";
            string r = "N";
            string w = pro.cest;
            string s = "0.00";
            // S only for a Simples company and a product whose situacaoTributaria is F; every
            // other case writes N.
            string t = empresaSimples ? (pro.situacaoTributaria == "F" ? "S" : "N") : "N";
            string u = "N";
            string v = "N";
            string x = "N";
            string y = "N";
            string z = "N";
            string aa = "";

            quantidadeLinhas++;
            sw.WriteLine(c + "|" + d + "|" + e + "|" + f + "|" + g + "|" + h + "||||" + i + "||" + j + "|" +
                                                                             k + "|||||||||||" + l + "||||||||" + m + "|||" + n + "|" +
                                                                             o + "|" + p + "|" + r + "|||" + w + "|" + s + "|" + t + "|" +
                                                                             u + "|" + v + "|" + x + "|" + y + "|" + z + "|" + aa
            );
            // Every PRO line is followed by exactly one OUM line.
            addOUM(sw,pro);
        }
        /// <summary>
        /// Writes the unit line for a product with the same code, its unit, a fixed factor of 1.000
        /// and its barcode.
        /// </summary>
        private static void addOUM(StreamWriter sw, Produtos pro)
        {
            string c = "OUM";
            string d = pro.codigo.ToString();
            string e = pro.unidadeMedida;
            string f = "1.000";
            string g = pro.codigoBarras;
            quantidadeLinhas++;
            sw.WriteLine(c + "|" + d + "|" + e + "|" + f + "|" + g);
        }

        /// <summary>
        /// Writes a received-service note. Participant and number are zero-padded to 9 and 15
        /// digits, so note 123 becomes 000000000000123. The note value appears twice, and the
        /// emission date fills both date fields.
        /// </summary>
        private static void addESI(StreamWriter sw, NotasFiscais nfe, int codigoEstabelecimento, bool optanteSimples)
        {
            string c = "ESI";
            string d = codigoEstabelecimento.ToString().Trim().PadLeft(4, '0');
            string e = nfe.codigoParticipante.ToString().Trim().PadLeft(9, '0');
            string f = nfe.dataEmissao.ToString("yyyyMMdd");
            string g = "S";
            string h = "50";
            string i = "N";
            string j = nfe.numero.ToString().PadLeft(15, '0');
            string k = nfe.valor.ToString("F2", ci);
            string l = nfe.dataEmissao.ToString("yyyyMMdd");
            string m = nfe.cofins.ToString("F2", ci);
            string n = nfe.pis.ToString("F2", ci);
            string o = nfe.csll.ToString("F2", ci);
            string p = nfe.irrf.ToString("F2", ci);
            string r = nfe.inss.ToString("F2", ci);
            string s = nfe.serie.Trim();
            string t = "P";
            string z = nfe.observacaoCompra;

            string u = "0.00";
            string v = "0.00";
            string am = "0.00";
            string aa = nfe.valor.ToString("F2", ci);
            string ab = "";
            string ak = "";
            string al = "";

            quantidadeLinhas++;
            sw.WriteLine(c + "|" + d + "|" + e + "|" + f + "|" + g + "|" + h + "|" + i + "|" + j + "|" + k + "|" + l + "||" +
                                                          m + "|" + n + "|" + o + "|" + p + "|" + r + "|" + s + "|" + t + "|" + z + "||" +
                                                          u + "|" + v + "|" + am + "|" + aa + "|" + ab + "|" + ak + "|" + al
                         );

            // The line order per received service note is ESI, then IES, then OVE (only if not
            // cancelled and it has instalments), then the FES block.
            addIES(sw, nfe, optanteSimples);
            if (!nfe.cancelada && nfe.duplicatas.Any())
            {
                addOVE(sw, nfe);
            }
            addFES(sw, nfe);
        }
        /// <summary>
        /// Writes the service tax line that follows each ESI line. The regime is 7 for Simples and
        /// 1 otherwise. The service code goes through retornaTabelaServicosIss, so an unmapped code
        /// is written as 000000.
        /// </summary>
        private static void addIES(StreamWriter sw, NotasFiscais nfe, bool optanteSimples)
        {
            string c = "IES";
            string d = nfe.valor.ToString("F2", ci);
            string e = "N";
            string f = optanteSimples ? "7" : "1";
            string g = nfe.valor.ToString("F2", ci);
            string h = nfe.percentualIss.ToString("F2", ci);
            string i = retornaTabelaServicosIss(nfe.codTipoServico).ToString().PadLeft(6, '0');
            // Net value after all withheld taxes and ISS. For example, valor 1000.00 with cofins
            // 30.00, csll 10.00, inss 110.00, irrf 15.00, pis 6.50 and iss 50.00 gives 778.50.
            string ac = ((nfe.valor - nfe.cofins - nfe.csll - nfe.inss - nfe.irrf - nfe.pis - nfe.iss)).ToString("F2", ci);
            string l = "";
            string m = nfe.inss > 0 ? nfe.baseINSS.ToString("F2", ci) : "";
   
            // The INSS base and rate are written only when inss is above zero.
            string n = nfe.inss > 0 ? nfe.percentualINSS.ToString("F2", ci) : "";
            // The INSS amount goes into one of two columns. Code 1705 uses the second column and
            // every other code the first, so at most one of them is filled.
            string o = nfe.inss > 0 && nfe.codTipoServico != 1705 ? nfe.inss.ToString("F2", ci) : "";
            string p = nfe.inss > 0 && nfe.codTipoServico == 1705 ? nfe.inss.ToString("F2", ci) : "";
            string q = "0.00";
            string r = "0.00";
            string s = "0.00";
            string t = "0.00";
            string u = "0.00";
            string v = "0.00";
            string w = "0.00";
            string x = "0.00";
            string y = "0.00";
            string z = "0.00";
            string aa = "0.00";
            string ab = "0.00";
            string ad = "0.00";
            quantidadeLinhas++;
            sw.WriteLine(c + "|" + d + "|" + e + "|" + f + "|" + g + "|" + h + "|" + i + "|||0.00||0.00|0.00|" +
                                                        ac + "|" + l + "|" + m + "|" + n + "|" + o + "|" + p + "|" + q + "|" + r + "|" + s + "|" +
                                                        t + "|" + u + "|" + v + "|" + w + "|" + x + "|" + y + "|" + z + "|" + aa + "|" + ab + "|" + ad
                        );
            
        }
        /// <summary>
        /// Writes one line with the first instalment's account and the note's total value.
        /// </summary>
        private static void addOVE(StreamWriter sw, NotasFiscais nfe)
        {
            string c = "OVE";
            // Takes the account from the first instalment, so the note must have at least one
            // duplicata. addESI calls this only for a note that is not cancelled and has
            // instalments.
            string d = nfe.duplicatas[0].contaExportacao;
            string e = nfe.valor.ToString("F2", ci);
            quantidadeLinhas++;
            sw.WriteLine(c + "|" + d + "|" + e);
        }
        /// <summary>
        /// Writes the instalment header for a received-service note with the instalment total, then
        /// one TES line per instalment. The total is recomputed for each call and passed as
        /// valorTotalLiquido, which the TES and BES shares divide by.
        /// </summary>
        private static void addFES(StreamWriter sw, NotasFiscais nfe)
        {
            string c = "FES";
            string d = nfe.numero.ToString();
            string e = "1";
            string f = "1";
            string g = nfe.duplicatas.Sum(x => x.valor).ToString("F2", ci);
            string h = "0.00";
            quantidadeLinhas++;
            sw.WriteLine(c + "|" + d + "|" + e + "|" + f + "|" + g + "|" + h);
            nfe.duplicatas.ForEach(dup =>
            {
                addTES(sw, dup, nfe, nfe.duplicatas.Sum(x => x.valor));
            });
        }
        /// <summary>
        /// Writes one instalment, then a BES line per movement. The note's taxes are split by the
        /// instalment's share of the total: cofins 30.00 with instalments of 600.00 and 400.00
        /// gives 18.00 and 12.00. A total of zero makes the decimal division throw.
        /// </summary>
        private static void addTES(StreamWriter sw, NotasFiscais.Duplicata duplicata, NotasFiscais nfe, decimal valorTotalLiquido)
        {
            string c = "TES";
            // The instalment id is its number followed by its letter, with no separator.
            string d = duplicata.numero.ToString() + duplicata.letra.ToString();
            string e = duplicata.vencimento.ToString("yyyyMMdd");
            string f = duplicata.valor.ToString("F2", ci);
            string g = (nfe.cofins * (duplicata.valor / valorTotalLiquido)).ToString("F2", ci);
            string h = (nfe.pis * (duplicata.valor / valorTotalLiquido)).ToString("F2", ci);
            string i = (nfe.csll * (duplicata.valor / valorTotalLiquido)).ToString("F2", ci);
            string j = (nfe.irrf * (duplicata.valor / valorTotalLiquido)).ToString("F2", ci);
            quantidadeLinhas++;
            sw.WriteLine(c + "|" + d + "|" + e + "|" + f + "|" + g + "|" + h + "|" + i + "|" + j);
            duplicata.movimentos.ForEach(x =>
            {
                addBES(sw, x, nfe, valorTotalLiquido, duplicata.contaExportacaoContaCaixa);
            });
        }
        /// <summary>
        /// Writes one movement of a received-service instalment. Juros is split by sign: a positive
        /// amount goes into g, and a negative one goes into l as a positive amount. So -5.00 writes
        /// 0.00 and 5.00.
        /// </summary>
        private static void addBES(StreamWriter sw, NotasFiscais.Movimento movimento, NotasFiscais nfe, decimal valorTotalLiquido, string contaExportacaoDuplicata)
        {
            string c = "BES";
            string d = movimento.dataMovimento.ToString("yyyyMMdd");
            string e = movimento.valor.ToString("F2", ci);
            string f = "0.00";
            string g = (movimento.juros > 0 ? movimento.juros : 0).ToString("F2", ci);
            string h = (nfe.cofins * (movimento.valor / valorTotalLiquido)).ToString("F2", ci);
            string i = (nfe.pis * (movimento.valor / valorTotalLiquido)).ToString("F2", ci);
            string j = (nfe.csll * (movimento.valor / valorTotalLiquido)).ToString("F2", ci);
            // Share of the gross note value for this movement: 300.00 of a 1000.00 total on a
            // 1200.00 note gives 360.00.
            string k = ((movimento.valor / valorTotalLiquido) * nfe.valor).ToString("F2", ci);
            string l = (movimento.juros < 0 ? movimento.juros * -1 : 0).ToString("F2", ci);
            string m = (nfe.irrf * (movimento.valor / valorTotalLiquido)).ToString("F2", ci);
            string n = contaExportacaoDuplicata;
            quantidadeLinhas++;
            sw.WriteLine(c + "|" + d + "|" + e + "|" + f + "|" + g + "|" + h + "|" + i + "|" + j + "|" + k + "|" + l + "|" + m + "|" + n);
        }
        /// <summary>
        /// Writes an issued-service note and its children. A cancelled note keeps its
        /// establishment, dates, number and cancel flag but writes most amounts as empty, and it
        /// gets no ITS or OVD line. Its FDS block is still written when it has instalments.
        /// </summary>
        private static void addDSS(StreamWriter sw, NotasFiscais nfs, int codigoEstabelecimento, bool optanteSimples)
        {
            string c = "DSS";
            string d = codigoEstabelecimento.ToString().Trim().PadLeft(4, '0');
            string e = nfs.dataEmissao.ToString("yyyyMMdd");
            string f = "50";
            string g = "S";
            string h = nfs.numeroNFSe.ToString();
            string i = "";
            // The cancel flag is written only when the NFS-e number is above zero; otherwise the
            // field is empty.
            string j = nfs.numeroNFSe > 0 ? (nfs.cancelada ? "S" : "N") : "";
            string k = nfs.cancelada ? "" : nfs.valor.ToString("F2", ci);
            string l = nfs.cancelada ? "" : nfs.codigoParticipante.ToString().PadLeft(9, '0');
            string m = nfs.cancelada ? "" : (nfs.deduzISS ? "S" : "N");
            string n = "";
            string o = nfs.cancelada ? "" : nfs.valor.ToString("F2", ci);
            string p = nfs.cancelada ? "" : nfs.valor.ToString("F2", ci);
            string q = nfs.cancelada ? "" : "0.00";
            string r = nfs.cancelada ? "" : nfs.valor.ToString("F2", ci);
            string s = nfs.cancelada ? "" : "0.00";
            string t = nfs.cancelada ? "" : "0.00";
            string u = nfs.cancelada ? "" : "0.00";
            string v = nfs.cancelada ? "" : nfs.valor.ToString("F2", ci);
            string w = nfs.cancelada ? "" : nfs.cofins.ToString("F2", ci);
            string x = nfs.cancelada ? "" : nfs.pis.ToString("F2", ci);
            string y = nfs.cancelada ? "" : nfs.csll.ToString("F2", ci);
            string z = nfs.cancelada ? "" : nfs.irpj.ToString("F2", ci);
            string aa = nfs.cancelada ? "" : nfs.inss.ToString("F2", ci);
            string ab = nfs.cancelada ? "" : "0.00";
            string ac = "";
            string ad = nfs.cancelada ? "" : "P";
            string ae = nfs.cancelada ? "" : nfs.serie;
            string af = nfs.cancelada ? "" : nfs.observacao;
            string ag = "";
            string ah = nfs.dataEmissao.ToString("yyyyMMdd");
            string ai = "N";
            string aj = "0.00";
            string kj = "0.00";
            string ak = nfs.cancelada ? "" : nfs.valor.ToString("F2", ci);
            string al = "";
            string am = "";
            string an = "";
            quantidadeLinhas++;
            sw.WriteLine(c + "|" + d + "|" + e + "|" + f + "|" + g + "|" + h + "|" + i + "|" + j + "|" + k + "|" + l + "|" + m + "|" + n + "|" + o + "|" + p + "|" + q + "|" + r + "|" +
                                      s + "|" + t + "|" + u + "|" + v + "|" + w + "|" + x + "|" + y + "|" + z + "|" + aa + "|" + ab + "|" + ac + "|" + ad + "|" + ae + "|" + af + "|" + ag + "|" +
                                      ah + "|" + ai + "|" + aj + "|" + kj + "|" + ak + "|" + al + "|" + am + "|" + an
             );
            if (!nfs.cancelada)
            {
                addITS(sw, nfs, optanteSimples);
            }
            if (nfs.duplicatas.Any())
            {
                if (!nfs.cancelada)
                {
                    addOVD(sw, nfs);
                }
                addFDS(sw, nfs, optanteSimples, codigoEstabelecimento);
            }
        }
        /// <summary>
        /// Writes the service item line of an issued note. addDSS calls it only for a note that is
        /// not cancelled, so the cancelada tests here are false on that path and these columns
        /// depend on optanteSimples alone.
        /// </summary>
        private static void addITS(StreamWriter sw, NotasFiscais nfs, bool optanteSimples)
        {
            string c = "ITS";
            string d = nfs.valor.ToString("F2", ci);
            // retornaCampo3ITS returns 0 for a code outside its table, written as 0.
            string e = retornaCampo3ITS(Convert.ToInt32(nfs.codTipoServico)).ToString();
            string f = nfs.valor.ToString("F2", ci);
            string g = nfs.percentualIss.ToString("F2", ci);
            string h = optanteSimples ? "7" : "1";
            string i = nfs.estado;
            string j = Funcoes.buscaCodigoIBGE(nfs.cidade, nfs.estado, nfs.cep);
            string k = "";
            string l = retornaTabelaServicosIss(nfs.codTipoServico).ToString().PadLeft(6, '0');
            string m = nfs.cancelada || optanteSimples ? "" : "01";
            string n = nfs.cancelada || optanteSimples ? "" : nfs.valor.ToString("F2", ci);
            string o = nfs.cancelada || optanteSimples ? "" : "01";
            string p = nfs.cancelada || optanteSimples ? "" : nfs.valor.ToString("F2", ci);
            string q = "";
            string r = "";
            string s = "";
            string t = nfs.cancelada ? "" : nfs.valorDesconto.ToString("F2", ci);
            string u = nfs.cancelada ? "" : "0.00";
            string v = nfs.valor.ToString("F2", ci);
            string w = "0.00";
            string aa= "";
            // The INSS columns follow the same rule as in addIES: base and rate only when inss is
            // above zero, and the amount in the second column only for code 1705.
            string ab = nfs.inss > 0 ? nfs.baseINSS.ToString("F2", ci) : "";

            string ac = nfs.inss > 0 ? nfs.percentualINSS.ToString("F2", ci) : "";
            string ad = nfs.inss > 0 && nfs.codTipoServico != 1705 ? nfs.inss.ToString("F2", ci) : "";
            string ae = nfs.inss > 0 && nfs.codTipoServico == 1705 ? nfs.inss.ToString("F2", ci) : "";
            string af = "0.00";
            string ag = "0.00";
            string ah = "0.00";
            string ai = "0.00";
            string aj = "0.00";
            string ak = "0.00";
            string al = "0.00";
            string am = "0.00";
            string an = "0.00";
            string ao = "0.00";
            string ap = "0.00";
            string aq = "0.00";
            string ar = "0.00";
            quantidadeLinhas++;
            sw.WriteLine(c + "|" + d + "|" + e + "|" + f + "|" + g + "|" + h + "|" + i + "|" + j + "|" + k + "|" + l + "|" + m + "|" + n + "|" + o + "|" + p + "|" + q + "|" +
                                                          r + "|" + s + "|" + t + "|" + u + "|" + v + "|" + w + "|" + aa + "|" + ab + "|" + ac + "|" + ad + "|" + ae + "|" + af + "|" + ag + "|" + ah + "|" + ai + "|" +
                                                          aj + "|" + ak + "|" + al + "|" + am + "|" + an + "|" + ao + "|" + ap + "|" + aq + "|" + ar
                        );
        }
        /// <summary>
        /// Reads duplicatas[0]; addDSS calls it only when the note has instalments and is not
        /// cancelled.
        /// </summary>
        private static void addOVD(StreamWriter sw, NotasFiscais nfs)
        {
            string c = "OVD";
            string d = nfs.duplicatas[0].contaExportacao;
            string e = nfs.valor.ToString("F2", ci);
            quantidadeLinhas++;
            sw.WriteLine(c + "|" + d + "|" + e);
        }
        /// <summary>
        /// Same layout as addFES but with type 2. The TDS lines it writes receive the recomputed
        /// total.
        /// </summary>
        private static void addFDS(StreamWriter sw, NotasFiscais nfs, bool optanteSimples, int codigoEstabelecimento)
        {
            string c = "FDS";
            string d = nfs.numero.ToString();
            string e = "2";
            string f = "1";
            string g = nfs.duplicatas.Sum(x => x.valor).ToString("F2", ci);
            string h = "0.00";
            quantidadeLinhas++;
            sw.WriteLine(c + "|" + d + "|" + e + "|" + f + "|" + g + "|" + h);
            nfs.duplicatas.ForEach(dup =>
            {
                addTDS(sw, dup, nfs, nfs.duplicatas.Sum(x => x.valor), optanteSimples, codigoEstabelecimento);
            });
        }
        /// <summary>
        /// Works like addTES, but the fourth tax share uses irpj instead of irrf. The same division
        /// by the total applies, so a total of zero throws here too.
        /// </summary>
        private static void addTDS(StreamWriter sw, NotasFiscais.Duplicata duplicata, NotasFiscais nfs, decimal valorTotalLiquido, bool optanteSimples, int codigoEstabelecimento)
        {
            string c = "TDS";
            string d = duplicata.numero.ToString() + duplicata.letra.ToString();
            string e = duplicata.vencimento.ToString("yyyyMMdd");
            string f = duplicata.valor.ToString("F2", ci);
            string g = (nfs.cofins * (duplicata.valor / valorTotalLiquido)).ToString("F2", ci);
            string h = (nfs.pis * (duplicata.valor / valorTotalLiquido)).ToString("F2", ci);
            string i = (nfs.csll * (duplicata.valor / valorTotalLiquido)).ToString("F2", ci);
            string j = (nfs.irpj * (duplicata.valor / valorTotalLiquido)).ToString("F2", ci);
            quantidadeLinhas++;
            sw.WriteLine(c + "|" + d + "|" + e + "|" + f + "|" + g + "|" + h + "|" + i + "|" + j);
            duplicata.movimentos.ForEach(x =>
            {
                addBDS(sw, x, nfs, valorTotalLiquido, optanteSimples, codigoEstabelecimento, duplicata.contaExportacaoContaCaixa);
            });
        }
        /// <summary>
        /// Works like addBES with irpj, plus fixed zero columns; the movement value is repeated in
        /// o and s. For a Simples company each BDS line is followed by an XDS line.
        /// </summary>
        private static void addBDS(StreamWriter sw, NotasFiscais.Movimento movimento, NotasFiscais nfs, decimal valorTotalLiquido, bool optanteSimples, int codigoEstabelecimento, string contaExportacao)
        {
            string c = "BDS";
            string d = movimento.dataMovimento.ToString("yyyyMMdd");
            string e = movimento.valor.ToString("F2", ci);
            string f = "0.00";
            string g = (movimento.juros > 0 ? movimento.juros : 0).ToString("F2", ci);
            string h = (nfs.cofins * (movimento.valor / valorTotalLiquido)).ToString("F2", ci);
            string i = (nfs.pis * (movimento.valor / valorTotalLiquido)).ToString("F2", ci);
            string j = (nfs.csll * (movimento.valor / valorTotalLiquido)).ToString("F2", ci);
            string k = ((movimento.valor / valorTotalLiquido) * nfs.valor).ToString("F2", ci);
            string l = (movimento.juros < 0 ? movimento.juros * -1 : 0).ToString("F2", ci);
            string m = (nfs.irpj * (movimento.valor / valorTotalLiquido)).ToString("F2", ci);
            string n = "0.00";
            string o = e;
            string p = "0.00";
            string q = "0.00";
            string r = "0.00";
            string s = e;
            string t = contaExportacao;
            quantidadeLinhas++;
            sw.WriteLine(c + "|" + d + "|" + e + "|" + f + "|" + g + "|" + h + "|" + i + "|" + j + "|" + k + "|" + l + "|" + m + "|" + n + "|" + o + "|" + p + "|" + q + "|" + r + "|" + s + "|" + t);
            if (optanteSimples)
            {
                addXDS(sw, movimento, nfs, codigoEstabelecimento);
            }

        }
        /// <summary>
        /// Writes the Simples detail for one movement of an issued service. It carries the
        /// movement's own value, the establishment, the deduzISS flag and the code from
        /// retornaCampo3ITS.
        /// </summary>
        private static void addXDS(StreamWriter sw, NotasFiscais.Movimento movimento, NotasFiscais nfs, int codigoEstabelecimento)
        {
            string c = "XDS";
            string d = "2";
            string e = codigoEstabelecimento.ToString().Trim().PadLeft(4, '0');
            string f = "";
            string g = "N";
            string h = "N";
            string i = "N";
            string j = "N";
            string k = "N";
            string l = "N";
            string m = "0.00";
            string n = "N";
            string o = nfs.deduzISS ? "S" : "N";
            string p = retornaCampo3ITS(nfs.codTipoServico).ToString();
            string q = nfs.estado;
            string r = Funcoes.buscaCodigoIBGE(nfs.cidade, nfs.estado, nfs.cep);
            string s = movimento.valor.ToString("F2", ci);
            quantidadeLinhas++;
            sw.WriteLine(c + "|" + d + "|" + e + "|" + f + "|" + g + "|" + h + "|" + i + "|" + j + "|" + k + "|" + l + "|" + m + "|" + n + "|" + o +
                                                                    "|" + p + "|" + q + "|" + r + "|" + s);
        }

        /// <summary>
        /// Writes a merchandise note and its children in this order. First comes NFM. A note that
        /// is not cancelled then gets one PNM per item and one INM per distinct arrINM entry. A
        /// type E note then gets the ANM, SNM and DNM summaries. OVN and FDF follow when there are
        /// instalments, and DFR when a referenced key is present.
        /// </summary>
        private static void addNFM(StreamWriter sw, NotasFiscais nf, int codigoEstabelecimento, bool optanteSimples, bool lucroRealCumulativo)
        {
            // S for any type other than E, so both S and P notes write S here.
            string c = nf.tipo != "E" ? "S" : "N";
            string d = "NFM";
            string e = codigoEstabelecimento.ToString().PadLeft(4, '0');
            // Type P is written as E in this line, but it still gets no ANM, SNM or DNM further
            // down.
            string f = (nf.tipo == "P") ? "E" : nf.tipo;
            // A type E note without an access key is NF1; all others, including P, are NFE.
            string g = nf.tipo == "E" && nf.chave == "" ? "NF1" : "NFE";
            string h = c;
            string i = "";
            // The series is trimmed and cut to its first three characters.
            string j = ((nf.serie.Trim().Count() > 3) ? nf.serie.Trim().Substring(0, 3) : nf.serie.Trim());
            string k = "";
            string l = nf.numero.ToString();
            string m = "";
            string n = "";
            string o = nf.dataEmissao.ToString("yyyyMMdd");
            // The cancellation flag is 1 or 0; from here on most fields are empty for a cancelled
            // note.
            string p = nf.cancelada ? "1" : "0";
            string q = nf.cancelada ? "" : nf.dataMovimento.ToString("yyyyMMdd");
            string r = nf.cancelada ? "" : nf.codigoParticipante.ToString().PadLeft(9, '0');
            string s = nf.cancelada ? "" : "N";
            string t = "";
            string u = "";
            string v = "";
            string w = nf.cancelada ? "" : "00000000";
            string x = nf.cancelada ? "" : "00000000";
            string y = "";
            string z = "";
            string aa = "";
            string ab = "";
            // Sum of the items' valorTotal, while al further on is the note's own valor.
            string ac = nf.cancelada ? "" : nf.arrItensNota.Sum(item => item.valorTotal).ToString("F2", ci);
            string ad = nf.cancelada ? "" : nf.valorFrete.ToString("F2", ci);
            string ae = nf.cancelada ? "" : "0.00";
            string af = nf.cancelada ? "" : nf.outrasDespesas.ToString("F2", ci);
            string ag = nf.cancelada ? "" : "0.00";
            string ah = nf.cancelada ? "" : "0.00";
            string ai = nf.cancelada ? "" : "0.00";
            string aj = nf.cancelada ? "" : "0.00";
            string kj = nf.cancelada ? "" : "0.00";
            string ak = nf.cancelada ? "" : "0.00";
            string al = nf.cancelada ? "" : nf.valor.ToString("F2", ci);
            string am = nf.cancelada ? "" : nf.arrItensNota.Count().ToString();
            string an = nf.cancelada ? "" : "N";
            // S only when the note is not type S and at least one item has cfop 2102 or 2403; the
            // same value later decides whether addANM runs.
            string ao = nf.cancelada ? "" : (nf.tipo == "S" || nf.arrItensNota.Where(item => item.cfop == "2102" || item.cfop == "2403").Count() <= 0) ? "N" : "S";
            string ap = nf.cancelada ? "" : (nf.tipo == "S" || nf.arrItensNota.Where(item => item.valorBaseIcmsDif > 0).Count() <= 0) ? "N" : "S";
            string aq = nf.cancelada ? "" : nf.arrItensNota.Sum(item => item.valorIcmsSubsRet).ToString("F2", ci);
            string ar = nf.cancelada ? "" : nf.arrItensNota.Sum(item => item.baseIcmsSubsRet).ToString("F2", ci);
            string at = nf.cancelada ? "" : "0.00";
            string au = nf.cancelada ? "" : "0.00";
            string av = "";
            string aw = "";
            // an is always N or empty, so this date is filled only when ao is S.
            string ax = nf.cancelada ? "" : (an == "S" || ao == "S") ? nf.dataMovimento.ToString("yyyyMMdd") : "";
            // Freight code for outgoing notes only: tipoFrete 1 gives R, 2 gives D and anything
            // else N. Notes that are not type S always write N.
            string ay = nf.cancelada ? "" : (nf.tipo != "S" ? "N" : nf.tipoFrete == 1 ? "R" : nf.tipoFrete == 2 ? "D" : "N");
            string az = nf.cancelada ? "" : "P";
            // For an outgoing note with cfop 5929 or 6929, these fields carry 001 and the
            // cupomFiscal; otherwise both are empty.
            string ba = nf.cancelada ? "" : (nf.tipo == "S" && (nf.cfop == 5929 || nf.cfop == 6929)) ? "001" : "";
            string bb = nf.cancelada ? "" : ((nf.tipo == "S" && (nf.cfop == 5929 || nf.cfop == 6929)) ? nf.cupomFiscal : "");
            string bc = nf.cancelada ? "" : nf.valor.ToString("F2", ci);
            string bd = nf.cancelada ? "" : nf.valor.ToString("F2", ci);
            string be = nf.cancelada ? "" : "0.00";
            string bf = nf.cancelada ? "" : nf.valor.ToString("F2", ci);
            string bg = nf.cancelada ? "" : "0.00";
            string bh = nf.cancelada ? "" : "0.00";
            string bi = nf.cancelada ? "" : "0.00";
            string bj = nf.cancelada ? "" : nf.valor.ToString("F2", ci);
            string bk = nf.cancelada ? "" : "0.00";
            string bl = nf.cancelada ? "" : "0.00";
            string bm = nf.cancelada ? "" : "0.00";
            string bn = nf.cancelada ? "" : "0.00";
            string bo = nf.cancelada ? "" : "N";
            string bp = nf.cancelada ? "" : nf.observacao;
            string bq = nf.cancelada ? "" : "0.00";
            string br = nf.cancelada ? "" : nf.chave;
            string bs = nf.cancelada ? "" : "0.00";
            string bt = nf.cancelada ? "" : "0.00";

            // Observação de cancelamento
            string bu = (nf.nfe && (nf.tipo == "S" && nf.cancelada)) ? nf.observacaoCancelamento : "";

            // An unmapped cfop gives codigo 0, written as 00000000; cfop 5102 gives 00000001.
            NOP nop = FortesFiscal.retornaNop(nf.cfop);
            string bv = nop.codigo.ToString().PadLeft(8, '0');
            string bw = "";
            string bx = "";
            // Only outgoing notes carry the exit time.
            string by = nf.tipo == "S" ? nf.horaSaida.ToString("HH:mm:ss") : "";
            string bz = "";
            string ca = "";
            string cb = "";
            string cc = "";
            string cd = "";
            // S only for an outgoing note to a final consumer.
            string ce = nf.tipo == "S" && nf.consumidorFinal ? "S" : "N";
            string cf = "1";
            string cg = "";
            string ch = "";
            string cii = "";
            string cj = "N";
            string ck = "0.00";
            string cl = "";
            string cm = "";
            string cn = "";
            string co = "0.00";
            quantidadeLinhas++;
            sw.WriteLine(d + "|" + e + "|" + f + "|" + g + "|" + h + "|" + i + "|" + j + "|" + k + "|" + l + "|" + m + "|" + n + "|" + o + "|" + p + "|" + q + "|" + r + "|" + s + "|" + t + "|" + u + "|" + v + "|" + w + "|" + x + "|" + y + "|" + z + "|" +
                   aa + "|" + ab + "|" + ac + "|" + ad + "|" + ae + "|" + af + "|" + ag + "|" + ah + "|" + ai + "|" + aj + "|" + kj + "|" + ak + "|" + al + "|" + am + "|" + an + "|" + ao + "|" + ap + "|" + aq + "|" + ar + "|" + at + "|" + au + "|" +
                   av + "|" + aw + "|" + ax + "|" + ay + "|" + az + "|" + ba + "|" + bb + "|" + bc + "|" + bd + "|" + be + "|" + bf + "|" + bg + "|" + bh + "|" + bi + "|" + bj + "|" + bk + "|" + bl + "|" + bm + "|" + bn + "|" + bo + "|" + bp + "|" + bq + "|" + br + "|" + bs + "|" + bt + "|" + bu + "|" + bv + "|" + bw + "|" + bx + "|" + by + "|" + bz + "|" + ca + "|" + cb + "|" + cc + "|" + cd + "|" + ce + "|" + cf + "|" + cg + "|" + ch + "|" + cii + "|" + cj + "|" + ck + "|" + cl + "|" + cm + "|" + cn + "|" + co
             );
            // Cancelled notes get no item or INM lines.
            if (!nf.cancelada)
            {
                nf.arrItensNota.ForEach(produto =>
                {
                    addPNM(sw, produto, optanteSimples, nf.tipo, nf.numero.ToString(), lucroRealCumulativo, nf.retaguarda);
                });

                // A Union of the list with itself returns its distinct elements under the type's
                // default equality, so entries that compare equal produce a single INM line.
                List<Produtos.INM> arrINM = nf.arrINM.Union(nf.arrINM).ToList();
                arrINM.ForEach(inm =>
                {
                    addINM(sw, inm, nf.arrItensNota, optanteSimples, nf.tipo, nf.fcp, nf.dataMovimento,nf.estado);
                });
            }

            // Only type E notes get these summaries; type P notes skip them.
            if (nf.tipo == "E")
            {
                // add ANM
                if (ao == "S")
                {
                    // Base, ICMS and net cost totals over the same 2102 and 2403 items that made
                    // ao S.
                    decimal baseICMS = nf.arrItensNota.Where(item => item.cfop == "2102" || item.cfop == "2403").Sum(item => item.baseIcms);
                    decimal valorICMS = nf.arrItensNota.Where(item => item.cfop == "2102" || item.cfop == "2403").Sum(item => item.valorIcms);
                    decimal custo = nf.arrItensNota.Where(item => item.cfop == "2102" || item.cfop == "2403").Sum(item => item.custoLiquido);

                    addANM(sw, baseICMS, valorICMS, custo);
                }



                // add SNM
                if (nf.arrItensNota.Sum(item => item.valorIcmsSubsRet) > 0)
                {
                    // The acquisition value counts only items with retained ICMS, but the base
                    // sums every item's baseIcmsSubsRet.
                    decimal vAquisicao = nf.arrItensNota.Where(item => item.valorIcmsSubsRet > 0).Sum(item => item.custoLiquido);
                    decimal vBase = nf.arrItensNota.Sum(item => item.baseIcmsSubsRet);
                    addSNM(sw, vAquisicao, vBase, nf.fcp);
                }

                // add DNM
                List<Produtos> arrProdComDif = nf.arrItensNota.Where(item => item.valorBaseIcmsDif > 0).ToList();
                if (arrProdComDif.Any())
                {
                    decimal vBase = arrProdComDif.Sum(item => item.valorBaseIcmsDif);
                    // The record holds one rate, so the items' rates are not summed; the highest
                    // is taken. Two items at 12.00 each give 12.00.
                    decimal aInterna = arrProdComDif.Max(item => item.aliqInternaIcmsDif);
                    decimal aInterestadual = arrProdComDif.Max(item => item.aliqInterestaIcmsDif);


                    addDNM(sw, vBase, aInterna, aInterestadual);
                }

            }

            ///tratamento das duplicatas

            if (nf.duplicatas.Any())
            {
                // The account line is skipped for a cancelled note, but its FDF block is still
                // written.
                if (!nf.cancelada)
                {
                    addOVN(sw, nf);
                }
                addFDF(sw, nf,optanteSimples, codigoEstabelecimento);
            }

            //refrenciada
            if (nf.chaveReferenciada != "")
            {
                addDFR(sw, nf.chaveReferenciada, nf.tipo);
            }
        }
        /// <summary>
        /// Writes one item line of a merchandise note. Tax codes come from the Produtos helpers and
        /// from validaCSTs. Missing CST or CSOSN data either leaves a column empty or adds to
        /// mensagemErro, and the line is written in every case.
        /// </summary>
        private static void addPNM(StreamWriter sw, Produtos p, bool optanteSimples, string tipo, string numeroNota, bool lucroRealCumulativo, bool retaguarda)
        {
            string c = "PNM";
            string d = p.codigo.ToString().PadLeft(9, '0');
            string e = p.cfop.PadLeft(4, '0');
            string f = "";
            string g = "";
            string h = "";

            // For notes that are not Simples and not type S, the CST is split into its first
            // character and the rest, so 060 gives 0 and 60. An empty or null CST makes the split
            // throw, and the catch leaves both columns empty.
            try
            {
                ///tipo = entrada
                g = tipo == "S" ? "" : !optanteSimples ? p.cst.Substring(0, 1) : "";
                h = tipo == "S" ? "" : !optanteSimples ? p.cst.Substring(1) : "";
            }
            catch
            {
                // vai dar erro quando não tiver CST em um dos produtos
            }


            string i = p.unidadeMedida;
            string j = p.quantidade.ToString();
            string k = p.valorTotal.ToString("F2",ci);
            string l = p.valorIPI.ToString("F2", ci);
            // An empty code is recorded in mensagemErro, which makes geraArquivoExportacao report
            // failure after the file is written.
            string m = Produtos.retornaCodigoPNM11(p.cst,p.csosn, optanteSimples, tipo);
            // o valor é obrigatório
            if (m == "")
            {
                mensagemErro = mensagemErro + string.Format("O produto {0} da nota Nº {1}, não tem CST ou CSOSN preenchidos corretamente.\n",p.codigo,numeroNota);
            }
            string n = p.baseIcms.ToString("F2", ci);
            string o = p.aliquotaIcms.ToString("F2", ci);
            string r = p.baseIcmsSubsRet.ToString("F2", ci);
            string s = p.valorIcmsSubsRet.ToString("F2", ci);
            // t also drives v: the item's custoLiquido is written only when t is 1.
            string t = Produtos.retornaCodigoPNM16(p.cst, p.csosn, p.cfop, optanteSimples, tipo, p.valorBaseIcmsDif);
            string u = p.baseIcmsSubsRet > 0 ? "1" : "";
            string v = t == "1" ? p.custoLiquido.ToString("F2", ci) : "";
            string w = "0.00";
            string kj = tipo != "S" ? p.baseIcmsSubsRet.ToString("F2", ci) : "";
            string x = tipo != "S" ? "18.00" : "";
            string z = tipo != "S" ? p.valorIcmsSubsRet.ToString("F2", ci) : "";
            string aa = tipo != "S" ? "0.00" : "";
            string ab = tipo != "S" ? "0.00" : "";
            string am = tipo != "S" ? "0.00" : "";
            string an = tipo != "S" ? "0.00" : "";
            string ao = tipo != "S" ? "0.00" : "";
            string ap = tipo != "S" ? "0.00" : "";
            string aq = tipo != "S" ? p.valorBaseIcmsDif.ToString("F2", ci) : "";
            string ar = tipo != "S" ? p.aliqInterestaIcmsDif.ToString("F2", ci) : "";
            string at = tipo != "S" ? p.aliqInternaIcmsDif.ToString("F2", ci) : "";

            string au = "";
            string av = "0.00";
            string aw = "0.00";
            string ax = "0.00";
            string ay = "";


            // Both codes pass through validaCSTs, which returns empty for Simples. A value of 99
            // or 49 then blanks the PIS and COFINS bases, and 49 on a note that is not type S puts
            // 101 in cd or ce.
            string az = validaCSTs(p.cstCofins, p.cfop, optanteSimples, tipo, lucroRealCumulativo);
            string ba = validaCSTs(p.cstPis, p.cfop, optanteSimples, tipo, lucroRealCumulativo);

            // Outgoing notes use the item total as the base; incoming ones use baseCofins or
            // basePis.
            string bb =(az == "99" || az == "49") ? "" : optanteSimples ? "" : tipo == "S" ? p.valorTotal.ToString("F2", ci) : p.baseCofins.ToString("F2", ci) ;
            string bc = ( ba == "99" || ba == "49" ) ? "" : optanteSimples ? "" : tipo == "S" ? p.valorTotal.ToString("F2", ci) : p.basePis.ToString("F2", ci);
            string bd = "0.00";
            string be = "0.00";
            string bf = "0.00";
            string bg = p.valorTotal.ToString("F2", ci);

            string bh = "";
            string bi = "";
            string bj = "";
            string bk = "";
            string bl = "";
            string bm = "";
            try
            {
                // For Simples, the CSOSN is split into its first character and the rest. An empty
                // or null CSOSN throws, and the error is reported with the product, the note
                // number and the direction.
                bl = optanteSimples ? p.csosn.Substring(0, 1) : "";
                bm = optanteSimples ? p.csosn.Substring(1) : "";
            }
            catch
            {
                mensagemErro = mensagemErro + String.Format("O produto {0} da nota Nº {1}, tipo {2}, não tem CSOSN preenchidos corretamente.\n", p.codigo, numeroNota,tipo == "S" ? "saida" : "entrada");
            }

            // bn and br are 1 for type S and P notes and empty for type E.
            string bn = tipo != "E" ? "1" : "";
            string bo = "0.00";
            string bp = "0.00";
            string bq = "0.00";
            string br = tipo != "E" ? "1" : "";
            string bs = "0.00";
            string bt = "0.00";
            string bu = "0.00";
            string bv = "";
            string bw = "";
            string bx = "";
            string by = "0.00";
            string bz = "";
            string ca = "";
            string cb = "";
            string cc = "";
            string cd = tipo != "S" && az == "49" ? "101" : "";
            string ce = tipo != "S" && ba == "49" ? "101" : "";
            string cf = "";
            string cg = "";
            string ch = "";
            string cii = "0.00";
            string cj = "";
            string ck = "";
            string cl = "0.00";
            string cm = "";
            string cn = p.valorBaseIcmsDif.ToString("F2", ci);
            // The FCP rate is written for notes that are not type E, and only when the rate is 2
            // or less.
            string co = tipo != "E"  && p.aliquoFCP <= 2 ? p.aliquoFCP.ToString("F2", ci) : "";
            string cp = tipo != "E" ? p.aliqInterestaIcmsDif.ToString("F2", ci) : "";
            string cq = tipo != "E" ? p.aliqInternaIcmsDif.ToString("F2", ci) : "";
            // A type E note writes S only when t is 1 and valorFCP is above zero. A type S note
            // writes S only for cfop 5401, 5402, 5403, 5405, 6401, 6402, 6403 or 6404 with
            // valorFCP above zero. A type P note passes neither first test, so valorFCP alone
            // decides.
            string cr = (tipo == "E" && t != "1") || (tipo == "S" && p.cfop != "5401" && p.cfop != "5402" && p.cfop != "5403" && p.cfop != "5405"
                     && p.cfop != "6401" && p.cfop != "6402" && p.cfop != "6403" && p.cfop != "6404") ? "N" :
                    (p.valorFCP > 0 ? "S" : "N");
            string cs = "";
            string ct = "";
            string cu = "0.00";
            // When the FCP calculation applies, the base, rate and value come from the item;
            // otherwise all three are empty.
            bool preencheFCP = NorsaLor.Models.Fortes.Produtos.preencheCalculoFCP(p.cst, p.csosn, optanteSimples, tipo);
            string cv = preencheFCP ? p.valorBaseIcmsDif.ToString("F2", ci) : "";
            string cw = preencheFCP ? p.aliquoFCP.ToString("F2", ci) : "";
            string cx = preencheFCP ? p.valorFCP.ToString("F2", ci) : "";
            string cy = "0.00";
            string cz = "0.00";
            string da = "0.00";
            string db = "N";
            string dc = "";

            string dd = "";
            string de = "";
            string df = "";
            string dg = "";
            string dh = "";
            string di = "";
            string dj = "0.00";
            string dk = "0.00";
            string dl = "0.00";
            string dm = "0.00";
            string dn = "0.00";
            string dp = "0.00";
            string dq = "0.00";
            string ds = "0.00";
            string du = "0.00";
            string dv = "";
            string dw = "";
            string dx = "";
            string dy = "";
            string dz = "";
            string ea = "";
            string eb = "";
            string ec = "";
            string ed = "";
            string ee = "0.00";
            string ef = "0.00";
            string eg = "";


            quantidadeLinhas++;
            sw.WriteLine(c + "|" + d + "|" + e + "|" + f + "|" + g + "|" + h + "|" + i + "|" + j + "|" + k + "|" + l + "|" + m + "|" + n + "|" + o + "|" + r + "|" + s + "|" + t + "|" + u + "|" + v + "|" +
                                      w + "|" + kj + "|" + x + "|" + z + "|" + aa + "|" + ab + "|" + am + "|" + an + "|" + ao + "|" + ap + "|" + aq + "|" + ar + "|" + at + "|" + au + "|" +
                                      av + "|" + aw + "|" + ax + "|" + ay + "|" + az + "|" + ba + "|" + bb + "|" + bc + "|" + bd + "|" + be + "|" + bf + "|" + bg + "|" + bh + "|" + bi + "|" +
                                      bj + "|" + bk + "|" + bl + "|" + bm + "|" + bn + "|" + bo + "|" + bp + "|" + bq + "|" + br + "|" + bs + "|" + bt + "|" + bu + "|" + bv + "|" + bw + "|" +
                                      bx + "|" + by + "|" + bz + "|" + ca + "|" + cb + "|" + cc + "|" + cd + "|" + ce + "|" + cf + "|" + cg + "|" + ch + "|" + cii + "|" + cj + "|" + ck + "|" +
                                      cl + "|" + cm + "|" + cn + "|" + co + "|" + cp + "|" + cq + "|" + cr + "|" + cs + "|" + ct + "|" + cu + "|" + cv + "|" + cw + "|" + cx + "|" + cy + "|" +
                                      cz + "|" + da + "|" + db + "|" + dc + "|" + dd + "|" + de + "|" + df + "|" + dg + "|" + dh + "|" + di + "|" + dj + "|" + dk + "|" + dl + "|" + dm + "|" +
                                      dn + "|" + dp + "|" + dq + "|" + ds + "|" + du + "|" + dv + "|" + dw + "|" + dx + "|" + dy + "|" + dz + "|" + ea + "|" + eb + "|" + ec + "|" + ed + "|" +
                                      ee + "|" + ef + "|" + eg);
        }

        /// <summary>
        /// Returns the CST to write for PIS or COFINS. Simples gives empty, and a type S note keeps
        /// the value. A type E or P note keeps it when its cfop is found among DadosEntidades rows
        /// with CodEntidade 260. Otherwise a lucroRealCumulativo company gets empty and any other
        /// keeps the value.
        /// </summary>
        private static string validaCSTs(string cstValor, string cfop, bool optanteSimples, string tipoNota, bool lucroRealCumulativo)
        {
            if (optanteSimples)
            {
                return "";
            }

            // The digit check runs before the lookup, and && skips the query entirely when it
            // fails, so only an all-digit cfop is joined into the filter text.
            bool cfopNumerico = !string.IsNullOrEmpty(cfop) && cfop.All(char.IsDigit);
            if (tipoNota == "S" || ((tipoNota == "E" || tipoNota == "P") && cfopNumerico && Convert.ToInt32(Funcoes.pesquisa("COUNT(1)", "DadosEntidades", "CodEntidade=260 AND Codigo = " + cfop)) > 0))
            {
                return cstValor;
            }

            if (lucroRealCumulativo)
            {
                return "";
            }

            return cstValor;
        }
        /// <summary>
        /// Writes one summary line for the items that share inm's cfop, cst and csosn. Their value
        /// plus retained ICMS gives d, which is repeated in l. The CST or CSOSN is split into two
        /// columns as in addPNM, and split failures are ignored.
        /// </summary>
        private static void addINM(StreamWriter sw, Produtos.INM inm, List<Produtos> arrP, bool simples, string tipo,bool fcp,DateTime dataDocumento,string UF)
        {
            List<Produtos> arrProdutos = arrP.Where(prod => prod.cfop == inm.cfop && prod.cst == inm.cst && prod.csosn == inm.csosn).ToList();

            string c = "INM";
            string d = arrProdutos.Sum(prod => (prod.valorTotal + prod.valorIcmsSubsRet)).ToString("F2",ci);
            string e = UF;
            string f = inm.cfop;
            string g = "";
            string h = "0.00";
            string i = "0.00";
            string j = "0.00";
            string k = "0.00";
            string l = d;
            string m = "0.00";
            string n = "0.00";
            string o = "0.00";
            string p = "0.00";
            string q = "N";
            string r = "N";
            string s = "N";
            string t = "N";

            string u = "";
            string v = "";
            string w = "";
            string x = "";

            try
            {
                u = simples ? "" : inm.cst.Substring(0, 1);
                v = simples ? "" : inm.cst.Substring(1);
            }
            catch
            {
                // pode querer lançar exceção mas não feito
            }

            try
            {
                w = !simples ? "" : inm.csosn.Substring(0, 1);
                x = !simples ? "" : inm.csosn.Substring(1);
            }
            catch
            {
                // pode querer lançar exceção mas não feito
            }

            string y = "";
            string z = "N";
            string aa = "N";
            // Empty for documents dated before 1 Dec 2008. For type E it is S only when PNM16
            // gives 1 and the note's fcp flag is set. For type S and P it is S only when the cfop
            // is in the same eight-cfop list addPNM uses and fcp is set.
            string ab = dataDocumento < new DateTime(2008, 12, 01) ? "" : (tipo == "E" ?
                        Produtos.retornaCodigoPNM16(inm.cst,inm.csosn,inm.cfop,simples,tipo,0)  == "1" ? (fcp ? "S" : "N" ): "N" :
                         (inm.cfop != "5401" 
                       && inm.cfop != "5402" 
                       && inm.cfop != "5403" 
                       && inm.cfop != "5405"
                       && inm.cfop != "6401"
                       && inm.cfop != "6402"
                       && inm.cfop != "6403"
                       && inm.cfop != "6404") ? "N" : (fcp ? "S" : "N")  );
            string ac = "";
            // arrProdutos[0] needs at least one matching item. The FCP rate is taken from that
            // first item, while the amounts are summed over all matching items.
            bool preencheFCP = NorsaLor.Models.Fortes.Produtos.preencheCalculoFCP(arrProdutos[0].cst, arrProdutos[0].csosn, simples, tipo);
            string ad = preencheFCP ? arrProdutos.Sum(prod => prod.valorIcmsSubsRet).ToString("F2", ci) : "";
            string ae = preencheFCP ? arrProdutos[0].aliquoFCP.ToString("F2", ci) : "";
            string af = preencheFCP ? arrProdutos.Sum(prod => prod.valorFCP).ToString("F2", ci) : "";
            string ag = "0.00";
            string ah = "0.00";
            string ai = "0.00";

            quantidadeLinhas++;
            sw.WriteLine(c + "|" + d + "|" + e + "|" + f + "|" + g + "|" + h + "|" + i + "|" + j + "|" + k + "|" + l + "|" + m + "|" + n + "|" + o + "|" + p + "|" + q + "|" + r + "|" + s + "|" + t + "|" +
                                                               u + "|" + v + "|" + w + "|" + x + "|" + y + "|" + z + "|" + aa + "|" + ab + "|" + ac + "|" + ad + "|" + ae + "|" + af + "|" + ag + "|" + ah + "|" + ai);
        }
        /// <summary>
        /// Writes the purchase summary with the summed cost, base and ICMS; the rate column is
        /// fixed at 18.00.
        /// </summary>
        private static void addANM(StreamWriter sw, decimal baseICMS, decimal valorICMS, decimal custo)
        {
            string c = "ANM";
            string d = custo.ToString("F2", ci);
            string e = "0.00";
            string f = baseICMS.ToString("F2", ci);
            string g = "18.00";
            string h = valorICMS.ToString("F2", ci);
            string i = "0.00";
            quantidadeLinhas++;
            sw.WriteLine(c + "|" + d + "|" + e + "|" + f + "|" + g + "|" + h + "|" + i);
        }
        /// <summary>
        /// calculaFecoop receives the note's fcp flag and is written as S or N.
        /// </summary>
        private static void addSNM(StreamWriter sw, decimal vAquisicao, decimal vBase, bool calculaFecoop)
        {
            string c = "SNM";
            string d = "1";
            string e = vAquisicao.ToString("F2", ci);
            string f = "";
            string g = vBase.ToString("F2", ci);
            string h = "18.00";
            string i = "";
            string j = "";
            string k = calculaFecoop ? "S" : "N";
            quantidadeLinhas++;
            sw.WriteLine(c + "|" + d + "|" + e + "|" + f + "|" + g + "|" + h + "|" + i + "|" + j + "|" + k);
        }
        /// <summary>
        /// In the line, the interstate rate comes before the internal one, the reverse of the
        /// parameter order.
        /// </summary>
        private static void addDNM(StreamWriter sw, decimal vBase, decimal aInterna, decimal aInterestadual)
        {
            string c = "DNM";
            string d = vBase.ToString("F2", ci);
            string e = aInterestadual.ToString("F2", ci);
            string f = aInterna.ToString("F2", ci);
            string g = "0.00";
            string h = "0.00";
            quantidadeLinhas++;
            sw.WriteLine(c + "|" + d + "|" + e + "|" + f + "|" + g + "|" + h);
        }

        /// <summary>
        /// Reads duplicatas[0]; addNFM calls it only for a note that is not cancelled and has
        /// instalments.
        /// </summary>
        private static void addOVN(StreamWriter sw, NotasFiscais nf)
        {
            string c = "OVN";
            string d = nf.duplicatas[0].contaExportacao;
            string e = nf.valor.ToString("F2", ci);
            quantidadeLinhas++;
            sw.WriteLine(c + "|" + d + "|" + e);
        }
        /// <summary>
        /// Type 1 for every note except type S, which gets 2. Each TDF line receives the recomputed
        /// instalment total.
        /// </summary>
        private static void addFDF(StreamWriter sw, NotasFiscais nf, bool optanteSimples, int codigoEstabelecimento)
        {
            string c = "FDF";
            string d = nf.numero.ToString();
            string e = nf.tipo != "S" ? "1" : "2";
            string f = "1";
            string g = nf.duplicatas.Sum(x => x.valor).ToString("F2", ci);
            string h = "0.00";
            quantidadeLinhas++;
            sw.WriteLine(c + "|" + d + "|" + e + "|" + f + "|" + g + "|" + h);
            nf.duplicatas.ForEach(dup =>
            {
                addTDF(sw, dup, nf, nf.duplicatas.Sum(x => x.valor), optanteSimples, codigoEstabelecimento);
            });
        }
        /// <summary>
        /// Same share calculation as addTDS, but a total of zero or less writes 0.00 instead of
        /// dividing.
        /// </summary>
        private static void addTDF(StreamWriter sw, NotasFiscais.Duplicata duplicata, NotasFiscais nfs, decimal valorTotalLiquido, bool optanteSimples, int codigoEstabelecimento)
        {
            string c = "TDF";
            string d = duplicata.numero.ToString() + duplicata.letra.ToString();
            string e = duplicata.vencimento.ToString("yyyyMMdd");
            string f = duplicata.valor.ToString("F2", ci);
            string g = (valorTotalLiquido > 0) ? (nfs.cofins * (duplicata.valor / valorTotalLiquido)).ToString("F2", ci) : 0.ToString("F2", ci);
            string h = (valorTotalLiquido > 0) ? (nfs.pis * (duplicata.valor / valorTotalLiquido)).ToString("F2", ci) : 0.ToString("F2", ci);
            string i = (valorTotalLiquido > 0) ? (nfs.csll * (duplicata.valor / valorTotalLiquido)).ToString("F2", ci) : 0.ToString("F2", ci);
            string j = (valorTotalLiquido > 0) ? (nfs.irpj * (duplicata.valor / valorTotalLiquido)).ToString("F2", ci) : 0.ToString("F2", ci);
            quantidadeLinhas++;
            sw.WriteLine(c + "|" + d + "|" + e + "|" + f + "|" + g + "|" + h + "|" + i + "|" + j);
            duplicata.movimentos.ForEach(x =>
            {
                addBTD(sw, x, nfs, valorTotalLiquido, optanteSimples, codigoEstabelecimento, duplicata.contaExportacaoContaCaixa);
            });
        }
        /// <summary>
        /// Movement line of a merchandise instalment, with the same zero-total guard as addTDF. An
        /// XTD line follows only for a Simples company on an outgoing note.
        /// </summary>
        private static void addBTD(StreamWriter sw, NotasFiscais.Movimento movimento, NotasFiscais nfs, decimal valorTotalLiquido, bool optanteSimples, int codigoEstabelecimento, string contaExportacao)
        {
            string c = "BTD";
            string d = movimento.dataMovimento.ToString("yyyyMMdd");
            string e = movimento.valor.ToString("F2", ci);
            string f = "0.00";
            string g = (movimento.juros > 0 ? movimento.juros : 0).ToString("F2", ci);

            string h = (valorTotalLiquido > 0) ? (nfs.cofins * (movimento.valor / valorTotalLiquido)).ToString("F2", ci) : 0.ToString("F2", ci);
            string i = (valorTotalLiquido > 0) ? (nfs.pis * (movimento.valor / valorTotalLiquido)).ToString("F2", ci) : 0.ToString("F2", ci);
            string j = (valorTotalLiquido > 0) ? (nfs.csll * (movimento.valor / valorTotalLiquido)).ToString("F2", ci) : 0.ToString("F2", ci);
            string k = (valorTotalLiquido > 0) ? ((movimento.valor / valorTotalLiquido) * nfs.valor).ToString("F2", ci) : 0.ToString("F2", ci);
            string l = (movimento.juros < 0 ? movimento.juros * -1 : 0).ToString("F2", ci);
            string m = (valorTotalLiquido > 0) ? (nfs.irpj * (movimento.valor / valorTotalLiquido)).ToString("F2", ci) : 0.ToString("F2", ci);
            string n = "0.00";
            string o = e;
            string p = "0.00";
            string q = "0.00";
            string r = "0.00";
            string s = e;
            string t = contaExportacao;
            quantidadeLinhas++;
            sw.WriteLine(c + "|" + d + "|" + e + "|" + f + "|" + g + "|" + h + "|" + i + "|" + j + "|" + k + "|" + l + "|" + m + "|" + n + "|" + o + "|" + p + "|" + q + "|" + r + "|" + s + "|" + t);
            if (optanteSimples && nfs.tipo == "S")
            {
                addXTD(sw, movimento, nfs, codigoEstabelecimento);
            }

        }
        /// <summary>
        /// Simples detail for an outgoing merchandise movement. Unlike XDS and XDD, it writes the
        /// note's cfop and leaves the activity and location columns empty.
        /// </summary>
        private static void addXTD(StreamWriter sw, NotasFiscais.Movimento movimento, NotasFiscais nfs, int codigoEstabelecimento)
        {
            string c = "XTD";
            string d = "1";
            string e = codigoEstabelecimento.ToString().Trim().PadLeft(4, '0');
            string f = nfs.cfop.ToString();
            string g = "N";
            string h = "N";
            string i = "N";
            string j = "N";
            string k = "N";
            string l = "N";
            string m = "0.00";
            string n = "N";
            string o = "N";
            string p = "";
            string q = "";
            string r = "";
            string s = movimento.valor.ToString("F2", ci);
            quantidadeLinhas++;
            sw.WriteLine(c + "|" + d + "|" + e + "|" + f + "|" + g + "|" + h + "|" + i + "|" + j + "|" + k + "|" + l + "|" + m + "|" + n + "|" + o +
                                                                    "|" + p + "|" + q + "|" + r + "|" + s);
        }

        /// <summary>
        /// Writes the line for a note referenced by chaveEletrinca. When the referenced note has
        /// numero above zero, date, series, number and participant are filled. Otherwise only
        /// direction, flags, type and key are written.
        /// </summary>
        private static void addDFR(StreamWriter sw, string chaveEletrinca, string tipo)
        {
            NotasFiscais nfRef = NotasFiscais.retornaNotaReferenciada(chaveEletrinca);
            string c = "DFR";
            // Types P and E both count as direction E here, while e marks types P and S with S.
            string d = tipo != "S" ? "E" : "S";
            string e = tipo == "P" || tipo == "S" ? "S" : "N";
            string f = "NFE";
            string g = chaveEletrinca;
            string h = nfRef.numero > 0 ? nfRef.dataEmissao.ToString("yyyyMMdd") : "";
            string i = nfRef.numero > 0 ? nfRef.serie.Trim() : "";
            string j = "";
            string k = nfRef.numero > 0 ? nfRef.numero.ToString().PadLeft(9, '0') : "";
            string l = nfRef.numero > 0 ? nfRef.codigoParticipante.ToString().PadLeft(9, '0') : "";
            quantidadeLinhas++;
            sw.WriteLine(c + "|" + d + "|" + e + "|" + f + "|" + g + "|" + h + "|" + i + "|" + j + "|" + k + "|" + l);
        }

        /// <summary>
        /// Writes one RDD line of 55 fields, followed by its FDD block when the note has
        /// instalments. For Simples, the tax-group and value columns are empty and field 53 is 2;
        /// field 55 is 2 for a lucroPresumido company.
        /// </summary>
        private static void addRDD(StreamWriter sw, NotasFiscais nf, int codigoEstabelecimento, bool simples, bool presumido)
        {
            string valorNotaFormatado = nf.valor.ToString("F2",ci);
            // The keys number the fields 1 to 55. Each is added once, and a repeated key would
            // make Add throw.
            Dictionary<int, string> itensRDD = new Dictionary<int, string>();
            itensRDD.Add(1, "RDD");
            itensRDD.Add(2, codigoEstabelecimento.ToString().PadLeft(4, '0'));
            itensRDD.Add(3, nf.dataEmissao.ToString("yyyyMMdd"));
            itensRDD.Add(4, valorNotaFormatado);
            itensRDD.Add(5, nf.codigoParticipante.ToString().PadLeft(9, '0'));
            itensRDD.Add(6, simples ? "" : "01");
            itensRDD.Add(7, simples ? "" : valorNotaFormatado);
            itensRDD.Add(8, simples ? "" : "01");
            itensRDD.Add(9, simples ? "" : valorNotaFormatado);
            itensRDD.Add(10, "0.00");
            itensRDD.Add(11, simples ? "" : valorNotaFormatado);
            // Fields 12 to 47: field 15 carries the note value (empty for Simples), fields 16 to
            // 19, 24 and 31 are empty, and the other 29 are 0.00.
            for (int i = 12; i <= 47; i++)
            {
                if (i == 15)
                {
                    itensRDD.Add(i, simples ? "" : valorNotaFormatado);
                    continue;
                }
                if (i == 16 || i == 17 || i == 18 || i == 19 || i == 24 || i == 31)
                {
                    itensRDD.Add(i, "");
                    continue;
                }
                itensRDD.Add(i, "0.00");
            }
            itensRDD.Add(48, "");
            itensRDD.Add(49, "");
            itensRDD.Add(50, "");
            itensRDD.Add(51, nf.numero.ToString());
            itensRDD.Add(52, "0.00");
            itensRDD.Add(53, simples ? "2" : "");
            itensRDD.Add(54, "P");
            itensRDD.Add(55, presumido ? "2" : "");

            quantidadeLinhas++;
            // The line is the values joined by |, with no trailing separator.
            sw.WriteLine(string.Join("|", itensRDD.Values));

            if (nf.duplicatas.Any())
            {
                addFDD(sw, nf, simples, codigoEstabelecimento);
            }
        }
        /// <summary>
        /// Type 2, like FDS; the TDD lines receive the instalment total.
        /// </summary>
        private static void addFDD(StreamWriter sw, NotasFiscais nf, bool optanteSimples, int codigoEstabelecimento)
        {
            string c = "FDD";
            string d = nf.numero.ToString().Trim();
            string e = "2";
            string f = "1";
            string g = nf.duplicatas.Sum(x => x.valor).ToString("F2", ci);
            string h = "0.00";
            quantidadeLinhas++;
            sw.WriteLine(c + "|" + d + "|" + e + "|" + f + "|" + g + "|" + h);
            nf.duplicatas.ForEach(dup =>
            {
                addTDD(sw, dup, nf, nf.duplicatas.Sum(x => x.valor), optanteSimples, codigoEstabelecimento);
            });
        }
        /// <summary>
        /// Instalment line with all four tax shares fixed at 0.00; only the BDD lines use the
        /// total.
        /// </summary>
        private static void addTDD(StreamWriter sw, NotasFiscais.Duplicata duplicata, NotasFiscais nf, decimal valorTotalLiquido, bool optanteSimples, int codigoEstabelecimento)
        {
            string c = "TDD";
            string d = duplicata.numero.ToString() + duplicata.letra.ToString();
            string e = duplicata.vencimento.ToString("yyyyMMdd");
            string f = duplicata.valor.ToString("F2", ci);
            string g = "0.00";
            string h = "0.00";
            string i = "0.00";
            string j = "0.00";
            quantidadeLinhas++;
            sw.WriteLine(c + "|" + d + "|" + e + "|" + f + "|" + g + "|" + h + "|" + i + "|" + j);
            duplicata.movimentos.ForEach(x =>
            {
                addBDD(sw, x, nf, valorTotalLiquido, optanteSimples, codigoEstabelecimento, duplicata.contaExportacaoContaCaixa);
            });
        }
        /// <summary>
        /// Only the gross share in k is computed: 300.00 of a 1000.00 total on a 1200.00 note gives
        /// 360.00. The tax columns are 0.00, and a total of zero throws in the division.
        /// </summary>
        private static void addBDD(StreamWriter sw, NotasFiscais.Movimento movimento, NotasFiscais nf, decimal valorTotalLiquido, bool optanteSimples, int codigoEstabelecimento, string contaExportacao)
        {
            string c = "BDD";
            string d = movimento.dataMovimento.ToString("yyyyMMdd");
            string e = movimento.valor.ToString("F2", ci);
            string f = "0.00";
            string g = (movimento.juros > 0 ? movimento.juros : 0).ToString("F2", ci);
            string h = "0.00";
            string i = "0.00";
            string j = "0.00";
            string k = ((movimento.valor / valorTotalLiquido) * nf.valor).ToString("F2", ci);
            string l = (movimento.juros < 0 ? movimento.juros * -1 : 0).ToString("F2", ci);
            string m = "0.00";
            string n = "0.00";
            string o = e;
            string p = "0.00";
            string q = "0.00";
            string r = "0.00";
            string s = e;
            string t = contaExportacao;
            quantidadeLinhas++;
            sw.WriteLine(c + "|" + d + "|" + e + "|" + f + "|" + g + "|" + h + "|" + i + "|" + j + "|" + k + "|" + l + "|" + m + "|" + n + "|" + o + "|" + p + "|" + q + "|" + r + "|" + s + "|" + t);
            // Every movement of an RDD note from a Simples company gets an XDD line; unlike
            // addBTD, there is no note-type test.
            if (optanteSimples)
            {
                addXDD(sw, movimento, nf, codigoEstabelecimento);
            }

        }
        /// <summary>
        /// Simples detail for each RDD movement, with the note's cfop, location and movement value;
        /// the activity column holds a fixed code.
        /// </summary>
        private static void addXDD(StreamWriter sw, NotasFiscais.Movimento movimento, NotasFiscais nf, int codigoEstabelecimento)
        {
            string c = "XDD";
            string d = "2";
            string e = codigoEstabelecimento.ToString().PadLeft(4, '0');
            string f = nf.cfop.ToString();
            string g = "N";
            string h = "N";
            string i = "N";
            string j = "N";
            string k = "N";
            string l = "N";
            string m = "0.00";
            string n = "N";
            string o = "N";
            string p = "7739099";
            string q = nf.estado;
            string r = Funcoes.buscaCodigoIBGE(nf.cidade, nf.estado, nf.cep);
            string s = movimento.valor.ToString("F2", ci);
            quantidadeLinhas++;
            sw.WriteLine(c + "|" + d + "|" + e + "|" + f + "|" + g + "|" + h + "|" + i + "|" + j + "|" + k + "|" + l + "|" + m + "|" + n + "|" + o +
                                                                    "|" + p + "|" + q + "|" + r + "|" + s);
        }

        /// <summary>
        /// The counter is incremented first, so the total includes TRA itself: a file of CAB, one
        /// PAR, GRP and TRA ends with TRA|0000000004. Resetting it to 0 clears it for the next
        /// export.
        /// </summary>
        private static void addTRA(StreamWriter sw)
        {
            quantidadeLinhas++;
            sw.WriteLine("TRA|" + quantidadeLinhas.ToString().PadLeft(10, '0'));
            quantidadeLinhas = 0;
        }

        /// <summary>
        /// Maps a service code to the number written, padded to six digits, in IES and ITS. For
        /// example, 1705 gives 16, written as 000016, and any code not listed gives 0.
        /// </summary>
        private static int retornaTabelaServicosIss(int codTipoServico)
        {
            switch (codTipoServico)
            {
                case 107: return 1;
                case 1719: return 2;
                case 705: return 3;
                case 1401: return 4;
                case 305: return 5;
                case 702: return 6;
                case 103: return 7;
                case 402: return 8;
                case 701: return 9;
                case 1601: return 10;
                case 401: return 11;
                case 2401: return 13;
                case 105: return 14;
                case 2601: return 15;
                case 1705: return 16;
                case 1406: return 17;
                case 102: return 18;
                case 3101: return 19;
                case 1702: return 20;
                case 1304: return 22;
                case 1005: return 23;
                case 1305: return 24;
                case 2501: return 25;
                case 1701: return 27;
                case 422: return 28;
                case 423: return 29;
                case 1102: return 30;
                case 1103: return 31;
                case 802: return 32;
                case 1712: return 33;
                case 1402: return 34;
                case 1503: return 35;
                case 1003: return 37;
                case 101: return 38;
                case 1703: return 39;
                case 1704: return 40;
                case 108: return 41;
                case 1412: return 42;
                case 1501: return 43;
                case 1101: return 44;
                default: return 0;
                    
            }
        }
        /// <summary>
        /// Maps a service code to the value written in ITS and XDS; codes outside the eight listed
        /// give 0.
        /// </summary>
        private static int retornaCampo3ITS(int codigoServico)
        {
            switch (codigoServico)
            {
                case 105:
                    return 6202300;
                case 1102:
                    return 8020000;
                case 1103:
                    return 8011101;
                case 1401:
                    return 3314710;
                case 1406:
                    return 4321500;
                case 1503:
                    return 7739099;
                case 1701:
                    return 8291100;
                case 702:
                    return 4520007;
                default: return 0;
            }
        }
        /// <summary>
        /// Maps a cfop to its NOP code and description. Most codes share a NOP with their 6xxx
        /// counterpart. A cfop with no case returns a NOP with codigo 0 and no description, which
        /// getDados leaves out of the NOP list.
        /// </summary>
        private static NOP retornaNop(int cfop) {
            NOP n = new NOP();
            switch (cfop)
            {
                case 5102:
                case 6102:
                    n.codigo = 1;
                    n.descricao = "Venda de mercadoria adquirida ou recebida de terceiros";
                    return n;
                case 5202:
                case 6202:
                    n.codigo = 2;
                    n.descricao = "Devolução de compra para comercialização";
                    return n;
                case 5210:
                case 6210:
                    n.codigo = 3;
                    n.descricao = "Devolução de compra para utilização na prestação de serviço";
                    return n;
                case 5403:
                case 6403:
                    n.codigo = 4;
                    n.descricao = "Venda de mercadoria adquirida ou recebida de terceiros em operação com mercadoria sujeita ao regime de substituição tributária, na condição de contribuinte substituto";
                    return n;
                case 5405:
                    n.codigo = 5;
                    n.descricao = "Venda de mercadoria adquirida ou recebida de terceiros em operação com mercadoria sujeita ao regime de substituição tributária, na condição de contribuinte substituído";
                    return n;
                case 5411:
                case 6411:
                    n.codigo = 6;
                    n.descricao = "Devolução de compra para comercialização em operação com mercadoria sujeita ao regime de substituição tributária";
                    return n;
                case 5412:
                case 6412:
                    n.codigo = 7;
                    n.descricao = "Devolução de bem do ativo imobilizado, em operação com mercadoria sujeita ao regime de substituição tributária\n" + 
                                  "Classificam - se neste código as devoluções de bens adquiridos para integrar o ativo imobilizado do estabelecimento, cuja entrada tenha sido classificada no código “1.406 - Compra de bem para o ativo imobilizado cuja mercadoria está sujeita ao regime de substituição tributária”.";
                    return n;
                case 5413:
                case 6413:
                    n.codigo = 8;
                    n.descricao = "Devolução de mercadoria destinada ao uso ou consumo, em operação com mercadoria sujeita ao regime de substituição tributária\n" + 
                                  "Classificam - se neste código as devoluções de mercadorias adquiridas para uso ou consumo do estabelecimento, cuja entrada tenha sido classificada no código “1.407 - Compra de mercadoria para uso ou consumo cuja mercadoria está sujeita ao regime de substituição tributária”.";
                    return n;
                case 5551:
                case 6551:
                    n.codigo = 9;
                    n.descricao = "Venda de bem do ativo imobilizado";
                    return n;
                case 5553:
                case 6553:
                    n.codigo = 10;
                    n.descricao = "Devolução de compra de bem para o ativo imobilizado";
                    return n;
                case 5554:
                case 6554:
                    n.codigo = 11;
                    n.descricao = "Remessa de bem do ativo imobilizado para uso fora do estabelecimento";
                    return n;
                case 5555:
                case 6555:
                    n.codigo = 12;
                    n.descricao = "Devolução de bem do ativo imobilizado de terceiro, recebido para uso no estabelecimento";
                    return n;
                case 5556:
                case 6556:
                    n.codigo = 13;
                    n.descricao = "Devolução de compra de material de uso ou consumo";
                    return n;
                case 5908:
                case 6908:
                    n.codigo = 14;
                    n.descricao = "Remessa de bem por conta de contrato de comodato";
                    return n;
                case 5909:
                case 6909:
                    n.codigo = 15;
                    n.descricao = "Retorno de bem recebido por conta de contrato de comodato";
                    return n;
                case 5910:
                case 6910:
                    n.codigo = 16;
                    n.descricao = "Remessa em bonificação, doação ou brinde";
                    return n;
                case 5911:
                case 6911:
                    n.codigo = 17;
                    n.descricao = "Remessa de amostra grátis";
                    return n;
                case 5912:
                case 6912:
                    n.codigo = 18;
                    n.descricao = "Remessa de mercadoria ou bem para demonstração";
                    return n;
                case 5913:
                case 6913:
                    n.codigo = 19;
                    n.descricao = "Retorno de mercadoria ou bem recebido para demonstração";
                    return n;
                case 5914:
                case 6914:
                    n.codigo = 20;
                    n.descricao = "Remessa de mercadoria ou bem para exposição ou feira";
                    return n;
                case 5915:
                case 6915:
                    n.codigo = 21;
                    n.descricao = "Remessa de mercadoria ou bem para conserto ou reparo";
                    return n;
                case 5916:
                case 6916:
                    n.codigo = 22;
                    n.descricao = "Retorno de mercadoria ou bem recebido para conserto ou reparo";
                    return n;
                case 5922:
                case 6922:
                    n.codigo = 23;
                    n.descricao = "Lançamento efetuado a título de simples faturamento decorrente de venda para entrega futura";
                    return n;
                case 5927:
                    n.codigo = 24;
                    n.descricao = "Lançamento efetuado a título de baixa de estoque decorrente de perda, roubo ou deterioração";
                    return n;
                case 5928:
                    n.codigo = 25;
                    n.descricao = "Lançamento efetuado a título de baixa de estoque decorrente do encerramento da atividade da empresa";
                    return n;
                case 5108:
                    n.codigo = 26;
                    n.descricao = "Venda de mercadoria adquirida ou recebida de terceiros, destinada a não-contribuinte";
                    return n;
                case 5933:
                case 6933:
                    n.codigo = 27;
                    n.descricao = "Prestação de serviço tributado pelo ISSQN";
                    return n;
                case 5949:
                case 6949:
                    n.codigo = 28;
                    n.descricao = "Outra saída de mercadoria ou prestação de serviço não especificado";
                    return n;
                case 6404:
                    n.codigo = 31;
                    n.descricao = "Venda de mercadoria sujeita ao regime de substituição tributária, cujo imposto já tenha sido retido anteriormente";
                    return n;
                case 5116:
                case 6116:
                    n.codigo = 33;
                    n.descricao = "Venda de produção do estabelecimento originada de encomenda para entrega futura";
                    return n;
                default:
                    return n;
            }
        }

        /// <summary>
        /// A value type, so each caller of retornaNop gets its own copy.
        /// </summary>
        private struct NOP
        {
            public int codigo;
            public string descricao;
        }

        
    }
}
