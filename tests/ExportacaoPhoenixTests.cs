/*
 * Checks the Phoenix contábil spreadsheet, the Phoenix fiscal fixed-width file and the F100 text
 * file for one company over March 2023. Each test seeds rows through banco.Sql and reads the
 * written file back. PastaExportacao is also used by the other export test classes. It gives each
 * test its own folder under the fixture's and sets that folder as the program's export path, so
 * each run finds only its own file.
 */
using NorsaLor.Models;
using OfficeOpenXml;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace NorsaLor.Tests
{
    [Collection("Banco")]
    public class ExportacaoPhoenixTests
    {
        private readonly BancoDeTeste banco;
        private static readonly DateTime Inicio = new DateTime(2023, 3, 1), Fim = new DateTime(2023, 3, 31);

        public ExportacaoPhoenixTests(BancoDeTeste banco)
        {
            this.banco = banco;
        }

        /// <summary>
        /// A fresh folder under the fixture's, set as the program's export folder.
        /// </summary>
        public static string PastaExportacao(BancoDeTeste banco, string nome)
        {
            string pasta = Path.Combine(banco.Pasta, nome);
            Directory.CreateDirectory(pasta);
            // Setting CaminhoExportacao routes the export's output into this folder, where the
            // tests then look for the single expected file.
            Funcoes.SetSetting("CaminhoExportacao", pasta);
            return pasta;
        }

        [Fact]
        public void PhoenixContabilGravaOsMovimentosDoPeriodoDaEmpresa()
        {
            // Company 31 has six movements. Two 150.50 payments and one receipt are linked through
            // ContasMovimento to instalments, 3103 carries result centre 3101, 3104 belongs to
            // company 32, and 3105 falls in April.
            banco.Sql(@"INSERT INTO Clientes (CodCliente, Nome, Tipo, ContaExportacao) VALUES (3101, 'Fornecedor A', 'F', '2101'), (3102, 'Cliente B', 'C', '1201');
                INSERT INTO ContasCaixa (CodCaixa, Descreve, ContaExportacao) VALUES (31, 'CAIXA 31', '11');
                INSERT INTO HistóricosCaixa (CodHistórico, Histórico) VALUES (31, 'PAGAMENTO'), (32, 'RECEBIMENTO');
                INSERT INTO SubContas (CodInterno, ContaExportacao, Descrição) VALUES (3101, '4101', 'DESPESAS GERAIS');
                INSERT INTO ContasPagar (CodInterno, Empresa, Fornecedor, Letra, Planílha) VALUES (3101, 31, 3101, 'A', 3101), (3102, 32, 3101, 'A', 3104);
                INSERT INTO NotasFiscaisEntrada (Planilha, Empresa, CodFornecedor, NotaFiscal) VALUES (3101, 31, 3101, '461');
                INSERT INTO ContasReceber (CodInterno, Empresa, Cliente, Letra, Planílha) VALUES (3101, 31, 3102, 'B', 3102);
                INSERT INTO MovimentoCaixa (CodInterno, Planílha, Empresa, Caixa, Movimento, Entrada, Saída, Complemento, CentroResultados, Histórico, Eliminado) VALUES
                    (3101, 3101, 31, 31, '2023-03-10', 0, 150.5, 'PAGTO 461', NULL, 31, 0), (3102, 3102, 31, 31, '2023-03-15', 200, 0, 'DUPL 10-B', NULL, 32, 0),
                    (3103, 3103, 31, 31, '2023-03-20', 0, 30, 'TARIFA', 3101, 31, 0), (3104, 3104, 32, 31, '2023-03-10', 0, 99, '', NULL, 31, 0),
                    (3105, 3105, 31, 31, '2023-04-02', 0, 45, 'ABRIL', 3101, 31, 0), (3106, 3106, 31, 31, '2023-03-10', 0, 150.5, 'PAGTO 461', NULL, 31, 0);
                INSERT INTO ContasMovimento (CodInterno, Duplicata, RecPag, DataMovimento, PlanílhaCaixa) VALUES
                    (3101, 3101, 'P', '2023-03-10', 3101), (3104, 3101, 'P', '2023-03-10', 3106), (3102, 3101, 'R', '2023-03-15', 3102), (3103, 3102, 'P', '2023-03-10', 3104)");
            string pasta = PastaExportacao(banco, "phoenix-contabil");

            string arquivo;
            using (var caixas = new Caixas())
            {
                // The returned path ends with a file name whose year comes from the period.
                arquivo = PhoenixContabil.geraArquivoExportacao(31, Inicio, Fim);
                Assert.Equal("Exportação realizada com sucesso!", caixas.Ultima);
            }

            Assert.EndsWith("CPS2_2023_Lctos.xlsx", arquivo);
            using (var pacote = new ExcelPackage(new FileInfo(Path.Combine(pasta, "CPS2_2023_Lctos.xlsx"))))
            {
                var planilha = pacote.Workbook.Worksheets.First();
                // The sheet ends at row 5: a header plus the four March movements of company 31.
                Assert.Equal(5, planilha.Dimension.End.Row);
                // Rows 2 to 5 are read from columns 2 to 7, so the first column is left out of the
                // comparison.
                var linhas = Enumerable.Range(2, 4).Select(l => string.Join("|", Enumerable.Range(2, 6).Select(c => planilha.Cells[l, c].Text))).ToList();
                // Two equal partial payments of the instalment are two movements.
                Assert.Equal(2, linhas.Count(l => l == "10/03|2101|11|150,50||Ref PAGTO DOC 00461 Parcela A a FORNECEDOR A"));
                // The receipt's history joins RECTO with the movement complement, and it debits
                // cash 11 and credits client 1201.
                Assert.Contains("15/03|11|1201|200,00||Ref RECTO DUPL 10-B", linhas);
                // With a result centre, the movement takes SubConta 4101 as its debit and that
                // SubConta's description as its history.
                Assert.Contains("20/03|4101|11|30,00||Ref PAGTO DESPESAS GERAIS", linhas);
            }

            // A period without movements writes nothing.
            using (var caixas = new Caixas())
            {
                Assert.Equal("", PhoenixContabil.geraArquivoExportacao(31, new DateTime(2022, 1, 1), new DateTime(2022, 1, 31)));
                Assert.Equal("Sem dados para exportar!", caixas.Ultima);
            }
            Assert.False(File.Exists(Path.Combine(pasta, "CPS2_2022_Lctos.xlsx")));
        }

        [Fact]
        public void PhoenixFiscalGravaAsNotasDeSaidaEEntradaDoPeriodo()
        {
            // Company 33 issues notes 501 and 503 in March and 502 in April, and receives notes 77
            // and 78 in March. Note 501's account comes from receivable 3301's centre, and 503's
            // from the grouped receivables of its sheet.
            banco.Sql(@"INSERT INTO Empresas (CodEmpresa, Unidade, CGC, RazãoSocial, Município, Uf, Cep, InscriçãoEstadual, ContaExportacao)
                    VALUES (33, 1, '33.333.333/0001-33', 'FISCAL TRES', 'Curitiba', 'PR', '80000-000', '1234', '20');
                INSERT INTO ParametrosNfse (CodEmpresa) VALUES (33);
                INSERT INTO Clientes (CodCliente, Nome, Tipo, CGCCPF, Cidade, Estado, CEP, InscriçãoEstadual) VALUES (3301, 'Tomador', 'C', '55.555.555/0001-55', 'Joinville', 'SC', '89200-000', '999');
                INSERT INTO SubContas (CodInterno, ContaExportacao) VALUES (3301, '4301'), (3302, '5302');
                INSERT INTO NotasFiscaisSaída (CodInterno, Planílha, Empresa, Cliente, NúmeroNota, Série, CFOP, DataEmissão, Status, ValorNota, ValorNF, CodTipoServiço,
                        ISS, BaseISS, VISS, DISS, VPIS, DPIS, VCOFINS, VCSLL, VINSS, VIRPF, TextoNF1, TextoNF2, TextoNF3, TextoNF4, TextoNF5, TextoNF6, TextoNF7, TextoNF8, TextoNF9, TextoNF10)
                    VALUES (3301, 3301, 33, 3301, 501, 'RPS', 5933, '2023-03-05', 'A', 1000, 1000, '0107', 2, 1000, 20, 1, 6.5, 1, 30, 10, 0, 0, 'SERVICO', '', '', '', '', '', '', '', '', ''),
                           (3302, 3302, 33, 3301, 502, 'RPS', 5933, '2023-04-05', 'A', 800, 800, '0107', 2, 800, 16, 1, 0, 0, 0, 0, 0, 0, '', '', '', '', '', '', '', '', '', ''),
                           (3303, 3303, 33, 3301, 503, 'RPS', 5933, '2023-03-06', 'A', 300, 300, '0107', 2, 300, 6, 1, 0, 0, 0, 0, 0, 0, '', '', '', '', '', '', '', '', '', '');
                INSERT INTO RPS (NumeroRPS, SerieRPS, StatusRPS, NumeroNFSe) VALUES (501, 'RPS', 'A', '9001'), (502, 'RPS', 'A', '9002'), (503, 'RPS', 'A', '9003');
                INSERT INTO ContasReceberAgrupadas (Planílha, CentroResultados) VALUES (3303, 3302);
                INSERT INTO ContasReceber (CodInterno, Empresa, Cliente, Planílha, CentroResultados) VALUES (3301, 33, 3301, 3301, 3301);
                INSERT INTO NotasFiscaisEntrada (Planilha, Empresa, CodFornecedor, NotaFiscal, Serie, CFOP, DataEmissão, ValorNota, Observações2, CodServiçoPrestado,
                        BaseISS, PercentualISS, ValorISSRetido, ValorPISRetido, ValorCOFINSRetido, ValorCSLLRetido, ValorIRRFRetido, ValorINSSRetido)
                    VALUES (3302, 33, 3301, '77', '1', 1933, '2023-03-08', 500, 'ENTRADA', '0702', 500, 5, 25, 0, 0, 0, 7.5, 0), (3304, 33, 3301, '78', '1', 1933, '2023-03-09', 100, '', '0702', 100, 0, NULL, 0, 0, 0, 0, 0);
                INSERT INTO ContasPagar (CodInterno, Empresa, Fornecedor, Planílha, CentroResultados) VALUES (3301, 33, 3301, 3302, 3302), (3302, 33, 3301, 3304, 3302)");
            string pasta = PastaExportacao(banco, "phoenix-fiscal");

            using (var caixas = new Caixas())
            {
                PhoenixFiscal.gerarArquivoExportacao(33, Inicio, Fim);
                Assert.Equal("Exportação realizada com sucesso!", caixas.Ultima);
            }

            // The file is named after the company's RazãoSocial, and its four lines are the two
            // issued and two received March notes; 502 is left out.
            var linhas = File.ReadAllLines(Path.Combine(pasta, "FISCAL TRES.T03"));
            Assert.Equal(4, linhas.Length);
            // Day, note, client CNPJ, kind, series, the invoice's 12-digit account, service, value.
            string saida = linhas.Single(l => l.StartsWith("CR105000501"));
            // Value 1000 is written in cents over ten digits as 0000100000, and service 0107 is
            // written as 0000107.
            Assert.StartsWith("CR105000501" + "55555555000155" + "NFS   RPS " + "000000004301" + "0000107" + "0000100000", saida);
            // The line ends with the client's state SC and registration 999, padded with spaces,
            // followed by 20.
            Assert.EndsWith("SC999             20", saida);
            // An input note carries the company's own CNPJ and its 12-digit account 20 where an
            // output note carries the client's, and 500 becomes 0000050000.
            Assert.StartsWith("CR108000077" + "33333333000133" + "NFS   1   " + "000000000020" + "0000702" + "0000050000", linhas.Single(l => l.StartsWith("CR108000077")));
            // An invoice on grouped receivables is written once, with their account; an input note without retained ISS too.
            Assert.StartsWith("CR106000503" + "55555555000155" + "NFS   RPS " + "000000005302", linhas.Single(l => l.StartsWith("CR106000503")));
            Assert.Single(linhas, l => l.StartsWith("CR109000078"));
        }

        [Fact]
        public void F100GravaAsLocacoesDoPeriodoComOsImpostos()
        {
            // Note 601 is issued at 15:00 on 31 March, which is after midnight of the period's
            // last day, and must still be included; note 602, issued on 1 April, must not.
            banco.Sql(@"INSERT INTO Clientes (CodCliente, Nome, Tipo, CGCCPF, Estado) VALUES (3401, 'Locatario', 'C', '44.444.444/0001-44', 'SP');
                INSERT INTO ContasReceber (CodInterno, Empresa, Cliente, Planílha) VALUES (3401, 34, 3401, 3401);
                INSERT INTO NotasFiscaisSaída (CodInterno, Planílha, Empresa, Cliente, NúmeroNota, DataEmissão, Status, Locação, BPIS, PIS, VPIS, BCOFINS, COFINS, TextoReciboLocação, Inscrição)
                    VALUES (3401, 3401, 34, 3401, 601, '2023-03-31 15:00:00', 'A', 1200, 1200, 0.65, 7.8, 1200, 3, 'LOCACAO MARCO', '123.456'),
                           (3402, 3401, 34, 3401, 602, '2023-04-01', 'A', 900, 900, 0.65, 5.85, 900, 3, 'LOCACAO ABRIL', '123.456')");
            string pasta = PastaExportacao(banco, "f100");

            using (var caixas = new Caixas())
            {
                F100Sped.gerarArquivoExportacao(34, Inicio, Fim);
                Assert.Equal("Exportação realizada com sucesso!", caixas.Ultima);
            }

            // Exactly one .txt file holds one line. In it the CNPJ loses its punctuation, the date
            // is written as yyyyMMdd, and values use dot decimals. PIS is 7.80 on base 1200.00 at
            // 0.65, COFINS is 36.00 from 1200 at 3.00, and the registration 123.456 becomes
            // 123456.
            Assert.Equal(new[] { "36,1,\"44444444000144\",,\"20230331\",601,\"O\",1200.00,,,\"01\",1200.00,0.65,7.80,\"01\",1200.00,3.00,36.00,\"06\",0,\"LOCACAO MARCO\",,,,,,,,00,\"123456\",\"SP\",\"834\",," },
                File.ReadAllLines(Directory.GetFiles(pasta, "*.txt").Single()));
        }
    }
}
