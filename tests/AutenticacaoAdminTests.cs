/*
 * Starts the SignInServer process with one account and drives the admin sign-in form against it. A
 * wrong password must show the service's own message and leave Program.vTokenUsuario empty. The
 * right password must fill the token whether the user is typed with or without the domain part.
 * The finally block kills the process even when an assertion fails.
 */
using NorsaLor.Forms;
using Xunit;

namespace NorsaLor.Tests
{
    public class AutenticacaoAdminTests
    {
        [Fact]
        public void ContaDoServicoEntraComOuSemDominioESenhaErradaMostraAMensagemDoServico()
        {
            var servico = BancoDeTeste.IniciarStub("SignInServer", "--port 18577 --email admin@empresa.example --password Adm!n");
            try
            {
                using (var caixas = new Caixas())
                using (var form = new FrmAutenticarAdmin())
                {
                    Program.vTokenUsuario = "";
                    form.txtUsuario.Text = "admin";
                    form.txtSenha.Text = "errada";
                    Tela.Clicar(form, "BtnValidarLogin_Click");
                    Assert.Equal("E-mail ou senha inválidos.", caixas.Ultima);
                    Assert.Equal("", Program.vTokenUsuario);

                    foreach (string usuario in new[] { "admin", "admin@empresa.example" })
                    {
                        // The token is reset on each pass, so a token from the previous pass can't
                        // satisfy NotEmpty.
                        Program.vTokenUsuario = "";
                        form.txtUsuario.Text = usuario;
                        form.txtSenha.Text = "Adm!n";
                        Tela.Clicar(form, "BtnValidarLogin_Click");
                        Assert.NotEmpty(Program.vTokenUsuario);
                    }
                }
            }
            finally
            {
                servico.Kill();
            }
        }
    }
}
