/*
 * Collects SQL Server connection fields and an export folder, and writes them only after a live
 * connection test succeeds. On load the fields are filled from an INI file; the path of that INI
 * is itself read from the file named by ArquivoConfigDorveTro, and the export folder comes from
 * the program's .config. On save, the connection string is stored encrypted in the program
 * settings, the export folder is created if needed and stored, the same values go to the chosen
 * INI, and Funcoes.conectaBanco reconnects. The two browse buttons only fill text boxes, so
 * nothing is persisted until Gravar is clicked.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using NorsaLor.Models;
using NorsaLor.Properties;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Net.Http;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace NorsaLor.Forms
{
    public class FormOptions : global::System.Windows.Forms.Form
    {
        private global::System.ComponentModel.IContainer components;
        private global::System.Windows.Forms.GroupBox groupBanco;

        private global::System.Windows.Forms.Label label2;

        private global::System.Windows.Forms.Label label1;

        /// <summary>
        /// Masked with '*'. Its trimmed value is what gets tested, encrypted and written to the
        /// INI.
        /// </summary>
        private global::System.Windows.Forms.TextBox txtSenha;

        private global::System.Windows.Forms.TextBox txtUsuario;

        private global::System.Windows.Forms.TextBox txtBanco;

        private global::System.Windows.Forms.TextBox txtServidor;

        private global::System.Windows.Forms.Label label4;

        private global::System.Windows.Forms.Label label3;

        private global::System.Windows.Forms.GroupBox groupBox1;

        private global::System.Windows.Forms.Label label5;

        private global::System.Windows.Forms.TextBox txtPath;

        private global::System.Windows.Forms.Button BtnGravar;

        /// <summary>
        /// Holds the INI path that Gravar writes back to. It is filled on load or by the INI browse
        /// button, and it is not part of Gravar's required-field check.
        /// </summary>
        private global::System.Windows.Forms.TextBox txtCaminhoConfigIni;

        private global::System.Windows.Forms.Label lbConfigIni;

        private global::System.Windows.Forms.Button BtnLocalizarConfig;

        private global::System.Windows.Forms.Button BtnLocalizarCaminho;

        public FormOptions()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Steps run in a set order: check the fields, test the connection, persist the settings,
        /// then reconnect. If the test fails, nothing is written and the previous settings stay in
        /// place.
        /// </summary>
        private void BtnGravar_Click(object sender, global::System.EventArgs e)
        {
            // Whitespace-only input counts as empty. The INI path box is not checked here.
            if (string.IsNullOrWhiteSpace(txtServidor.Text) ||
                string.IsNullOrWhiteSpace(txtBanco.Text) ||
                string.IsNullOrWhiteSpace(txtUsuario.Text) ||
                string.IsNullOrWhiteSpace(txtSenha.Text) ||
                string.IsNullOrWhiteSpace(txtPath.Text))
            {
                global::System.Windows.Forms.MessageBox.Show("Todos os campos são obrigatórios, inclusive o caminho de exportação.",
                    "Atenção",
                    global::System.Windows.Forms.MessageBoxButtons.OK,
                    global::System.Windows.Forms.MessageBoxIcon.Exclamation);
                return;
            }

            // Every value is trimmed once here. The same trimmed values are used again for the
            // INI, so all stores receive identical data.
            var builder = Models.Funcoes.CriarConexaoStringBuilder(
                txtServidor.Text.Trim(),
                txtBanco.Text.Trim(),
                txtUsuario.Text.Trim(),
                txtSenha.Text.Trim());

            // Only a connection that opens with these exact values lets any setting be saved.
            if (Models.Funcoes.TestarConexao(builder))
            {
                // The connection string is encrypted before it is stored under the
                // ConnectionString key.
                Models.Funcoes.SetSetting("ConnectionString", Models.Funcoes.CryptConexao(builder.ConnectionString));

                // Garante existência do path de exportação
                if (!global::System.IO.Directory.Exists(txtPath.Text.Trim()))
                    global::System.IO.Directory.CreateDirectory(txtPath.Text.Trim());

                Models.Funcoes.SetSetting("CaminhoExportacao", txtPath.Text.Trim());

                // Persiste também no config.ini selecionado
                var cfg = new Util.BancoDeDados.DadosConfigIni
                {
                    Servidor = txtServidor.Text.Trim(),
                    Banco = txtBanco.Text.Trim(),
                    Usuario = txtUsuario.Text.Trim(),
                    Senha = txtSenha.Text.Trim()
                };
                // Writes to whatever path is in the INI box at this moment, which can differ from
                // the INI loaded at startup if the user browsed to another file.
                Util.BancoDeDados.DadosConfigIni.MudarDadosConfigIni(cfg, txtCaminhoConfigIni.Text);
                Util.BancoDeDados.AtualizarMySettings(cfg);

                // Runs after the settings are saved. If it fails, the settings stay written but
                // the dialog stays open, so the user can correct the values and save again.
                if (Models.Funcoes.conectaBanco())
                {
                    global::System.Windows.Forms.MessageBox.Show("Configurações salvas e conexão estabelecida com sucesso!",
                        "Sucesso",
                        global::System.Windows.Forms.MessageBoxButtons.OK,
                        global::System.Windows.Forms.MessageBoxIcon.Asterisk);
                    // OK tells the caller that the settings were both saved and connected. Closing
                    // in any other way leaves the result at its default.
                    DialogResult = global::System.Windows.Forms.DialogResult.OK;
                    Close();
                }
                else
                {
                    global::System.Windows.Forms.MessageBox.Show("Configurações salvas, mas não foi possível abrir a conexão com o banco de dados.",
                        "Erro",
                        global::System.Windows.Forms.MessageBoxButtons.OK,
                        global::System.Windows.Forms.MessageBoxIcon.Hand);
                    // Clears the shared connected flag so that other code does not treat the
                    // database as available.
                    Models.Funcoes.conectadoBanco = false;
                }
            }
            else
            {
                global::System.Windows.Forms.MessageBox.Show("Configuração inválida! Não foi possível conectar ao banco.",
                    "Erro",
                    global::System.Windows.Forms.MessageBoxButtons.OK,
                    global::System.Windows.Forms.MessageBoxIcon.Hand);
                // This failure path also clears the shared connected flag, just as the
                // failed-reconnect path does.
                Models.Funcoes.conectadoBanco = false;
            }
        }

        /// <summary>
        /// Fills the fields from the INI named in ArquivoConfigDorveTro, whose whole
        /// trimmed text is taken as the INI path. A missing file shows a message and leaves the
        /// fields empty. Exceptions are shown rather than rethrown, so the dialog still opens.
        /// </summary>
        private void FormOptions_Load(object sender, global::System.EventArgs e)
        {
            try
            {
                if (!global::System.IO.File.Exists(Models.Funcoes.ArquivoConfigDorveTro))
                {
                    MessageBox.Show("Arquivo de apontamento de config não encontrado: "
                        + Models.Funcoes.ArquivoConfigDorveTro, "Erro",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }

                var caminhoIni = global::System.IO.File.ReadAllText(Models.Funcoes.ArquivoConfigDorveTro).Trim();
                if (string.IsNullOrWhiteSpace(caminhoIni) || !global::System.IO.File.Exists(caminhoIni))
                {
                    MessageBox.Show("Arquivo de configuração não encontrado ou inválido.", "Erro",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }

                string servidor = Models.Funcoes.LerINI(caminhoIni, "Banco de Dados", "Servidor", "");
                string banco = Models.Funcoes.LerINI(caminhoIni, "Banco de Dados", "Banco", "");
                string usuario = Models.Funcoes.LerINI(caminhoIni, "Banco de Dados", "Usuário", "");
                string senha = Models.Funcoes.LerINI(caminhoIni, "Banco de Dados", "Senha", "");

                // A value that starts with "$#" has those two characters removed and the rest
                // decrypted. Any other value is used exactly as read.
                if (servidor.StartsWith("$#")) servidor = Models.Funcoes.DescriptografaSenha(servidor.Substring(2));
                if (banco.StartsWith("$#")) banco = Models.Funcoes.DescriptografaSenha(banco.Substring(2));
                if (usuario.StartsWith("$#")) usuario = Models.Funcoes.DescriptografaSenha(usuario.Substring(2));
                if (senha.StartsWith("$#")) senha = Models.Funcoes.DescriptografaSenha(senha.Substring(2));

                txtServidor.Text = servidor;
                txtBanco.Text = banco;
                txtUsuario.Text = usuario;
                txtSenha.Text = senha;
                // Remembers the loaded INI so that Gravar writes back to the same file unless the
                // user browses to another.
                txtCaminhoConfigIni.Text = caminhoIni;

                // The export folder comes from the program's .config, read afresh, not from the
                // INI. A missing key leaves the box empty.
                var caminhoExportacao = Models.Funcoes.ConfiguracaoDoPrograma().AppSettings.Settings["CaminhoExportacao"]?.Value;
                txtPath.Text = caminhoExportacao ?? string.Empty;
            }
            catch (Exception ex)
            {
                MessageBox.Show(Models.Funcoes.GetExceptionInfo(ex, "FormOptions_Load"),
                    "Erro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Fills the fields from a chosen INI file, but differs from the load path. Each value is
        /// trimmed, every "$#" is removed wherever it appears, and the result is always passed
        /// through DescriptografaSenha. The server value also loses a "\SQLEXPRESS" segment before
        /// that.
        /// </summary>
        private void BtnLocalizarConfig_Click(object sender, EventArgs e)
        {
            // CheckFileExists makes the dialog return only a file that exists.
            var openFileDialog = new OpenFileDialog
            {
                Filter = "INI File (*.ini)|*.ini",
                Title = "Selecione o arquivo de configuração INI.",
                CheckFileExists = true,
                InitialDirectory = @"C:\Service"
            };

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                var filePath = openFileDialog.FileName;
                txtCaminhoConfigIni.Text = filePath;
                txtServidor.Text = Models.Funcoes.DescriptografaSenha(Models.Funcoes.LerINI(txtCaminhoConfigIni.Text, "Banco de Dados", "Servidor", "").Trim().Replace("\\SQLEXPRESS", "").Replace("$#", ""));
                txtBanco.Text = Models.Funcoes.DescriptografaSenha(Models.Funcoes.LerINI(txtCaminhoConfigIni.Text, "Banco de Dados", "Banco", "").Trim().Replace("$#", ""));
                txtUsuario.Text = Models.Funcoes.DescriptografaSenha(Models.Funcoes.LerINI(txtCaminhoConfigIni.Text, "Banco de Dados", "Usuário", "").Trim().Replace("$#", ""));
                txtSenha.Text = Models.Funcoes.DescriptografaSenha(Models.Funcoes.LerINI(txtCaminhoConfigIni.Text, "Banco de Dados", "Senha", "").Trim().Replace("$#", ""));
            }
        }

        /// <summary>
        /// Only sets the text box. Gravar creates the folder if it is missing.
        /// </summary>
        private void BtnLocalizarCaminho_Click(object sender, EventArgs e)
        {
            var folderBrowserDialog = new FolderBrowserDialog();
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                string selectedPath = folderBrowserDialog.SelectedPath;
                txtPath.Text = selectedPath;
            }
        }

        /// <summary>
        /// Disposes the designer container, if one was created, together with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the two group boxes and the save button, and wires the Load event and the three
        /// Click events. The save button is anchored bottom-right, so it follows the form's
        /// lower-right corner when the form resizes.
        /// </summary>
        private void InitializeComponent()
        {
            groupBanco = new GroupBox();
            txtCaminhoConfigIni = new TextBox();
            lbConfigIni = new Label();
            txtSenha = new TextBox();
            txtUsuario = new TextBox();
            txtBanco = new TextBox();
            txtServidor = new TextBox();
            label4 = new Label();
            label3 = new Label();
            label2 = new Label();
            label1 = new Label();
            groupBox1 = new GroupBox();
            txtPath = new TextBox();
            label5 = new Label();
            BtnGravar = new Button();
            BtnLocalizarCaminho = new Button();
            BtnLocalizarConfig = new Button();
            groupBanco.SuspendLayout();
            groupBox1.SuspendLayout();
            SuspendLayout();
            // 
            // groupBanco
            // 
            groupBanco.BackgroundImageLayout = ImageLayout.None;
            groupBanco.Controls.Add(BtnLocalizarConfig);
            groupBanco.Controls.Add(txtCaminhoConfigIni);
            groupBanco.Controls.Add(lbConfigIni);
            groupBanco.Controls.Add(txtSenha);
            groupBanco.Controls.Add(txtUsuario);
            groupBanco.Controls.Add(txtBanco);
            groupBanco.Controls.Add(txtServidor);
            groupBanco.Controls.Add(label4);
            groupBanco.Controls.Add(label3);
            groupBanco.Controls.Add(label2);
            groupBanco.Controls.Add(label1);
            groupBanco.Location = new Point(5, 13);
            groupBanco.Name = "groupBanco";
            groupBanco.Size = new Size(441, 144);
            groupBanco.TabIndex = 0;
            groupBanco.TabStop = false;
            groupBanco.Text = "Conexão Banco de Dados";
            // 
            // txtCaminhoConfigIni
            // 
            txtCaminhoConfigIni.Location = new Point(100, 110);
            txtCaminhoConfigIni.Name = "txtCaminhoConfigIni";
            txtCaminhoConfigIni.Size = new Size(290, 20);
            txtCaminhoConfigIni.TabIndex = 4;
            // 
            // lbConfigIni
            // 
            lbConfigIni.AutoSize = true;
            lbConfigIni.Location = new Point(9, 113);
            lbConfigIni.Name = "lbConfigIni";
            lbConfigIni.Size = new Size(92, 13);
            lbConfigIni.TabIndex = 3;
            lbConfigIni.Text = "Arquivo Config.ini:";
            // 
            // txtSenha
            // 
            txtSenha.Location = new Point(268, 78);
            txtSenha.Name = "txtSenha";
            txtSenha.PasswordChar = '*';
            txtSenha.Size = new Size(162, 20);
            txtSenha.TabIndex = 2;
            // 
            // txtUsuario
            // 
            txtUsuario.Location = new Point(59, 78);
            txtUsuario.Name = "txtUsuario";
            txtUsuario.Size = new Size(154, 20);
            txtUsuario.TabIndex = 1;
            // 
            // txtBanco
            // 
            txtBanco.Location = new Point(59, 52);
            txtBanco.Name = "txtBanco";
            txtBanco.Size = new Size(371, 20);
            txtBanco.TabIndex = 1;
            // 
            // txtServidor
            // 
            txtServidor.Location = new Point(59, 26);
            txtServidor.Name = "txtServidor";
            txtServidor.Size = new Size(371, 20);
            txtServidor.TabIndex = 1;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new Point(219, 81);
            label4.Name = "label4";
            label4.Size = new Size(44, 13);
            label4.TabIndex = 0;
            label4.Text = "Senha :";
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(9, 81);
            label3.Name = "label3";
            label3.Size = new Size(49, 13);
            label3.TabIndex = 0;
            label3.Text = "Usuário :";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(9, 55);
            label2.Name = "label2";
            label2.Size = new Size(44, 13);
            label2.TabIndex = 0;
            label2.Text = "Banco :";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(9, 29);
            label1.Name = "label1";
            label1.Size = new Size(52, 13);
            label1.TabIndex = 0;
            label1.Text = "Servidor :";
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(BtnLocalizarCaminho);
            groupBox1.Controls.Add(txtPath);
            groupBox1.Controls.Add(label5);
            groupBox1.Location = new Point(5, 161);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(441, 58);
            groupBox1.TabIndex = 1;
            groupBox1.TabStop = false;
            groupBox1.Text = "Endereço";
            // 
            // txtPath
            // 
            txtPath.Location = new Point(117, 22);
            txtPath.Name = "txtPath";
            txtPath.Size = new Size(273, 20);
            txtPath.TabIndex = 2;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new Point(6, 25);
            label5.Name = "label5";
            label5.Size = new Size(111, 13);
            label5.TabIndex = 1;
            label5.Text = "Caminho Exportação :";
            // 
            // BtnGravar
            // 
            BtnGravar.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            BtnGravar.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            BtnGravar.Image = NorsaLor.Properties.Resources.Icon_Save;
            BtnGravar.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            BtnGravar.Location = new Point(370, 224);
            BtnGravar.Name = "BtnGravar";
            BtnGravar.Size = new Size(75, 23);
            BtnGravar.TabIndex = 2;
            BtnGravar.Text = "&Gravar";
            BtnGravar.TextImageRelation = TextImageRelation.ImageBeforeText;
            BtnGravar.UseVisualStyleBackColor = true;
            BtnGravar.Click += BtnGravar_Click;
            // 
            // BtnLocalizarCaminho
            // 
            BtnLocalizarCaminho.Image = NorsaLor.Properties.Resources.Icon_Search;
            BtnLocalizarCaminho.Location = new Point(396, 20);
            BtnLocalizarCaminho.Name = "BtnLocalizarCaminho";
            BtnLocalizarCaminho.Size = new Size(34, 23);
            BtnLocalizarCaminho.TabIndex = 6;
            BtnLocalizarCaminho.UseVisualStyleBackColor = true;
            BtnLocalizarCaminho.Click += BtnLocalizarCaminho_Click;
            // 
            // BtnLocalizarConfig
            // 
            BtnLocalizarConfig.Image = NorsaLor.Properties.Resources.Icon_Search;
            BtnLocalizarConfig.Location = new Point(396, 109);
            BtnLocalizarConfig.Name = "BtnLocalizarConfig";
            BtnLocalizarConfig.Size = new Size(34, 23);
            BtnLocalizarConfig.TabIndex = 5;
            BtnLocalizarConfig.UseVisualStyleBackColor = true;
            BtnLocalizarConfig.Click += BtnLocalizarConfig_Click;
            // 
            // FormOptions
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            ClientSize = new Size(450, 252);
            Controls.Add(BtnGravar);
            Controls.Add(groupBox1);
            Controls.Add(groupBanco);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MinimizeBox = false;
            Name = "FormOptions";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Configurações Básicas";
            Load += FormOptions_Load;
            groupBanco.ResumeLayout(false);
            groupBanco.PerformLayout();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ResumeLayout(false);
        }
    }
}
