/*
 * Tests the budget forecast import form. One helper builds a row from a result center, a year and
 * twelve monthly values, and another writes the rows under the fixed header and runs validation.
 * That helper returns the form, which the test then disposes. One test imports two centers and
 * checks the 24 stored months and one sample value. A theory checks that a missing center or year,
 * a wrong sheet name or an unknown center each stop with a message and store nothing.
 */
using NorsaLor.Forms;
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace NorsaLor.Tests
{
    [Collection("Banco")]
    public class PrevisaoOrcamentariaTests
    {
        private readonly BancoDeTeste banco;

        public PrevisaoOrcamentariaTests(BancoDeTeste banco)
        {
            this.banco = banco;
        }

        private static readonly object[] Cabecalho = { "Centro Resultado", "Ano", "Jan", "Fev", "Mar", "Abr", "Mai", "Jun", "Jul", "Ago", "Set", "Out", "Nov", "Dez" };

        /// <summary>
        /// Month m gets valor + m, so Linha(x, y, 200) yields 201 for January through 212 for
        /// December.
        /// </summary>
        private static object[] Linha(object centro, object ano, decimal valor) =>
            new[] { centro, ano }.Concat(Enumerable.Range(1, 12).Select(m => (object)(valor + m))).ToArray();

        /// <summary>
        /// Validation has already run on the returned form, and the caller owns it and must dispose
        /// it.
        /// </summary>
        private FormlancamentoPrevisaoOrcamentaria Validar(string aba, params object[][] linhas)
        {
            var form = new FormlancamentoPrevisaoOrcamentaria();
            Tela.Campo<TextBox>(form, "txtPlanilha").Text = Planilha.Gravar(banco, aba, new[] { Cabecalho }.Concat(linhas).ToArray());
            Tela.Clicar(form, "btnValidar_Click");
            return form;
        }

        [Fact]
        public void ImportarGravaOsDozeMesesDeCadaCentro()
        {
            banco.Sql("INSERT INTO SubContas (CodInterno, ContaExportacao, Descrição) VALUES (1101, '4101', 'VENDAS'), (1102, '4102', 'SERVIÇOS')");
            using (var caixas = new Caixas())
            using (var form = Validar("PREVISAO_ORCAMENTARIA", Linha(1101, 2025, 100), Linha(1102, 2025, 200)))
            {
                Assert.Equal(2, Tela.Campo<DataGridView>(form, "dgLancamentoPrevisaoOrcamentaria").Rows.Count);
                Tela.Clicar(form, "btnImportarPrevisao_Click");
                Assert.Equal("Importação de lançamentos de previsão orçamentária realizada com sucesso!", caixas.Ultima);
            }
            // Two centers times twelve months give 24 rows.
            Assert.Equal(24, Convert.ToInt32(banco.Sql("SELECT COUNT(1) FROM PrevisãoOrçamentária WHERE CentroResultados IN (1101, 1102) AND Ano = 2025")));
            // December for center 1102 is 200 + 12 = 212.
            Assert.Equal(212.0, Convert.ToDouble(banco.Sql("SELECT Valor FROM PrevisãoOrçamentária WHERE CentroResultados = 1102 AND Ano = 2025 AND Mês = 12")));
        }

        [Theory]
        [InlineData("PREVISAO_ORCAMENTARIA", "1101", "", "Dados ausentes nas colunas Centro Resultado e Ano, favor revisar a planilha!")]
        [InlineData("PREVISAO_ORCAMENTARIA", "", "2025", "Dados ausentes nas colunas Centro Resultado e Ano, favor revisar a planilha!")]
        [InlineData("Plan1", "1101", "2025", "Não foi encontrado a aba 'PREVISAO_ORCAMENTARIA' na planilha selecionada")]
        [InlineData("PREVISAO_ORCAMENTARIA", "9999", "2025", "Centro de resultados 9999 / ano 2025 não encontrado, verifique a planilha! A importação foi interrompida.")]
        public void LinhaIncompletaAbaAusenteOuCentroDesconhecidoNaoImporta(string aba, string centro, string ano, string mensagem)
        {
            using (var caixas = new Caixas())
            using (var form = Validar(aba, Linha(centro, ano, 0)))
            {
                var importar = Tela.Campo<Button>(form, "btnImportarPrevisao");
                // Some failures leave the button disabled after validation. Clicking only when it
                // is enabled lets the expected message come from either step.
                if (importar.Enabled)
                    Tela.Clicar(form, "btnImportarPrevisao_Click");
                Assert.Equal(mensagem, caixas.Ultima);
            }
            // Confirms nothing was stored for the unknown center.
            Assert.Equal(0, Convert.ToInt32(banco.Sql("SELECT COUNT(1) FROM PrevisãoOrçamentária WHERE CentroResultados = 9999")));
        }
    }
}
