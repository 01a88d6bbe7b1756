/*
 * Lets the user pick an Excel file and load it into ContaPagar records through
 * ContaPagar.ProcessarPlanilha. The records are shown in the read-only grid, and each one is then
 * passed to ContaPagar.ImportarContasPagar. The listaContas field carries the records from
 * validation to import. The import button is enabled only after Validar loads a non-empty list, so
 * an import uses the list from the last successful validation.
 */
using NorsaLor.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace NorsaLor.Forms
{
    public partial class FormImportacaoContasPagar : Form
    {
        /// <summary>
        /// Set by btnValidar_Click and read by btnImportarContasPagar_Click; null until the first
        /// validation.
        /// </summary>
        List<ContaPagar> listaContas;

        public FormImportacaoContasPagar()
        {
            InitializeComponent();
        }

        private void btnAnexarPlanilha_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Excel Files|*.xls;*.xlsx;";
            dialog.Title = "Selecione o Arquivo";

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                string arquivoSelecionado = dialog.FileName;
                txtPlanilha.Text = arquivoSelecionado;
            }
        }

        private void btnLimpar_Click(object sender, EventArgs e)
        {
            // Only unbinds the grid and disables import; listaContas and the chosen path are kept,
            // so Validar can reload the same file without attaching it again.
            dgContasPagar.DataSource = null;
            btnImportarContasPagar.Enabled = false;
        }

        private void btnValidar_Click(object sender, EventArgs e)
        {
            // The text box is read-only and only the attach dialog fills it, so an empty path
            // means no file has been chosen yet.
            if (string.IsNullOrEmpty(txtPlanilha.Text))
            {
                MessageBox.Show("Selecione uma planilha para prosseguir!");
                return;
            }

            listaContas = ContaPagar.ProcessarPlanilha(txtPlanilha.Text);
            // A null result and an empty list are handled alike: import stays disabled and the
            // missing-sheet message is shown.
            if(listaContas != null && listaContas.Any())
            {
                BindingSource bs = new BindingSource(listaContas, null);
                dgContasPagar.DataSource = bs;
                btnImportarContasPagar.Enabled = true;
            }
            else
            {
                btnImportarContasPagar.Enabled = false;
                MessageBox.Show($"Não foi encontrado a aba 'CONTAS_PAGAR' na planilha selecionada");
            }
        }

        private void btnImportarContasPagar_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Deseja realmente realizar a importação das contas a pagar?",
                                "Importar Contas a Pagar", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // Records are sent one at a time in list order; the success message and Close run
                // once the loop finishes.
                foreach(ContaPagar conta in listaContas)
                {
                    ContaPagar.ImportarContasPagar(conta);
                }

                MessageBox.Show("Importação de contas a pagar realizada com sucesso!");
                Close();
            }
        }
    }
}
