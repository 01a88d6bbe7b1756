/*
 * Drives the OS/note update form end to end against the shared test database. The first test seeds
 * two orders and two notes, writes a spreadsheet with Planilha.Gravar, validates it through the
 * form's click handler, applies the update and then checks the rows with SQL. Caixas answers the
 * message boxes, and Tela reaches the form's private controls and handlers by name. Validation
 * must succeed before Atualizar is enabled; the second test checks that a missing file or a
 * missing sheet keeps it disabled.
 */
using NorsaLor.Forms;
using NorsaLor.Models;
using System;
using System.Windows.Forms;
using Xunit;

namespace NorsaLor.Tests
{
    /// <summary>
    /// The "Banco" collection shares one BancoDeTeste, so the rows inserted here stay in the
    /// database for the other tests of the collection.
    /// </summary>
    [Collection("Banco")]
    public class AtualizacaoOSsTests
    {
        private readonly BancoDeTeste banco;

        public AtualizacaoOSsTests(BancoDeTeste banco)
        {
            this.banco = banco;
        }

        /// <summary>
        /// Sheet headings, in the order each row's values follow; short rows fill only the first
        /// three columns.
        /// </summary>
        private static readonly object[] Cabecalho = { "CodEtapa", "Etapa", "OS", "AWB", "Nota", "Coleta", "Previsão", "Entrega", "Transportadora", "Rastreio", "Recebido por" };

        [Fact]
        public void ValidarMostraOUsuarioDaNotaEAtualizarGravaOSsENotas()
        {
            // Both orders start at stage 1, so the final queries can see stages 5 and 4 taken from
            // the sheet.
            banco.Sql("INSERT INTO OrdensServiço (NúmeroOS, CodEtapa) VALUES (9101, 1), (9102, 1)");
            // The notes carry another last user and an older change date, so the grid can be shown
            // to read them from the note and the final query can see both replaced.
            banco.Sql("INSERT INTO NotasFiscaisSaída (CodInterno, NúmeroNota, UltUsuárioAlteração, DataUltAlteração) VALUES (901, 99101, 'JOAO', '2024-01-10'), (902, 99102, 'JOAO', '2024-01-10')");
            // The first row is delivered, with a delivery date and a receiver; the second has a
            // null delivery date and an empty receiver, which must end up as DataEntrega IS NULL.
            string arquivo = Planilha.Gravar(banco, "DadosTransporte", Cabecalho,
                new object[] { 5, "ENTREGUE", 9101, "AWB1", 99101, new DateTime(2024, 3, 1), new DateTime(2024, 3, 5), new DateTime(2024, 3, 4), "TRANSLOG", "http://rastreio/1", "ANA" },
                new object[] { 4, "EM TRANSITO", 9102, "AWB2", 99102, new DateTime(2024, 3, 2), new DateTime(2024, 3, 6), null, "TRANSLOG", "http://rastreio/2", "" });
            // Current user; the update must stamp this name on both orders and notes.
            Program.vNOMEUsuario = "MARIA";

            using (var caixas = new Caixas())
            using (var form = new FormAtualizacaoOSsNotasAutoDefesa())
            {
                Tela.Campo<TextBox>(form, "txtPlanilha").Text = arquivo;
                Tela.Clicar(form, "btnValidar_Click");
                // Another file without orders clears the grid and Atualizar until the first is validated again.
                var grade = Tela.Campo<DataGridView>(form, "dgOrdemServico");
                Tela.Campo<TextBox>(form, "txtPlanilha").Text = Planilha.Gravar(banco, "Outra", Cabecalho, new object[] { 1, "X", 9101 });
                // The sheet is named "Outra" rather than "DadosTransporte", so this validation
                // fails and must also drop the grid of the earlier one.
                Tela.Clicar(form, "btnValidar_Click");
                Assert.Null(grade.DataSource);
                Assert.False(Tela.Campo<Button>(form, "btnAtualizar").Enabled);
                Tela.Campo<TextBox>(form, "txtPlanilha").Text = arquivo;
                Tela.Clicar(form, "btnValidar_Click");

                // The BindingSource holds one OrdemServico per sheet row, and it takes its last
                // user and change date from the note, not from the current user.
                Assert.Equal(2, ((BindingSource)grade.DataSource).Count);
                var os = (OrdemServico)((BindingSource)grade.DataSource)[0];
                Assert.Equal("JOAO", os.UltUsuarioAlteracao);
                Assert.Equal(new DateTime(2024, 1, 10), os.DataUltAlteracao);
                // The handler name differs from the button field btnAtualizar checked elsewhere.
                Tela.Clicar(form, "btnAtualizarOSs_Click");
                Assert.Equal("Atualização de OSs/Notas realizada com sucesso!", caixas.Ultima);
            }
            Assert.Equal(1, Convert.ToInt32(banco.Sql("SELECT COUNT(1) FROM OrdensServiço WHERE NúmeroOS = 9101 AND CodEtapa = 5 AND Awb = 'AWB1' AND NotaFiscal = 99101 AND DataEntrega = '2024-03-04' AND RecebidoPor = 'ANA' AND UltUsuárioAlteração = 'MARIA'")));
            Assert.Equal(1, Convert.ToInt32(banco.Sql("SELECT COUNT(1) FROM OrdensServiço WHERE NúmeroOS = 9102 AND CodEtapa = 4 AND PrevisãoEntrega = '2024-03-06' AND DataEntrega IS NULL")));
            // Both notes must get the current user and a change date later than the seeded one.
            Assert.Equal(2, Convert.ToInt32(banco.Sql("SELECT COUNT(1) FROM NotasFiscaisSaída WHERE NúmeroNota IN (99101, 99102) AND UltUsuárioAlteração = 'MARIA' AND DataUltAlteração > '2024-01-10'")));
        }

        /// <summary>
        /// A null sheet leaves the path box as the form created it; "Outra" writes a file whose
        /// only sheet lacks the expected name.
        /// </summary>
        [Theory]
        [InlineData(null, "Selecione uma planilha para prosseguir!")]
        [InlineData("Outra", "A aba \"DadosTransporte\", não foi encontrada na planilha selecionada!")]
        public void ValidarSemPlanilhaOuSemAAbaAvisa(string aba, string mensagem)
        {
            using (var caixas = new Caixas())
            using (var form = new FormAtualizacaoOSsNotasAutoDefesa())
            {
                if (aba != null)
                    Tela.Campo<TextBox>(form, "txtPlanilha").Text = Planilha.Gravar(banco, aba, Cabecalho, new object[] { 1, "X", 9101 });
                Tela.Clicar(form, "btnValidar_Click");
                Assert.Equal(mensagem, caixas.Ultima);
                Assert.False(Tela.Campo<Button>(form, "btnAtualizar").Enabled);
            }
        }
    }
}
