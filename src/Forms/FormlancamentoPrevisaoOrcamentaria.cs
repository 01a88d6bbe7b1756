/*
 * Lets the user pick an Excel file and reads it into LancamentoPrevisaoOrcamentaria rows. Every
 * row must have CentroResultados and Ano filled before the rows are shown in the grid. The rows
 * are then imported one at a time. listaPrevisaoOrcamentaria carries the rows from validation to
 * import. The import button ends up enabled only when every row passes the check, and it is
 * disabled again by Limpar or by a failed validation.
 */
using NorsaLor.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace NorsaLor.Forms
{
    public partial class FormlancamentoPrevisaoOrcamentaria : Form
    {
        /// <summary>
        /// Set by btnValidar_Click and read by btnImportarPrevisao_Click; null until the first
        /// validation.
        /// </summary>
        List<LancamentoPrevisaoOrcamentaria> listaPrevisaoOrcamentaria;

        public FormlancamentoPrevisaoOrcamentaria()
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
            // Clears only the grid and the import button; the list and path stay, so Validar can
            // run again directly.
            dgLancamentoPrevisaoOrcamentaria.DataSource = null;
            btnImportarPrevisao.Enabled = false;
        }

        private void btnValidar_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtPlanilha.Text))
            {
                MessageBox.Show("Selecione uma planilha para prosseguir!");
                return;
            }

            listaPrevisaoOrcamentaria = LancamentoPrevisaoOrcamentaria.ProcessarPlanilha(txtPlanilha.Text);
            // A null result and an empty list both fall to the missing-sheet message below.
            if (listaPrevisaoOrcamentaria != null && listaPrevisaoOrcamentaria.Any())
            {
                // The grid is rebound and import enabled on each passing row. For rows [ok, ok,
                // blank Ano], the grid is bound after the first two rows and cleared at the third,
                // which also disables import and stops the loop. Only a list in which all rows
                // pass ends bound with import enabled.
                foreach (var linha in listaPrevisaoOrcamentaria)
                {
                    //Verifica se os campos Centro Resultado e Ano se encontram preenchidos
                    if (!string.IsNullOrWhiteSpace(linha.CentroResultados) && !string.IsNullOrWhiteSpace(linha.Ano))
                    {
                        BindingSource bs = new BindingSource(listaPrevisaoOrcamentaria, null);
                        dgLancamentoPrevisaoOrcamentaria.DataSource = bs;
                        btnImportarPrevisao.Enabled = true;
                    }
                    else
                    {
                        dgLancamentoPrevisaoOrcamentaria.DataSource = null;
                        btnImportarPrevisao.Enabled = false;
                        MessageBox.Show("Dados ausentes nas colunas Centro Resultado e Ano, favor revisar a planilha!");
                        return;
                    }
                }
            }
            else
            {
                btnImportarPrevisao.Enabled = false;
                MessageBox.Show($"Não foi encontrado a aba 'PREVISAO_ORCAMENTARIA' na planilha selecionada");
            }
        }

        private void btnImportarPrevisao_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Deseja realmente realizar a importação dos lançamentos de previsão orçamentária?",
                                "Lançamentos de Previsão Orçamentária", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // Stays true only if every row's import call returns true.
                bool sucesso = true;
                foreach (LancamentoPrevisaoOrcamentaria linha in listaPrevisaoOrcamentaria)
                {
                    // On the first false the loop stops. Rows before it have already been sent, no
                    // message is shown and the form stays open.
                    if(LancamentoPrevisaoOrcamentaria.ImportarPrevisaoOrcamentaria(linha) == false)
                    {
                        sucesso = false;
                        break;
                    }
                }
                
                // Reached with true only when all rows were imported; only then is success
                // reported and the form closed.
                if(sucesso == true)
                {
                    MessageBox.Show("Importação de lançamentos de previsão orçamentária realizada com sucesso!");
                    Close();
                }
            }
        }
    }
}
