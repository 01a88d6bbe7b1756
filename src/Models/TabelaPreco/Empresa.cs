using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace NorsaLor.Models.TabelaPreco
{
    /// <summary>
    /// A company of a unit. Conciliadora is the code of the company whose imports this one follows,
    /// so the companies conciliated by X are those whose Conciliadora is X.
    /// </summary>
    public class Empresa
    {
        public int Codigo { get; set; }
        public string Descricao { get; set; }
        public int Conciliadora { get; set; }

        public static List<Empresa> listaEmpresas(int unidade)
        {
            List<Empresa> empresas = new List<Empresa>();

            using (SqlCommand cmd = new SqlCommand("SELECT CodEmpresa, RazãoSocial, Conciliadora FROM Empresas WHERE Unidade = @Unidade ORDER BY CodEmpresa", Funcoes.connBanco))
            {
                cmd.Parameters.AddWithValue("@Unidade", unidade);

                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                        empresas.Add(new Empresa
                        {
                            Codigo = Convert.ToInt32(dr["CodEmpresa"]),
                            Descricao = Convert.ToString(Funcoes.dbNull(dr, "RazãoSocial")),
                            Conciliadora = Convert.ToInt32(Funcoes.dbNull(dr, "Conciliadora"))
                        });
                }
            }

            return empresas;
        }
    }
}
