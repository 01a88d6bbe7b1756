/*
 * Drives the company configuration form through its load handler, field edits and save handler,
 * then checks the main MDI window's menu items and a reloaded settings object against what was
 * entered. The save has to run before the MDI file menu handler, because the enabled states
 * asserted afterwards are expected to follow the checkboxes just saved.
 */
using NorsaLor.Forms;
using NorsaLor.Models;
using System.Windows.Forms;
using Xunit;

namespace NorsaLor.Tests
{
    public class ConfiguracaoEmpresaTests
    {
        [Fact]
        public void GravarGuardaAsImportacoesQueOMenuHabilitaEOsNomesQueOHumanusLe()
        {
            using (var caixas = new Caixas())
            using (var mdi = new MdiHome())
            using (var form = new FormConfig(mdi))
            {
                Tela.Clicar(form, "FormConfig_Load");
                Tela.Campo<CheckBox>(form, "chkTabelaPreco").Checked = false;
                Tela.Campo<CheckBox>(form, "chkCustoProduto").Checked = true;
                Tela.Campo<CheckBox>(form, "chkOSsAutoDefesa").Checked = false;
                Tela.Campo<CheckBox>(form, "chkContasPagar").Checked = true;
                Tela.Campo<CheckBox>(form, "chkPrevisaoOrcamentaria").Checked = false;
                Tela.Campo<TextBox>(form, "txtLinkedServer").Text = "SRVHM";
                Tela.Campo<TextBox>(form, "txtBancoHumanus").Text = "BDHM";
                Tela.Clicar(form, "btnGravar_Click");

                // The file menu handler runs with the connection flag set, and the expected array
                // follows the checkboxes in order: price table off, product cost on, OS update
                // off, payables on.
                Funcoes.conectadoBanco = true;
                Tela.Clicar(mdi, "fileMenu_Click");
                Assert.Equal(new[] { false, true, false, true }, new[] { MdiHome.tabelaPrecoToolStripMenuItem.Enabled, MdiHome.custoProdutosToolStripMenuItem.Enabled, MdiHome.atualizacaoDeOSsToolStripMenuItem.Enabled, MdiHome.contasAPagarToolStripMenuItem.Enabled });
                Assert.False(Tela.Campo<ToolStripMenuItem>(mdi, "lancamentoPrevisaoOrcamentariaToolStripMenuItem").Enabled);
            }

            // What the next start and the Humanus export read: a new Settings instance.
            var salvas = new Properties.Settings();
            // The flags are read from the reloaded settings rather than from the form, so only
            // values that were actually saved pass.
            Assert.True(salvas.impAtualizacaoCustoProduto && salvas.impContasPagar && !salvas.impAtualizacaoTabelaPreco);
            Assert.Equal("SRVHM..BDHM", salvas.bdLinkedServerHm + ".." + salvas.bdNomeHm);
        }
    }
}
