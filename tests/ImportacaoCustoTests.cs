/*
 * Exercises the product cost update form. The first test seeds a unit with two companies that both
 * name company 71 as reconciler, one product with a stock row per company, and a spreadsheet of
 * manufacturer codes and costs. It validates and imports through the form, then checks the grid,
 * the message and the stored costs and event text. A theory covers the warnings for no spreadsheet
 * and for an empty sheet.
 */
using NorsaLor.Forms;
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace NorsaLor.Tests
{
    [Collection("Banco")]
    public class ImportacaoCustoTests
    {
        private readonly BancoDeTeste banco;

        public ImportacaoCustoTests(BancoDeTeste banco)
        {
            this.banco = banco;
        }

        [Fact]
        public void ValidarListaOsCustosEImportarAtualizaAsConciliadas()
        {
            banco.Sql("INSERT INTO Unidades (CodUnidade, Descrição) VALUES (7, 'Filial Custos')");
            // Both companies list 71 as Conciliadora. That is why choosing 71 shows LOJA B as
            // reconciled and why the import reaches two stock rows.
            banco.Sql("INSERT INTO Empresas (CodEmpresa, Unidade, RazãoSocial, Conciliadora) VALUES (71, 7, 'LOJA A', 71), (72, 7, 'LOJA B', 71)");
            banco.Sql("INSERT INTO Produtos (CodProduto, CodFabricante, Descriçao, Custo) VALUES (7001, 'C-100', 'CABO', 10)");
            banco.Sql("INSERT INTO LocalizaProdutos (CodProduto, CodEmpresa, TipoEstoque, Custo, EventosProduto) VALUES (7001, 71, 1, 10, 'criado'), (7001, 72, 1, 10, NULL)");
            // "c-100" is lower case while the product code is "C-100", and the cost is a Brazilian
            // currency string that must become 12.50. "X-999" matches no product.
            string arquivo = Planilha.Gravar(banco, "Custos", new object[] { "Código", "Custo" }, new object[] { "c-100", "R$ 12,50" }, new object[] { "X-999", 5 });

            using (var caixas = new Caixas())
            using (var form = new FormAtualizarCustoProduto())
            {
                // The form is shown before the combo boxes are set, so their bindings exist when
                // SelectedValue is assigned.
                form.Show();
                Tela.Campo<ComboBox>(form, "cbxUnidade").SelectedValue = 7;
                Tela.Campo<ComboBox>(form, "cbxEmpresa").SelectedValue = 71;
                Assert.Contains("LOJA B", Tela.Campo<Label>(form, "lbConciliadas").Text);
                Tela.Campo<TextBox>(form, "txtPlanilha").Text = arquivo;
                Tela.Clicar(form, "btnValidar_Click");

                var grade = Tela.Campo<DataGridView>(form, "dgProdutos");
                Assert.Equal(2, grade.Rows.Count);
                // The old cost is the seeded value 10, read back as a decimal.
                Assert.Equal(10m, grade.Rows[0].Cells["CustoAntigo"].Value);
                // The unmatched code X-999 still gets a grid row, marked in light yellow.
                Assert.Equal(Color.LightYellow, grade.Rows[1].DefaultCellStyle.BackColor);
                Tela.Clicar(form, "ImportarPrecos");
                // The count of 2 matches the stock rows of product 7001 for companies 71 and 72.
                // X-999 adds nothing.
                Assert.StartsWith("Sucesso!\n2 Produto(s)", caixas.Ultima);
            }
            Assert.Equal(12.5, Convert.ToDouble(banco.Sql("SELECT Custo FROM Produtos WHERE CodProduto = 7001")));
            // Both rows must end with the event text, including company 72's row whose
            // EventosProduto started as NULL. The price appears in Brazilian format.
            Assert.Equal(2, Convert.ToInt32(banco.Sql("SELECT COUNT(1) FROM LocalizaProdutos WHERE CodProduto = 7001 AND Custo = 12.5 AND EventosProduto LIKE '%INTELBRAS IMPORTADOR%Custo: R$ 12,50'")));
        }

        [Theory]
        [InlineData(false, "Selecione uma planilha para prosseguir!")]
        [InlineData(true, "Não foram encontrados dados na planilha selecionada.")]
        public void ValidarSemPlanilhaOuComPlanilhaVaziaAvisa(bool anexada, string mensagem)
        {
            using (var caixas = new Caixas())
            using (var form = new FormAtualizarCustoProduto())
            {
                // When anexada is false the path box stays empty. Otherwise the test attaches a
                // workbook whose only sheet has no rows.
                if (anexada)
                    Tela.Campo<TextBox>(form, "txtPlanilha").Text = Planilha.Gravar(banco, "Vazia");
                Tela.Clicar(form, "btnValidar_Click");
                Assert.Equal(mensagem, caixas.Ultima);
            }
        }
    }
}
