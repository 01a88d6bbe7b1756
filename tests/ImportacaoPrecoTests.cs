/*
 * Exercises the sale price import form. It seeds a unit where companies 81 and 82 are reconciled
 * under 81 and company 83 stands alone, plus two products priced in all three companies. A
 * spreadsheet matches one product by its own code and the other through a supplier code, and
 * contains one code that matches nothing. After validating and importing, the test checks the
 * grid, the message, the new prices and that company 83 was left alone. A theory covers the
 * warnings for no spreadsheet and for an empty sheet.
 */
using NorsaLor.Forms;
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace NorsaLor.Tests
{
    [Collection("Banco")]
    public class ImportacaoPrecoTests
    {
        private readonly BancoDeTeste banco;

        public ImportacaoPrecoTests(BancoDeTeste banco)
        {
            this.banco = banco;
        }

        [Fact]
        public void ValidarListaOsPrecosEImportarAtualizaAsConciliadas()
        {
            banco.Sql("INSERT INTO Unidades (CodUnidade, Descrição) VALUES (8, 'Filial Preços')");
            // Company 83 has no Conciliadora, so the import must not change its prices.
            banco.Sql("INSERT INTO Empresas (CodEmpresa, Unidade, RazãoSocial, Conciliadora) VALUES (81, 8, 'LOJA C', 81), (82, 8, 'LOJA D', 81), (83, 8, 'LOJA E', NULL)");
            // Product 8002's own code is INTERNO, so the sheet's F-2 can only match it through the
            // supplier-code row below.
            banco.Sql("INSERT INTO Produtos (CodProduto, CodFabricante, Descriçao, Custo) VALUES (8001, 'P-1', 'MOUSE', 5), (8002, 'INTERNO', 'TECLADO', 9)");
            banco.Sql("INSERT INTO ProdutosFornecedores (CodProduto, CodFabricante) VALUES (8002, 'F-2')");
            // Each of the three companies gets both products, priced at 20 and 30.
            foreach (int empresa in new[] { 81, 82, 83 })
                banco.Sql("INSERT INTO LocalizaProdutos (CodProduto, CodEmpresa, TipoEstoque, PreçoVenda) VALUES (8001, @p0, 1, 20), (8002, @p0, 1, 30)", empresa);
            // "NADA" matches nothing and becomes the third grid row.
            string arquivo = Planilha.Gravar(banco, "Tabela", new object[] { "Código", "Preço" }, new object[] { "P-1", "R$ 25,90" }, new object[] { "F-2", 31.5 }, new object[] { "NADA", 1 });

            using (var caixas = new Caixas())
            using (var form = new FormImportacao())
            {
                form.Show();
                Tela.Campo<ComboBox>(form, "cbxUnidade").SelectedValue = 8;
                Tela.Campo<ComboBox>(form, "cbxEmpresa").SelectedValue = 81;
                Tela.Campo<TextBox>(form, "txtPlanilha").Text = arquivo;
                Tela.Clicar(form, "btnValidar_Click");

                var grade = Tela.Campo<DataGridView>(form, "dgProdutos");
                Assert.Equal(3, grade.Rows.Count);
                // Row 1 is F-2, matched to product 8002, whose old price was 30.
                Assert.Equal(30m, grade.Rows[1].Cells["PrecoAntigo"].Value);
                Assert.Equal(Color.LightYellow, grade.Rows[2].DefaultCellStyle.BackColor);
                Tela.Clicar(form, "ImportarPrecos");
                // 4 is two matched products times the two reconciled companies, 81 and 82.
                Assert.StartsWith("Sucesso!\n4 Produto(s)", caixas.Ultima);
            }
            // The event text records the new price in Brazilian format.
            Assert.Equal(2, Convert.ToInt32(banco.Sql("SELECT COUNT(1) FROM LocalizaProdutos WHERE CodProduto = 8001 AND PreçoVenda = 25.9 AND EventosProduto LIKE '%Preço: R$ 25,90'")));
            Assert.Equal(2, Convert.ToInt32(banco.Sql("SELECT COUNT(1) FROM LocalizaProdutos WHERE CodProduto = 8002 AND PreçoVenda = 31.5")));
            // Company 83 keeps 20 + 30 = 50, which shows the update stops at the reconciled
            // companies.
            Assert.Equal(50.0, Convert.ToDouble(banco.Sql("SELECT SUM(PreçoVenda) FROM LocalizaProdutos WHERE CodEmpresa = 83")));
        }

        [Theory]
        [InlineData(false, "Selecione uma planilha para prosseguir!")]
        [InlineData(true, "Não foram encontrados dados na planilha selecionada.")]
        public void ValidarSemPlanilhaOuComPlanilhaVaziaAvisa(bool anexada, string mensagem)
        {
            using (var caixas = new Caixas())
            using (var form = new FormImportacao())
            {
                if (anexada)
                    Tela.Campo<TextBox>(form, "txtPlanilha").Text = Planilha.Gravar(banco, "Vazia");
                Tela.Clicar(form, "btnValidar_Click");
                Assert.Equal(mensagem, caixas.Ultima);
            }
        }
    }
}
