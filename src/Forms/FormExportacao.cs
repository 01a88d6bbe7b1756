/*
 * Fills the company grid and the export list on Load. On Exportar it checks the company selection
 * and period, then calls the exporter matching the combo text. Per-company exporters run once per
 * selected company, in list order. The rest receive the whole selection, as a List<int> or as a
 * comma-joined string. Picking an export shows the due-date checkbox only for ValorCobrancaExp. It
 * disables company and period input for the two exports ExportacaoSenior matches, which also skip
 * validation. The wait cursor is restored in finally even when an exporter throws.
 */
using NorsaLor.Models;
using NorsaLor.Models.Humanus;
using NorsaLor.Models.Senior;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace NorsaLor.Forms
{
    /// <summary>
    /// Runs one of the exports for the chosen companies and period. Each exporter keeps its own
    /// messages and files; an error an exporter rethrows is shown here.
    /// </summary>
    public class FormExportacao : Form
    {
        private GroupBox grpEmpresas;
        private DataGridView dgEmpresas;
        private DataGridViewCheckBoxColumn colSelecionada;
        private DataGridViewTextBoxColumn colCodigo;
        private DataGridViewTextBoxColumn colUnidade;
        private Label lblPeriodo;
        private DateTimePicker dtpInicial;
        private Label lblAte;
        private DateTimePicker dtpFinal;
        private Label lblExportacao;
        private ComboBox cbxExportacao;
        private CheckBox chkVencimentoOriginal;
        private Button btnExportar;

        /// <summary>
        /// Each constant is both a dropdown item and a switch label. The switch compares exact
        /// text, so the two uses must stay identical.
        /// </summary>
        private const string PhoenixContabilExp = "Phoenix Contábil";
        private const string PhoenixFiscalExp = "Phoenix Fiscal";
        private const string F100SpedExp = "F100 SPED";
        private const string ValorCobrancaExp = "Valor Cobrança";
        private const string HumanusExp = "Humanus";
        private const string SeniorClientesExp = "Senior Clientes";
        private const string SeniorFornecedoresExp = "Senior Fornecedores";
        private const string GarravioExp = "Garravio";
        private const string ProsoftExp = "Prosoft";

        public FormExportacao()
        {
            InitializeComponent();
        }

        private void FormExportacao_Load(object sender, EventArgs e)
        {
            dgEmpresas.DataSource = Empresa.listaEmpresas();
            // This array sets the dropdown order. Moving SelectedIndex from -1 to 0 fires
            // SelectedIndexChanged, which sets the checkbox visibility and enabled state for the
            // first entry.
            cbxExportacao.Items.AddRange(new object[] { PhoenixContabilExp, PhoenixFiscalExp, F100SpedExp, ValorCobrancaExp,
                HumanusExp, SeniorClientesExp, SeniorFornecedoresExp, GarravioExp, ProsoftExp });
            cbxExportacao.SelectedIndex = 0;
        }

        private void btnExportar_Click(object sender, EventArgs e)
        {
            // EndEdit commits a checkbox cell still in edit. Without it, the last tick the user
            // clicked may not be counted by retornaEmpresasSelecionadas.
            dgEmpresas.EndEdit();
            List<int> empresas = Empresa.retornaEmpresasSelecionadas(dgEmpresas);
            // Date drops the time of day. The same day picked at different hours compares equal,
            // and exporters get midnight values.
            DateTime dataInicial = dtpInicial.Value.Date;
            DateTime dataFinal = dtpFinal.Value.Date;
            bool senior = ExportacaoSenior();

            // Only a start after the end is rejected, so a one-day period passes. Both checks are
            // skipped for the customer and supplier exports, which take neither input.
            if (!senior && !empresas.Any())
            {
                MessageBox.Show("Selecione ao menos uma empresa!", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            if (!senior && dataInicial > dataFinal)
            {
                MessageBox.Show("A data inicial deve ser anterior à data final!", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            Cursor = Cursors.WaitCursor;
            try
            {
                // Text that matches no case does nothing and shows no message.
                switch (cbxExportacao.Text)
                {
                    case PhoenixContabilExp:
                        // ForEach stops at the first exception. Companies after the failing one
                        // are not exported, and the catch below reports only that error.
                        empresas.ForEach(empresa => PhoenixContabil.geraArquivoExportacao(empresa, dataInicial, dataFinal));
                        break;
                    case PhoenixFiscalExp:
                        empresas.ForEach(empresa => PhoenixFiscal.gerarArquivoExportacao(empresa, dataInicial, dataFinal));
                        break;
                    case F100SpedExp:
                        empresas.ForEach(empresa => F100Sped.gerarArquivoExportacao(empresa, dataInicial, dataFinal));
                        break;
                    case ValorCobrancaExp:
                        // The checkbox is read on every call, but it is visible only while this
                        // export is selected.
                        empresas.ForEach(empresa => ValorCobranca.geraArquivoExportacao(empresa, dataInicial, dataFinal, chkVencimentoOriginal.Checked));
                        break;
                    case HumanusExp:
                        Humanus.geraArquivoExportacao(empresas, dataInicial, dataFinal);
                        break;
                    case SeniorClientesExp:
                        // The customers entry passes "C" and the suppliers entry passes "F".
                        // Company list and dates are not passed.
                        Senior.geraArquivoExportacao("C");
                        break;
                    case SeniorFornecedoresExp:
                        Senior.geraArquivoExportacao("F");
                        break;
                    case GarravioExp:
                        // The exporter is built with the period and the list, and Start is called
                        // at once.
                        new Garravio(dataInicial, dataFinal, empresas).Start();
                        break;
                    case ProsoftExp:
                        // Codes are joined with commas, so a selection of 3 and 7 becomes "3,7".
                        // An empty string cannot reach here, because the check above stops an
                        // empty selection.
                        new Prosoft(dataInicial, dataFinal, string.Join(",", empresas)).Start();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Only the message is shown and the exception is not rethrown, so the form stays
                // open for another attempt.
                MessageBox.Show(ex.Message, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void cbxExportacao_SelectedIndexChanged(object sender, EventArgs e)
        {
            chkVencimentoOriginal.Visible = cbxExportacao.Text == ValorCobrancaExp;
            // The chained assignment gives all three controls the same Enabled value.
            grpEmpresas.Enabled = dtpInicial.Enabled = dtpFinal.Enabled = !ExportacaoSenior();
        }

        /// <summary>
        /// Senior exports every customer or supplier: it takes no company and no period.
        /// </summary>
        private bool ExportacaoSenior()
        {
            return cbxExportacao.Text == SeniorClientesExp || cbxExportacao.Text == SeniorFornecedoresExp;
        }

        private void InitializeComponent()
        {
            grpEmpresas = new GroupBox();
            dgEmpresas = new DataGridView();
            colSelecionada = new DataGridViewCheckBoxColumn();
            colCodigo = new DataGridViewTextBoxColumn();
            colUnidade = new DataGridViewTextBoxColumn();
            lblPeriodo = new Label();
            dtpInicial = new DateTimePicker();
            lblAte = new Label();
            dtpFinal = new DateTimePicker();
            lblExportacao = new Label();
            cbxExportacao = new ComboBox();
            chkVencimentoOriginal = new CheckBox();
            btnExportar = new Button();
            grpEmpresas.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)dgEmpresas).BeginInit();
            SuspendLayout();
            // 
            // grpEmpresas
            // 
            grpEmpresas.Controls.Add(dgEmpresas);
            grpEmpresas.Location = new Point(5, 8);
            grpEmpresas.Name = "grpEmpresas";
            grpEmpresas.Size = new Size(290, 250);
            grpEmpresas.TabIndex = 0;
            grpEmpresas.TabStop = false;
            grpEmpresas.Text = "Empresas";
            // 
            // dgEmpresas
            // 
            dgEmpresas.AllowUserToAddRows = false;
            dgEmpresas.AllowUserToDeleteRows = false;
            dgEmpresas.AutoGenerateColumns = false;
            dgEmpresas.Columns.AddRange(new DataGridViewColumn[] { colSelecionada, colCodigo, colUnidade });
            dgEmpresas.Dock = DockStyle.Fill;
            dgEmpresas.Name = "dgEmpresas";
            dgEmpresas.RowHeadersVisible = false;
            dgEmpresas.TabIndex = 0;
            // 
            // colSelecionada
            // 
            colSelecionada.DataPropertyName = "Selecionada";
            colSelecionada.HeaderText = "";
            colSelecionada.Name = "colSelecionada";
            colSelecionada.Width = 30;
            // 
            // colCodigo
            // 
            colCodigo.DataPropertyName = "Codigo";
            colCodigo.HeaderText = "Empresa";
            colCodigo.Name = "colCodigo";
            colCodigo.ReadOnly = true;
            // 
            // colUnidade
            // 
            colUnidade.DataPropertyName = "Unidade";
            colUnidade.HeaderText = "Unidade";
            colUnidade.Name = "colUnidade";
            colUnidade.ReadOnly = true;
            // 
            // lblPeriodo
            // 
            lblPeriodo.AutoSize = true;
            lblPeriodo.Location = new Point(305, 20);
            lblPeriodo.Name = "lblPeriodo";
            lblPeriodo.Text = "Período :";
            // 
            // dtpInicial
            // 
            dtpInicial.Format = DateTimePickerFormat.Short;
            dtpInicial.Location = new Point(305, 40);
            dtpInicial.Name = "dtpInicial";
            dtpInicial.Size = new Size(100, 20);
            dtpInicial.TabIndex = 1;
            // 
            // lblAte
            // 
            lblAte.AutoSize = true;
            lblAte.Location = new Point(410, 44);
            lblAte.Name = "lblAte";
            lblAte.Text = "até";
            // 
            // dtpFinal
            // 
            dtpFinal.Format = DateTimePickerFormat.Short;
            dtpFinal.Location = new Point(435, 40);
            dtpFinal.Name = "dtpFinal";
            dtpFinal.Size = new Size(100, 20);
            dtpFinal.TabIndex = 2;
            // 
            // lblExportacao
            // 
            lblExportacao.AutoSize = true;
            lblExportacao.Location = new Point(305, 75);
            lblExportacao.Name = "lblExportacao";
            lblExportacao.Text = "Exportação :";
            // 
            // cbxExportacao
            // 
            cbxExportacao.DropDownStyle = ComboBoxStyle.DropDownList;
            cbxExportacao.Location = new Point(305, 95);
            cbxExportacao.Name = "cbxExportacao";
            cbxExportacao.Size = new Size(230, 21);
            cbxExportacao.TabIndex = 3;
            cbxExportacao.SelectedIndexChanged += cbxExportacao_SelectedIndexChanged;
            // 
            // chkVencimentoOriginal
            // 
            chkVencimentoOriginal.AutoSize = true;
            chkVencimentoOriginal.Location = new Point(305, 125);
            chkVencimentoOriginal.Name = "chkVencimentoOriginal";
            chkVencimentoOriginal.TabIndex = 4;
            chkVencimentoOriginal.Text = "Usar vencimento original";
            chkVencimentoOriginal.Visible = false;
            // 
            // btnExportar
            // 
            btnExportar.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            btnExportar.Image = NorsaLor.Properties.Resources.Icon_Ok;
            btnExportar.ImageAlign = ContentAlignment.MiddleLeft;
            btnExportar.Location = new Point(445, 235);
            btnExportar.Name = "btnExportar";
            btnExportar.Size = new Size(90, 23);
            btnExportar.TabIndex = 5;
            btnExportar.Text = "&Exportar";
            btnExportar.TextImageRelation = TextImageRelation.ImageBeforeText;
            btnExportar.UseVisualStyleBackColor = true;
            btnExportar.Click += btnExportar_Click;
            // 
            // FormExportacao
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(545, 266);
            Controls.Add(grpEmpresas);
            Controls.Add(lblPeriodo);
            Controls.Add(dtpInicial);
            Controls.Add(lblAte);
            Controls.Add(dtpFinal);
            Controls.Add(lblExportacao);
            Controls.Add(cbxExportacao);
            Controls.Add(chkVencimentoOriginal);
            Controls.Add(btnExportar);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormExportacao";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Nova Exportação";
            Load += FormExportacao_Load;
            grpEmpresas.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)dgEmpresas).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
