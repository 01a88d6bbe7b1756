/*
 * Tests the connection options dialog, the login form and the encryption of ini values against the
 * shared database. Funcoes.ArquivoConfigDorveTro holds the path of the ini file in use. Each test
 * writes or deletes that file first, because the tests of the collection share it and the
 * connection held in Funcoes. Forms are built, filled through their fields and clicked by handler
 * name, with Caixas answering and recording their message boxes.
 */
using NorsaLor.Forms;
using NorsaLor.Models;
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace NorsaLor.Tests
{
    [Collection("Banco")]
    public class ConexaoLoginTests
    {
        private readonly BancoDeTeste banco;

        public ConexaoLoginTests(BancoDeTeste banco)
        {
            this.banco = banco;
        }

        /// <summary>
        /// Fills the options dialog with the test server's address, database and user, the given
        /// password and export folder, and the fixture's ini path; the caller disposes the form.
        /// </summary>
        private FormOptions Opcoes(string senha, string pasta)
        {
            var form = new FormOptions();
            Tela.Campo<TextBox>(form, "txtServidor").Text = "127.0.0.1," + banco.Porta;
            Tela.Campo<TextBox>(form, "txtBanco").Text = "ERP";
            Tela.Campo<TextBox>(form, "txtUsuario").Text = "sa";
            Tela.Campo<TextBox>(form, "txtSenha").Text = senha;
            Tela.Campo<TextBox>(form, "txtPath").Text = pasta;
            Tela.Campo<TextBox>(form, "txtCaminhoConfigIni").Text = banco.ArquivoIni;
            return form;
        }

        [Fact]
        public void GravarTestaAConexaoGuardaOIniEAPastaEConecta()
        {
            // The pointer file is deleted so the test can show that Gravar writes it again from
            // txtCaminhoConfigIni.
            File.Delete(Funcoes.ArquivoConfigDorveTro);
            // This folder doesn't exist yet, so the asserts can show that Gravar creates it.
            string pasta = Path.Combine(banco.Pasta, "exportacao");
            using (var caixas = new Caixas())
            using (var form = Opcoes("S3nha!", pasta))
            {
                Tela.Clicar(form, "BtnGravar_Click");

                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.Equal(banco.ArquivoIni, File.ReadAllText(Funcoes.ArquivoConfigDorveTro));
                // getPathFiles returns the saved folder with a trailing backslash.
                Assert.Equal(pasta + "\\", Funcoes.getPathFiles());
                Assert.True(Directory.Exists(pasta));
                Assert.True(Funcoes.conectadoBanco);
            }

            // Reopened, the dialog shows what was saved, and Gravar with those values keeps it.
            using (var caixas = new Caixas())
            using (var form = new FormOptions())
            {
                // Load is invoked directly, so the fields are filled from the saved settings.
                Tela.Clicar(form, "FormOptions_Load");
                Assert.Equal(banco.ArquivoIni, Tela.Campo<TextBox>(form, "txtCaminhoConfigIni").Text);
                Assert.Equal(pasta, Tela.Campo<TextBox>(form, "txtPath").Text);
                Tela.Clicar(form, "BtnGravar_Click");

                Assert.Equal("Configurações salvas e conexão estabelecida com sucesso!", caixas.Ultima);
                Assert.Equal(banco.ArquivoIni, File.ReadAllText(Funcoes.ArquivoConfigDorveTro));
            }
        }

        [Fact]
        public void GravarComSenhaErradaOuCampoVazioNaoGuardaNada()
        {
            // The pointer is written first, so the test can show that the failed saves leave it
            // unchanged.
            File.WriteAllText(Funcoes.ArquivoConfigDorveTro, banco.ArquivoIni);
            using (var caixas = new Caixas())
            {
                // With a wrong password the connection test fails, so neither this folder nor the
                // pointer may be written.
                using (var form = Opcoes("errada", Path.Combine(banco.Pasta, "outra")))
                {
                    Tela.Clicar(form, "BtnGravar_Click");
                    Assert.Equal("Configuração inválida! Não foi possível conectar ao banco.", caixas.Ultima);
                }
                // Here the password is right, but the empty export folder fails the
                // required-fields check.
                using (var form = Opcoes("S3nha!", ""))
                {
                    Tela.Clicar(form, "BtnGravar_Click");
                    Assert.Equal("Todos os campos são obrigatórios, inclusive o caminho de exportação.", caixas.Ultima);
                }
            }
            Assert.False(Directory.Exists(Path.Combine(banco.Pasta, "outra")));
            Assert.Equal(banco.ArquivoIni, File.ReadAllText(Funcoes.ArquivoConfigDorveTro));
            // The failed attempts must not stop a reconnect with the saved settings.
            Assert.True(Funcoes.conectaBanco());
        }

        [Fact]
        public void LoginValidoMostraOsMenusRegistraOAcessoELembraOUsuario()
        {
            File.WriteAllText(Funcoes.ArquivoConfigDorveTro, banco.ArquivoIni);
            // An extra key placed just before Login lets the later checks prove that only the
            // Login line is rewritten.
            string outraChave = "Pasta=C:\\Users\\maria\\exportacao\r\n";
            // Read and written as code page 1252, the same encoding the fixture uses for the ini.
            File.WriteAllText(banco.ArquivoIni, File.ReadAllText(banco.ArquivoIni, Encoding.GetEncoding(1252)).Replace("Login=", outraChave + "Login="), Encoding.GetEncoding(1252));
            // Counted before the login, so the later assert sees exactly one new Login row.
            int acessos = Convert.ToInt32(banco.Sql("SELECT COUNT(1) FROM LogInOutUsuário WHERE Usuário = 'MARIA'"));
            using (var caixas = new Caixas())
            using (var mdi = new MdiHome())
            using (var login = new global::Forms.FrmLogin())
            {
                // The main window is shown and events pumped before the menu is hidden, so a
                // visible menu afterwards can only come from the login.
                mdi.Show();
                Application.DoEvents();
                mdi.menuStrip.Visible = false;
                // The name is typed in lower case; the assert below expects the stored upper-case
                // form.
                login.txtNomeUsuario.Text = "maria";
                login.txtSenha.Text = "maria@2024";
                login.ChkLembrarUsuario.Checked = true;
                Tela.Clicar(login, "BtnOK_Click");

                Assert.Equal(DialogResult.OK, login.DialogResult);
                Assert.True(mdi.menuStrip.Visible);
                Assert.Equal("MARIA", Program.vNOMEUsuario);
            }
            Assert.Equal(acessos + 1, Convert.ToInt32(banco.Sql("SELECT COUNT(1) FROM LogInOutUsuário WHERE Usuário = 'MARIA' AND Ação = 'Login'")));

            // The next start offers the remembered user with the e-mail from Senhas.
            using (var login = new global::Forms.FrmLogin())
            {
                // Load reads the remembered user from the ini and looks up its e-mail.
                Tela.Clicar(login, "FrmLogin_Load");
                Assert.Equal("MARIA", login.txtNomeUsuario.Text);
                Assert.Equal("maria@empresa.example", login.TextBoxEmail.Text);
                Assert.StartsWith("Bom trabalho!", login.LbMensagem.Text);
            }

            // Changing the remembered user, and then forgetting it, touches only the Login line.
            foreach (var (usuario, lembrar, linha) in new[] { ("jose", true, "Login=jose\r\n"), ("maria", true, "Login=maria\r\n"), ("maria", false, "Login=\r\n") })
                using (var caixas = new Caixas())
                using (var login = new global::Forms.FrmLogin())
                {
                    // Each pass logs in with a valid password. The first pass stores another user,
                    // the second restores this one, and the third clears it by unchecking the box.
                    login.txtNomeUsuario.Text = usuario;
                    login.txtSenha.Text = "maria@2024";
                    login.ChkLembrarUsuario.Checked = lembrar;
                    Tela.Clicar(login, "BtnOK_Click");
                    // EndsWith proves that the extra key still sits right before Login and that
                    // Login is still the last line.
                    Assert.EndsWith(outraChave + linha, File.ReadAllText(banco.ArquivoIni, Encoding.GetEncoding(1252)));
                }
        }

        /// <summary>
        /// The first case is an existing user with a wrong password; the second is a user absent
        /// from the database.
        /// </summary>
        [Theory]
        [InlineData("MARIA", "outra", "Usuário ou Senha Incorreta!")]
        [InlineData("JOSE", "qualquer", "O usuário não existe. Verifique!")]
        public void LoginRecusadoMostraOMotivo(string usuario, string senha, string mensagem)
        {
            using (var caixas = new Caixas())
            using (var login = new global::Forms.FrmLogin())
            {
                login.txtNomeUsuario.Text = usuario;
                login.txtSenha.Text = senha;
                Tela.Clicar(login, "BtnOK_Click");

                Assert.Equal(mensagem, caixas.Ultima);
                // A refused login must not close the form with OK.
                Assert.NotEqual(DialogResult.OK, login.DialogResult);
            }
        }

        [Fact]
        public void ValoresDoIniComMarcaSaoDescriptografadosEOsSemMarcaFicamComoEstao()
        {
            // The round trip must give back the input.
            Assert.Equal("S3nha!", Funcoes.DescriptografaSenha(Funcoes.CriptografaSenha("S3nha!")));
            // The ini marks encrypted values with a leading $#, so the ciphertext must not contain
            // that marker, even when the input is made of it.
            Assert.DoesNotContain("$#", Funcoes.CriptografaSenha("$#$#"));
            // A value without the marker is returned as it is.
            Assert.Equal("127.0.0.1,1433", Funcoes.DescriptografaSenha("127.0.0.1,1433"));
            // Empty input gives empty output.
            Assert.Equal("", Funcoes.DescriptografaSenha(""));
        }
    }
}
