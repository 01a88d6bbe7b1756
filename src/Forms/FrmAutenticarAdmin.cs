/*
 * Logs a user in through an HTTP endpoint and keeps the returned token for the rest of the
 * program. On load it may prefill the user name from the current domain account's email address,
 * unless a database lookup's result contains "-1". On a valid click the typed user name is turned
 * into an email address and sent to Autenticar. A non-empty token is stored in
 * Program.vTokenUsuario and the dialog closes; otherwise a message is shown and the dialog stays
 * open.
 */
using Newtonsoft.Json;
using NorsaLor.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Net.Http;
using System.Windows.Forms;

namespace NorsaLor.Forms
{
    public class FrmAutenticarAdmin : Form
    {
        private System.ComponentModel.IContainer components;
        internal Button BtnCancelar;
        internal Button BtnValidarLogin;
        internal TextBox txtUsuario;
        internal Label LblSenha;
        internal Label LblUsuario;
        internal TextBox txtSenha;

        public FrmAutenticarAdmin()
        {
            InitializeComponent();
            this.Load += new EventHandler(this.FrmAutenticarAdmin_Load);
        }
        /// <summary>
        /// The database lookup runs before the try block, so its exceptions are not absorbed by the
        /// empty catch below. Any failure in the domain lookup, such as no reachable domain, leaves
        /// the user box empty without a message.
        /// </summary>
        void FrmAutenticarAdmin_Load(object sender, EventArgs e)
        {
            var IsVisible = Funcoes.pesquisa("Codigo", "DadosEntidades", "CodEntidade = 341").ToString().Contains("-1");

            try
            {
                if (IsVisible == false)
                {
                    using (PrincipalContext pc = new PrincipalContext(ContextType.Domain))
                    {

                        UserPrincipal user = UserPrincipal.Current;

                        string lastDomain = !string.IsNullOrWhiteSpace(user.EmailAddress) ? user.EmailAddress.Split('@')[1] : "";

                        if (!string.IsNullOrWhiteSpace(user.EmailAddress) && (
                            new[] { "empresa.example" }.Contains(lastDomain) ))
                        {

                            // Keeps only the part before the '@' and gives the password box tab
                            // index 0, making it first in the tab order.
                            txtUsuario.Text = user.EmailAddress.Replace("@" + lastDomain, "");
                            txtSenha.TabIndex = 0;
                            return;
                        }
                    }
                }

            }
            catch
            {
            }
        }

        public string operacao = "";

        /// <summary>
        /// Posts Email, Senha and IdentificadorAplicacao as multipart form data and blocks on the
        /// result, so the UI waits for the reply. For example,
        /// {"success":true,"data":{"token":"abc"}} returns "abc". A reply with success false shows
        /// the server's message and returns empty. Any exception, such as a network failure,
        /// non-JSON text, or a "success" value that is not a bool, is shown and returns empty.
        /// </summary>
        public string Autenticar(string email, string senha, string identificadorAplicacao)
        {
            string token = string.Empty;

            try
            {
                using (var client = new HttpClient())
                {
                    using (var formContent = new MultipartFormDataContent())
                    {
                        formContent.Add(new StringContent(email), "Email");
                        formContent.Add(new StringContent(senha), "Senha");
                        formContent.Add(new StringContent(identificadorAplicacao), "IdentificadorAplicacao");

                        // The URL is read from the UrlAutenticacao app setting on every call.
                        var response = client.PostAsync(ConfigurationManager.AppSettings["UrlAutenticacao"], formContent);

                        var dataResult = JsonConvert.DeserializeObject<Dictionary<string, object>>(response.Result.Content.ReadAsStringAsync().Result);

                        if (dataResult != null)
                        {
                            if (dataResult.ContainsKey("success") && !(bool)dataResult["success"])
                            {
                                MessageBox.Show(dataResult.ContainsKey("message") ? dataResult["message"]?.ToString() : "Falha na autenticação.", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return string.Empty;
                            }

                            if (dataResult.ContainsKey("data") && dataResult["data"] != null)
                            {
                                // If data is not a JSON object or has no token, the result stays
                                // empty and no message is shown.
                                var data = dataResult["data"] as Newtonsoft.Json.Linq.JObject;
                                if ((object)data != null && (object)data["token"] != null)
                                {
                                    token = data["token"]?.ToString();
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Falha na autenticação, verifique a conexão ou as credenciais!" + "\nDetalhes: " + ex.Message, "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return token;
        }


        /// <summary>
        /// Both fields are required. The password is trimmed only for the emptiness check and is
        /// sent exactly as typed.
        /// </summary>
        private void BtnValidarLogin_Click(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(txtUsuario.Text))
                {
                    MessageBox.Show("Informe o Nome do Usuário!", "Informação", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    txtUsuario.Focus();
                    return;
                }
                else if (string.IsNullOrWhiteSpace(txtSenha.Text.Trim()))
                {
                    MessageBox.Show("Informe a Senha do Usuário!", "Informação", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    txtSenha.Focus();
                    return;
                }
                else
                {
                    var extensionEmail = txtUsuario.Text.Contains("@") ? txtUsuario.Text.Split('@')[1] : "";
                    var email = new[] { "empresa.example" }.Contains(extensionEmail)
                                ? txtUsuario.Text
                                : $"{txtUsuario.Text}@empresa.example";

                    var result = Autenticar(email, txtSenha.Text, "SEU_IDENTIFICADOR_APLICACAO");

                    // An empty result keeps the dialog open for another attempt.
                    if (!string.IsNullOrEmpty(result))
                    {
                        // The token is shared through Program.vTokenUsuario, and the password box
                        // is cleared before closing.
                        Program.vTokenUsuario = result;

                        txtSenha.Text = "";
                        this.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        /// <summary>
        /// The button also has DialogResult set to Cancel, so a modal caller sees Cancel.
        /// </summary>
        private void BtnCancelar_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The Load handler is attached in the constructor, not here. The user box accepts at most
        /// 35 characters, and the password box is masked with '*'.
        /// </summary>
        private void InitializeComponent()
        {
            BtnCancelar = new Button();
            BtnValidarLogin = new Button();
            txtUsuario = new TextBox();
            LblSenha = new Label();
            LblUsuario = new Label();
            txtSenha = new TextBox();
            SuspendLayout();
            // 
            // BtnCancelar
            // 
            BtnCancelar.Cursor = Cursors.Hand;
            BtnCancelar.DialogResult = DialogResult.Cancel;
            BtnCancelar.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            BtnCancelar.Location = new System.Drawing.Point(313, 67);
            BtnCancelar.Name = "BtnCancelar";
            BtnCancelar.Size = new System.Drawing.Size(95, 22);
            BtnCancelar.TabIndex = 15;
            BtnCancelar.Text = "&Cancelar";
            BtnCancelar.UseVisualStyleBackColor = true;
            BtnCancelar.Click += BtnCancelar_Click;
            // 
            // BtnValidarLogin
            // 
            BtnValidarLogin.Cursor = Cursors.Hand;
            BtnValidarLogin.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            BtnValidarLogin.Location = new System.Drawing.Point(194, 67);
            BtnValidarLogin.Name = "BtnValidarLogin";
            BtnValidarLogin.Size = new System.Drawing.Size(113, 22);
            BtnValidarLogin.TabIndex = 14;
            BtnValidarLogin.Text = "&Validar Login";
            BtnValidarLogin.UseVisualStyleBackColor = true;
            BtnValidarLogin.Click += BtnValidarLogin_Click;
            // 
            // txtUsuario
            // 
            txtUsuario.BackColor = System.Drawing.SystemColors.Window;
            txtUsuario.Location = new System.Drawing.Point(91, 6);
            txtUsuario.MaxLength = 35;
            txtUsuario.Name = "txtUsuario";
            txtUsuario.Size = new System.Drawing.Size(317, 20);
            txtUsuario.TabIndex = 10;
            // 
            // LblSenha
            // 
            LblSenha.AutoSize = true;
            LblSenha.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            LblSenha.Location = new System.Drawing.Point(10, 33);
            LblSenha.Name = "LblSenha";
            LblSenha.Size = new System.Drawing.Size(41, 13);
            LblSenha.TabIndex = 13;
            LblSenha.Text = "Senha:";
            // 
            // LblUsuario
            // 
            LblUsuario.AutoSize = true;
            LblUsuario.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            LblUsuario.Location = new System.Drawing.Point(10, 9);
            LblUsuario.Name = "LblUsuario";
            LblUsuario.Size = new System.Drawing.Size(75, 13);
            LblUsuario.TabIndex = 11;
            LblUsuario.Text = "Email/Usuário:";
            // 
            // txtSenha
            // 
            txtSenha.BackColor = System.Drawing.SystemColors.Window;
            txtSenha.Location = new System.Drawing.Point(57, 30);
            txtSenha.Name = "txtSenha";
            txtSenha.PasswordChar = '*';
            txtSenha.Size = new System.Drawing.Size(351, 20);
            txtSenha.TabIndex = 12;
            // 
            // FrmAutenticarAdmin
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(418, 95);
            Controls.Add(BtnCancelar);
            Controls.Add(BtnValidarLogin);
            Controls.Add(txtUsuario);
            Controls.Add(LblSenha);
            Controls.Add(LblUsuario);
            Controls.Add(txtSenha);
            Name = "FrmAutenticarAdmin";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "FrmAutenticarAdmin";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
