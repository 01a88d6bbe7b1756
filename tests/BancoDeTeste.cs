using NorsaLor.Models;
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace NorsaLor.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in of stubs/ on a new database made from db/schema.sql and
    /// stubs/seed.sql, points the program's Config.ini at it and connects through Funcoes.
    /// </summary>
    public class BancoDeTeste : IDisposable
    {
        public static readonly string Raiz = AcharRaiz();
        public readonly string Pasta = Path.Combine(Path.GetTempPath(), "norsalor-testes-" + Guid.NewGuid().ToString("N"));
        public readonly string ArquivoIni;
        public readonly int Porta = PortaLivre();
        private readonly Process servidor;

        public BancoDeTeste()
        {
            Directory.CreateDirectory(Pasta);
            servidor = IniciarStub("TdsServer", $"--port {Porta} --user sa --password S3nha! --database ERP --file \"{Pasta}/erp.db\" --schema \"{Raiz}/db/schema.sql\" --seed \"{Raiz}/stubs/seed.sql\" --linked HUMANUS..HMDB=\"{Pasta}/humanus.db\" --linked-schema \"{Raiz}/stubs/humanus-schema.sql\"");

            ArquivoIni = Path.Combine(Pasta, "ERP.ini");
            File.WriteAllText(ArquivoIni, $"[Banco de Dados]\r\nServidor=127.0.0.1,{Porta}\r\nBanco=ERP\r\nUsuário=sa\r\nSenha=$#{Funcoes.CriptografaSenha("S3nha!")}\r\n\r\n[Miscelanea]\r\nLogin=\r\n", Encoding.GetEncoding(1252));
            File.WriteAllText(Funcoes.ArquivoConfigDorveTro, ArquivoIni);
            Assert.True(Funcoes.conectaBanco());
        }

        /// <summary>
        /// Starts a stand-in of stubs/ and waits for its "listening" line.
        /// </summary>
        public static Process IniciarStub(string nome, string argumentos)
        {
            var processo = Process.Start(new ProcessStartInfo("dotnet", $"\"{Raiz}/stubs/{nome}/bin/Debug/net10.0/{nome}.dll\" {argumentos}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            string linha;
            while ((linha = processo.StandardOutput.ReadLine()) != null && !linha.StartsWith("listening")) { }
            Assert.NotNull(linha);
            return processo;
        }

        public static int PortaLivre()
        {
            var ouvinte = new TcpListener(IPAddress.Loopback, 0);
            ouvinte.Start();
            int porta = ((IPEndPoint)ouvinte.LocalEndpoint).Port;
            ouvinte.Stop();
            return porta;
        }

        /// <summary>
        /// Runs SQL on the program's connection, with @p0, @p1... for the values; returns the first
        /// value of the first row (or the row count of a statement without rows).
        /// </summary>
        public object Sql(string sql, params object[] valores)
        {
            using (var cmd = new SqlCommand(sql, Funcoes.connBanco))
            {
                for (int i = 0; i < valores.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, valores[i] ?? DBNull.Value);
                using (var dr = cmd.ExecuteReader())
                    return dr.Read() ? dr[0] : dr.RecordsAffected;
            }
        }

        public void Dispose()
        {
            Funcoes.connBanco.Close();
            servidor.Kill();
            servidor.WaitForExit();
        }

        private static string AcharRaiz()
        {
            var pasta = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(pasta.FullName, "db", "schema.sql")))
                pasta = pasta.Parent;
            return pasta.FullName;
        }
    }

    [CollectionDefinition("Banco")]
    public class ColecaoBanco : ICollectionFixture<BancoDeTeste> { }
}
