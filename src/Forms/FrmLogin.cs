/*
 * Runs the login screen. When the form is shown, it opens the database connection if needed and
 * fills in the remembered user, their e-mail and a random message. The OK handler checks the name
 * and password against the `Senhas` model and, for `ADMIN`, against a separate authentication
 * dialog. It also keeps the `Login` key of an INI file in line with the "Lembrar" checkbox. A
 * successful login sets the global `vNOMEUsuario`, writes an access row to `LogInOutUsuário` and
 * posts a JSON access record to an HTTP endpoint. The remaining handlers change field colours on
 * focus and open external web pages.
 */
using RestSharp;
using NorsaLor;
using NorsaLor.Forms;
using NorsaLor.Models;
using NorsaLor.Properties;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows.Forms;
using static NorsaLor.Models.Senhas;
using static NorsaLor.Program;

namespace Forms
{
    public class FrmLogin : Form
    {
        /// <summary>
        /// Holds designer components so that `Dispose(bool)` can release them with the form.
        /// </summary>
        private System.ComponentModel.IContainer components;
        internal PictureBox PictureService;
        internal Label LbMensagem;
        internal CheckBox ChkLembrarUsuario;
        internal Button BtnCancelar;
        internal TextBox txtNomeUsuario;
        internal Label Label2;
        internal Label Label1;
        internal Button BtnOK;
        /// <summary>
        /// Read-only display of the e-mail tied to the remembered user, filled by `FrmLogin_Load`.
        /// </summary>
        internal TextBox TextBoxEmail;
        internal TextBox txtSenha;
        internal Label Label3;
        internal PictureBox btnYoutube;
        internal PictureBox btnLinkedin;
        internal PictureBox btnFacebook;
        internal PictureBox btnInstagram;
        internal Label lbVERSAO;
        internal LinkLabel LinkLabel1;

        public FrmLogin()
        {
            InitializeComponent();
            // The load logic is attached to `Shown`, so it runs once the form is first displayed.
            // An error there shows a message over a visible form instead of stopping construction.
            Shown += FrmLogin_Load;
        }

        private void FrmLogin_Load(object sender, EventArgs e)
        {
            try
            {
                // The shared connection `strConn1` is used by every query below, so it is
                // (re)opened here when it is null or not in the Open state.
                if (strConn1 == null || strConn1.State != ConnectionState.Open)
                {
                    Funcoes.conectaBanco();
                }

                lbVERSAO.Text = "Versão " + Application.ProductVersion;

                var mdiHome = Application.OpenForms.OfType<MdiHome>().FirstOrDefault();
                if (mdiHome != null)
                {
                    mdiHome.menuStrip.Visible = false;
                    mdiHome.statusBar.Visible = false;
                }

                txtNomeUsuario.Text = Funcoes.ObtemLogin();

                try
                {
                    // Ordering by `NEWID()` makes `TOP 1` pick a random row on each start. Any
                    // failure, such as a missing table, just leaves the label empty.
                    LbMensagem.Text = Convert.ToString(Funcoes.pesquisa("TOP 1 Mensagem", "Mensagens order by NEWID()", null));
                }
                catch
                {
                    LbMensagem.Text = string.Empty;
                }

                if (!string.IsNullOrEmpty(txtNomeUsuario.Text))
                {
                    // `ADMIN` gets a fixed support address. Any other name is looked up in
                    // `Senhas`, with single quotes doubled because the name is spliced into the
                    // WHERE text.
                    TextBoxEmail.Text = txtNomeUsuario.Text.Equals("ADMIN", StringComparison.OrdinalIgnoreCase)
                        ? "suporte@fornecedor.example"
                        : Convert.ToString(Funcoes.pesquisa("TOP 1 Email", "Senhas", $"usuário = '{txtNomeUsuario.Text.Replace("'", "''")}'"));

                    ChkLembrarUsuario.Checked = true;

                    // With a remembered user, the tab order starts at the password box and moves
                    // the name box to the end, so the user can type the password straight away.
                    txtSenha.TabIndex = 0;
                    BtnOK.TabIndex = 1;
                    BtnCancelar.TabIndex = 2;
                    ChkLembrarUsuario.TabIndex = 3;
                    TextBoxEmail.TabIndex = 4;
                    LinkLabel1.TabIndex = 5;
                    txtNomeUsuario.TabIndex = 6;
                }

                // Pressing Enter triggers `BtnOK` when the focused control does not take the key
                // itself.
                AcceptButton = BtnOK;
            }
            catch (Exception ex)
            {
                Funcoes.gravarLogErrosProcessos(nameof(FrmLogin_Load), ex.Message);
                MessageBox.Show("Erro ao iniciar tela de login: " + ex.Message, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void FrmLogin_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter is turned into a Tab keystroke, so it moves to the next field. A typed
            // apostrophe is swallowed before it reaches any text box.
            if (e.KeyChar == '\r')
            {
                SendKeys.Send("{TAB}");
                e.Handled = true;
            }
            else if (e.KeyChar == '\'')
            {
                e.KeyChar = '\0';
                e.Handled = true;
            }
        }

        private void BtnOK_Click(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(txtNomeUsuario.Text))
                {
                    MessageBox.Show("Informe o Nome do Usuário!", "Informação", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    txtNomeUsuario.Focus();
                    return;
                }

                // Only `ADMIN` may leave the password empty. The `Contains` check is
                // case-sensitive, so it matches only the uppercase name.
                if (string.IsNullOrWhiteSpace(txtSenha.Text.Trim()) && !new[] { "ADMIN" }.Contains(txtNomeUsuario.Text))
                {
                    MessageBox.Show("Informe a Senha do Usuário!", "Informação", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    txtSenha.Focus();
                    return;
                }

                // Re-reads the login saved in the INI file and uppercases it. The INI is then
                // rewritten if the typed name differs, or if a saved name exists but "Lembrar" is
                // unchecked.
                string loginAtual = ObtemLogin();

                if (loginAtual != txtNomeUsuario.Text || (!string.IsNullOrWhiteSpace(loginAtual) && !ChkLembrarUsuario.Checked))
                {
                    AlterarUsuarioLogin(loginAtual, txtNomeUsuario.Text);
                }

                bool loginValido = false;
                string usuarioInformado = txtNomeUsuario.Text.Trim().ToUpper();

                // `IDUsuario` is 0 when no user row matches the uppercased name, which leads to
                // the "não existe" message.
                Senhas model = Senhas.RetornaSenhas(usuarioInformado);

                if (model.IDUsuario != 0)
                {
                    // The typed password is trimmed and uppercased. The decrypted stored value is
                    // compared exactly as returned, so it only matches if it is already uppercase.
                    string senhaInformada = txtSenha.Text.Trim().ToUpper();
                    string senhaArmazenada = model.SenhaUsuarioDescriptografada;

                    // This first check passes without comparing the user name or the inactive
                    // flag. It needs all three: the `DadosEntidades` code for entity 341 must not
                    // contain "-1`, the Windows user's e-mail must be in the `Desenvolvedor` list,
                    // and the password must match.
                    if (!Funcoes.pesquisa("Codigo", "DadosEntidades", "CodEntidade = 341").ToString().Contains("-1") && Desenvolvedor() && senhaInformada == senhaArmazenada)
                    {
                        loginValido = true;
                    }

                    if (!loginValido)
                    {
                        if (usuarioInformado.Equals("ADMIN"))
                        {
                            using (var adminForm = new FrmAutenticarAdmin()) 
                            { 
                                adminForm.ShowDialog();
                            }

                            // For `ADMIN`, success depends only on whether the dialog left
                            // `vTokenUsuario` non-empty after closing.
                            loginValido = !string.IsNullOrEmpty(vTokenUsuario);
                        }
                        else
                        {
                            // Regular users need all three: the same trimmed uppercase name, the
                            // same password, and `UsuarioInativo` false.
                            loginValido = usuarioInformado == model.Usuario.Trim().ToUpper() &&
                                          senhaInformada == senhaArmazenada &&
                                          !model.UsuarioInativo;

                            if (!loginValido)
                            {
                                MessageBox.Show("Usuário ou Senha Incorreta!", "Informação", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                    }
                }
                else
                {
                    MessageBox.Show("O usuário não existe. Verifique!", "Informação", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                if (loginValido)
                {
                    Funcoes.AtivarDesativarMenus(true);

                    // `vNOMEUsuario` must be set before `GravarAcesso`, which reads it for the SQL
                    // insert, the unit lookup and the JSON body.
                    vNOMEUsuario = usuarioInformado;

                    GravarAcesso(true);

                    // `DialogResult.OK` tells the caller of `ShowDialog` that login succeeded. Any
                    // other way of closing leaves a different result.
                    DialogResult = DialogResult.OK;
                    Close();
                    Dispose();
                }
                else
                {
                    txtNomeUsuario.Focus();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void BtnCancelar_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Finalizar Sistema?", "Confirmação", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                Funcoes.conectaBanco();
                Application.Exit();
            }
            else
            {
                txtNomeUsuario.Focus();
            }
        }

        private void txtNomeUsuario_GotFocus(object sender, EventArgs e)
        {
            txtNomeUsuario.BackColor = Color.LightCyan;
        }

        private void txtNomeUsuario_LostFocus(object sender, EventArgs e)
        {
            txtNomeUsuario.BackColor = Color.White;
        }

        private void txtSenha_GotFocus(object sender, EventArgs e)
        {
            txtSenha.BackColor = Color.LightCyan;
        }

        private void txtSenha_LostFocus(object sender, EventArgs e)
        {
            txtSenha.BackColor = Color.White;
        }

        /// <summary>
        /// Reads the file named by `Funcoes.ArquivoConfigDorveTro`, whose content is used as the
        /// INI location. It returns the uppercased `Login` value from `[Miscelanea]`, or "" when
        /// that content is blank. Errors are shown and then rethrown carrying only the message.
        /// </summary>
        private static string ObtemLogin()
        {
            string usuario = "";

            try
            {
                string iniUsuario = File.ReadAllText(Funcoes.ArquivoConfigDorveTro);

                if (!string.IsNullOrWhiteSpace(iniUsuario))
                {
                    usuario = Funcoes.LerINI(iniUsuario, "Miscelanea", "Login", "").Trim();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Source + " - " + ex.Message);
                throw new Exception(ex.Message);
            }

            return usuario.ToUpper();
        }

        /// <summary>
        /// The pointer file's content is treated as the INI path; if that path does not exist,
        /// nothing is changed. All INI reads and writes use code page 1252, so accented text keeps
        /// its bytes.
        /// </summary>
        private void AlterarUsuarioLogin(string loginAtual, string novoLogin)
        {
            string vTextoArquivoINI = File.ReadAllText(Funcoes.ArquivoConfigDorveTro);

            try
            {
                if (File.Exists(vTextoArquivoINI))
                {
                    string sessao = "[Miscelanea]";
                    string textoINI = File.ReadAllText(vTextoArquivoINI, Encoding.GetEncoding(1252));
                    // If `[Miscelanea]` is absent, `IndexOf` returns -1 and `Substring` throws.
                    // The catch below reports this in a message box.
                    string sessaoCompleta = textoINI.Substring(textoINI.IndexOf(sessao));
                    string sessaoLimpa = sessaoCompleta.Replace(sessao, "").Trim(new[] { ' ', '\r', '\n' })
                                                              .Replace("\n", "")
                                                              .Replace("Login=", "");

                    if (loginAtual != null)
                    {
                        string conteudoAtualizado = File.ReadAllText(vTextoArquivoINI, Encoding.GetEncoding(1252));

                        // Replacements match the lowercase form. For example, saved "JOAO", typed
                        // "MARIA", box checked: "Login=joao" becomes "Login=maria". With a blank
                        // saved login, the name is inserted after every "Login=". Unchecked with a
                        // saved name, the value is cleared.
                        if (!string.IsNullOrEmpty(loginAtual) && ChkLembrarUsuario.Checked)
                        {
                            conteudoAtualizado = conteudoAtualizado.Replace("Login=" + loginAtual.ToLower(), "Login=" + novoLogin.ToLower());
                        }
                        else if (string.IsNullOrWhiteSpace(loginAtual) && ChkLembrarUsuario.Checked)
                        {
                            conteudoAtualizado = conteudoAtualizado.Replace("Login=", "Login=" + novoLogin.ToLower());
                        }
                        else if (!string.IsNullOrWhiteSpace(loginAtual) && !ChkLembrarUsuario.Checked)
                        {
                            conteudoAtualizado = conteudoAtualizado.Replace("Login=" + loginAtual.ToLower(), "Login=");
                        }

                        File.WriteAllText(vTextoArquivoINI, conteudoAtualizado, Encoding.GetEncoding(1252));
                    }

                    // Rewrites the pointer file with the same path text it was read from.
                    using (StreamWriter sw = new StreamWriter(Funcoes.ArquivoConfigDorveTro))
                    {
                        sw.Write(vTextoArquivoINI);
                        sw.Flush();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "DadosConfigIni.ObtemTextoConfigIni()", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Compares the e-mail of the current Windows user principal with a fixed list. Any failure
        /// during the lookup gives false.
        /// </summary>
        private static bool Desenvolvedor()
        {
            try
            {
                var funcionario = new[] { 
                    "dev1@fornecedor.example",   
                    "dev2@fornecedor.example", 
                    "dev3@fornecedor.example" 
                }.Contains(System.DirectoryServices.AccountManagement.UserPrincipal.Current.EmailAddress);

                return funcionario;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Does nothing while a debugger is attached, so test runs leave no log rows and send no
        /// HTTP call. Otherwise it expects `strConn1` to be open, and exceptions reach the caller's
        /// catch.
        /// </summary>
        public void GravarAcesso(bool login)
        {
            if (Debugger.IsAttached)
            {
                return;
            }

            using (SqlCommand cmd = new SqlCommand(
                "INSERT INTO LogInOutUsuário (Usuário, Ação, Ocorrência, Versão, Plataforma) " +
                "VALUES (@Usuário, @Ação, @Ocorrência, @Versão, @Plataforma)", strConn1))
            {
                cmd.Parameters.AddWithValue("@Usuário", vNOMEUsuario);
                cmd.Parameters.AddWithValue("@Ação", login ? "Login" : "Logoff");
                cmd.Parameters.AddWithValue("@Ocorrência", DateTime.Now);
                cmd.Parameters.AddWithValue("@Versão", Application.ProductVersion);
                cmd.Parameters.AddWithValue("@Plataforma", Application.ProductName);
                cmd.ExecuteNonQuery();
            }

            EnviarInfoAPISenseData(login);
        }

        /// <summary>
        /// The user row and unit are fetched even for `ADMIN`, but only other users are sent.
        /// Values are interpolated into the JSON text as they are, and `unidade` is written as a
        /// bare number. The response is not examined.
        /// </summary>
        public void EnviarInfoAPISenseData(bool login)
        {
            Senhas model = Senhas.RetornaSenhas(vNOMEUsuario);
            int CodEmpresa = BuscaUnidades(vNOMEUsuario);
            // Passar info caso não for ADMIN
            if (vNOMEUsuario != "ADMIN")
            {
                // Monta o JSON
                string jsonBody = $@"{{
            ""acao"": ""{(login ? "LOGIN" : "LOGOFF")}"",
            ""dataOcorrencia"": ""{DateTime.Now:yyyy-MM-ddTHH:mm:ss}"",
            ""plataforma"": ""{Application.ProductName}"",
            ""versao"": ""{Application.ProductVersion}"",
            ""usuario"": ""{vNOMEUsuario}"",
            ""email"": ""{model.EmailCadastro}"",
            ""unidade"": {CodEmpresa}
        }}";

                var client = new RestClient("https://metrics.fornecedor.example/v2/acessos/logInOut");
                var request = new RestRequest(Method.POST);
                request.AddHeader("Accept", "application/json");
                request.AddHeader("Content-Type", "application/json");
                request.AddParameter("application/json", jsonBody, ParameterType.RequestBody);

                IRestResponse response = client.Execute(request);
            }
        }

        /// <summary>
        /// Returns `Unidade` from the first row of the `Senhas`/`Empresas` join for the name, or 0
        /// when no row matches. A NULL `Unidade` makes `Convert.ToInt32` throw.
        /// </summary>
        public static int BuscaUnidades(string NomeUsuario)
        {
            int CodEmpresa = 0;
            using (SqlCommand vCommand = new SqlCommand())
            {
                vCommand.CommandText = @"SELECT Unidade FROM Senhas AS S JOIN Empresas AS E ON S.Empresa = E.CodEmpresa WHERE Usuário = @NomeUsuario";
                vCommand.Connection = Program.strConn1;
                vCommand.Parameters.AddWithValue("@NomeUsuario", NomeUsuario);

                using (SqlDataReader vLerRegistros = vCommand.ExecuteReader())
                {
                    if (vLerRegistros.HasRows)
                    {
                        vLerRegistros.Read();
                        CodEmpresa = Convert.ToInt32(vLerRegistros["Unidade"]);
                    }
                }
            }
            return CodEmpresa;
        }

        /// <summary>
        /// Each link handler opens its address in the shell's default handler, only when some
        /// network interface reports itself available. Otherwise the click does nothing.
        /// </summary>
        private void btnInstagram_Click(object sender, EventArgs e)
        {
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                Process.Start("https://www.instagram.com/fornecedor_exemplo/");
            }
        }

        private void btnFacebook_Click(object sender, EventArgs e)
        {
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                Process.Start("https://www.facebook.com/FornecedorExemplo/");
            }
        }

        private void btnLinkedin_Click(object sender, EventArgs e)
        {
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                Process.Start("https://www.linkedin.com/company/fornecedor-exemplo/mycompany/");
            }
        }

        private void btnYoutube_Click(object sender, EventArgs e)
        {
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                Process.Start("https://www.youtube.com/channel/CANAL_EXEMPLO/featured");
            }
        }

        private void LinkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                Process.Start("https://www.fornecedor.example/");
            }
        }

        /// <summary>
        /// Releases the designer container before the base form releases its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and places every control. The tab indices set here are the defaults that
        /// `FrmLogin_Load` replaces when a remembered user is found.
        /// </summary>
        private void InitializeComponent()
        {
            this.LbMensagem = new Label();
            this.ChkLembrarUsuario = new CheckBox();
            this.BtnCancelar = new Button();
            this.txtNomeUsuario = new TextBox();
            this.Label2 = new Label();
            this.Label1 = new Label();
            this.BtnOK = new Button();
            this.TextBoxEmail = new TextBox();
            this.txtSenha = new TextBox();
            this.Label3 = new Label();
            this.lbVERSAO = new Label();
            this.LinkLabel1 = new LinkLabel();
            this.btnYoutube = new PictureBox();
            this.btnLinkedin = new PictureBox();
            this.btnFacebook = new PictureBox();
            this.btnInstagram = new PictureBox();
            this.PictureService = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.btnYoutube)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnLinkedin)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnFacebook)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnInstagram)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PictureService)).BeginInit();
            this.SuspendLayout();
            // 
            // LbMensagem
            // 
            this.LbMensagem.Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.LbMensagem.Location = new Point(12, 133);
            this.LbMensagem.Name = "LbMensagem";
            this.LbMensagem.Size = new Size(533, 104);
            this.LbMensagem.TabIndex = 46;
            this.LbMensagem.Text = "Mensagem";
            this.LbMensagem.TextAlign = ContentAlignment.TopCenter;
            // 
            // ChkLembrarUsuario
            // 
            this.ChkLembrarUsuario.AutoSize = true;
            this.ChkLembrarUsuario.Cursor = Cursors.Hand;
            this.ChkLembrarUsuario.Font = new Font("Arial", 6.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.ChkLembrarUsuario.ForeColor = Color.FromArgb(200, 0, 0);
            this.ChkLembrarUsuario.Location = new Point(488, 260);
            this.ChkLembrarUsuario.Name = "ChkLembrarUsuario";
            this.ChkLembrarUsuario.Size = new Size(62, 15);
            this.ChkLembrarUsuario.TabIndex = 4;
            this.ChkLembrarUsuario.Text = "&Lembrar";
            this.ChkLembrarUsuario.UseVisualStyleBackColor = true;
            // 
            // BtnCancelar
            // 
            this.BtnCancelar.Cursor = Cursors.Hand;
            this.BtnCancelar.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.BtnCancelar.Location = new Point(459, 334);
            this.BtnCancelar.Name = "BtnCancelar";
            this.BtnCancelar.Size = new Size(89, 31);
            this.BtnCancelar.TabIndex = 3;
            this.BtnCancelar.Text = "&Cancelar";
            this.BtnCancelar.UseVisualStyleBackColor = true;
            this.BtnCancelar.Click += new EventHandler(this.BtnCancelar_Click);
            // 
            // txtNomeUsuario
            // 
            this.txtNomeUsuario.BackColor = SystemColors.Window;
            this.txtNomeUsuario.BorderStyle = BorderStyle.FixedSingle;
            this.txtNomeUsuario.CharacterCasing = CharacterCasing.Upper;
            this.txtNomeUsuario.Location = new Point(343, 259);
            this.txtNomeUsuario.MaxLength = 35;
            this.txtNomeUsuario.Name = "txtNomeUsuario";
            this.txtNomeUsuario.Size = new Size(143, 20);
            this.txtNomeUsuario.TabIndex = 0;
            // 
            // Label2
            // 
            this.Label2.AutoSize = true;
            this.Label2.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.Label2.Location = new Point(281, 286);
            this.Label2.Name = "Label2";
            this.Label2.Size = new Size(45, 13);
            this.Label2.TabIndex = 52;
            this.Label2.Text = "Senha:";
            // 
            // Label1
            // 
            this.Label1.AutoSize = true;
            this.Label1.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.Label1.Location = new Point(281, 261);
            this.Label1.Name = "Label1";
            this.Label1.Size = new Size(53, 13);
            this.Label1.TabIndex = 48;
            this.Label1.Text = "Usuário:";
            // 
            // BtnOK
            // 
            this.BtnOK.Cursor = Cursors.Hand;
            this.BtnOK.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.BtnOK.Location = new Point(361, 334);
            this.BtnOK.Name = "BtnOK";
            this.BtnOK.Size = new Size(92, 31);
            this.BtnOK.TabIndex = 2;
            this.BtnOK.Text = "&OK";
            this.BtnOK.UseVisualStyleBackColor = true;
            this.BtnOK.Click += new EventHandler(this.BtnOK_Click);
            // 
            // TextBoxEmail
            // 
            this.TextBoxEmail.BackColor = SystemColors.Control;
            this.TextBoxEmail.BorderStyle = BorderStyle.FixedSingle;
            this.TextBoxEmail.Font = new Font("Tahoma", 6.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.TextBoxEmail.Location = new Point(278, 310);
            this.TextBoxEmail.Name = "TextBoxEmail";
            this.TextBoxEmail.ReadOnly = true;
            this.TextBoxEmail.Size = new Size(270, 18);
            this.TextBoxEmail.TabIndex = 54;
            this.TextBoxEmail.WordWrap = false;
            // 
            // txtSenha
            // 
            this.txtSenha.BackColor = SystemColors.Window;
            this.txtSenha.BorderStyle = BorderStyle.FixedSingle;
            this.txtSenha.Location = new Point(343, 284);
            this.txtSenha.Name = "txtSenha";
            this.txtSenha.PasswordChar = '*';
            this.txtSenha.Size = new Size(143, 20);
            this.txtSenha.TabIndex = 1;
            // 
            // Label3
            // 
            this.Label3.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.Label3.Location = new Point(54, 281);
            this.Label3.Name = "Label3";
            this.Label3.Size = new Size(160, 13);
            this.Label3.TabIndex = 59;
            this.Label3.Text = "(00) 0000-0000";
            this.Label3.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lbVERSAO
            // 
            this.lbVERSAO.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lbVERSAO.Location = new Point(12, 355);
            this.lbVERSAO.Name = "lbVERSAO";
            this.lbVERSAO.Size = new Size(207, 13);
            this.lbVERSAO.TabIndex = 60;
            this.lbVERSAO.Text = "Versão";
            this.lbVERSAO.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // LinkLabel1
            // 
            this.LinkLabel1.AutoSize = true;
            this.LinkLabel1.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.LinkLabel1.LinkBehavior = LinkBehavior.NeverUnderline;
            this.LinkLabel1.LinkColor = Color.Black;
            this.LinkLabel1.Location = new Point(51, 268);
            this.LinkLabel1.Name = "LinkLabel1";
            this.LinkLabel1.Size = new Size(163, 13);
            this.LinkLabel1.TabIndex = 61;
            this.LinkLabel1.TabStop = true;
            this.LinkLabel1.Text = "www.fornecedor.example";
            this.LinkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(this.LinkLabel1_LinkClicked);
            // 
            // btnYoutube
            // 
            this.btnYoutube.Cursor = Cursors.Hand;
            this.btnYoutube.Image = Resources.Icon_Youtube;
            this.btnYoutube.InitialImage = null;
            this.btnYoutube.Location = new Point(166, 240);
            this.btnYoutube.Name = "btnYoutube";
            this.btnYoutube.Size = new Size(25, 25);
            this.btnYoutube.SizeMode = PictureBoxSizeMode.CenterImage;
            this.btnYoutube.TabIndex = 58;
            this.btnYoutube.TabStop = false;
            this.btnYoutube.Click += new EventHandler(this.btnYoutube_Click);
            // 
            // btnLinkedin
            // 
            this.btnLinkedin.Cursor = Cursors.Hand;
            this.btnLinkedin.Image = Resources.Icon_Linkedin;
            this.btnLinkedin.InitialImage = null;
            this.btnLinkedin.Location = new Point(135, 240);
            this.btnLinkedin.Name = "btnLinkedin";
            this.btnLinkedin.Size = new Size(25, 25);
            this.btnLinkedin.SizeMode = PictureBoxSizeMode.CenterImage;
            this.btnLinkedin.TabIndex = 57;
            this.btnLinkedin.TabStop = false;
            this.btnLinkedin.Click += new EventHandler(this.btnLinkedin_Click);
            // 
            // btnFacebook
            // 
            this.btnFacebook.Cursor = Cursors.Hand;
            this.btnFacebook.Image = Resources.Icon_face;
            this.btnFacebook.InitialImage = null;
            this.btnFacebook.Location = new Point(104, 240);
            this.btnFacebook.Name = "btnFacebook";
            this.btnFacebook.Size = new Size(25, 25);
            this.btnFacebook.SizeMode = PictureBoxSizeMode.CenterImage;
            this.btnFacebook.TabIndex = 56;
            this.btnFacebook.TabStop = false;
            this.btnFacebook.Click += new EventHandler(this.btnFacebook_Click);
            // 
            // btnInstagram
            // 
            this.btnInstagram.Cursor = Cursors.Hand;
            this.btnInstagram.Image = Resources.Icon_Insta;
            this.btnInstagram.InitialImage = null;
            this.btnInstagram.Location = new Point(73, 240);
            this.btnInstagram.Name = "btnInstagram";
            this.btnInstagram.Size = new Size(25, 25);
            this.btnInstagram.SizeMode = PictureBoxSizeMode.CenterImage;
            this.btnInstagram.TabIndex = 55;
            this.btnInstagram.TabStop = false;
            this.btnInstagram.Click += new EventHandler(this.btnInstagram_Click);
            // 
            // PictureService
            // 
            this.PictureService.Cursor = Cursors.Default;
            this.PictureService.Image = Resources.Service_Exportações_Logo;
            this.PictureService.InitialImage = null;
            this.PictureService.Location = new Point(128, 22);
            this.PictureService.Name = "PictureService";
            this.PictureService.Size = new Size(300, 98);
            this.PictureService.SizeMode = PictureBoxSizeMode.StretchImage;
            this.PictureService.TabIndex = 45;
            this.PictureService.TabStop = false;
            // 
            // FrmLogin
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(560, 377);
            this.Controls.Add(this.LinkLabel1);
            this.Controls.Add(this.lbVERSAO);
            this.Controls.Add(this.Label3);
            this.Controls.Add(this.btnYoutube);
            this.Controls.Add(this.btnLinkedin);
            this.Controls.Add(this.btnFacebook);
            this.Controls.Add(this.btnInstagram);
            this.Controls.Add(this.ChkLembrarUsuario);
            this.Controls.Add(this.BtnCancelar);
            this.Controls.Add(this.txtNomeUsuario);
            this.Controls.Add(this.Label2);
            this.Controls.Add(this.Label1);
            this.Controls.Add(this.BtnOK);
            this.Controls.Add(this.TextBoxEmail);
            this.Controls.Add(this.txtSenha);
            this.Controls.Add(this.LbMensagem);
            this.Controls.Add(this.PictureService);
            this.Name = "FrmLogin";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "FormLogin";
            ((System.ComponentModel.ISupportInitialize)(this.btnYoutube)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnLinkedin)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnFacebook)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnInstagram)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PictureService)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
