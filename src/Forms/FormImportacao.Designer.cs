namespace NorsaLor.Forms
{
    partial class FormImportacao
    {
        /// <summary>
        /// Variável de designer necessária.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Limpar os recursos que estão sendo usados.
        /// </summary>
        /// <param name="disposing">true se for necessário descartar os recursos gerenciados; caso contrário, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código gerado pelo Windows Form Designer

        /// <summary>
        /// Método necessário para suporte do Designer - não modifique 
        /// o conteúdo deste método com o editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.grpProdutos = new System.Windows.Forms.GroupBox();
            this.chkListarApenasImportar = new System.Windows.Forms.CheckBox();
            this.cbxEmpresa = new System.Windows.Forms.ComboBox();
            this.empresaBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.dgProdutos = new System.Windows.Forms.DataGridView();
            this.selecionadaDataGridViewCheckBoxColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.codProduto = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CodFabricante = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Descricao = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.PrecoAntigo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Preco = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.precoProdutoBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.btnValidar = new System.Windows.Forms.Button();
            this.btnVoltar = new System.Windows.Forms.Button();
            this.txtPlanilha = new System.Windows.Forms.TextBox();
            this.lblPlanilha = new System.Windows.Forms.Label();
            this.lbConciliadas = new System.Windows.Forms.Label();
            this.lblEmpresa = new System.Windows.Forms.Label();
            this.cbxUnidade = new System.Windows.Forms.ComboBox();
            this.unidadeBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.lblUnidade = new System.Windows.Forms.Label();
            this.btnAnexarPlanilha = new System.Windows.Forms.Button();
            this.grpProdutos.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.empresaBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgProdutos)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.precoProdutoBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.unidadeBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // grpProdutos
            // 
            this.grpProdutos.Controls.Add(this.chkListarApenasImportar);
            this.grpProdutos.Controls.Add(this.cbxEmpresa);
            this.grpProdutos.Controls.Add(this.dgProdutos);
            this.grpProdutos.Controls.Add(this.btnValidar);
            this.grpProdutos.Controls.Add(this.btnVoltar);
            this.grpProdutos.Controls.Add(this.txtPlanilha);
            this.grpProdutos.Controls.Add(this.lblPlanilha);
            this.grpProdutos.Controls.Add(this.lbConciliadas);
            this.grpProdutos.Controls.Add(this.lblEmpresa);
            this.grpProdutos.Controls.Add(this.cbxUnidade);
            this.grpProdutos.Controls.Add(this.lblUnidade);
            this.grpProdutos.Controls.Add(this.btnAnexarPlanilha);
            this.grpProdutos.Location = new System.Drawing.Point(12, 12);
            this.grpProdutos.Name = "grpProdutos";
            this.grpProdutos.Size = new System.Drawing.Size(710, 515);
            this.grpProdutos.TabIndex = 10;
            this.grpProdutos.TabStop = false;
            this.grpProdutos.Text = "Atualização tabela de preços";
            // 
            // chkListarApenasImportar
            //
            this.chkListarApenasImportar.AutoSize = true;
            this.chkListarApenasImportar.Location = new System.Drawing.Point(12, 129);
            this.chkListarApenasImportar.Name = "chkListarApenasImportar";
            this.chkListarApenasImportar.Size = new System.Drawing.Size(138, 17);
            this.chkListarApenasImportar.TabIndex = 22;
            this.chkListarApenasImportar.Text = "Listar apenas a importar";
            this.chkListarApenasImportar.UseVisualStyleBackColor = true;
            // 
            // cbxEmpresa
            // 
            this.cbxEmpresa.DataSource = this.empresaBindingSource;
            this.cbxEmpresa.DisplayMember = "Descricao";
            this.cbxEmpresa.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxEmpresa.FormatString = "0000";
            this.cbxEmpresa.FormattingEnabled = true;
            this.cbxEmpresa.Location = new System.Drawing.Point(62, 64);
            this.cbxEmpresa.Name = "cbxEmpresa";
            this.cbxEmpresa.Size = new System.Drawing.Size(280, 21);
            this.cbxEmpresa.TabIndex = 20;
            this.cbxEmpresa.ValueMember = "Codigo";
            this.cbxEmpresa.SelectedIndexChanged += new System.EventHandler(this.cbxEmpresa_SelectedIndexChanged);
            // 
            // dgProdutos
            // 
            this.dgProdutos.AllowUserToAddRows = false;
            this.dgProdutos.AllowUserToDeleteRows = false;
            this.dgProdutos.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgProdutos.AutoGenerateColumns = false;
            this.dgProdutos.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgProdutos.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgProdutos.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dgProdutos.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgProdutos.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.selecionadaDataGridViewCheckBoxColumn,
            this.codProduto,
            this.CodFabricante,
            this.Descricao,
            this.PrecoAntigo,
            this.Preco});
            this.dgProdutos.DataSource = this.precoProdutoBindingSource;
            this.dgProdutos.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnF2;
            this.dgProdutos.Location = new System.Drawing.Point(16, 167);
            this.dgProdutos.Name = "dgProdutos";
            this.dgProdutos.RowHeadersVisible = false;
            this.dgProdutos.Size = new System.Drawing.Size(677, 331);
            this.dgProdutos.TabIndex = 19;
            // 
            // selecionadaDataGridViewCheckBoxColumn
            // 
            this.selecionadaDataGridViewCheckBoxColumn.DataPropertyName = "Selecionado";
            this.selecionadaDataGridViewCheckBoxColumn.HeaderText = "";
            this.selecionadaDataGridViewCheckBoxColumn.Name = "selecionadaDataGridViewCheckBoxColumn";
            this.selecionadaDataGridViewCheckBoxColumn.Width = 30;
            // 
            // codProduto
            // 
            this.codProduto.DataPropertyName = "CodProduto";
            this.codProduto.HeaderText = "Código";
            this.codProduto.Name = "codProduto";
            this.codProduto.ReadOnly = true;
            this.codProduto.Width = 70;
            // 
            // CodFabricante
            // 
            this.CodFabricante.DataPropertyName = "CodFabricante";
            this.CodFabricante.HeaderText = "Cód. Fabricante";
            this.CodFabricante.Name = "CodFabricante";
            this.CodFabricante.ReadOnly = true;
            this.CodFabricante.Width = 120;
            // 
            // Descricao
            // 
            this.Descricao.DataPropertyName = "Descricao";
            this.Descricao.HeaderText = "Descrição";
            this.Descricao.Name = "Descricao";
            this.Descricao.ReadOnly = true;
            this.Descricao.Width = 238;
            // 
            // PrecoAntigo
            // 
            this.PrecoAntigo.DataPropertyName = "PrecoAntigo";
            this.PrecoAntigo.HeaderText = "Preço Antigo";
            this.PrecoAntigo.Name = "PrecoAntigo";
            this.PrecoAntigo.ReadOnly = true;
            // 
            // Preco
            // 
            this.Preco.DataPropertyName = "Preco";
            this.Preco.HeaderText = "Preço";
            this.Preco.Name = "Preco";
            this.Preco.ReadOnly = true;
            // 
            // btnValidar
            // 
            this.btnValidar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnValidar.Image = global::NorsaLor.Properties.Resources.Icon_Check;
            this.btnValidar.Location = new System.Drawing.Point(267, 125);
            this.btnValidar.Name = "btnValidar";
            this.btnValidar.Size = new System.Drawing.Size(75, 23);
            this.btnValidar.TabIndex = 11;
            this.btnValidar.Text = "&Validar";
            this.btnValidar.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnValidar.UseVisualStyleBackColor = true;
            this.btnValidar.Click += new System.EventHandler(this.btnValidar_Click);
            // 
            // btnVoltar
            // 
            this.btnVoltar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnVoltar.Image = global::NorsaLor.Properties.Resources.Icon_Cancel;
            this.btnVoltar.Location = new System.Drawing.Point(186, 125);
            this.btnVoltar.Name = "btnVoltar";
            this.btnVoltar.Size = new System.Drawing.Size(75, 23);
            this.btnVoltar.TabIndex = 17;
            this.btnVoltar.Text = "&Limpar";
            this.btnVoltar.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnVoltar.UseVisualStyleBackColor = true;
            this.btnVoltar.Click += new System.EventHandler(this.btnVoltar_Click);
            // 
            // txtPlanilha
            // 
            this.txtPlanilha.Location = new System.Drawing.Point(61, 96);
            this.txtPlanilha.Name = "txtPlanilha";
            this.txtPlanilha.ReadOnly = true;
            this.txtPlanilha.Size = new System.Drawing.Size(281, 20);
            this.txtPlanilha.TabIndex = 18;
            // 
            // lblPlanilha
            // 
            this.lblPlanilha.AutoSize = true;
            this.lblPlanilha.Location = new System.Drawing.Point(9, 99);
            this.lblPlanilha.Name = "lblPlanilha";
            this.lblPlanilha.Size = new System.Drawing.Size(47, 13);
            this.lblPlanilha.TabIndex = 17;
            this.lblPlanilha.Text = "Planilha:";
            // 
            // lbConciliadas
            // 
            this.lbConciliadas.AutoSize = true;
            this.lbConciliadas.Location = new System.Drawing.Point(438, 14);
            this.lbConciliadas.Name = "lbConciliadas";
            this.lbConciliadas.Size = new System.Drawing.Size(110, 13);
            this.lbConciliadas.TabIndex = 14;
            this.lbConciliadas.Text = "Empresas Conciliadas";
            this.lbConciliadas.Visible = false;
            // 
            // lblEmpresa
            // 
            this.lblEmpresa.AutoSize = true;
            this.lblEmpresa.Location = new System.Drawing.Point(8, 67);
            this.lblEmpresa.Name = "lblEmpresa";
            this.lblEmpresa.Size = new System.Drawing.Size(51, 13);
            this.lblEmpresa.TabIndex = 12;
            this.lblEmpresa.Text = "Empresa:";
            // 
            // cbxUnidade
            // 
            this.cbxUnidade.DataSource = this.unidadeBindingSource;
            this.cbxUnidade.DisplayMember = "Descricao";
            this.cbxUnidade.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxUnidade.FormatString = "0000";
            this.cbxUnidade.FormattingEnabled = true;
            this.cbxUnidade.Location = new System.Drawing.Point(62, 32);
            this.cbxUnidade.Name = "cbxUnidade";
            this.cbxUnidade.Size = new System.Drawing.Size(280, 21);
            this.cbxUnidade.TabIndex = 11;
            this.cbxUnidade.ValueMember = "Codigo";
            this.cbxUnidade.SelectedIndexChanged += new System.EventHandler(this.cbxUnidade_SelectedIndexChanged);
            // 
            // lblUnidade
            // 
            this.lblUnidade.AutoSize = true;
            this.lblUnidade.Location = new System.Drawing.Point(7, 35);
            this.lblUnidade.Name = "lblUnidade";
            this.lblUnidade.Size = new System.Drawing.Size(50, 13);
            this.lblUnidade.TabIndex = 10;
            this.lblUnidade.Text = "Unidade:";
            // 
            // btnAnexarPlanilha
            // 
            this.btnAnexarPlanilha.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left))));
            this.btnAnexarPlanilha.Image = global::NorsaLor.Properties.Resources.Icon_Add;
            this.btnAnexarPlanilha.Location = new System.Drawing.Point(347, 94);
            this.btnAnexarPlanilha.Name = "btnAnexarPlanilha";
            this.btnAnexarPlanilha.Size = new System.Drawing.Size(69, 23);
            this.btnAnexarPlanilha.TabIndex = 8;
            this.btnAnexarPlanilha.Text = "&Anexar";
            this.btnAnexarPlanilha.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.btnAnexarPlanilha.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnAnexarPlanilha.UseVisualStyleBackColor = true;
            this.btnAnexarPlanilha.Click += new System.EventHandler(this.btnAnexarPlanilha_Click);
            // 
            // FormImportacao
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(738, 539);
            this.Controls.Add(this.grpProdutos);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MinimizeBox = false;
            this.Name = "FormImportacao";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Atualização tabela de preços";
            this.Load += new System.EventHandler(this.FormImportacao_Load);
            this.grpProdutos.ResumeLayout(false);
            this.grpProdutos.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.empresaBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgProdutos)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.precoProdutoBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.unidadeBindingSource)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox grpProdutos;
        private System.Windows.Forms.Label lbConciliadas;
        private System.Windows.Forms.Label lblEmpresa;
        private System.Windows.Forms.ComboBox cbxUnidade;
        private System.Windows.Forms.Label lblUnidade;
        private System.Windows.Forms.BindingSource unidadeBindingSource;
        private System.Windows.Forms.Button btnValidar;
        private System.Windows.Forms.BindingSource empresaBindingSource;
        private System.Windows.Forms.BindingSource precoProdutoBindingSource;
        private System.Windows.Forms.Button btnVoltar;
        private System.Windows.Forms.DataGridView dgProdutos;
        private System.Windows.Forms.ComboBox cbxEmpresa;
        private System.Windows.Forms.DataGridViewCheckBoxColumn selecionadaDataGridViewCheckBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn codProduto;
        private System.Windows.Forms.DataGridViewTextBoxColumn CodFabricante;
        private System.Windows.Forms.DataGridViewTextBoxColumn Descricao;
        private System.Windows.Forms.DataGridViewTextBoxColumn PrecoAntigo;
        private System.Windows.Forms.DataGridViewTextBoxColumn Preco;
        private System.Windows.Forms.TextBox txtPlanilha;
        private System.Windows.Forms.Label lblPlanilha;
        private System.Windows.Forms.Button btnAnexarPlanilha;
        private System.Windows.Forms.CheckBox chkListarApenasImportar;
    }
}
