namespace NorsaLor.Forms
{
    partial class FormlancamentoPrevisaoOrcamentaria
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
            this.btnValidar = new System.Windows.Forms.Button();
            this.btnLimpar = new System.Windows.Forms.Button();
            this.dgLancamentoPrevisaoOrcamentaria = new System.Windows.Forms.DataGridView();
            this.btnImportarPrevisao = new System.Windows.Forms.Button();
            this.contaPagarBindingSource = new System.Windows.Forms.BindingSource(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.dgLancamentoPrevisaoOrcamentaria)).BeginInit();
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
            // btnValidar
            // 
            this.btnValidar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnValidar.Image = global::NorsaLor.Properties.Resources.Icon_Check;
            this.btnValidar.Location = new System.Drawing.Point(629, 36);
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
            this.btnLimpar.Location = new System.Drawing.Point(548, 36);
            this.btnLimpar.Name = "btnLimpar";
            this.btnLimpar.Size = new System.Drawing.Size(75, 23);
            this.btnLimpar.TabIndex = 27;
            this.btnLimpar.Text = "&Limpar";
            this.btnLimpar.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnLimpar.UseVisualStyleBackColor = true;
            this.btnLimpar.Click += new System.EventHandler(this.btnLimpar_Click);
            // 
            // dgLancamentoPrevisaoOrcamentaria
            // 
            this.dgLancamentoPrevisaoOrcamentaria.AllowUserToAddRows = false;
            this.dgLancamentoPrevisaoOrcamentaria.AllowUserToDeleteRows = false;
            this.dgLancamentoPrevisaoOrcamentaria.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgLancamentoPrevisaoOrcamentaria.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgLancamentoPrevisaoOrcamentaria.Location = new System.Drawing.Point(14, 65);
            this.dgLancamentoPrevisaoOrcamentaria.Name = "dgLancamentoPrevisaoOrcamentaria";
            this.dgLancamentoPrevisaoOrcamentaria.ReadOnly = true;
            this.dgLancamentoPrevisaoOrcamentaria.Size = new System.Drawing.Size(774, 373);
            this.dgLancamentoPrevisaoOrcamentaria.TabIndex = 29;
            // 
            // btnImportarPrevisao
            // 
            this.btnImportarPrevisao.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnImportarPrevisao.Enabled = false;
            this.btnImportarPrevisao.Image = global::NorsaLor.Properties.Resources.Icon_Save;
            this.btnImportarPrevisao.Location = new System.Drawing.Point(709, 36);
            this.btnImportarPrevisao.Name = "btnImportarPrevisao";
            this.btnImportarPrevisao.Size = new System.Drawing.Size(79, 23);
            this.btnImportarPrevisao.TabIndex = 28;
            this.btnImportarPrevisao.Text = "&Importar";
            this.btnImportarPrevisao.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnImportarPrevisao.UseVisualStyleBackColor = true;
            this.btnImportarPrevisao.Click += new System.EventHandler(this.btnImportarPrevisao_Click);
            // 
            // contaPagarBindingSource
            // 
            this.contaPagarBindingSource.DataSource = typeof(NorsaLor.Models.ContaPagar);
            // 
            // FormlancamentoPrevisaoOrcamentaria
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.dgLancamentoPrevisaoOrcamentaria);
            this.Controls.Add(this.btnImportarPrevisao);
            this.Controls.Add(this.btnValidar);
            this.Controls.Add(this.btnLimpar);
            this.Controls.Add(this.txtPlanilha);
            this.Controls.Add(this.lblPlanilha);
            this.Controls.Add(this.btnAnexarPlanilha);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MinimizeBox = false;
            this.Name = "FormlancamentoPrevisaoOrcamentaria";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Importação de Lançamento de Previsão Orçamentária";
            ((System.ComponentModel.ISupportInitialize)(this.dgLancamentoPrevisaoOrcamentaria)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.contaPagarBindingSource)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox txtPlanilha;
        private System.Windows.Forms.Label lblPlanilha;
        private System.Windows.Forms.Button btnAnexarPlanilha;
        private System.Windows.Forms.Button btnValidar;
        private System.Windows.Forms.Button btnLimpar;
        private System.Windows.Forms.DataGridView dgLancamentoPrevisaoOrcamentaria;
        private System.Windows.Forms.BindingSource contaPagarBindingSource;
        private System.Windows.Forms.Button btnImportarPrevisao;
    }
}
