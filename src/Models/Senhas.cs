/*
 * Loads one user's row from the Senhas table into a bag of email and SMTP settings plus the system
 * password, for use when sending emails. RetornaSenhas runs the query on the shared
 * Program.strConn1 connection, opening it if needed and leaving it open. Columns read through
 * Funcoes.NZ get a fallback such as 0, false, port 25 or DateTime.MinValue. Two read-only
 * properties decrypt the stored passwords only when they are read, through
 * Funcoes.DescriptografaSenha.
 */
using NorsaLor;
using System;
using System.Data.SqlClient;

namespace NorsaLor.Models
{
    public class Senhas
    {
        public int IDUsuario { get; set; }
        public string Usuario { get; set; }
        public string Email { get; set; }
        public string EmailSenha { get; set; }
        public string EmailSmtp { get; set; }
        public int SSL { get; set; }
        public Boolean EmailAutenticado { get; set; }
        public Boolean ConfirmaEmail { get; set; }
        public Boolean CopiaEmail { get; set; }
        public int PortaEmail { get; set; }
        public string EmailNomeExibicao { get; set; }
        public string EmailUsuario { get; set; }
        public DateTime DataDesativacao { get; set; }
        public Boolean UsuarioInativo { get; set; }
        public string SenhaSis { get; set; }
        public int NivelLiberacao { get; set; }
        public string AssinaturaEmail { get; set; }
        public Boolean Smtp { get; set; }
        public string EmailCopias { get; set; }
        public Boolean EmailDireto { get; set; }
        public string EmailCadastro { get; set; }
        public string GerarEmailToken { get; set; }

        /// <summary>
        /// Gives an empty string unless EmailSenha starts with the "$p$" marker; the three marker
        /// characters are cut off before decryption, so "$p$abc" passes "abc".
        /// </summary>
        public string EmailSenhaDescriptografado
        {
            get
            {
                if (string.IsNullOrWhiteSpace(EmailSenha) || !EmailSenha.StartsWith("$p$"))
                    return string.Empty;

                return Funcoes.DescriptografaSenha(EmailSenha.Substring(3));
            }
        }

        public string SenhaUsuarioDescriptografada
        {
            get
            {
                if (string.IsNullOrWhiteSpace(SenhaSis))
                    return string.Empty;

                // The decrypted value is trimmed and uppercased, so callers always get it in that
                // normalised form.
                return Funcoes.DescriptografaSenha(SenhaSis).Trim().ToUpper();
            }
        }

        /// <summary>
        /// Retorna os dados de Senhas do Usuário para o envio de emails no Service Exportações
        /// </summary>
        /// <param name="NomeUsuario">Nome de Usuário</param>
        /// <returns></returns>
        public static Senhas RetornaSenhas(string NomeUsuario)
        {
            // When no row matches, this fresh instance is returned as it is, never null, with
            // IDUsuario 0, flags false and string properties null.
            Senhas senhas = new Senhas();
            // Any state other than Open, including Broken, leads to an Open call; the connection
            // is shared program-wide and is never closed here.
            if (Program.strConn1.State != System.Data.ConnectionState.Open)
                Program.strConn1.Open();
            using (var comando = new SqlCommand(string.Empty, Program.strConn1))
            {
                comando.CommandText = @"
            SELECT IDUsuário,
                   Usuário,
                   Email,
                   EmailSenha,
                   EmailSmtp,
                   EmailNomeExibição,
                   SSL,
                   EmailAutenticado,
                   ConfirmaEmail,
                   CopiaEmail,
                   PortaEmail,
                   EmailUsuário,
                   DataDesativação,
                   UsuárioInativo,
                   SenhaSis,
                   NívelLiberação,
                   AssinaturaEmail,
                   Smtp,
                   EmailCópias,
                   EmailDireto,
                   EmailCadastro,
                   GeraEmailToken
              FROM Senhas
             WHERE Usuário = @nomeUsuario";

                // The user name goes in as a parameter rather than being joined into the SQL text.
                comando.Parameters.AddWithValue("@nomeUsuario", NomeUsuario);

                using (var dr = comando.ExecuteReader())
                {
                    // Only the first matching row is read; any further rows with the same user
                    // name are ignored.
                    if (dr.HasRows)
                    {
                        dr.Read();
                        senhas.IDUsuario = Convert.ToInt32(Funcoes.NZ(dr["IDUsuário"], 0));
                        // Columns read without NZ depend on DBNull.ToString(), which gives an
                        // empty string for SQL NULL.
                        senhas.Usuario = dr["Usuário"].ToString();
                        senhas.Email = dr["Email"].ToString();
                        senhas.EmailSenha = dr["EmailSenha"].ToString();
                        senhas.EmailSmtp = Funcoes.NZ(dr["EmailSmtp"], string.Empty).ToString();
                        senhas.EmailNomeExibicao = Funcoes.NZ(dr["EmailNomeExibição"], string.Empty).ToString();
                        senhas.SSL = Convert.ToInt32(Funcoes.NZ(dr["SSL"], 0));
                        senhas.EmailAutenticado = Convert.ToBoolean(Funcoes.NZ(dr["EmailAutenticado"], false));
                        senhas.ConfirmaEmail = Convert.ToBoolean(Funcoes.NZ(dr["ConfirmaEmail"], false));
                        senhas.CopiaEmail = Convert.ToBoolean(Funcoes.NZ(dr["CopiaEmail"], false));
                        // A null port falls back to 25.
                        senhas.PortaEmail = Convert.ToInt32(Funcoes.NZ(dr["PortaEmail"], 25));
                        senhas.EmailUsuario = dr["EmailUsuário"].ToString();
                        senhas.DataDesativacao = Convert.ToDateTime(Funcoes.NZ(dr["DataDesativação"], DateTime.MinValue));
                        senhas.UsuarioInativo = Convert.ToBoolean(Funcoes.NZ(dr["UsuárioInativo"], false));
                        senhas.SenhaSis = dr["SenhaSis"].ToString();
                        senhas.NivelLiberacao = Convert.ToInt32(Funcoes.NZ(dr["NívelLiberação"], 0));
                        senhas.AssinaturaEmail = dr["AssinaturaEmail"].ToString();
                        senhas.Smtp = Convert.ToBoolean(Funcoes.NZ(dr["Smtp"], false));
                        senhas.EmailCopias = dr["EmailCópias"].ToString();
                        senhas.EmailDireto = Convert.ToBoolean(Funcoes.NZ(dr["EmailDireto"], false));
                        senhas.EmailCadastro = dr["EmailCadastro"].ToString();
                        // The GeraEmailToken column fills the GerarEmailToken property, and the
                        // names differ.
                        senhas.GerarEmailToken = Funcoes.NZ(dr["GeraEmailToken"], string.Empty).ToString();
                    }
                }
            }

            return senhas;
        }
    }
}
