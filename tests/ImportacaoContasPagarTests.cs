/*
 * Drives the accounts-payable import form from start to finish against the shared test database.
 * The first test seeds a company and a subaccount, then writes a two-installment spreadsheet on
 * the CONTAS_PAGAR sheet. It validates and imports that sheet through the form's handlers, checks
 * one stored row in detail, and expects both export query builders to return both entries. The
 * second test attaches a workbook without that sheet and expects a warning and a disabled import
 * button.
 */
using NorsaLor.Forms;
using NorsaLor.Models;
using NorsaLor.Models.Garravio;
using NorsaLor.Models.Prosoft;
using System;
using System.Windows.Forms;
using Xunit;

namespace NorsaLor.Tests
{
    [Collection("Banco")]
    public class ImportacaoContasPagarTests
    {
        private readonly BancoDeTeste banco;

        public ImportacaoContasPagarTests(BancoDeTeste banco)
        {
            this.banco = banco;
        }

        /// <summary>
        /// Header row. The test rows below are positional, so each one must follow this
        /// twelve-column order.
        /// </summary>
        private static readonly object[] Cabecalho = { "Fornecedor", "Empresa", "Emissão", "Número", "Parcela", "Série", "Operação", "Vencimento", "Valor", "Observação", "Forma Pgto", "Centro Resultado" };

        [Fact]
        public void ImportarInsereAsContasEmAbertoQueAsExportacoesLeem()
        {
            banco.Sql("INSERT INTO Empresas (CodEmpresa, Unidade, RazãoSocial) VALUES (10, 1, 'PAGADORA')");
            banco.Sql("INSERT INTO SubContas (CodInterno, ContaExportacao, Descrição) VALUES (1010, '3101', 'ALUGUEL')");
            // Two installments, A and B, of document NF123, both issued on 2 May 2024 and due in
            // June and July. The last column is subaccount 1010, seeded above, which later appears
            // as CentroResultados.
            string arquivo = Planilha.Gravar(banco, "CONTAS_PAGAR", Cabecalho,
                new object[] { 700, 10, new DateTime(2024, 5, 2), "NF123", "A", "RECIBO", "", new DateTime(2024, 6, 2), 1500.75, "Aluguel maio", "Boleto", 1010 },
                new object[] { 700, 10, new DateTime(2024, 5, 2), "NF123", "B", "RECIBO", "", new DateTime(2024, 7, 2), 800.5, "", "Boleto", 1010 });

            using (var caixas = new Caixas())
            using (var form = new FormImportacaoContasPagar())
            {
                Tela.Campo<TextBox>(form, "txtPlanilha").Text = arquivo;
                Tela.Clicar(form, "btnValidar_Click");
                Assert.Equal(2, Tela.Campo<DataGridView>(form, "dgContasPagar").Rows.Count);
                Tela.Clicar(form, "btnImportarContasPagar_Click");
                Assert.Equal("Importação de contas a pagar realizada com sucesso!", caixas.Ultima);
            }
            // Only installment B is checked field by field. Its due date, value, result center and
            // payment method prove the later columns are mapped, not just the first row.
            Assert.Equal(1, Convert.ToInt32(banco.Sql("SELECT COUNT(1) FROM ContasPagar WHERE Fornecedor = 700 AND Empresa = 10 AND Número = 'NF123' AND Letra = 'B' AND DataVencimento = '2024-07-02' AND ValorDuplicata = 800.5 AND CentroResultados = 1010 AND FormaPgto = 'Boleto'")));
            // Both rows were issued in May 2024 and fall due later, yet each builder is still
            // expected to return two entries for company "10" in this May window.
            DateTime ini = new DateTime(2024, 5, 1), fim = new DateTime(2024, 5, 31);
            Assert.Equal(2, Funcoes.retornarResultadoSELECT(new GarravioQueries().GetContasPagarLancadasQuery(ini, fim, "10")).Count);
            Assert.Equal(2, Funcoes.retornarResultadoSELECT(new ProsoftQueries().GetContasPagarLancadasQuery(ini, fim, "10")).Count);
        }

        [Fact]
        public void ValidarSemAAbaAvisaENaoLiberaAImportacao()
        {
            using (var caixas = new Caixas())
            using (var form = new FormImportacaoContasPagar())
            {
                // The workbook's only sheet is named Plan1, so validation has to stop at the sheet
                // lookup and never reach the two data cells.
                Tela.Campo<TextBox>(form, "txtPlanilha").Text = Planilha.Gravar(banco, "Plan1", Cabecalho, new object[] { 700, 10 });
                Tela.Clicar(form, "btnValidar_Click");
                Assert.Equal("Não foi encontrado a aba 'CONTAS_PAGAR' na planilha selecionada", caixas.Ultima);
                Assert.False(Tela.Campo<Button>(form, "btnImportarContasPagar").Enabled);
            }
        }
    }
}
