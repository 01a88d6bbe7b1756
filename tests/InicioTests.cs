/*
 * Writes an ERP-style INI file and points the program's configuration at it. The file holds a
 * database section, with the database name and password passed through Funcoes.CriptografaSenha
 * behind a "$#" prefix, and a login. The test checks that the connection settings come back in
 * plain text and that the login comes back upper-cased.
 */
using NorsaLor.Models;
using System.IO;
using System.Text;
using Util;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorsaLor.Tests
{
    public class InicioTests
    {
        [Fact]
        public void ConfigIniApontaOIniDoErpQueAConexaoLe()
        {
            string ini = Path.Combine(Path.GetTempPath(), "inicio-erp.ini");
            // The file is written in Windows-1252, which sets how the accented key "Usuário" is
            // stored on disk.
            File.WriteAllText(ini, "[Banco de Dados]\r\nServidor=127.0.0.1,1433\r\nBanco=$#" + Funcoes.CriptografaSenha("ERP")
                + "\r\nUsuário=sa\r\nSenha=$#" + Funcoes.CriptografaSenha("S3nha!") + "\r\n\r\n[Miscelanea]\r\nLogin=joao\r\n", Encoding.GetEncoding(1252));

            // What the settings dialog records, and what Program.Main checks before skipping it.
            BancoDeDados.DadosConfigIni.MudarDadosConfigIni(new BancoDeDados.DadosConfigIni(), ini);
            Assert.True(File.Exists(Funcoes.ArquivoConfigDorveTro));

            var config = BancoDeDados.DadosConfigIni.ObtemDadosConfigIni();
            Assert.Equal(new[] { "127.0.0.1,1433", "ERP", "sa", "S3nha!" }, new[] { config.Servidor, config.Banco, config.Usuario, config.Senha });
            Assert.Equal("JOAO", Funcoes.ObtemLogin());
        }
    }
}
