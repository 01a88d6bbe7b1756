/*
 * Loads SQL Server connection settings and opens one of two shared connections on Program with
 * them. The settings come either from an INI file whose path is stored in Config.ini beside the
 * executable, or from the application's settings object. Values marked with a "$#" prefix are
 * decrypted before use. DadosConfigIni carries the settings: ObtemDadosConfigIni and
 * ObtemConexaoBancoMySettings produce it, NovaConexao consumes it, and MudarDadosConfigIni and
 * AtualizarMySettings write the INI path and the settings back. Connection and settings work runs
 * as Tasks handed to a FrmProgresso form, while the private script helpers check
 * INFORMATION_SCHEMA and build ALTER TABLE and UPDATE text.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using NorsaLor;
using NorsaLor.Forms;
using NorsaLor.Models;

namespace Util
{
    public class BancoDeDados
    {
        /// <summary>
        /// Config.ini holds no INI sections itself: its whole text is the path to the real INI
        /// file, written by GravaCaminhoConfigIniService and read back by ObtemDadosConfigIni.
        /// </summary>
        public static readonly string ArquivoConfigExportacoes = Application.StartupPath + "\\Config.ini";
        /// <summary>
        /// Holder of the four connection values; each property starts as an empty string rather
        /// than null, so the StartsWith and Trim calls made on them don't throw for a fresh
        /// instance.
        /// </summary>
        public class DadosConfigIni
        {
            public string Servidor { get; set; } = "";
            public string Banco { get; set; } = "";
            public string Usuario { get; set; } = "";
            public string Senha { get; set; } = "";

            /// <summary>
            /// Obtem os dados do arquivo Config.ini
            /// </summary>
            public static DadosConfigIni ObtemDadosConfigIni(string pathConfigIniService = "")
            {
                try
                {
                    // With no path given, the path is read from Config.ini; if that file is
                    // missing, ReadAllText throws and control goes to the catch below.
                    if (string.IsNullOrWhiteSpace(pathConfigIniService))
                        pathConfigIniService = File.ReadAllText(ArquivoConfigExportacoes);

                    DadosConfigIni retorno = new DadosConfigIni();
                    if (!string.IsNullOrWhiteSpace(pathConfigIniService))
                    {
                        retorno.Servidor = Funcoes.LerINI(pathConfigIniService, "Banco de Dados", "Servidor", "").Trim();
                        // The instance name is stripped only when a port follows it, e.g.
                        // "srv\SQLEXPRESS,1433" becomes "srv,1433", while "srv\SQLEXPRESS" with no
                        // port is kept as written.
                        if (retorno.Servidor.Contains("\\SQLEXPRESS,"))
                            retorno.Servidor = retorno.Servidor.Replace(@"\SQLEXPRESS", "");

                        retorno.Banco = Funcoes.LerINI(pathConfigIniService, "Banco de Dados", "Banco", "").Trim();
                        retorno.Usuario = Funcoes.LerINI(pathConfigIniService, "Banco de Dados", "Usuário", "").Trim();
                        retorno.Senha = Funcoes.LerINI(pathConfigIniService, "Banco de Dados", "Senha", "").Trim();

                        // A "$#" prefix marks an encrypted value: the marker is removed and the
                        // rest decrypted, while unprefixed values are used as they are.
                        if (retorno.Servidor.StartsWith("$#"))
                            retorno.Servidor = Funcoes.DescriptografaSenha(retorno.Servidor.Replace("$#", ""));
                        if (retorno.Banco.StartsWith("$#"))
                            retorno.Banco = Funcoes.DescriptografaSenha(retorno.Banco.Replace("$#", ""));
                        if (retorno.Usuario.StartsWith("$#"))
                            retorno.Usuario = Funcoes.DescriptografaSenha(retorno.Usuario.Replace("$#", ""));
                        if (retorno.Senha.StartsWith("$#"))
                            retorno.Senha = Funcoes.DescriptografaSenha(retorno.Senha.Replace("$#", ""));
                    }
                    return retorno;
                }
                catch (Exception ex)
                {
                    // On any failure the user sees a message box and the caller gets an empty
                    // DadosConfigIni instead of null or an exception.
                    MessageBox.Show(Funcoes.GetExceptionInfo(ex, "DadosConfigIni.LerArquivoConfigService()"), "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                return new DadosConfigIni();
            }

            /// <summary>
            /// Muda o arquivo Config.ini
            /// </summary>
            /// <param name="novosDados">Novos dados do arquivo Config.ini</param>
            public static void MudarDadosConfigIni(DadosConfigIni novosDados, string localConfigIni)
            {
                // Writes localConfigIni as the whole content of Config.ini, so later
                // ObtemDadosConfigIni calls without an argument read that file; a marquee progress
                // form stays open meanwhile and errors end in a message box.
                using (FrmProgresso frm = new FrmProgresso("Alterando dados do Config.ini", 1, 1, ProgressBarStyle.Marquee))
                {
                    try { GravaCaminhoConfigIniService(localConfigIni); }
                    catch (Exception ex) { MessageBox.Show(Funcoes.GetExceptionInfo(ex, "DadosConfigIni.MudarDadosConfigIni()"), "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Asterisk); }
                }
            }

            /// <summary>
            /// Obtem os dados de conexão gravados nas MySettings
            /// </summary>
            /// <returns></returns>
            public static DadosConfigIni ObtemConexaoBancoMySettings()
            {
                // The decrypted password is assigned back into Funcoes.propriedades, so after this
                // call the settings hold it in plain text until AtualizarMySettings stores it
                // again with the "$#" prefix.
                if (Funcoes.propriedades.Senha.StartsWith("$#"))
                    Funcoes.propriedades.Senha = Funcoes.DescriptografaSenha(Funcoes.propriedades.Senha.Replace("$#", ""));

                return new DadosConfigIni
                {
                    Servidor = Funcoes.propriedades.Servidor,
                    Banco = Funcoes.propriedades.Banco,
                    Usuario = Funcoes.propriedades.Usuario,
                    Senha = Funcoes.propriedades.Senha
                };
            }

            /// <summary>
            /// Obtem o texto do arquivo Config.ini
            /// </summary>
            /// <returns></returns>
            private static string[] ObtemTextoConfigIni(string localConfigIni)
            {
                try
                {
                    // Returns the values of the [Banco de Dados] section in file order with key
                    // names stripped, or null when the file is missing or reading fails.
                    if (File.Exists(localConfigIni))
                    {
                        var titulo = "[Banco de Dados]";
                        // Code page 1252 is used so the "Usuário" key, with its accented letter,
                        // matches the text being removed below.
                        var originalText = File.ReadAllText(localConfigIni, Encoding.GetEncoding(1252));

                        // Everything from the section header onward is kept, later sections
                        // included; if the header is absent, IndexOf gives -1, Substring throws,
                        // and the catch shows a message and null is returned.
                        var textoBanco = originalText.Substring(originalText.IndexOf(titulo)).Replace(titulo, "").Trim(new char[] { ' ', '\r', '\n' });
                        // Example: "Servidor=srv\r\nBanco=db" becomes "srv\n\ndb", and the split,
                        // dropping empty entries, yields ["srv", "db"].
                        var readText = textoBanco.Replace("Servidor=", "").Replace("Banco=", "").Replace("Usuário=", "").Replace("Senha=", "").Replace("\r", "\n").Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                        return readText;
                    }
                }
                catch (Exception ex) { MessageBox.Show(Funcoes.GetExceptionInfo(ex, "DadosConfigIni.ObtemTextoConfigIni()"), "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Asterisk); }                

                return null;
            }

            private static void GravaCaminhoConfigIniService(string localConfigIni)
            {
                // This StreamWriter overwrites the file rather than appending, so Config.ini only
                // ever holds the newest path.
                using (StreamWriter writer = new StreamWriter(ArquivoConfigExportacoes))
                {
                    writer.Write(localConfigIni);
                    writer.Flush();
                }
            }
        }

        /// <summary>
        /// Cria nova conexão com a base de dados do ERP
        /// </summary>
        /// <param name="config">Parametros de configuração da conexão</param>
        /// <returns>True caso conecte na base.</returns>
        public static bool NovaConexao(DadosConfigIni config, int numeroConexao)
        {
            try
            {
                // Decrypted values are assigned back into the caller's config object, so it holds
                // plain text after this call.
                if (config.Servidor.StartsWith("$#"))
                    config.Servidor = Funcoes.DescriptografaSenha(config.Servidor.Replace("$#", ""));
                if (config.Banco.StartsWith("$#"))
                    config.Banco = Funcoes.DescriptografaSenha(config.Banco.Replace("$#", ""));
                if (config.Usuario.StartsWith("$#"))
                    config.Usuario = Funcoes.DescriptografaSenha(config.Usuario.Replace("$#", ""));
                if (config.Senha.StartsWith("$#"))
                    config.Senha = Funcoes.DescriptografaSenha(config.Senha.Replace("$#", ""));

                using (FrmProgresso frm = new FrmProgresso(ArquivoConfigExportacoes))
                {
                    SqlConnectionStringBuilder strConexao = new SqlConnectionStringBuilder();
                    // Opening waits up to 70 seconds, and PersistSecurityInfo keeps the password
                    // readable in the connection's ConnectionString after it opens.
                    strConexao.ConnectTimeout = 70;

                    strConexao.DataSource = config.Servidor.Trim();
                    strConexao.ConnectRetryCount = 2;
                    strConexao.InitialCatalog = config.Banco.Trim();
                    strConexao.PersistSecurityInfo = true;
                    strConexao.UserID = config.Usuario.Trim();
                    strConexao.Password = config.Senha.Trim();

                    // numeroConexao picks Program.strConn1 for 1 or strConn2 for 2; any other
                    // number skips connecting and falls through to return false.
                    if (numeroConexao == 1)
                    {
                        // The task is created unstarted and handed to FrmProgresso.ExecutarTarefa;
                        // an open connection is closed first because its ConnectionString can't be
                        // changed while open.
                        Task task = new Task(() =>
                        {
                            if (Program.strConn1.State == System.Data.ConnectionState.Open)
                                Program.strConn1.Close();

                            Program.strConn1.ConnectionString = strConexao.ToString();
                            Program.strConn1.Open();
                        });

                        frm.ExecutarTarefa(task, "Conectando na base " + config.Banco + " ");
                        // Success is judged from the connection's state after ExecutarTarefa
                        // returns, not from the task itself.
                        return (Program.strConn1.State == System.Data.ConnectionState.Open);
                    }
                    else if (numeroConexao == 2)
                    {
                        Task task = new Task(() =>
                        {
                            if (Program.strConn2.State == System.Data.ConnectionState.Open)
                                Program.strConn2.Close();

                            Program.strConn2.ConnectionString = strConexao.ToString();
                            Program.strConn2.Open();
                        });

                        frm.ExecutarTarefa(task, "Conectando na base " + config.Banco + " ");
                        return (Program.strConn2.State == System.Data.ConnectionState.Open);
                    }
                }
            }
            catch (Exception ex)
            {
                // The error message adds the server and database names but leaves out the user and
                // password.
                string info = "Servidor: " + config.Servidor + Environment.NewLine + "Banco: " + config.Banco;
                MessageBox.Show(Funcoes.GetExceptionInfo(ex, "NovaConexao") + Environment.NewLine + info, "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            return false;
        }

        public static void AtualizarMySettings(DadosConfigIni novosDados)
        {
            using (FrmProgresso frm = new FrmProgresso())
            {
                Task task = new Task(() =>
                {
                    Funcoes.propriedades.Servidor = novosDados.Servidor;
                    Funcoes.propriedades.Banco = novosDados.Banco;
                    Funcoes.propriedades.Usuario = novosDados.Usuario;
                    // Only the password is encrypted, and it is tagged with "$#", the marker
                    // ObtemConexaoBancoMySettings checks before decrypting.
                    Funcoes.propriedades.Senha = "$#" + Funcoes.CriptografaSenha(novosDados.Senha);
                });
                frm.ExecutarTarefa(task, "Atualizando MySettings");
            }
        }

        #region ScriptCriacaoColunaBanco
        /// <summary>
        /// Overload with no default value, so at most the ALTER statement is produced.
        /// </summary>
        private static List<string> ObterScriptCriacaoColunaBanco(string tabela, string coluna, string tipo)
        {
            return ObterScriptCriacaoColunaBanco(tabela, coluna, tipo, string.Empty, string.Empty);
        }

        private static List<string> ObterScriptCriacaoColunaBanco(string tabela, string coluna, string tipo, string valorPadrao, string condicaoValorPadrao)
        {
            List<string> scripts = new List<string>();
            // tabela and coluna have single quotes doubled for this query; the column is matched
            // with LIKE, so % or _ in its name act as wildcards. A count of "0" means the column
            // is absent.
            if (Funcoes.retornarResultadoSELECT("SELECT COUNT(COLUMN_NAME) AS coluna FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='" + (tabela ?? "").Replace("'", "''") + "' AND COLUMN_NAME LIKE '" + (coluna ?? "").Replace("'", "''") + "'")[0]["coluna"].ToString() == "0")
            {
                // Example: ("Cliente", "Ativo", "bit", "1", "") gives "ALTER TABLE Cliente ADD
                // Ativo bit;" then "UPDATE Cliente SET Ativo = 1 ;".
                scripts.Add("ALTER TABLE " + tabela + " ADD " + coluna + " " + tipo + ";");
                // valorPadrao is inserted verbatim, so text defaults must carry their own quotes;
                // a WHERE clause is added only when condicaoValorPadrao is non-blank.
                if (!string.IsNullOrWhiteSpace(valorPadrao))
                    scripts.Add("UPDATE " + tabela + " SET " + coluna + " = " + valorPadrao + " " + (string.IsNullOrWhiteSpace(condicaoValorPadrao) ? "" : "WHERE " + condicaoValorPadrao) + ";");
            }

            // An empty list means the column already exists, so callers can run whatever is
            // returned without checking again.
            return scripts;
        }
        #endregion

        private static string ObterScriptAtualizaValorColunaBanco(string tabela, string coluna, string novoValor, string condicao)
        {
            // novoValor always becomes a quoted string literal with single quotes doubled, e.g.
            // it's becomes 'it''s'; condicao is inserted as given and must be non-empty or the
            // WHERE is left dangling.
            return "UPDATE " + tabela + " SET " + coluna + " = '" + (novoValor ?? "").Replace("'", "''") + "' WHERE " + condicao + ";";
        }

        private static string ObterScriptAtualizaTipoDadoColunaBanco(string tabela, string coluna, string tipoDado)
        {
            string resultado = string.Empty;
            using (SqlCommand cmdCon = new SqlCommand())
            {
                cmdCon.CommandText = "SELECT data_type,character_maximum_length FROM information_schema.columns " +
                    "WHERE table_name = @tabela AND column_name = @coluna;";
                cmdCon.Parameters.AddWithValue("@tabela", (object)tabela ?? DBNull.Value);
                cmdCon.Parameters.AddWithValue("@coluna", (object)coluna ?? DBNull.Value);
                // Runs on Program.strConn1 directly, so that connection must already be open, as
                // NovaConexao with number 1 leaves it.
                cmdCon.Connection = Program.strConn1;

                using (var reader = cmdCon.ExecuteReader())
                {
                    // Only the first matching row is read; when there is none, HasRows is false
                    // and resultado stays empty.
                    reader.Read();
                    if (reader.HasRows)
                    {
                        if (reader["character_maximum_length"] == DBNull.Value)
                        {
                            resultado = reader["data_type"].ToString();
                        }
                        else
                        {
                            // Builds forms like "varchar(50)". For max-length types the length
                            // reads -1, giving "nvarchar(max)". Types with no character length,
                            // such as decimal, yield the name alone.
                            resultado = reader["data_type"]?.ToString()
                                + "("
                                    + (reader["character_maximum_length"].ToString() == "-1" ? "max" : reader["character_maximum_length"]?.ToString())
                                + ")";
                        }
                    }
                }
            }

            // The comparison ignores case, so "VARCHAR(50)" matches "varchar(50)" but tipoDado
            // must use the same shape; an unknown column leaves resultado empty and no script is
            // returned.
            if (!string.IsNullOrWhiteSpace(resultado) && !resultado.Equals(tipoDado, StringComparison.OrdinalIgnoreCase))
                return "ALTER TABLE " + tabela + " ALTER COLUMN " + coluna + " " + tipoDado + ";";

            return string.Empty;
        }
    }
}
