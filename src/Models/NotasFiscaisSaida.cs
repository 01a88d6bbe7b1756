using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace NorsaLor.Models
{
    /// <summary>
    /// An outgoing invoice named in the sheet "DadosTransporte", with who changed it last in
    /// NotasFiscaisSaída and when.
    /// </summary>
    public class NotasFiscaisSaida
    {
        public int NotaFiscal { get; set; }
        public string UltUsuarioAlteracao { get; set; }
        public DateTime? DataUltAlteracao { get; set; }

        /// <summary>
        /// The invoices of the sheet's orders (each number once) as they stand in the database;
        /// an empty list when the sheet is missing or names none.
        /// </summary>
        public static List<NotasFiscaisSaida> ProcessarPlanilha(string arquivo)
        {
            var notas = new List<NotasFiscaisSaida>();
            foreach (int numero in OrdemServico.ProcessarPlanilha(arquivo).Select(x => x.NotaFiscal).Where(x => x > 0).Distinct())
            {
                using (var cmd = new SqlCommand("SELECT UltUsuárioAlteração, DataUltAlteração FROM NotasFiscaisSaída WHERE NúmeroNota = @NotaFiscal", Funcoes.connBanco))
                {
                    cmd.Parameters.AddWithValue("@NotaFiscal", numero);
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                            notas.Add(new NotasFiscaisSaida
                            {
                                NotaFiscal = numero,
                                UltUsuarioAlteracao = Convert.ToString(Funcoes.dbNull(dr, "UltUsuárioAlteração")),
                                DataUltAlteracao = dr["DataUltAlteração"] as DateTime?
                            });
                    }
                }
            }
            return notas;
        }

        /// <summary>
        /// Records on the invoice that the signed-in user has just updated its orders' transport data.
        /// </summary>
        public static void AtualizarNotas(NotasFiscaisSaida nota)
        {
            using (var cmd = new SqlCommand("UPDATE NotasFiscaisSaída SET UltUsuárioAlteração = @Usuario, DataUltAlteração = @Data WHERE NúmeroNota = @NotaFiscal", Funcoes.connBanco))
            {
                cmd.Parameters.AddWithValue("@Usuario", Program.vNOMEUsuario);
                cmd.Parameters.AddWithValue("@Data", DateTime.Now);
                cmd.Parameters.AddWithValue("@NotaFiscal", nota.NotaFiscal);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
