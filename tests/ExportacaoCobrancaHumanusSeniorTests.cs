/*
 * Exercises four exports against the shared test database: the spreadsheet of overdue receivables
 * for the collection agency, the Humanus update of withheld INSS per GPRS code with its text log,
 * the Senior customer spreadsheet and supplier CSV, and the export form's screen logic. Each test
 * seeds rows through banco.Sql and points the export folder at a fresh directory with
 * ExportacaoPhoenixTests.PastaExportacao. It then runs the export inside a Caixas scope that
 * records the shown messages and reads the written files back. The Humanus tests also depend on
 * the linked-server names that ConfigurarHumanus saves into the settings.
 */
using NorsaLor.Forms;
using NorsaLor.Models;
using NorsaLor.Models.Humanus;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace NorsaLor.Tests
{
    /// <summary>
    /// Sharing the Banco collection makes xUnit run these tests one at a time with the other
    /// database test classes and hand each the same BancoDeTeste fixture.
    /// </summary>
    [Collection("Banco")]
    public class ExportacaoCobrancaHumanusSeniorTests
    {
        private readonly BancoDeTeste banco;
        private static readonly DateTime Inicio = new DateTime(2023, 3, 1), Fim = new DateTime(2023, 3, 31);

        public ExportacaoCobrancaHumanusSeniorTests(BancoDeTeste banco)
        {
            this.banco = banco;
        }

        /// <summary>
        /// Flattens the first worksheet into one string per row by joining the displayed text of
        /// columns 1 to colunas with '|', so rows compare as literals and number formatting such as
        /// 1.250,50 comes straight from the cell text.
        /// </summary>
        private static List<string> Linhas(string arquivo, int colunas)
        {
            using (var pacote = new ExcelPackage(new FileInfo(arquivo)))
            {
                var planilha = pacote.Workbook.Worksheets.First();
                return Enumerable.Range(1, planilha.Dimension.End.Row)
                    .Select(l => string.Join("|", Enumerable.Range(1, colunas).Select(c => planilha.Cells[l, c].Text))).ToList();
            }
        }

        [Fact]
        public void ValorCobrancaGravaAsDuplicatasVencidasDoPeriodoEMarcaAsExportadas()
        {
            // Of the five receivables, only 3501 and 3502 belong to company 35, still carry a
            // balance and fall due in March by Vencimento. 3503 is settled, 3504 is due in April
            // with only its original date in March, and 3505 belongs to company 36.
            banco.Sql(@"INSERT INTO Clientes (CodCliente, Nome, Tipo, CGCCPF, Fone1, Email, EmailCobrança, Endereço, NumCasa, ComplEndereço, Bairro, Cidade, Estado, CEP,
                    EndereçoCobrança, NumCasaCobrança, ComplementoEndCobrança, BairroCobrança, Praça, EstadoCobrança, CEPCobrança) VALUES
                    (3501, 'DEVEDOR UM', 'C', '111.111.111-11', '4133334444', 'a@x', 'cobranca@x', 'RUA CADASTRO', '10', '', 'BATEL', 'CURITIBA', 'PR', '80420-000',
                        'RUA COBRANCA', '55', 'SALA 2', 'CENTRO', 'LONDRINA', 'PR', '86010-000'),
                    (3502, 'DEVEDOR DOIS', 'C', '222.222.222-22', '', 'b@x', NULL, 'RUA CADASTRO', '20', 'FUNDOS', 'AGUA VERDE', 'CURITIBA', 'PR', '80620-000',
                        '', '', '', '', '', '', '');
                INSERT INTO ContasReceber (CodInterno, Empresa, Cliente, Número, Letra, Protesto, ValorDuplicata, Saldo, Vencimento, VencimentoOriginal) VALUES
                    (3501, 35, 3501, '700', 'A', 1, 100, 100, '2023-03-10', '2023-02-10'), (3502, 35, 3502, '701', 'B', NULL, 1250.5, 1250.5, '2023-03-31', '2023-03-31'),
                    (3503, 35, 3501, '702', 'C', 0, 80, 0, '2023-03-15', '2023-03-15'), (3504, 35, 3501, '703', 'D', 0, 90, 90, '2023-04-10', '2023-03-10'),
                    (3505, 36, 3501, '704', 'E', 0, 70, 70, '2023-03-10', '2023-03-10')");
            string pasta = ExportacaoPhoenixTests.PastaExportacao(banco, "valor-cobranca");

            // A file that can't be written marks no receivable and leaves the connection usable.
            Directory.Delete(pasta);
            using (var caixas = new Caixas())
                Assert.Equal("", ValorCobranca.geraArquivoExportacao(35, Inicio, Fim, false));
            Assert.Equal(0, Convert.ToInt32(banco.Sql("SELECT COUNT(1) FROM ContasReceber WHERE Empresa = 35 AND NomeAssessoria = 'VALOR'")));
            Directory.CreateDirectory(pasta);

            using (var caixas = new Caixas())
            {
                Assert.NotEqual("", ValorCobranca.geraArquivoExportacao(35, Inicio, Fim, false));
                Assert.Equal("Exportação realizada com sucesso!", caixas.Ultima);
            }

            // Exactly one CobrancaValor file must exist, and a header plus one row per qualifying
            // receivable gives three rows.
            var linhas = Linhas(Directory.GetFiles(pasta, "CobrancaValor*.xlsx").Single(), 18);
            Assert.Equal(3, linhas.Count);
            Assert.Equal("DUPLICATA|SPC/SERASA|CPF|NOME|ENDERECO|COMPLEMENTO|BAIRRO|CIDADE|UF|CEP|FONE|FONE_EMPRESA|FONE2|FONE3|EMAIL|VALOR|VENCIMENTO|PARCELA", linhas[0]);
            // Client 3501 has billing address fields, so they replace the registration address,
            // and Protesto 1 shows as SIM. Client 3502's billing fields are blank and its
            // EmailCobrança is NULL, so its registration address and plain e-mail are used, and a
            // NULL Protesto shows as NÃO.
            Assert.Contains("700|SIM|111.111.111-11|DEVEDOR UM|RUA COBRANCA , 55|SALA 2|CENTRO|LONDRINA|PR|86010-000|4133334444||||cobranca@x|100,00|10/03/2023|A", linhas);
            Assert.Contains("701|NÃO|222.222.222-22|DEVEDOR DOIS|RUA CADASTRO , 20|FUNDOS|AGUA VERDE|CURITIBA|PR|80620-000|||||b@x|1.250,50|31/03/2023|B", linhas);
            // Probes codes 3501 to 3505 one by one and keeps those tagged NomeAssessoria VALOR
            // with Assessoria 1; only the two exported receivables may be marked.
            Assert.Equal("3501,3502", string.Join(",", Enumerable.Range(3501, 5).Where(c => Convert.ToInt32(banco.Sql("SELECT COUNT(1) FROM ContasReceber WHERE CodInterno = @p0 AND NomeAssessoria = 'VALOR' AND Assessoria = 1", c)) == 1)));
        }

        private static void ConfigurarHumanus(string servidor, string banco)
        {
            Funcoes.propriedades.bdLinkedServerHm = servidor;
            Funcoes.propriedades.bdNomeHm = banco;
            Funcoes.propriedades.Save();
        }

        [Fact]
        public void HumanusAtualizaAGprsComOInssDoPeriodoERelataOsClientesNaoEncontrados()
        {
            // Companies 36 and 37 map to Fortes establishments 5 and 6, and ContasExportacao holds
            // establishment-code pairs such as 5-120. Client 3601's March notes for company 36
            // give 100 plus 10 withheld, plus 50 with a NULL retention, which makes 160 for 5-120,
            // and company 37 gives 70 for 6-130. Pair 5-121 gets nothing, 3602's pair 5-999 has no
            // GPRS row, 3603 has no pairs, and note 806 falls in April.
            banco.Sql(@"INSERT INTO Empresas (CodEmpresa, Unidade, EstabelecimentoFortes) VALUES (36, 1, '5'), (37, 1, '6');
                INSERT INTO Clientes (CodCliente, Nome, Tipo, ContaExportacao) VALUES (3601, 'Tomador Um', 'C', '5-120;6-130;5-121'), (3602, 'Tomador Dois', 'C', '5-999'), (3603, 'Tomador Tres', 'C', NULL);
                INSERT INTO NotasFiscaisSaída (CodInterno, Empresa, Cliente, NúmeroNota, DataEmissão, Status, DINSS, VINSS, RetComINSS) VALUES
                    (3601, 36, 3601, 801, '2023-03-05', 'A', 1, 100, 10), (3602, 36, 3601, 802, '2023-03-06', 'A', 1, 50, NULL), (3603, 37, 3601, 803, '2023-03-07', 'A', 1, 70, 0),
                    (3604, 36, 3602, 804, '2023-03-08', 'A', 1, 30, 0), (3605, 36, 3603, 805, '2023-03-09', 'A', 1, 40, 0), (3606, 36, 3601, 806, '2023-04-05', 'A', 1, 1000, 0);
                INSERT INTO HUMANUS..HMDB.GPRS (GRPCODEMPRESA, GRPCODGRPS, grpVAlorRet) VALUES (5, 120, 0), (6, 130, 0), (5, 121, 0)");
            string pasta = ExportacaoPhoenixTests.PastaExportacao(banco, "humanus");
            ConfigurarHumanus("HUMANUS", "HMDB");

            using (var caixas = new Caixas())
            {
                Assert.NotEqual("", Humanus.geraArquivoExportacao(new List<int> { 36, 37 }, Inicio, Fim));
                Assert.StartsWith("Exportação realizada com sucesso, 2 clientes exportados!", caixas.Ultima);
            }

            // Each pair becomes a WHERE clause; for example, "5, 120" turns into GRPCODEMPRESA = 5
            // AND GRPCODGRPS = 120. The three retained values are read back in that order.
            Assert.Equal("160,00|70,00|0,00", string.Join("|", new[] { "5, 120", "6, 130", "5, 121" }.Select(p => Convert.ToDecimal(banco.Sql("SELECT grpVAlorRet FROM HUMANUS..HMDB.GPRS WHERE GRPCODEMPRESA = " + p.Replace(", ", " AND GRPCODGRPS = "))))));
            var relatorio = File.ReadAllLines(Directory.GetFiles(pasta, "LogExportacaoHumanus_*.txt").Single(), System.Text.Encoding.Default);
            // Between the line starting with "> CODCLI" and the first blank line, each GPRS total
            // is followed by its notes, written as client, four-digit company, note number and
            // value with a dot as decimal separator.
            Assert.Equal(new[] { "5|120|160.00", "> 3601|0036|801|110.00", "> 3601|0036|802|50.00", "6|130|70.00", "> 3601|0037|803|70.00" },
                relatorio.SkipWhile(l => !l.StartsWith("> CODCLI")).Skip(1).TakeWhile(l => l != "").ToArray());
            // Under ERROS: the client without configuration, then the pair missing from GPRS.
            Assert.Equal(new[] { "003603", "3602|999-5" }, relatorio.SkipWhile(l => l != "ERROS").Where(l => char.IsDigit(l[0])).ToArray());
        }

        [Fact]
        public void HumanusSemDadosOuSemOBancoConfiguradoParaComASuaMensagem()
        {
            // A single March note for company 38 gives the second call data, so only the blank
            // configuration can stop it.
            banco.Sql(@"INSERT INTO Empresas (CodEmpresa, Unidade, EstabelecimentoFortes) VALUES (38, 1, '7');
                INSERT INTO Clientes (CodCliente, Nome, Tipo, ContaExportacao) VALUES (3801, 'Tomador', 'C', '7-140');
                INSERT INTO NotasFiscaisSaída (CodInterno, Empresa, Cliente, NúmeroNota, DataEmissão, Status, DINSS, VINSS) VALUES (3801, 38, 3801, 901, '2023-03-05', 'A', 1, 100)");
            string pasta = ExportacaoPhoenixTests.PastaExportacao(banco, "humanus-sem");
            using (var caixas = new Caixas())
            {
                ConfigurarHumanus("HUMANUS", "HMDB");
                Assert.Equal("", Humanus.geraArquivoExportacao(new List<int> { 38 }, new DateTime(2022, 1, 1), new DateTime(2022, 1, 31)));
                Assert.Equal("Não há dados para os filtros informados.", caixas.Ultima);

                // With blank names, the March run must stop with the configuration message even
                // though it has data.
                ConfigurarHumanus("", "");
                Assert.Equal("", Humanus.geraArquivoExportacao(new List<int> { 38 }, Inicio, Fim));
                Assert.Equal("Não foi possível atualizar os dados no sistema Humanus verifique as configurações.", caixas.Ultima);
            }
            Assert.Empty(Directory.GetFiles(pasta));
        }

        [Fact]
        public void SeniorGravaOsClientesNaPlanilhaEOsFornecedoresNoCsv()
        {
            // 3901 is type C and active, 3902 is type F and inactive, and 3903 is type A with a
            // NULL Inativo. 3901's first contact is inactive.
            banco.Sql(@"INSERT INTO Clientes (CodCliente, Nome, Fantasia, Tipo, Inativo, Fone1, CGCCPF, InscriçãoEstadual, Email, CEP, Cidade, Estado, Endereço, NumCasa, DataCadastro) VALUES
                    (3901, 'Cliente Senior Ltda', 'Cli Senior', 'C', 0, '(41) 3333-4444', '12.345.678/0001-99', '9090', 'c@x', '80000-000', 'Cidade Senior', 'PR', 'Rua A', '1', '2020-05-01'),
                    (3902, 'Fornecedor Senior', '', 'F', 1, '', '123.456.789-00', NULL, 'f@x', '80000-001', 'Curitiba', 'PR', 'Rua B', '2', '2021-06-02'),
                    (3903, 'Ambos Senior', 'Ambos', 'A', NULL, '', '987.654.321-00', NULL, '', '', '', '', '', '', '2022-07-03');
                INSERT INTO ProspectsContatos (CodContato, CodCliente, Nome, Nascimento, Inativo) VALUES (3901, 3901, 'Contato Inativo', NULL, 1), (3902, 3901, 'Contato Um', '1980-01-02', 0)");
            string pasta = ExportacaoPhoenixTests.PastaExportacao(banco, "senior");

            using (var caixas = new Caixas())
            {
                NorsaLor.Models.Senior.Senior.geraArquivoExportacao("C");
                NorsaLor.Models.Senior.Senior.geraArquivoExportacao("F");
                Assert.Equal(new[] { "Exportação realizada com sucesso!", "Exportação realizada com sucesso!" }, caixas.Textos);
            }

            var clientes = Linhas(Directory.GetFiles(pasta, "ClientesSenior*.xlsx").Single(), 42);
            Assert.StartsWith("CLICODIGO|CLINOME|CLICOMRZA|CLINOMFAN|CLISTT|", clientes[0]);
            // In 3901's row the code is padded to five digits, the trade name is uppercased, and
            // the inactive contact is skipped in favour of CONTATO UM with its birth date. The
            // phone is split into 41 and 33334444, and the document is marked J.
            Assert.Contains("03901|CLI SENIOR|CLIENTE SENIOR LTDA|CLI SENIOR|A|''||||CONTATO UM|02/01/1980||41|33334444||c@x|c@x|80000-000|0||Rua A|1|||J|12.345.678/0001-99||9090||||||||||||C||01/05/2020", clientes);
            // A NULL Inativo gives status I, and type A puts 3903 in the customer sheet, while
            // type F keeps 3902 out.
            Assert.Contains(clientes, l => l.StartsWith("03903|AMBOS|AMBOS SENIOR|AMBOS|I|"));
            Assert.DoesNotContain(clientes, l => l.StartsWith("03902|"));

            var fornecedores = File.ReadAllLines(Directory.GetFiles(pasta, "FornecedoresSenior*.csv").Single());
            // In the supplier CSV the code is padded to six digits, a NULL state registration
            // becomes ISENTO, and eighteen Não columns close the row.
            Assert.Contains("003902;FORNECEDOR SENIOR;FORNECEDOR SENIOR;F;I;ISENTO;;123.456.789-00;Rua B;;2;;80000-001;Curitiba;PR;;;f@x;I;"
                + string.Join(";", Enumerable.Repeat("Não", 18)) + ";", fornecedores);
            Assert.DoesNotContain(fornecedores, l => l.StartsWith("003901;") || l.StartsWith("003903;"));
        }

        [Fact]
        public void TelaMostraOVencimentoOriginalSoParaValorCobrancaEExportaAsEmpresasMarcadas()
        {
            // Receivable 4001 was originally due in February and is now due in March; 4002 is due
            // in February but was originally due in January.
            banco.Sql(@"INSERT INTO Empresas (CodEmpresa, Unidade) VALUES (40, 1);
                INSERT INTO Clientes (CodCliente, Nome, Tipo) VALUES (4001, 'Devedor Tela', 'C');
                INSERT INTO ContasReceber (CodInterno, Empresa, Cliente, Número, Letra, ValorDuplicata, Saldo, Vencimento, VencimentoOriginal) VALUES
                    (4001, 40, 4001, '900', 'A', 10, 10, '2023-03-10', '2023-02-10'), (4002, 40, 4001, '901', 'B', 20, 20, '2023-02-15', '2023-01-15')");
            string pasta = ExportacaoPhoenixTests.PastaExportacao(banco, "tela");

            using (var caixas = new Caixas())
            using (var form = new FormExportacao())
            {
                form.Show();
                var tipo = Tela.Campo<ComboBox>(form, "cbxExportacao");
                var vencimentoOriginal = Tela.Campo<CheckBox>(form, "chkVencimentoOriginal");
                // The original-due-date option is visible only while Valor Cobrança is selected,
                // and Senior Clientes disables the company list.
                Assert.False(vencimentoOriginal.Visible);
                tipo.SelectedItem = "Valor Cobrança";
                Assert.True(vencimentoOriginal.Visible);
                tipo.SelectedItem = "Senior Clientes";
                Assert.False(vencimentoOriginal.Visible);
                Assert.False(Tela.Campo<GroupBox>(form, "grpEmpresas").Enabled);
                tipo.SelectedItem = "Valor Cobrança";
                vencimentoOriginal.Checked = true;
                // Ticks only the row whose second cell reads 0040, which is company 40 in
                // four-digit form.
                foreach (DataGridViewRow linha in Tela.Campo<DataGridView>(form, "dgEmpresas").Rows)
                    linha.Cells[0].Value = linha.Cells[1].Value.Equals("0040");
                Tela.Campo<DateTimePicker>(form, "dtpInicial").Value = new DateTime(2023, 2, 1);
                Tela.Campo<DateTimePicker>(form, "dtpFinal").Value = new DateTime(2023, 2, 28);
                // With the option checked and February selected, only 4001 qualifies, because the
                // period is matched against VencimentoOriginal.
                Tela.Clicar(form, "btnExportar_Click");
                Assert.Equal("Exportação realizada com sucesso!", caixas.Ultima);
            }

            var linhas = Linhas(Directory.GetFiles(pasta, "CobrancaValor*.xlsx").Single(), 18);
            Assert.Equal(2, linhas.Count);
            // Wrapping the first cell in pipes turns EndsWith into an exact match on the DUPLICATA
            // column.
            Assert.EndsWith("|900|", "|" + linhas[1].Split('|')[0] + "|");
            Assert.EndsWith("10/02/2023|A", linhas[1]);
        }
    }
}
