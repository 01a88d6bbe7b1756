/*
 * Lets the user pick a unit and company, read a price sheet for that company, review the found
 * products in a grid and write the chosen prices to the target companies. The target companies are
 * recomputed on each company change into conciliadas; validation fills produtos and then turns the
 * same button into the import action. The combos stay locked until Voltar is clicked, so the
 * target companies and the company code cannot change between validating and importing.
 */
using NorsaLor.Models.TabelaPreco;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace NorsaLor.Forms
{
    /// <summary>
    /// Imports a supplier price list: the sheet's manufacturer codes and prices are looked up for the
    /// chosen company and, once confirmed, written to its conciliated companies.
    /// </summary>
    public partial class FormImportacao : Form
    {
        /// <summary>
        /// Target companies of the import; reset on every company change and read by ImportarPrecos
        /// for the update and both confirmation texts.
        /// </summary>
        List<Empresa> conciliadas = new List<Empresa>();
        /// <summary>
        /// Null until a validation finds rows; ImportarPrecos is only attached to the button after
        /// that, so it never sees null.
        /// </summary>
        BindingList<PrecoProduto> produtos;

        public FormImportacao()
        {
            InitializeComponent();
        }

        private void FormImportacao_Load(object sender, EventArgs e)
        {
            cbxUnidade.DataSource = Unidade.retornaListaUnidades();
        }

        private void cbxUnidade_SelectedIndexChanged(object sender, EventArgs e)
        {
            cbxEmpresa.DataSource = Empresa.listaEmpresas(Convert.ToInt32(cbxUnidade.SelectedValue));
        }

        private void cbxEmpresa_SelectedIndexChanged(object sender, EventArgs e)
        {
            var empresaSelecionada = ((Empresa)cbxEmpresa.SelectedItem);
            // The cast assumes the source set from Empresa.listaEmpresas is a List<Empresa>; any
            // other list type throws InvalidCastException here.
            var emps = ((List<Empresa>)cbxEmpresa.DataSource);
            // As in the cost import: the companies conciliated by the selected one, or the selected
            // company alone when there are none.
            conciliadas = emps.Where(x => x.Conciliadora.Equals(empresaSelecionada.Codigo)).ToList();
            // Example: if B and C have Conciliadora equal to A.Codigo, choosing A gives [B, C]
            // without A itself; choosing B, with none pointing to it, gives [B].
            if (conciliadas.Any())
            {
                lbConciliadas.Visible = true;
                lbConciliadas.Text = $"Empresas Conciliadas:\n\n{string.Join("\n", conciliadas.Select(y => y.Descricao))}";
            }
            else
            {
                lbConciliadas.Visible = false;
                conciliadas.Add(empresaSelecionada);
            }
        }

        private void btnAnexarPlanilha_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Excel Files|*.xls;*.xlsx;";
            openFileDialog.Title = "Selecione o Arquivo";
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                txtPlanilha.Text = openFileDialog.FileName;
            }
        }

        private void btnValidar_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtPlanilha.Text))
            {
                MessageBox.Show("Selecione uma planilha para prosseguir!");
                return;
            }

            // The company code read here is the one locked by disabling the combos below, and
            // ImportarPrecos later filters these same objects.
            produtos = new BindingList<PrecoProduto>(PrecoProduto.ProcessarPlanilha(txtPlanilha.Text, Convert.ToInt32(cbxEmpresa.SelectedValue)));

            if (produtos.Any())
            {
                // Codes not found in the database keep CodProduto 0 and are painted yellow.
                var source = chkListarApenasImportar.Checked == false
                    ? produtos
                    : produtos.Where(x => x.CodProduto > 0);
                dgProdutos.DataSource = new BindingSource(source, null);
                btnValidar.Text = "Importar";
                // The button is switched instead of adding a second one, so the next click imports
                // rather than validates again.
                btnValidar.Click -= btnValidar_Click;
                btnValidar.Click += ImportarPrecos;
                cbxUnidade.Enabled = false;
                cbxEmpresa.Enabled = false;

                // Rows exist only after the DataSource is set, so coloring must follow the
                // binding; a code of 0 or below gives yellow and 15 gives blue.
                foreach (DataGridViewRow row in dgProdutos.Rows)
                    row.DefaultCellStyle.BackColor = Convert.ToInt32(row.Cells["CodProduto"].Value) <= 0
                        ? System.Drawing.Color.LightYellow
                        : System.Drawing.Color.LightBlue;
            }
            else
            {
                MessageBox.Show("Não foram encontrados dados na planilha selecionada.");
            }
        }

        private void btnVoltar_Click(object sender, EventArgs e)
        {
            dgProdutos.DataSource = null;
            btnValidar.Text = "Validar";
            btnValidar.Click -= ImportarPrecos;
            // Removing both handlers before adding one keeps exactly one subscription; without it,
            // Voltar clicked while already in Validar mode would make one click validate twice.
            btnValidar.Click -= btnValidar_Click;
            btnValidar.Click += btnValidar_Click;
            cbxUnidade.Enabled = true;
            cbxEmpresa.Enabled = true;
        }

        private void ImportarPrecos(object sender, EventArgs e)
        {
            // Rows hidden by the filter all have CodProduto 0, so they are excluded here even
            // though produtos still holds them.
            var prodSelecionados = produtos.Where(x => x.Selecionado && x.CodProduto > 0).ToList();

            if (!prodSelecionados.Any())
            {
                MessageBox.Show("Selecione ao menos um produto existente na base de dados para importar!");
                return;
            }

            if (MessageBox.Show($"Deseja realmente realizar a atualização de preço do(s) produto(s) selecionado(s) nas seguintes empresa(s) conciliada(s):\n{string.Join("\n", conciliadas.Select(y => y.Descricao))} \n\nConfirma importação?", "Importar Preços", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // The count shown is the value AtualizarPrecos returns, next to the number of
                // target companies.
                int total = PrecoProduto.AtualizarPrecos(prodSelecionados, conciliadas);
                MessageBox.Show($"Sucesso!\n{total} Produto(s) tiveram o preço atualizado com sucesso em {conciliadas.Count} empresa(s)!");
                Close();
            }
        }
    }
}
