using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Util;

namespace NorsaLor.Models
{
    /// <summary>
    /// Funções compartilhadas: conexão com o banco do ERP, leitura do INI, criptografia das senhas,
    /// consultas simples, menus e progresso da janela principal.
    /// </summary>
    public static class Funcoes
    {
        /// <summary>
        /// The shared connection is the one BancoDeDados.NovaConexao opens, Program.strConn1.
        /// </summary>
        public static SqlConnection connBanco => Program.strConn1;

        public static bool conectadoBanco;

        internal static Properties.Settings propriedades = new Properties.Settings();

        /// <summary>
        /// The file next to the executable that holds only the path of the ERP's INI.
        /// </summary>
        public static readonly string ArquivoConfigDorveTro = BancoDeDados.ArquivoConfigExportacoes;

        public static Form formPrincipal;

        private static ToolStripProgressBar barraProgresso;

        // Chave fixa do par CriptografaSenha / DescriptografaSenha.
        private static readonly byte[] chaveCripto = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("NorsaLor.Funcoes.Chave"));
        private static readonly byte[] vetorCripto = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("NorsaLor.Funcoes.Vetor"));

        #region Conexão e configuração
        /// <summary>
        /// Conecta na base do ERP com os dados do INI apontado pelo Config.ini.
        /// </summary>
        public static bool conectaBanco()
        {
            conectadoBanco = BancoDeDados.NovaConexao(BancoDeDados.DadosConfigIni.ObtemDadosConfigIni(), 1);
            return conectadoBanco;
        }

        /// <summary>
        /// Lê uma chave de um arquivo INI (Windows-1252). Devolve o padrão quando o arquivo, a seção
        /// ou a chave não existem; seções e chaves não diferenciam maiúsculas.
        /// </summary>
        public static string LerINI(string arquivoIni, string secao, string chave, string padrao)
        {
            string caminho = (arquivoIni ?? "").Trim();
            if (!File.Exists(caminho))
                return padrao;

            string secaoAtual = null;
            foreach (string linha in File.ReadAllLines(caminho, Encoding.GetEncoding(1252)))
            {
                string texto = linha.Trim();
                if (texto.StartsWith("[") && texto.EndsWith("]"))
                {
                    secaoAtual = texto.Substring(1, texto.Length - 2).Trim();
                    continue;
                }

                int igual = texto.IndexOf('=');
                if (igual > 0 && string.Equals(secaoAtual, secao, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(texto.Substring(0, igual).Trim(), chave, StringComparison.OrdinalIgnoreCase))
                    return texto.Substring(igual + 1).Trim();
            }
            return padrao;
        }

        /// <summary>
        /// Criptografa um texto; o resultado em Base64 nunca contém a marca "$#".
        /// </summary>
        public static string CriptografaSenha(string texto)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform cripto = aes.CreateEncryptor(chaveCripto, vetorCripto))
            {
                byte[] dados = Encoding.UTF8.GetBytes(texto ?? "");
                return Convert.ToBase64String(cripto.TransformFinalBlock(dados, 0, dados.Length));
            }
        }

        /// <summary>
        /// Descriptografa o que CriptografaSenha gerou. Um texto que não foi criptografado volta como está.
        /// </summary>
        public static string DescriptografaSenha(string cifrado)
        {
            try
            {
                using (Aes aes = Aes.Create())
                using (ICryptoTransform cripto = aes.CreateDecryptor(chaveCripto, vetorCripto))
                {
                    byte[] dados = Convert.FromBase64String(cifrado);
                    return Encoding.UTF8.GetString(cripto.TransformFinalBlock(dados, 0, dados.Length));
                }
            }
            catch (Exception)
            {
                return cifrado;
            }
        }

        public static string CryptConexao(string connectionString)
        {
            return CriptografaSenha(connectionString);
        }

        public static SqlConnectionStringBuilder CriarConexaoStringBuilder(string servidor, string banco, string usuario, string senha)
        {
            return new SqlConnectionStringBuilder
            {
                DataSource = servidor,
                InitialCatalog = banco,
                UserID = usuario,
                Password = senha,
                PersistSecurityInfo = true,
                ConnectTimeout = 70,
                ConnectRetryCount = 2
            };
        }

        /// <summary>
        /// Abre e fecha uma conexão de teste; qualquer falha devolve false.
        /// </summary>
        public static bool TestarConexao(SqlConnectionStringBuilder builder)
        {
            try
            {
                using (SqlConnection conexao = new SqlConnection(builder.ConnectionString))
                {
                    conexao.Open();
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Grava uma chave do appSettings no arquivo .config que o programa lê (o do executável).
        /// </summary>
        public static void SetSetting(string chave, string valor)
        {
            Configuration config = ConfiguracaoDoPrograma();
            if (config.AppSettings.Settings[chave] == null)
                config.AppSettings.Settings.Add(chave, valor);
            else
                config.AppSettings.Settings[chave].Value = valor;
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// O arquivo .config do programa, lido de novo a cada chamada: no Mono, RefreshSection não
        /// recarrega o que ConfigurationManager.AppSettings já leu.
        /// </summary>
        internal static Configuration ConfiguracaoDoPrograma()
        {
            return ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile }, ConfigurationUserLevel.None);
        }

        /// <summary>
        /// O usuário lembrado na seção [Miscelanea] do INI, em maiúsculas.
        /// </summary>
        public static string ObtemLogin()
        {
            return LerINI(File.ReadAllText(ArquivoConfigDorveTro), "Miscelanea", "Login", "").Trim().ToUpper();
        }
        #endregion

        #region Consultas e utilitários
        /// <summary>
        /// SELECT campo FROM tabela [WHERE condicao]: o primeiro valor, ou "" quando não há linha ou é nulo.
        /// </summary>
        public static object pesquisa(string campo, string tabela, string condicao)
        {
            string sql = "SELECT " + campo + " FROM " + tabela + (string.IsNullOrWhiteSpace(condicao) ? "" : " WHERE " + condicao);
            using (SqlCommand cmd = new SqlCommand(sql, connBanco))
            {
                object valor = cmd.ExecuteScalar();
                return valor == null || valor == DBNull.Value ? string.Empty : valor;
            }
        }

        public static DataRowCollection retornarResultadoSELECT(string sql)
        {
            DataTable tabela = new DataTable();
            using (SqlCommand cmd = new SqlCommand(sql, connBanco))
            using (SqlDataReader dr = cmd.ExecuteReader())
                tabela.Load(dr);
            return tabela.Rows;
        }

        /// <summary>
        /// O valor da coluna, ou o padrão quando é nulo. Sem padrão, um nulo vira o vazio do tipo da
        /// coluna: "" para texto, DateTime.MinValue para data, false para bit e 0 para números.
        /// </summary>
        public static object dbNull(SqlDataReader dr, string coluna, object padrao = null)
        {
            object valor = dr[coluna];
            if (valor != DBNull.Value)
                return valor;
            if (padrao != null)
                return padrao;

            Type tipo = dr.GetFieldType(dr.GetOrdinal(coluna));
            if (tipo == typeof(string))
                return string.Empty;
            if (tipo == typeof(DateTime))
                return DateTime.MinValue;
            if (tipo == typeof(bool))
                return false;
            return 0;
        }

        public static object NZ(object valor, object padraoSeNulo)
        {
            return valor == null || valor == DBNull.Value ? padraoSeNulo : valor;
        }

        /// <summary>
        /// O código IBGE do município pela cidade e UF, ou "0" quando não é encontrado. O CEP não
        /// entra na busca: há quem passe só os dois primeiros dígitos.
        /// </summary>
        public static string buscaCodigoIBGE(string cidade, string uf, string cep)
        {
            using (SqlCommand cmd = new SqlCommand("SELECT TOP 1 CodigoIBGE FROM Municípios WHERE Município = @Municipio AND Uf = @Uf", connBanco))
            {
                cmd.Parameters.AddWithValue("@Municipio", (cidade ?? "").Trim());
                cmd.Parameters.AddWithValue("@Uf", (uf ?? "").Trim());
                object codigo = cmd.ExecuteScalar();
                return codigo == null || codigo == DBNull.Value ? "0" : codigo.ToString();
            }
        }

        /// <summary>
        /// Início (00:00:00) ou fim (23:59:59.997) do dia da data.
        /// </summary>
        public static DateTime TruncateData(DateTime data, bool inicioDoDia)
        {
            return inicioDoDia ? data.Date : data.Date.AddDays(1).AddMilliseconds(-3);
        }

        /// <summary>
        /// A pasta de exportação (CaminhoExportacao), sempre terminada pelo separador.
        /// </summary>
        public static string getPathFiles()
        {
            string caminho = ConfiguracaoDoPrograma().AppSettings.Settings["CaminhoExportacao"]?.Value ?? "";
            return caminho.EndsWith("\\") ? caminho : caminho + "\\";
        }
        #endregion

        #region Tela e registro
        /// <summary>
        /// Mostra ou esconde o menu e a barra de status da janela principal. Os itens de importação
        /// continuam sendo habilitados só pelas configurações, ao clicar em Processo.
        /// </summary>
        public static void AtivarDesativarMenus(bool ativar)
        {
            if (formPrincipal is MdiHome home)
            {
                home.menuStrip.Visible = ativar;
                home.statusBar.Visible = ativar;
            }
        }

        /// <summary>
        /// Inicia a barra de progresso da barra de status da janela principal, com um passo por registro.
        /// </summary>
        public static void progressStart(int total)
        {
            if (!(formPrincipal is MdiHome home))
                return;

            if (barraProgresso == null)
            {
                barraProgresso = new ToolStripProgressBar { Name = "barraProgresso" };
                home.statusBar.Items.Add(barraProgresso);
            }
            barraProgresso.Maximum = Math.Max(total, 0);
            barraProgresso.Value = 0;
            barraProgresso.Visible = true;
            home.statusBar.Refresh();
        }

        public static void progressIncrement()
        {
            if (barraProgresso == null || !barraProgresso.Visible)
                return;

            if (barraProgresso.Value < barraProgresso.Maximum)
                barraProgresso.Value++;
            barraProgresso.GetCurrentParent()?.Refresh();
        }

        public static void progressFinish()
        {
            if (barraProgresso != null)
                barraProgresso.Visible = false;
        }

        public static string GetExceptionInfo(Exception ex, string local)
        {
            string info = "Local: " + local + Environment.NewLine + "Erro: " + ex.Message;
            if (ex.InnerException != null)
                info += Environment.NewLine + "Detalhe: " + ex.InnerException.Message;
            return info;
        }

        /// <summary>
        /// Acrescenta uma linha ao registro de erros na pasta Log do programa.
        /// </summary>
        public static void gravarLogErrosProcessos(string processo, string mensagem)
        {
            Directory.CreateDirectory(Program.vPastaLOG);
            File.AppendAllText(Program.vPastaLOG + "\\ErrosProcessos.log", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " - " + processo + " - " + mensagem + Environment.NewLine);
        }
        #endregion
    }
}
