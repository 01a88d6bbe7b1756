using System.Drawing;
using System.Windows.Forms;
using NorsaLor.Properties;

namespace NorsaLor
{
    partial class MdiHome
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MdiHome));
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.MenuProcesso = new System.Windows.Forms.ToolStripMenuItem();
            this.novaExportacaoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.novaImportacaoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            MdiHome.tabelaPrecoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            MdiHome.custoProdutosToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            MdiHome.atualizacaoDeOSsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            MdiHome.contasAPagarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.lancamentoPrevisaoOrcamentariaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuConfigurações = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuConfiguraçõesEmpresa = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuConexãoSqlServer = new System.Windows.Forms.ToolStripMenuItem();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.statusBar = new System.Windows.Forms.StatusStrip();
            this.StatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.PictureBox1 = new System.Windows.Forms.PictureBox();
            this.menuStrip.SuspendLayout();
            this.statusBar.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuProcesso,
            this.MenuConfigurações});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(451, 24);
            this.menuStrip.TabIndex = 0;
            this.menuStrip.Text = "MenuStrip";
            // 
            // MenuProcesso
            // 
            this.MenuProcesso.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.novaExportacaoToolStripMenuItem,
            this.novaImportacaoToolStripMenuItem});
            this.MenuProcesso.ImageTransparentColor = System.Drawing.SystemColors.ActiveBorder;
            this.MenuProcesso.Name = "MenuProcesso";
            this.MenuProcesso.ShowShortcutKeys = false;
            this.MenuProcesso.Size = new System.Drawing.Size(66, 20);
            this.MenuProcesso.Text = "&Processo";
            this.MenuProcesso.Click += new System.EventHandler(this.fileMenu_Click);
            // 
            // novaExportacaoToolStripMenuItem
            // 
            this.novaExportacaoToolStripMenuItem.Name = "novaExportacaoToolStripMenuItem";
            this.novaExportacaoToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.novaExportacaoToolStripMenuItem.Text = "&Nova Exportação";
            this.novaExportacaoToolStripMenuItem.Click += new System.EventHandler(this.novaExportacaoToolStripMenuItem_Click);
            // 
            // novaImportacaoToolStripMenuItem
            // 
            this.novaImportacaoToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                MdiHome.tabelaPrecoToolStripMenuItem,
                MdiHome.custoProdutosToolStripMenuItem,
                MdiHome.atualizacaoDeOSsToolStripMenuItem,
                MdiHome.contasAPagarToolStripMenuItem,
                this.lancamentoPrevisaoOrcamentariaToolStripMenuItem});
            this.novaImportacaoToolStripMenuItem.Name = "novaImportacaoToolStripMenuItem";
            this.novaImportacaoToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.novaImportacaoToolStripMenuItem.Text = "&Nova Importação";
            // 
            // tabelaPrecoToolStripMenuItem
            // 
            MdiHome.tabelaPrecoToolStripMenuItem.Enabled = false;
            MdiHome.tabelaPrecoToolStripMenuItem.Name = "tabelaPrecoToolStripMenuItem";
            MdiHome.tabelaPrecoToolStripMenuItem.Size = new System.Drawing.Size(262, 22);
            MdiHome.tabelaPrecoToolStripMenuItem.Text = "Atualização tabela de preços";
            MdiHome.tabelaPrecoToolStripMenuItem.Click += new System.EventHandler(this.tabelaPrecosToolStripMenuItem_Click);
            // 
            // custoProdutosToolStripMenuItem
            // 
            MdiHome.custoProdutosToolStripMenuItem.Enabled = false;
            MdiHome.custoProdutosToolStripMenuItem.Name = "custoProdutosToolStripMenuItem";
            MdiHome.custoProdutosToolStripMenuItem.Size = new System.Drawing.Size(262, 22);
            MdiHome.custoProdutosToolStripMenuItem.Text = "Atualização custos de produtos";
            MdiHome.custoProdutosToolStripMenuItem.Click += new System.EventHandler(this.custoProdutosToolStripMenuItem_Click);
            // 
            // atualizacaoDeOSsToolStripMenuItem
            // 
            MdiHome.atualizacaoDeOSsToolStripMenuItem.Enabled = false;
            MdiHome.atualizacaoDeOSsToolStripMenuItem.Name = "atualizacaoDeOSsToolStripMenuItem";
            MdiHome.atualizacaoDeOSsToolStripMenuItem.Size = new System.Drawing.Size(262, 22);
            MdiHome.atualizacaoDeOSsToolStripMenuItem.Text = "Atualização de OSs";
            MdiHome.atualizacaoDeOSsToolStripMenuItem.Click += new System.EventHandler(this.atualizacaoDeOSsToolStripMenuItem_Click);
            // 
            // contasAPagarToolStripMenuItem
            // 
            MdiHome.contasAPagarToolStripMenuItem.Enabled = false;
            MdiHome.contasAPagarToolStripMenuItem.Name = "contasAPagarToolStripMenuItem";
            MdiHome.contasAPagarToolStripMenuItem.Size = new System.Drawing.Size(262, 22);
            MdiHome.contasAPagarToolStripMenuItem.Text = "Contas a Pagar";
            MdiHome.contasAPagarToolStripMenuItem.Click += new System.EventHandler(this.contasAPagarToolStripMenuItem_Click);
            // 
            // lancamentoPrevisaoOrcamentariaToolStripMenuItem
            // 
            this.lancamentoPrevisaoOrcamentariaToolStripMenuItem.Enabled = false;
            this.lancamentoPrevisaoOrcamentariaToolStripMenuItem.Name = "lancamentoPrevisaoOrcamentariaToolStripMenuItem";
            this.lancamentoPrevisaoOrcamentariaToolStripMenuItem.Size = new System.Drawing.Size(262, 22);
            this.lancamentoPrevisaoOrcamentariaToolStripMenuItem.Text = "Lançamento Previsão Orçamentária";
            this.lancamentoPrevisaoOrcamentariaToolStripMenuItem.Click += new System.EventHandler(this.lancamentoPrevisaoOrcamentariaToolStripMenuItem_Click);
            // 
            // MenuConfigurações
            // 
            this.MenuConfigurações.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MenuConfiguraçõesEmpresa,
            this.MenuConexãoSqlServer});
            this.MenuConfigurações.Name = "MenuConfigurações";
            this.MenuConfigurações.Size = new System.Drawing.Size(96, 20);
            this.MenuConfigurações.Text = "&Configurações";
            // 
            // MenuConfiguraçõesEmpresa
            // 
            this.MenuConfiguraçõesEmpresa.Name = "MenuConfiguraçõesEmpresa";
            this.MenuConfiguraçõesEmpresa.Size = new System.Drawing.Size(206, 22);
            this.MenuConfiguraçõesEmpresa.Text = "Configurações &Empresa";
            this.MenuConfiguraçõesEmpresa.Click += new System.EventHandler(this.configuracoesAvancadasToolStripMenuItem_Click);
            // 
            // MenuConexãoSqlServer
            // 
            this.MenuConexãoSqlServer.Name = "MenuConexãoSqlServer";
            this.MenuConexãoSqlServer.Size = new System.Drawing.Size(206, 22);
            this.MenuConexãoSqlServer.Text = "Conexão com SQL &Server";
            this.MenuConexãoSqlServer.Click += new System.EventHandler(this.configuracoesBasicasToolStripMenuItem_Click);
            // 
            // statusBar
            // 
            this.statusBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.StatusLabel});
            this.statusBar.Location = new System.Drawing.Point(0, 353);
            this.statusBar.Name = "statusBar";
            this.statusBar.Size = new System.Drawing.Size(451, 22);
            this.statusBar.TabIndex = 2;
            this.statusBar.Text = "statusBar";
            // 
            // StatusLabel
            // 
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Size = new System.Drawing.Size(49, 17);
            this.StatusLabel.Text = "lbStatus";
            // 
            // PictureBox1
            // 
            this.PictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PictureBox1.Image = global::NorsaLor.Properties.Resources.Wallpaper_Service_Exportações;
            this.PictureBox1.Location = new System.Drawing.Point(0, 24);
            this.PictureBox1.Name = "PictureBox1";
            this.PictureBox1.Size = new System.Drawing.Size(451, 329);
            this.PictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.PictureBox1.TabIndex = 19;
            this.PictureBox1.TabStop = false;
            // 
            // MdiHome
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(451, 375);
            this.Controls.Add(this.PictureBox1);
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.menuStrip);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.IsMdiContainer = true;
            this.MainMenuStrip = this.menuStrip;
            this.Name = "MdiHome";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Service Exportações";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.statusBar.ResumeLayout(false);
            this.statusBar.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public MenuStrip menuStrip;
        private ToolStripMenuItem MenuProcesso;
        private ToolStripMenuItem MenuConfigurações;
        private ToolTip toolTip;
        private ToolStripMenuItem MenuConfiguraçõesEmpresa;
        private ToolStripMenuItem novaExportacaoToolStripMenuItem;
        public ToolStripMenuItem novaImportacaoToolStripMenuItem;
        private ToolStripMenuItem MenuConexãoSqlServer;
        public StatusStrip statusBar;
        private ToolStripStatusLabel StatusLabel;
        private ToolStripMenuItem lancamentoPrevisaoOrcamentariaToolStripMenuItem;
        internal PictureBox PictureBox1;
        public static ToolStripMenuItem tabelaPrecoToolStripMenuItem;
        public static ToolStripMenuItem custoProdutosToolStripMenuItem;
        public static ToolStripMenuItem atualizacaoDeOSsToolStripMenuItem;
        public static ToolStripMenuItem contasAPagarToolStripMenuItem;
    }
}
