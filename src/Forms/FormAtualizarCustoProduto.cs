/*
 * Lets the user choose a unit and a company, attach an Excel spreadsheet, turn it into product
 * cost rows shown in the grid, and then push the selected costs to the chosen company's reconciled
 * companies. Loading fills the unit list, a unit change reloads the company list, and a company
 * change rebuilds the shared conciliadas list. Validating stores the rows in produtos and rewires
 * the same button to run ImportarPrecos; Limpar restores the validate wiring. The import reads
 * both produtos and conciliadas, so validation and a company choice must come before it.
 */
using NorsaLor.Models.CustoProduto;
using NorsaLor.Models.TabelaPreco;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace NorsaLor.Forms
{
    public partial class FormAtualizarCustoProduto : Form
    {
        /// <summary>
        /// Target companies for the import; rebuilt on every company selection change.
        /// </summary>
        List<Empresa> conciliadas = new List<Empresa>();
        /// <summary>
        /// Null until the first successful validation; ImportarPrecos relies on it being set.
        /// </summary>
        BindingList<CustoProduto> produtos;
        public FormAtualizarCustoProduto()
        {
            InitializeComponent();
        }

        private void FormAtualizarCustoProduto_Load(object sender, EventArgs e)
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
            // The cast requires the combo's DataSource to be a List<Empresa>, as set by the unit
            // handler.
            var emps = ((List<Empresa>)cbxEmpresa.DataSource);
            // Companies whose Conciliadora equals the selected code; e.g. selecting code 5 with
            // two listed companies whose Conciliadora is 5 gives those two, and the selected
            // company itself is not added.
            conciliadas = emps.Where(x => x.Conciliadora.Equals(empresaSelecionada.Codigo)).ToList();
            if (conciliadas.Any())
            {
                lbConciliadas.Visible = true;
                lbConciliadas.Text = $"Empresas Conciliadas:\n\n{string.Join("\n", conciliadas.Select(y => y.Descricao))}";
            }
            else
            {
                lbConciliadas.Visible = false;
                // With no reconciled companies, the selected company alone becomes the import
                // target.
                conciliadas.Add(empresaSelecionada);
            }
        }

        private void btnAnexarPlanilha_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Filter = "Excel Files|*.xls;*.xlsx;";
                openFileDialog.Title = "Selecione o Arquivo";
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    var caminhoArquivo = openFileDialog.FileName;
                    txtPlanilha.Text = caminhoArquivo;
                }
            }
        }

        private void btnValidar_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtPlanilha.Text))
            {
                MessageBox.Show("Selecione uma planilha para prosseguir!");
                return;
            }

            produtos = new BindingList<CustoProduto>(
                CustoProduto.ProcessarPlanilha(txtPlanilha.Text, Convert.ToInt32(cbxEmpresa.SelectedValue))
            );

            if (produtos.Any())
            {
                // When the box is checked the grid shows only rows with CodProduto above zero, but
                // ImportarPrecos still works from the full produtos list.
                var source = chkListarApenasImportar.Checked == false
                    ? produtos
                    : produtos.Where(x => x.CodProduto > 0);
                var bs = new BindingSource(source, null);
                dgProdutos.DataSource = bs;
                btnValidar.Text = "Importar";
                // Unsubscribing first keeps the next click from running validation and import
                // together.
                btnValidar.Click -= btnValidar_Click;
                btnValidar.Click += ImportarPrecos;
                // Locked so conciliadas and the company used for the spreadsheet stay fixed until
                // Limpar.
                cbxUnidade.Enabled = false;
                cbxEmpresa.Enabled = false;

                AjustarCoresDataGrid();
            }
            else
            {
                MessageBox.Show("Não foram encontrados dados na planilha selecionada.");
            }
        }

        private void AjustarCoresDataGrid()
        {
            foreach (DataGridViewRow row in dgProdutos.Rows)
            {
                // Rows without a positive product code are yellow and the rest blue, matching the
                // filter used for import.
                if (Convert.ToInt32(row.Cells["CodProduto"].Value) <= 0)
                {
                    row.DefaultCellStyle.BackColor = System.Drawing.Color.LightYellow;
                    continue;
                }

                row.DefaultCellStyle.BackColor = System.Drawing.Color.LightBlue;
            }
        }

        private void btnVoltar_Click(object sender, EventArgs e)
        {
            dgProdutos.DataSource = null;
            btnValidar.Text = "Validar";
            // Removing both handlers and adding btnValidar_Click once leaves exactly one
            // subscription whichever state the button was in; removing an absent handler does
            // nothing.
            btnValidar.Click -= ImportarPrecos;
            btnValidar.Click -= btnValidar_Click;
            btnValidar.Click += btnValidar_Click;
            cbxUnidade.Enabled = true;
            cbxEmpresa.Enabled = true;
        }

        private void ImportarPrecos(object sender, EventArgs e)
        {
            if (produtos.Any())
            {
                if (!produtos.Where(x => x.Selecionado).Any())
                {
                    MessageBox.Show("Selecione ao menos um produto para importar!");
                    return;
                }
            }
            // Selected rows with code zero or below are dropped, so selecting only those reaches
            // the message at the end.
            var prodSelecionados = produtos.Where(x => x.Selecionado && x.CodProduto > 0).ToList();

            if (prodSelecionados.Any())
            {
                if (MessageBox.Show($"Deseja realmente realizar a atualização de preço de custo do(s) produto(s) selecionado(s) nas seguintes empresa(s) conciliada(s):\n{string.Join("\n", conciliadas.Select(y => y.Descricao))} \n\nConfirma importação?", "Importar Preços", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // The returned total is what the success message reports; the company count
                    // comes from conciliadas.Count.
                    int total = CustoProduto.AtualizarLocalizaProdutos(prodSelecionados,conciliadas);
                    CustoProduto.AtualizarProdutos(prodSelecionados);
                    MessageBox.Show($"Sucesso!\n{total} Produto(s) tiveram o preço de custo atualizado com sucesso em {conciliadas.Count} empresa(s)!");
                    this.Close();
                }
            }
            else
            {
                MessageBox.Show($"Selecionado apenas produtos não existentes na base de dados do service!");
            }


        }
    }
}
