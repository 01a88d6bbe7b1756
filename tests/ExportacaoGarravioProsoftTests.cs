/*
 * Runs the Garravio and Prosoft accounting exports for one company over March 2023 and checks the
 * entries they write. It also checks the inconsistency message and the FormErros list for missing
 * accounts, and the early stops on an empty period or an incomplete ISS retention setup. Garravio
 * takes a list of companies and writes one spreadsheet per company; Prosoft takes a
 * comma-separated string and writes a CSV. FecharErros collects and closes the error windows after
 * each run, so later tests start without them.
 */
using NorsaLor.Forms;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace NorsaLor.Tests
{
    [Collection("Banco")]
    public class ExportacaoGarravioProsoftTests
    {
        private readonly BancoDeTeste banco;
        private static readonly DateTime Inicio = new DateTime(2023, 3, 1), Fim = new DateTime(2023, 3, 31);

        public ExportacaoGarravioProsoftTests(BancoDeTeste banco)
        {
            this.banco = banco;
        }

        /// <summary>
        /// The texts of the FormErros a run left open, which are then closed.
        /// </summary>
        private static List<string> FecharErros()
        {
            var forms = Application.OpenForms.OfType<FormErros>().ToList();
            var erros = forms.SelectMany(f => Tela.Campo<ListBox>(f, "lstErros").Items.Cast<string>()).ToList();
            // Closing the forms removes them from Application.OpenForms, so a later call sees only
            // the windows opened after it.
            forms.ForEach(f => f.Close());
            return erros;
        }

        [Fact]
        public void GarravioGravaOsLancamentosDaEmpresaEListaOsSemContaNosErros()
        {
            // Supplier 4101 and client 4102 have accounts, and client 4103 has none. Payable 4103
            // falls outside the run by its April emission, and movement 4106 falls outside it by
            // belonging to company 42.
            banco.Sql(@"INSERT INTO Clientes (CodCliente, Nome, Tipo, ContaExportacao) VALUES (4101, 'Fornecedor G', 'F', '2101'), (4102, 'Cliente G', 'C', '1201'), (4103, 'Cliente Sem Conta', 'C', NULL);
                INSERT INTO SubContas (CodInterno, ContaExportacao, Descrição) VALUES (4101, '4101', 'DESPESAS'), (4102, '3101', 'RECEITAS');
                INSERT INTO ContasCaixa (CodCaixa, Descreve, ContaExportacao) VALUES (41, 'BANCO 41', '11');
                INSERT INTO HistóricosCaixa (CodHistórico, Histórico, CentroResultados) VALUES (41, 'DESPESAS', 4101), (42, 'RECEBIMENTO', NULL);
                INSERT INTO ContasPagar (CodInterno, Empresa, Fornecedor, CentroResultados, DataEmissão, DataPagamento, Pago, ValorDuplicata, Debito, Número, Letra, NotaFiscal, Série, Planílha) VALUES
                    (4101, 41, 4101, 4101, '2023-03-02', NULL, 0, 300, 0, '10', 'A', '55', '1', 4101), (4102, 41, 4101, 4101, '2023-02-01', '2023-03-10', 1, 200, 200, '11', 'A', '', '', 4102),
                    (4103, 41, 4101, 4101, '2023-04-05', NULL, 0, 999, 0, '12', 'A', '', '', 4106);
                INSERT INTO NotasFiscaisEntrada (Planilha, Empresa, CodFornecedor, NotaFiscal, Serie, CFOP, DataEmissão, ValorNota) VALUES (4101, 41, 4101, '55', '1', 1933, '2023-03-02', 300);
                INSERT INTO ContasReceber (CodInterno, Empresa, Cliente, CentroResultados, DataEmissão, DataPagamento, Pago, ValorDuplicata, Debito, Número, Letra, Planílha) VALUES
                    (4101, 41, 4102, 4102, '2023-03-05', NULL, 0, 500, 0, '20', 'B', 4103), (4102, 41, 4102, 4102, '2023-02-01', '2023-03-20', 1, 450, 450, '21', 'C', 4107),
                    (4103, 41, 4103, 4102, '2023-03-06', NULL, 0, 50, 0, '22', 'D', 4108);
                INSERT INTO MovimentoCaixa (CodInterno, Planílha, Empresa, Caixa, Movimento, Entrada, Saída, Complemento, CentroResultados, Histórico, Eliminado) VALUES
                    (4102, 4102, 41, 41, '2023-03-10', 0, 200, 'PAGTO 11-A', 4101, 42, 0), (4104, 4104, 41, 41, '2023-03-20', 450, 0, 'RECTO 21-C', 4102, 42, 0),
                    (4105, 4105, 41, 41, '2023-03-25', 0, 75, 'DESPESA AVULSA', NULL, 41, 0), (4106, 4106, 42, 41, '2023-03-26', 0, 60, 'DESPESA EMPRESA 42', NULL, 41, 0);
                INSERT INTO ContasMovimento (CodInterno, Duplicata, RecPag, FormaPgto, DataMovimento, Valor, PlanílhaCaixa) VALUES
                    (4102, 4102, 'P', 'Dinheiro', '2023-03-10', 200, 4102), (4103, 4102, 'R', 'Boleto', '2023-03-20', 450, 4104)");
            string pasta = ExportacaoPhoenixTests.PastaExportacao(banco, "garravio");

            using (var caixas = new Caixas())
            {
                new Garravio(Inicio, Fim, new List<int> { 41 }).Start();
                Assert.Equal("Exportação realizada com alguns registros inconsistentes, verifique!", caixas.Ultima);
            }
            // The missing client account goes to the error window instead of stopping the export,
            // which still writes the other entries.
            Assert.Contains("Não foi encontrado conta de exportação configurado para o cliente 4103. Por favor, verifique!", FecharErros());

            List<string> linhas;
            // One file is written per company, named with the company code after _empresa.
            using (var pacote = new ExcelPackage(new FileInfo(Directory.GetFiles(pasta, "ExportacaoGarravio_*_empresa41.xlsx").Single())))
            {
                var planilha = pacote.Workbook.Worksheets.First();
                linhas = Enumerable.Range(1, planilha.Dimension.End.Row).Select(l => string.Join("|", Enumerable.Range(1, 7).Select(c => planilha.Cells[l, c].Text))).ToList();
            }
            Assert.Equal("Data|Débito|Crédito|Valor|Cod Historico Padrão|Histórico|Fixo", linhas[0]);
            // Debits are padded to eight digits and values use a dot. The unpaid payable debits
            // expense 4101 and credits supplier 2101, and its payment debits 2101 and credits cash
            // 11. The unpaid receivable debits client 1201 and credits revenue 3101, and its
            // receipt debits cash 11 and credits 3101. The loose expense takes 4101 from history
            // 41's result centre. The note entry is expected both with and without accents.
            foreach (string linha in new[] {
                "02/03/2023|00004101|2101|300.00||LANÇAMENTO NOTA FISCAL ENTRADA Nº: 55 SÉRIE: 1 CFOP: 1933 - Fornecedor G|1",
                "10/03/2023|00002101|11|200.00||LIQUIDAÇÃO CONTA PAGAR 11-A DE 4101-Fornecedor G|1",
                "05/03/2023|00001201|3101|500.00||LANÇAMENTO CONTA RECEBER 20-B DE 4102-Cliente G|1",
                "20/03/2023|00000011|3101|450.00||LIQUIDAÇÃO CONTA RECEBER 21-C DE 4102-Cliente G|1",
                "25/03/2023|00004101|11|75.00||DESPESA AVULSA|1",
                "02/03/2023|00004101|2101|300.00||LANÇAMENTO NOTA FISCAL ENTRADA N: 55 SERIE: 1 CFOP: 1933 - Fornecedor G|1" })
                Assert.Contains(linha, linhas);
            // The April payable, client 4103's receivable and company 42's movement must all be
            // absent.
            Assert.DoesNotContain(linhas, l => l.Contains("999.00") || l.Contains("22-D") || l.Contains("EMPRESA 42"));
        }

        [Fact]
        public void ProsoftGravaOCsvDasEmpresasComOsLancamentosDoPeriodo()
        {
            // Supplier 4303 lacks an export account, and payable 4304 is issued in April.
            banco.Sql(@"INSERT INTO Empresas (CodEmpresa, Unidade, CGC) VALUES (43, 43, '43.000.000/0001-43');
                INSERT INTO Clientes (CodCliente, Nome, Tipo, ContaExportacao, CGCCPF) VALUES (4301, 'Fornecedor P', 'F', '2301', '43.111.111/0001-11'), (4302, 'Cliente P', 'C', '1301', '433.222.222-22'), (4303, 'Fornecedor Sem Conta', 'F', NULL, '');
                INSERT INTO SubContas (CodInterno, ContaExportacao, Descrição) VALUES (4301, '4301', 'DESPESAS'), (4302, '3301', 'RECEITAS'), (4309, '4309', 'TARIFAS');
                INSERT INTO ContasCaixa (CodCaixa, Descreve, ContaExportacao) VALUES (43, 'BANCO 43', '43');
                INSERT INTO HistóricosCaixa (CodHistórico, Histórico, CentroResultados, TransferenciaCaixa) VALUES (43, 'PAGAMENTO', 4301, 0), (44, 'TARIFA BANCARIA', 4309, 0), (45, 'ENTRE CONTAS', 4301, 1);
                INSERT INTO DadosEntidades (CodEntidade, CodInterno, Codigo, Descreve, Unidade) VALUES (18, 0, 'Tarifas', '44', 43);
                INSERT INTO ContasPagar (CodInterno, Empresa, Fornecedor, CentroResultados, DataEmissão, DataPagamento, Pago, ValorDuplicata, Número, Letra, Série, Planílha) VALUES
                    (4301, 43, 4301, 4301, '2023-03-02', NULL, 0, 300, '30', 'A', '', 4301), (4302, 43, 4301, 4301, '2023-02-01', '2023-03-10', 1, 200, '31', 'A', 'IOF', 4302),
                    (4303, 43, 4303, 4301, '2023-03-03', NULL, 0, 10, '32', 'A', '', 4303), (4304, 43, 4301, 4301, '2023-04-05', NULL, 0, 999, '33', 'A', '', 4306);
                INSERT INTO ContasReceber (CodInterno, Empresa, Cliente, CentroResultados, DataEmissão, DataPagamento, Pago, ValorDuplicata, Número, Letra, Planílha) VALUES
                    (4301, 43, 4302, 4302, '2023-03-05', NULL, 0, 500, '40', 'B', 4307), (4302, 43, 4302, 4302, '2023-02-01', '2023-03-20', 1, 450, '41', 'C', 4308);
                INSERT INTO MovimentoCaixa (CodInterno, Planílha, Empresa, Caixa, Movimento, Entrada, Saída, Complemento, CentroResultados, Histórico, Eliminado) VALUES
                    (4302, 4302, 43, 43, '2023-03-10', 0, 200, 'PAGTO 31-A', 4301, 43, 0), (4304, 4304, 43, 43, '2023-03-20', 450, 0, 'RECTO 41-C', 4302, 43, 0),
                    (4305, 4305, 43, 43, '2023-03-25', 0, 75, 'DESPESA AVULSA', NULL, 43, 0);
                INSERT INTO ContasMovimento (CodInterno, Duplicata, RecPag, FormaPgto, DataMovimento, Valor, PlanílhaCaixa) VALUES
                    (4302, 4302, 'P', 'Dinheiro', '2023-03-10', 200, 4302), (4303, 4302, 'R', 'Boleto', '2023-03-20', 450, 4304)");
            string pasta = ExportacaoPhoenixTests.PastaExportacao(banco, "prosoft");

            using (var caixas = new Caixas())
            {
                // Prosoft takes the companies as a comma-separated string rather than a list.
                new Prosoft(Inicio, Fim, string.Join(",", new List<int> { 43 })).Start();
                Assert.Equal("Exportação realizada com alguns registros inconsistentes, verifique!", caixas.Ultima);
            }
            Assert.Contains("Não foi encontrado conta de exportação configurado para o fornecedor 4303. Por favor, verifique!", FecharErros());

            // The CSV is read as UTF-16 through Encoding.Unicode.
            var linhas = File.ReadAllLines(Directory.GetFiles(pasta, "ExportacaoProsoft*.csv").Single(), Encoding.Unicode);
            // Assert.Equal fixes both content and order: the payable issuance and its liquidation,
            // then the receivable pair, then the loose movement. Documents lose their punctuation,
            // so 43.000.000/0001-43 becomes 43000000000143. Debits are padded to eight digits and
            // credits to ten, values use a comma, and liquidations take the movement complement as
            // history. The loose expense has no document and names the company itself as
            // participant.
            Assert.Equal(new[] {
                "CNPJ Empresa;Data;Débito;Crédito;Valor;Nº Doc;Histórico;Conta de Resultado;CNPJ Participante",
                "43000000000143;02/03/2023;00004301;0000002301;300,00;30-A;LANÇAMENTO DUPLICATA 30-A DE 4301-Fornecedor P;04301;43111111000111",
                "43000000000143;10/03/2023;00004301;0000000043;200,00;31-A;PAGTO 31-A;04301;43111111000111",
                "43000000000143;05/03/2023;00001301;0000003301;500,00;40-B;LANÇAMENTO DUPLICATA 40-B DE 4302-Cliente P;04302;43322222222",
                "43000000000143;20/03/2023;00000043;0000000015;450,00;41-C;RECTO 41-C;04302;43322222222",
                "43000000000143;25/03/2023;00004301;0000000043;75,00;;DESPESA AVULSA;04301;43000000000143" }, linhas);
        }

        [Fact]
        public void GarravioEProsoftSemDadosOuComRetencaoSemCentroParamComASuaMensagem()
        {
            // Both exports share one folder and one Caixas, so their messages accumulate in
            // caixas.Textos.
            string pasta = ExportacaoPhoenixTests.PastaExportacao(banco, "garravio-prosoft-sem");
            var semDados = new DateTime(2022, 1, 1);
            using (var caixas = new Caixas())
            {
                new Garravio(semDados, semDados, new List<int> { 41 }).Start();
                // Garravio reports the empty company with a message that ends in a newline, and
                // still shows its success text afterwards.
                Assert.Equal(new[] { "Nenhuma informação encontrada para exportação na empresa 41!" + Environment.NewLine, "Exportação realizada com sucesso!" }, caixas.Textos);
                new Prosoft(semDados, semDados, "43").Start();
                Assert.Equal("Nenhuma informação encontrada para exportação!", caixas.Ultima);

                // A withholding code without its result centre stops both before any query.
                banco.Sql("INSERT INTO DadosEntidades (CodEntidade, CodInterno, Codigo, Descreve) VALUES (65, 0, 'ISS', NULL)");
                // The ISS row is removed in finally, so a failed assertion cannot leave it in the
                // shared database to stop later exports.
                try
                {
                    new Garravio(Inicio, Fim, new List<int> { 41 }).Start();
                    Assert.Equal("É necessário configurar o centro de resultados para a retenção de ISS. Entre em contato com o suporte! \n\r", caixas.Ultima);
                    // Clearing the captured texts lets the next assertion see only Prosoft's
                    // messages.
                    caixas.Textos.Clear();
                    new Prosoft(Inicio, Fim, "43").Start();
                    Assert.Equal(new[] { "É necessário configurar o centro de resultados para a retenção de ISS. Entre em contato com o suporte! \n\r" }, caixas.Textos);
                }
                finally
                {
                    banco.Sql("DELETE FROM DadosEntidades WHERE CodEntidade = 65 AND Codigo = 'ISS' AND Descreve IS NULL");
                }
            }
            // None of the stopped or empty runs may write a file or leave an error window open.
            Assert.Empty(Directory.GetFiles(pasta));
            Assert.Empty(FecharErros());
        }
    }
}
