namespace NorsaLor.Forms
{
    partial class FormImportacaoContasPagar
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.txtPlanilha = new System.Windows.Forms.TextBox();
            this.lblPlanilha = new System.Windows.Forms.Label();
            this.btnAnexarPlanilha = new System.Windows.Forms.Button();
            this.btnImportarContasPagar = new System.Windows.Forms.Button();
            this.btnValidar = new System.Windows.Forms.Button();
            this.btnLimpar = new System.Windows.Forms.Button();
            this.dgContasPagar = new System.Windows.Forms.DataGridView();
            this.codPessoaDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.empresaDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataEmissaoDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.numeroDuplicataDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.parcelaDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.serieDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.operacaoDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataVencimentoDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.valorDuplicataDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.observacaoDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.formaPagamentoDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.centroResultadoDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.contaPagarBindingSource = new System.Windows.Forms.BindingSource(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.dgContasPagar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.contaPagarBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // txtPlanilha
            // 
            this.txtPlanilha.Location = new System.Drawing.Point(63, 12);
            this.txtPlanilha.Name = "txtPlanilha";
            this.txtPlanilha.ReadOnly = true;
            this.txtPlanilha.Size = new System.Drawing.Size(366, 20);
            this.txtPlanilha.TabIndex = 24;
            // 
            // lblPlanilha
            // 
            this.lblPlanilha.AutoSize = true;
            this.lblPlanilha.Location = new System.Drawing.Point(11, 15);
            this.lblPlanilha.Name = "lblPlanilha";
            this.lblPlanilha.Size = new System.Drawing.Size(47, 13);
            this.lblPlanilha.TabIndex = 23;
            this.lblPlanilha.Text = "Planilha:";
            // 
            // btnAnexarPlanilha
            // 
            this.btnAnexarPlanilha.Image = global::NorsaLor.Properties.Resources.Icon_Add;
            this.btnAnexarPlanilha.Location = new System.Drawing.Point(435, 11);
            this.btnAnexarPlanilha.Name = "btnAnexarPlanilha";
            this.btnAnexarPlanilha.Size = new System.Drawing.Size(70, 23);
            this.btnAnexarPlanilha.TabIndex = 22;
            this.btnAnexarPlanilha.Text = "&Anexar";
            this.btnAnexarPlanilha.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.btnAnexarPlanilha.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnAnexarPlanilha.UseVisualStyleBackColor = true;
            this.btnAnexarPlanilha.Click += new System.EventHandler(this.btnAnexarPlanilha_Click);
            // 
            // btnImportarContasPagar
            // 
            this.btnImportarContasPagar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnImportarContasPagar.Enabled = false;
            this.btnImportarContasPagar.Image = global::NorsaLor.Properties.Resources.Icon_Save;
            this.btnImportarContasPagar.Location = new System.Drawing.Point(674, 36);
            this.btnImportarContasPagar.Name = "btnImportarContasPagar";
            this.btnImportarContasPagar.Size = new System.Drawing.Size(114, 23);
            this.btnImportarContasPagar.TabIndex = 28;
            this.btnImportarContasPagar.Text = "&Importar Contas";
            this.btnImportarContasPagar.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnImportarContasPagar.UseVisualStyleBackColor = true;
            this.btnImportarContasPagar.Click += new System.EventHandler(this.btnImportarContasPagar_Click);
            // 
            // btnValidar
            // 
            this.btnValidar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnValidar.Image = global::NorsaLor.Properties.Resources.Icon_Check;
            this.btnValidar.Location = new System.Drawing.Point(592, 36);
            this.btnValidar.Name = "btnValidar";
            this.btnValidar.Size = new System.Drawing.Size(75, 23);
            this.btnValidar.TabIndex = 26;
            this.btnValidar.Text = "&Validar";
            this.btnValidar.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnValidar.UseVisualStyleBackColor = true;
            this.btnValidar.Click += new System.EventHandler(this.btnValidar_Click);
            // 
            // btnLimpar
            // 
            this.btnLimpar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLimpar.Image = global::NorsaLor.Properties.Resources.Icon_Cancel;
            this.btnLimpar.Location = new System.Drawing.Point(511, 36);
            this.btnLimpar.Name = "btnLimpar";
            this.btnLimpar.Size = new System.Drawing.Size(75, 23);
            this.btnLimpar.TabIndex = 27;
            this.btnLimpar.Text = "&Limpar";
            this.btnLimpar.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnLimpar.UseVisualStyleBackColor = true;
            this.btnLimpar.Click += new System.EventHandler(this.btnLimpar_Click);
            // 
            // dgContasPagar
            // 
            this.dgContasPagar.AllowUserToAddRows = false;
            this.dgContasPagar.AllowUserToDeleteRows = false;
            this.dgContasPagar.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgContasPagar.AutoGenerateColumns = false;
            this.dgContasPagar.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgContasPagar.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.codPessoaDataGridViewTextBoxColumn,
            this.empresaDataGridViewTextBoxColumn,
            this.dataEmissaoDataGridViewTextBoxColumn,
            this.numeroDuplicataDataGridViewTextBoxColumn,
            this.parcelaDataGridViewTextBoxColumn,
            this.serieDataGridViewTextBoxColumn,
            this.operacaoDataGridViewTextBoxColumn,
            this.dataVencimentoDataGridViewTextBoxColumn,
            this.valorDuplicataDataGridViewTextBoxColumn,
            this.observacaoDataGridViewTextBoxColumn,
            this.formaPagamentoDataGridViewTextBoxColumn,
            this.centroResultadoDataGridViewTextBoxColumn});
            this.dgContasPagar.DataSource = this.contaPagarBindingSource;
            this.dgContasPagar.Location = new System.Drawing.Point(14, 65);
            this.dgContasPagar.Name = "dgContasPagar";
            this.dgContasPagar.ReadOnly = true;
            this.dgContasPagar.Size = new System.Drawing.Size(774, 373);
            this.dgContasPagar.TabIndex = 29;
            // 
            // codPessoaDataGridViewTextBoxColumn
            // 
            this.codPessoaDataGridViewTextBoxColumn.DataPropertyName = "CodPessoa";
            this.codPessoaDataGridViewTextBoxColumn.HeaderText = "Fornecedor";
            this.codPessoaDataGridViewTextBoxColumn.Name = "codPessoaDataGridViewTextBoxColumn";
            this.codPessoaDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // empresaDataGridViewTextBoxColumn
            // 
            this.empresaDataGridViewTextBoxColumn.DataPropertyName = "Empresa";
            this.empresaDataGridViewTextBoxColumn.HeaderText = "Empresa";
            this.empresaDataGridViewTextBoxColumn.Name = "empresaDataGridViewTextBoxColumn";
            this.empresaDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // dataEmissaoDataGridViewTextBoxColumn
            // 
            this.dataEmissaoDataGridViewTextBoxColumn.DataPropertyName = "DataEmissao";
            this.dataEmissaoDataGridViewTextBoxColumn.HeaderText = "Data Emissão";
            this.dataEmissaoDataGridViewTextBoxColumn.Name = "dataEmissaoDataGridViewTextBoxColumn";
            this.dataEmissaoDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // numeroDuplicataDataGridViewTextBoxColumn
            // 
            this.numeroDuplicataDataGridViewTextBoxColumn.DataPropertyName = "NumeroDuplicata";
            this.numeroDuplicataDataGridViewTextBoxColumn.HeaderText = "Número Duplicata";
            this.numeroDuplicataDataGridViewTextBoxColumn.Name = "numeroDuplicataDataGridViewTextBoxColumn";
            this.numeroDuplicataDataGridViewTextBoxColumn.ReadOnly = true;
            this.numeroDuplicataDataGridViewTextBoxColumn.Width = 120;
            // 
            // parcelaDataGridViewTextBoxColumn
            // 
            this.parcelaDataGridViewTextBoxColumn.DataPropertyName = "Parcela";
            this.parcelaDataGridViewTextBoxColumn.HeaderText = "Parcela";
            this.parcelaDataGridViewTextBoxColumn.Name = "parcelaDataGridViewTextBoxColumn";
            this.parcelaDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // serieDataGridViewTextBoxColumn
            // 
            this.serieDataGridViewTextBoxColumn.DataPropertyName = "Serie";
            this.serieDataGridViewTextBoxColumn.HeaderText = "Série";
            this.serieDataGridViewTextBoxColumn.Name = "serieDataGridViewTextBoxColumn";
            this.serieDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // operacaoDataGridViewTextBoxColumn
            // 
            this.operacaoDataGridViewTextBoxColumn.DataPropertyName = "Operacao";
            this.operacaoDataGridViewTextBoxColumn.HeaderText = "Operação";
            this.operacaoDataGridViewTextBoxColumn.Name = "operacaoDataGridViewTextBoxColumn";
            this.operacaoDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // dataVencimentoDataGridViewTextBoxColumn
            // 
            this.dataVencimentoDataGridViewTextBoxColumn.DataPropertyName = "DataVencimento";
            this.dataVencimentoDataGridViewTextBoxColumn.HeaderText = "Data Vencimento";
            this.dataVencimentoDataGridViewTextBoxColumn.Name = "dataVencimentoDataGridViewTextBoxColumn";
            this.dataVencimentoDataGridViewTextBoxColumn.ReadOnly = true;
            this.dataVencimentoDataGridViewTextBoxColumn.Width = 115;
            // 
            // valorDuplicataDataGridViewTextBoxColumn
            // 
            this.valorDuplicataDataGridViewTextBoxColumn.DataPropertyName = "ValorDuplicata";
            this.valorDuplicataDataGridViewTextBoxColumn.HeaderText = "Valor Duplicata";
            this.valorDuplicataDataGridViewTextBoxColumn.Name = "valorDuplicataDataGridViewTextBoxColumn";
            this.valorDuplicataDataGridViewTextBoxColumn.ReadOnly = true;
            this.valorDuplicataDataGridViewTextBoxColumn.Width = 115;
            // 
            // observacaoDataGridViewTextBoxColumn
            // 
            this.observacaoDataGridViewTextBoxColumn.DataPropertyName = "Observacao";
            this.observacaoDataGridViewTextBoxColumn.HeaderText = "Observação";
            this.observacaoDataGridViewTextBoxColumn.Name = "observacaoDataGridViewTextBoxColumn";
            this.observacaoDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // formaPagamentoDataGridViewTextBoxColumn
            // 
            this.formaPagamentoDataGridViewTextBoxColumn.DataPropertyName = "FormaPagamento";
            this.formaPagamentoDataGridViewTextBoxColumn.HeaderText = "Forma Pagamento";
            this.formaPagamentoDataGridViewTextBoxColumn.Name = "formaPagamentoDataGridViewTextBoxColumn";
            this.formaPagamentoDataGridViewTextBoxColumn.ReadOnly = true;
            this.formaPagamentoDataGridViewTextBoxColumn.Width = 120;
            // 
            // centroResultadoDataGridViewTextBoxColumn
            // 
            this.centroResultadoDataGridViewTextBoxColumn.DataPropertyName = "CentroResultado";
            this.centroResultadoDataGridViewTextBoxColumn.HeaderText = "Centro Resultado";
            this.centroResultadoDataGridViewTextBoxColumn.Name = "centroResultadoDataGridViewTextBoxColumn";
            this.centroResultadoDataGridViewTextBoxColumn.ReadOnly = true;
            this.centroResultadoDataGridViewTextBoxColumn.Width = 115;
            // 
            // contaPagarBindingSource
            // 
            this.contaPagarBindingSource.DataSource = typeof(NorsaLor.Models.ContaPagar);
            // 
            // FormImportacaoContasPagar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.dgContasPagar);
            this.Controls.Add(this.btnImportarContasPagar);
            this.Controls.Add(this.btnValidar);
            this.Controls.Add(this.btnLimpar);
            this.Controls.Add(this.txtPlanilha);
            this.Controls.Add(this.lblPlanilha);
            this.Controls.Add(this.btnAnexarPlanilha);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MinimizeBox = false;
            this.Name = "FormImportacaoContasPagar";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Importação de Contas a Pagar";
            ((System.ComponentModel.ISupportInitialize)(this.dgContasPagar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.contaPagarBindingSource)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox txtPlanilha;
        private System.Windows.Forms.Label lblPlanilha;
        private System.Windows.Forms.Button btnAnexarPlanilha;
        private System.Windows.Forms.Button btnImportarContasPagar;
        private System.Windows.Forms.Button btnValidar;
        private System.Windows.Forms.Button btnLimpar;
        private System.Windows.Forms.DataGridView dgContasPagar;
        private System.Windows.Forms.BindingSource contaPagarBindingSource;
        private System.Windows.Forms.DataGridViewTextBoxColumn codPessoaDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn empresaDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataEmissaoDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn numeroDuplicataDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn parcelaDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn serieDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn operacaoDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataVencimentoDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn valorDuplicataDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn observacaoDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn formaPagamentoDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn centroResultadoDataGridViewTextBoxColumn;
    }
}
