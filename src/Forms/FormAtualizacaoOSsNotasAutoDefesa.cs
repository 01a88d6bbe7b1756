/*
 * A Windows Forms dialog that takes an Excel workbook chosen by the user, shows the service orders
 * read from it, and writes the orders and invoices back after the user confirms. Anexar only
 * stores the file path in a read-only text box. Validar parses that file twice, once into orders
 * and once into invoices, then copies the last-change user and date from each matching invoice
 * onto its order. It binds the orders to the grid and enables Atualizar. Atualizar saves both
 * shared lists and closes the form, while Limpar unbinds the grid and disables Atualizar until
 * Validar succeeds again.
 */
using NorsaLor.Models;
using NorsaLor.Models.TabelaPreco;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace NorsaLor.Forms
{
    public class FormAtualizacaoOSsNotasAutoDefesa : Form
    {
        /// <summary>
        /// Orders from the latest successful Validar; Atualizar saves every item in this list.
        /// </summary>
        private BindingList<OrdemServico> oss;

        /// <summary>
        /// Invoices parsed from the same file; Atualizar saves all of them, including those that
        /// match no order.
        /// </summary>
        private BindingList<NotasFiscaisSaida> notas;

        private TextBox txtPlanilha;

        private Label lblPlanilha;

        private Button btnAnexarPlanilha;

        private Button btnValidar;

        private Button btnVoltar;

        private DataGridView dgOrdemServico;

        private IContainer components;

        private BindingSource ordemServicoBindingSource;

        private DataGridViewTextBoxColumn codEtapaDataGridViewTextBoxColumn;

        private DataGridViewTextBoxColumn etapaServiceDataGridViewTextBoxColumn;

        private DataGridViewTextBoxColumn numeroOsDataGridViewTextBoxColumn;

        private DataGridViewTextBoxColumn awbDataGridViewTextBoxColumn;

        private DataGridViewTextBoxColumn notaFiscalDataGridViewTextBoxColumn;

        private DataGridViewTextBoxColumn dataColetaDataGridViewTextBoxColumn;

        private DataGridViewTextBoxColumn previsaoEntregaDataGridViewTextBoxColumn;

        private DataGridViewTextBoxColumn dataEntregaDataGridViewTextBoxColumn;

        private DataGridViewTextBoxColumn transportadoraDataGridViewTextBoxColumn;

        private DataGridViewTextBoxColumn linkRastreioDataGridViewTextBoxColumn;

        private DataGridViewTextBoxColumn recebidoPorDataGridViewTextBoxColumn;

        private DataGridViewTextBoxColumn UltUsuarioAlteracao;

        private DataGridViewTextBoxColumn DataUltAlteracao;

        private Button btnAtualizar;

        private BindingSource contaPagarBindingSource;

        public FormAtualizacaoOSsNotasAutoDefesa()
        {
            InitializeComponent();
        }

        private void btnAnexarPlanilha_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                // Only .xls and .xlsx files are offered; the path is stored without being opened
                // here.
                openFileDialog.Filter = "Excel Files|*.xls;*.xlsx;";
                openFileDialog.Title = "Selecione o Arquivo";
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    string fileName = openFileDialog.FileName;
                    txtPlanilha.Text = fileName;
                }
            }
        }

        private void btnVoltar_Click(object sender, EventArgs e)
        {
            dgOrdemServico.DataSource = null;
            btnAtualizar.Enabled = false;
        }

        private void btnValidar_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtPlanilha.Text))
            {
                MessageBox.Show("Selecione uma planilha para prosseguir!");
                return;
            }
            // Both parsers read the same path, and each call replaces the lists left by an earlier
            // Validar.
            oss = new BindingList<OrdemServico>(OrdemServico.ProcessarPlanilha(txtPlanilha.Text));
            notas = new BindingList<NotasFiscaisSaida>(NotasFiscaisSaida.ProcessarPlanilha(txtPlanilha.Text));
            if (oss != null && oss.Any())
            {
                foreach (OrdemServico os in oss)
                {
                    // The first invoice with an equal NotaFiscal wins: with two invoices numbered
                    // 123, the one earlier in the list supplies the user and date. Orders with no
                    // match keep their own values.
                    NotasFiscaisSaida nota = notas.FirstOrDefault((NotasFiscaisSaida n) => n.NotaFiscal == os.NotaFiscal);
                    if (nota != null)
                    {
                        os.UltUsuarioAlteracao = nota.UltUsuarioAlteracao;
                        os.DataUltAlteracao = nota.DataUltAlteracao;
                    }
                }
                // The grid's columns are fixed and bound by DataPropertyName, so only the
                // properties named in the designer appear.
                BindingSource bindingSource = new BindingSource(oss, null);
                dgOrdemServico.DataSource = bindingSource;
                // Atualizar is only enabled on this path, so a save always follows a Validar that
                // found at least one order.
                btnAtualizar.Enabled = true;
                return;
            }
            // A file without orders also clears what an earlier Validar showed.
            dgOrdemServico.DataSource = null;
            btnAtualizar.Enabled = false;
            MessageBox.Show("A aba \"DadosTransporte\", não foi encontrada na planilha selecionada!");
        }

        private void btnAtualizarOSs_Click(object sender, EventArgs e)
        {
            // Nothing is written unless the user answers Yes; No leaves the form and grid as they
            // were.
            if (MessageBox.Show("Deseja realmente realizar a atualização das Ordens de Serviço/Notas?", "Atualizar OSs", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // Orders are saved first, then invoices, one call per item.
                foreach (OrdemServico os in oss)
                {
                    OrdemServico.AtualizarOSs(os);
                }
                foreach (NotasFiscaisSaida nota in notas)
                {
                    NotasFiscaisSaida.AtualizarNotas(nota);
                }
                MessageBox.Show("Atualização de OSs/Notas realizada com sucesso!");
                Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup: the grid and every column are read-only, users cannot add or delete
        /// rows, and Atualizar starts disabled.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            txtPlanilha = new System.Windows.Forms.TextBox();
            lblPlanilha = new System.Windows.Forms.Label();
            btnAnexarPlanilha = new System.Windows.Forms.Button();
            btnValidar = new System.Windows.Forms.Button();
            btnVoltar = new System.Windows.Forms.Button();
            dgOrdemServico = new System.Windows.Forms.DataGridView();
            codEtapaDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            etapaServiceDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            numeroOsDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            awbDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            notaFiscalDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            dataColetaDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            previsaoEntregaDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            dataEntregaDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            transportadoraDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            linkRastreioDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            recebidoPorDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            UltUsuarioAlteracao = new System.Windows.Forms.DataGridViewTextBoxColumn();
            DataUltAlteracao = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ordemServicoBindingSource = new System.Windows.Forms.BindingSource(components);
            btnAtualizar = new System.Windows.Forms.Button();
            contaPagarBindingSource = new System.Windows.Forms.BindingSource(components);
            ((System.ComponentModel.ISupportInitialize)dgOrdemServico).BeginInit();
            ((System.ComponentModel.ISupportInitialize)ordemServicoBindingSource).BeginInit();
            ((System.ComponentModel.ISupportInitialize)contaPagarBindingSource).BeginInit();
            SuspendLayout();
            txtPlanilha.Location = new System.Drawing.Point(65, 12);
            txtPlanilha.Name = "txtPlanilha";
            txtPlanilha.ReadOnly = true;
            txtPlanilha.Size = new System.Drawing.Size(366, 20);
            txtPlanilha.TabIndex = 21;
            lblPlanilha.AutoSize = true;
            lblPlanilha.Location = new System.Drawing.Point(13, 15);
            lblPlanilha.Name = "lblPlanilha";
            lblPlanilha.Size = new System.Drawing.Size(47, 13);
            lblPlanilha.TabIndex = 20;
            lblPlanilha.Text = "Planilha:";
            btnAnexarPlanilha.Image = global::NorsaLor.Properties.Resources.Icon_Add;
            btnAnexarPlanilha.Location = new System.Drawing.Point(437, 11);
            btnAnexarPlanilha.Name = "btnAnexarPlanilha";
            btnAnexarPlanilha.Size = new System.Drawing.Size(64, 23);
            btnAnexarPlanilha.TabIndex = 19;
            btnAnexarPlanilha.Text = "&Anexar";
            btnAnexarPlanilha.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            btnAnexarPlanilha.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            btnAnexarPlanilha.UseVisualStyleBackColor = true;
            btnAnexarPlanilha.Click += new System.EventHandler(btnAnexarPlanilha_Click);
            btnValidar.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            btnValidar.Image = global::NorsaLor.Properties.Resources.Icon_Check;
            btnValidar.Location = new System.Drawing.Point(627, 35);
            btnValidar.Name = "btnValidar";
            btnValidar.Size = new System.Drawing.Size(75, 23);
            btnValidar.TabIndex = 22;
            btnValidar.Text = "&Validar";
            btnValidar.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            btnValidar.UseVisualStyleBackColor = true;
            btnValidar.Click += new System.EventHandler(btnValidar_Click);
            btnVoltar.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            btnVoltar.Image = global::NorsaLor.Properties.Resources.Icon_Cancel;
            btnVoltar.Location = new System.Drawing.Point(546, 35);
            btnVoltar.Name = "btnVoltar";
            btnVoltar.Size = new System.Drawing.Size(75, 23);
            btnVoltar.TabIndex = 23;
            btnVoltar.Text = "&Limpar";
            btnVoltar.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            btnVoltar.UseVisualStyleBackColor = true;
            btnVoltar.Click += new System.EventHandler(btnVoltar_Click);
            dgOrdemServico.AllowUserToAddRows = false;
            dgOrdemServico.AllowUserToDeleteRows = false;
            dgOrdemServico.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            dgOrdemServico.AutoGenerateColumns = false;
            dgOrdemServico.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgOrdemServico.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[]
            {
            codEtapaDataGridViewTextBoxColumn,
            etapaServiceDataGridViewTextBoxColumn,
            numeroOsDataGridViewTextBoxColumn,
            awbDataGridViewTextBoxColumn,
            notaFiscalDataGridViewTextBoxColumn,
            dataColetaDataGridViewTextBoxColumn,
            previsaoEntregaDataGridViewTextBoxColumn,
            dataEntregaDataGridViewTextBoxColumn,
            transportadoraDataGridViewTextBoxColumn,
            linkRastreioDataGridViewTextBoxColumn,
            recebidoPorDataGridViewTextBoxColumn,
            UltUsuarioAlteracao,
            DataUltAlteracao});
            dgOrdemServico.DataSource = ordemServicoBindingSource;
            dgOrdemServico.Location = new System.Drawing.Point(12, 64);
            dgOrdemServico.Name = "dgOrdemServico";
            dgOrdemServico.ReadOnly = true;
            dgOrdemServico.Size = new System.Drawing.Size(776, 374);
            dgOrdemServico.TabIndex = 24;
            codEtapaDataGridViewTextBoxColumn.DataPropertyName = "CodEtapa";
            codEtapaDataGridViewTextBoxColumn.HeaderText = "Cod Etapa";
            codEtapaDataGridViewTextBoxColumn.Name = "codEtapaDataGridViewTextBoxColumn";
            codEtapaDataGridViewTextBoxColumn.ReadOnly = true;
            etapaServiceDataGridViewTextBoxColumn.DataPropertyName = "EtapaService";
            etapaServiceDataGridViewTextBoxColumn.HeaderText = "Etapa Service";
            etapaServiceDataGridViewTextBoxColumn.Name = "etapaServiceDataGridViewTextBoxColumn";
            etapaServiceDataGridViewTextBoxColumn.ReadOnly = true;
            numeroOsDataGridViewTextBoxColumn.DataPropertyName = "NumeroOs";
            numeroOsDataGridViewTextBoxColumn.HeaderText = "Numero OS";
            numeroOsDataGridViewTextBoxColumn.Name = "numeroOsDataGridViewTextBoxColumn";
            numeroOsDataGridViewTextBoxColumn.ReadOnly = true;
            awbDataGridViewTextBoxColumn.DataPropertyName = "Awb";
            awbDataGridViewTextBoxColumn.HeaderText = "Awb";
            awbDataGridViewTextBoxColumn.Name = "awbDataGridViewTextBoxColumn";
            awbDataGridViewTextBoxColumn.ReadOnly = true;
            notaFiscalDataGridViewTextBoxColumn.DataPropertyName = "NotaFiscal";
            notaFiscalDataGridViewTextBoxColumn.HeaderText = "Nota Fiscal";
            notaFiscalDataGridViewTextBoxColumn.Name = "notaFiscalDataGridViewTextBoxColumn";
            notaFiscalDataGridViewTextBoxColumn.ReadOnly = true;
            dataColetaDataGridViewTextBoxColumn.DataPropertyName = "DataColeta";
            dataColetaDataGridViewTextBoxColumn.HeaderText = "Data Coleta";
            dataColetaDataGridViewTextBoxColumn.Name = "dataColetaDataGridViewTextBoxColumn";
            dataColetaDataGridViewTextBoxColumn.ReadOnly = true;
            previsaoEntregaDataGridViewTextBoxColumn.DataPropertyName = "PrevisaoEntrega";
            previsaoEntregaDataGridViewTextBoxColumn.HeaderText = "Previsao Entrega";
            previsaoEntregaDataGridViewTextBoxColumn.Name = "previsaoEntregaDataGridViewTextBoxColumn";
            previsaoEntregaDataGridViewTextBoxColumn.ReadOnly = true;
            dataEntregaDataGridViewTextBoxColumn.DataPropertyName = "DataEntrega";
            dataEntregaDataGridViewTextBoxColumn.HeaderText = "Data Entrega";
            dataEntregaDataGridViewTextBoxColumn.Name = "dataEntregaDataGridViewTextBoxColumn";
            dataEntregaDataGridViewTextBoxColumn.ReadOnly = true;
            transportadoraDataGridViewTextBoxColumn.DataPropertyName = "Transportadora";
            transportadoraDataGridViewTextBoxColumn.HeaderText = "Transportadora";
            transportadoraDataGridViewTextBoxColumn.Name = "transportadoraDataGridViewTextBoxColumn";
            transportadoraDataGridViewTextBoxColumn.ReadOnly = true;
            linkRastreioDataGridViewTextBoxColumn.DataPropertyName = "LinkRastreio";
            linkRastreioDataGridViewTextBoxColumn.HeaderText = "Link Rastreio";
            linkRastreioDataGridViewTextBoxColumn.Name = "linkRastreioDataGridViewTextBoxColumn";
            linkRastreioDataGridViewTextBoxColumn.ReadOnly = true;
            recebidoPorDataGridViewTextBoxColumn.DataPropertyName = "RecebidoPor";
            recebidoPorDataGridViewTextBoxColumn.HeaderText = "Recebido Por";
            recebidoPorDataGridViewTextBoxColumn.Name = "recebidoPorDataGridViewTextBoxColumn";
            recebidoPorDataGridViewTextBoxColumn.ReadOnly = true;
            UltUsuarioAlteracao.DataPropertyName = "UltUsuarioAlteracao";
            UltUsuarioAlteracao.HeaderText = "Usuário Alteração";
            UltUsuarioAlteracao.Name = "UltUsuarioAlteracao";
            UltUsuarioAlteracao.ReadOnly = true;
            DataUltAlteracao.DataPropertyName = "DataUltAlteracao";
            DataUltAlteracao.HeaderText = "Data Alteração";
            DataUltAlteracao.Name = "DataUltAlteracao";
            DataUltAlteracao.ReadOnly = true;
            ordemServicoBindingSource.DataSource = typeof(OrdemServico);
            btnAtualizar.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            btnAtualizar.Enabled = false;
            btnAtualizar.Image = global::NorsaLor.Properties.Resources.Icon_Save;
            btnAtualizar.Location = new System.Drawing.Point(709, 35);
            btnAtualizar.Name = "btnAtualizar";
            btnAtualizar.Size = new System.Drawing.Size(79, 23);
            btnAtualizar.TabIndex = 25;
            btnAtualizar.Text = "&Atualizar";
            btnAtualizar.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            btnAtualizar.UseVisualStyleBackColor = true;
            btnAtualizar.Click += new System.EventHandler(btnAtualizarOSs_Click);
            contaPagarBindingSource.DataSource = typeof(ContaPagar);
            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(800, 450);
            Controls.Add(btnAtualizar);
            Controls.Add(dgOrdemServico);
            Controls.Add(btnValidar);
            Controls.Add(btnVoltar);
            Controls.Add(txtPlanilha);
            Controls.Add(lblPlanilha);
            Controls.Add(btnAnexarPlanilha);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            Name = "FormAtualizacaoOSsNotasAutoDefesa";
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Atualização de OSs/Notas";
            ((System.ComponentModel.ISupportInitialize)dgOrdemServico).EndInit();
            ((System.ComponentModel.ISupportInitialize)ordemServicoBindingSource).EndInit();
            ((System.ComponentModel.ISupportInitialize)contaPagarBindingSource).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
