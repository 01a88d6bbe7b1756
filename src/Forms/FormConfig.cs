/*
 * Copies seven values from the shared Funcoes.propriedades object into five checkboxes and two
 * text boxes when the form loads. Gravar writes them back in the same pairing and calls Save. The
 * form then closes with an OK result. Nothing is written if the form is closed without Gravar.
 */
using NorsaLor.Models;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NorsaLor.Forms
{
    /// <summary>
    /// Configurações da empresa: which imports Processo > Nova Importação offers, and the linked
    /// server and database of the Humanus export. Gravar saves them in the user settings, which the
    /// menu and a new Settings instance read from then on.
    /// </summary>
    public class FormConfig : Form
    {
        private GroupBox grpImportacoes;
        private CheckBox chkTabelaPreco;
        private CheckBox chkCustoProduto;
        private CheckBox chkOSsAutoDefesa;
        private CheckBox chkContasPagar;
        private CheckBox chkPrevisaoOrcamentaria;
        private GroupBox grpHumanus;
        private Label lblLinkedServer;
        private TextBox txtLinkedServer;
        private Label lblBancoHumanus;
        private TextBox txtBancoHumanus;
        private Button btnGravar;

        public FormConfig(MdiHome mdiHome)
        {
            InitializeComponent();
        }

        private void FormConfig_Load(object sender, EventArgs e)
        {
            // This runs on Load, after the constructor's InitializeComponent has created the
            // controls. Moving it ahead of that call would hit null fields.
            chkTabelaPreco.Checked = Funcoes.propriedades.impAtualizacaoTabelaPreco;
            chkCustoProduto.Checked = Funcoes.propriedades.impAtualizacaoCustoProduto;
            chkOSsAutoDefesa.Checked = Funcoes.propriedades.atualizacaoOSsAutoDefesa;
            chkContasPagar.Checked = Funcoes.propriedades.impContasPagar;
            chkPrevisaoOrcamentaria.Checked = Funcoes.propriedades.impLancamentoPrevisaoOrcamentaria;
            txtLinkedServer.Text = Funcoes.propriedades.bdLinkedServerHm;
            txtBancoHumanus.Text = Funcoes.propriedades.bdNomeHm;
        }

        private void btnGravar_Click(object sender, EventArgs e)
        {
            Funcoes.propriedades.impAtualizacaoTabelaPreco = chkTabelaPreco.Checked;
            Funcoes.propriedades.impAtualizacaoCustoProduto = chkCustoProduto.Checked;
            Funcoes.propriedades.atualizacaoOSsAutoDefesa = chkOSsAutoDefesa.Checked;
            Funcoes.propriedades.impContasPagar = chkContasPagar.Checked;
            Funcoes.propriedades.impLancamentoPrevisaoOrcamentaria = chkPrevisaoOrcamentaria.Checked;
            // Trim drops spaces typed around the names. A blank box is stored as an empty string,
            // not null.
            Funcoes.propriedades.bdLinkedServerHm = txtLinkedServer.Text.Trim();
            Funcoes.propriedades.bdNomeHm = txtBancoHumanus.Text.Trim();
            // The success message is reached only if Save returns without throwing. An exception
            // here skips the message and leaves the form open.
            Funcoes.propriedades.Save();

            MessageBox.Show("Configurações salvas com sucesso!", "Sucesso", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            // Setting DialogResult lets a caller that used ShowDialog see OK. Close then ends the
            // form.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void InitializeComponent()
        {
            grpImportacoes = new GroupBox();
            chkTabelaPreco = new CheckBox();
            chkCustoProduto = new CheckBox();
            chkOSsAutoDefesa = new CheckBox();
            chkContasPagar = new CheckBox();
            chkPrevisaoOrcamentaria = new CheckBox();
            grpHumanus = new GroupBox();
            lblLinkedServer = new Label();
            txtLinkedServer = new TextBox();
            lblBancoHumanus = new Label();
            txtBancoHumanus = new TextBox();
            btnGravar = new Button();
            grpImportacoes.SuspendLayout();
            grpHumanus.SuspendLayout();
            SuspendLayout();
            // 
            // grpImportacoes
            // 
            grpImportacoes.Controls.Add(chkTabelaPreco);
            grpImportacoes.Controls.Add(chkCustoProduto);
            grpImportacoes.Controls.Add(chkOSsAutoDefesa);
            grpImportacoes.Controls.Add(chkContasPagar);
            grpImportacoes.Controls.Add(chkPrevisaoOrcamentaria);
            grpImportacoes.Location = new Point(5, 8);
            grpImportacoes.Name = "grpImportacoes";
            grpImportacoes.Size = new Size(380, 145);
            grpImportacoes.TabIndex = 0;
            grpImportacoes.TabStop = false;
            grpImportacoes.Text = "Importações habilitadas";
            // 
            // chkTabelaPreco
            // 
            chkTabelaPreco.AutoSize = true;
            chkTabelaPreco.Location = new Point(12, 22);
            chkTabelaPreco.Name = "chkTabelaPreco";
            chkTabelaPreco.TabIndex = 0;
            chkTabelaPreco.Text = "Atualização tabela de preços";
            // 
            // chkCustoProduto
            // 
            chkCustoProduto.AutoSize = true;
            chkCustoProduto.Location = new Point(12, 45);
            chkCustoProduto.Name = "chkCustoProduto";
            chkCustoProduto.TabIndex = 1;
            chkCustoProduto.Text = "Atualização custos de produtos";
            // 
            // chkOSsAutoDefesa
            // 
            chkOSsAutoDefesa.AutoSize = true;
            chkOSsAutoDefesa.Location = new Point(12, 68);
            chkOSsAutoDefesa.Name = "chkOSsAutoDefesa";
            chkOSsAutoDefesa.TabIndex = 2;
            chkOSsAutoDefesa.Text = "Atualização de OSs";
            // 
            // chkContasPagar
            // 
            chkContasPagar.AutoSize = true;
            chkContasPagar.Location = new Point(12, 91);
            chkContasPagar.Name = "chkContasPagar";
            chkContasPagar.TabIndex = 3;
            chkContasPagar.Text = "Contas a Pagar";
            // 
            // chkPrevisaoOrcamentaria
            // 
            chkPrevisaoOrcamentaria.AutoSize = true;
            chkPrevisaoOrcamentaria.Location = new Point(12, 114);
            chkPrevisaoOrcamentaria.Name = "chkPrevisaoOrcamentaria";
            chkPrevisaoOrcamentaria.TabIndex = 4;
            chkPrevisaoOrcamentaria.Text = "Lançamento Previsão Orçamentária";
            // 
            // grpHumanus
            // 
            grpHumanus.Controls.Add(lblLinkedServer);
            grpHumanus.Controls.Add(txtLinkedServer);
            grpHumanus.Controls.Add(lblBancoHumanus);
            grpHumanus.Controls.Add(txtBancoHumanus);
            grpHumanus.Location = new Point(5, 159);
            grpHumanus.Name = "grpHumanus";
            grpHumanus.Size = new Size(380, 80);
            grpHumanus.TabIndex = 1;
            grpHumanus.TabStop = false;
            grpHumanus.Text = "Exportação Humanus";
            // 
            // lblLinkedServer
            // 
            lblLinkedServer.AutoSize = true;
            lblLinkedServer.Location = new Point(9, 25);
            lblLinkedServer.Name = "lblLinkedServer";
            lblLinkedServer.Text = "Linked server :";
            // 
            // txtLinkedServer
            // 
            txtLinkedServer.Location = new Point(110, 22);
            txtLinkedServer.Name = "txtLinkedServer";
            txtLinkedServer.Size = new Size(260, 20);
            txtLinkedServer.TabIndex = 0;
            // 
            // lblBancoHumanus
            // 
            lblBancoHumanus.AutoSize = true;
            lblBancoHumanus.Location = new Point(9, 51);
            lblBancoHumanus.Name = "lblBancoHumanus";
            lblBancoHumanus.Text = "Banco Humanus :";
            // 
            // txtBancoHumanus
            // 
            txtBancoHumanus.Location = new Point(110, 48);
            txtBancoHumanus.Name = "txtBancoHumanus";
            txtBancoHumanus.Size = new Size(260, 20);
            txtBancoHumanus.TabIndex = 1;
            // 
            // btnGravar
            // 
            btnGravar.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            btnGravar.Image = NorsaLor.Properties.Resources.Icon_Save;
            btnGravar.ImageAlign = ContentAlignment.MiddleLeft;
            btnGravar.Location = new Point(310, 245);
            btnGravar.Name = "btnGravar";
            btnGravar.Size = new Size(75, 23);
            btnGravar.TabIndex = 2;
            btnGravar.Text = "&Gravar";
            btnGravar.TextImageRelation = TextImageRelation.ImageBeforeText;
            btnGravar.UseVisualStyleBackColor = true;
            btnGravar.Click += btnGravar_Click;
            // 
            // FormConfig
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(390, 274);
            Controls.Add(grpImportacoes);
            Controls.Add(grpHumanus);
            Controls.Add(btnGravar);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormConfig";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Configurações Empresa";
            Load += FormConfig_Load;
            grpImportacoes.ResumeLayout(false);
            grpImportacoes.PerformLayout();
            grpHumanus.ResumeLayout(false);
            grpHumanus.PerformLayout();
            ResumeLayout(false);
        }
    }
}
