/*
 * Main MDI window that requires a database connection before the user can work, then opens each
 * task as a modal dialog owned by this form. The constructor registers the form with Funcoes. The
 * Shown handler hides the menu and status bar, retries Funcoes.conectaBanco with FormOptions in
 * between until it succeeds or the user cancels, then calls Funcoes.AtivarDesativarMenus(true).
 * Opening the Processo menu re-reads the import flags in Funcoes.propriedades to set which import
 * items are enabled.
 */
using System;
using System.Windows.Forms;
using NorsaLor.Forms;
using NorsaLor.Models;

namespace NorsaLor
{
    public partial class MdiHome : Form
    {
        int childFormNumber = 0;

        Properties.Settings propriedades = new Properties.Settings();

        public MdiHome()
        {
            InitializeComponent();
            // Passando o handle do form principal para as funções
            Funcoes.formPrincipal = this;
            // The connection loop runs on Shown, after the window is on screen, so the FormOptions
            // dialogs it opens have a visible owner.
            Shown += new EventHandler(MdiHome_Shown);
        }

        private void MdiHome_Shown(object sender, EventArgs e)
        {
            try
            {
                // Both stay hidden while no connection exists; this method never makes them
                // visible again itself.
                statusBar.Visible = false;
                menuStrip.Visible = false;

                // Conectar com o banco de dados
                while (!Funcoes.conectaBanco())
                {
                    // Each failed connection attempt opens FormOptions. OK loops back and retries
                    // with no attempt limit; any other result ends the program.
                    using (var formConfig = new FormOptions())
                    {
                        if (formConfig.ShowDialog(this) != DialogResult.OK)
                        {
                            // Aborta o programa caso queira sair
                            Application.Exit();
                            // Application.Exit does not stop this method, so the return is what
                            // ends the loop and skips enabling the menus.
                            return;
                        }
                    }
                }

                Funcoes.AtivarDesativarMenus(true);
            }
            catch (Exception ex)
            {
                // Any error during startup is shown with the "MdiHome.Shown" label, and the
                // program is closed.
                MessageBox.Show(NorsaLor.Models.Funcoes.GetExceptionInfo(ex, "MdiHome.Shown"), "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Application.Exit();
                return;
            }
        }

        private void ExitToolsStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void CloseAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            foreach (Form childForm in MdiChildren)
            {
                childForm.Close();
            }
        }

        private void optionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var form = new FormOptions())
                form.ShowDialog(this);
        }

        private void configuracoesAvancadasToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Company settings open only once a connection exists; otherwise the user is warned
            // and the Processo drop-down is closed.
            if (Funcoes.conectadoBanco)
            {
                using (var form = new FormConfig(this))
                    form.ShowDialog(this);
            }
            else
            {
                MessageBox.Show("Necessário realizar a conexão com o banco de dados!");
                MenuProcesso.HideDropDown();
            }
        }

        private void novaExportacaoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var form = new FormExportacao())
                form.ShowDialog(this);
        }

        private void tabelaPrecosToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var form = new FormImportacao())
                form.ShowDialog(this);
        }

        private void custoProdutosToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var form = new FormAtualizarCustoProduto())
                form.ShowDialog(this);
        }

        private void atualizacaoDeOSsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var form = new FormAtualizacaoOSsNotasAutoDefesa())
                form.ShowDialog(this);
        }

        private void contasAPagarToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var form = new FormImportacaoContasPagar())
                form.ShowDialog(this);
        }

        private void configuracoesBasicasToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var form = new FormOptions())
                form.ShowDialog(this);
        }

        private void lancamentoPrevisaoOrcamentariaToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var form = new FormlancamentoPrevisaoOrcamentaria())
                form.ShowDialog(this);
        }

        private void fileMenu_Click(object sender, EventArgs e)
        {
            // Runs on every click of Processo. With a connection, each import item's Enabled is
            // set from its flag in Funcoes.propriedades. The flags are re-read on every open, so a
            // changed setting shows the next time the menu opens. The designer starts every import
            // item disabled.
            if (Funcoes.conectadoBanco)
            {
                // The first four items are static fields, so their Enabled state is shared by
                // every MdiHome instance.
                tabelaPrecoToolStripMenuItem.Enabled = Funcoes.propriedades.impAtualizacaoTabelaPreco;
                custoProdutosToolStripMenuItem.Enabled = Funcoes.propriedades.impAtualizacaoCustoProduto;
                atualizacaoDeOSsToolStripMenuItem.Enabled = Funcoes.propriedades.atualizacaoOSsAutoDefesa;
                contasAPagarToolStripMenuItem.Enabled = Funcoes.propriedades.impContasPagar;
                lancamentoPrevisaoOrcamentariaToolStripMenuItem.Enabled = Funcoes.propriedades.impLancamentoPrevisaoOrcamentaria;

            }
            else
            {
                MessageBox.Show("Necessário realizar a conexão com o banco de dados!");
                MenuProcesso.HideDropDown();
            }
        }
    }
}
