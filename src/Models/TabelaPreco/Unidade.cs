/*
 * Reads every row of Unidades, ordered by code, into a list of Unidade objects with code and
 * description, using the shared connection Funcoes.connBanco.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace NorsaLor.Models.TabelaPreco
{
    public class Unidade
    {
        public int Codigo { get; set; }
        public string Descricao { get; set; }

        public static List<Unidade> retornaListaUnidades()
        {
            List<Unidade> unidades = new List<Unidade>();

            using (SqlCommand cmd = new SqlCommand("SELECT CodUnidade, Descrição FROM Unidades ORDER BY CodUnidade", Funcoes.connBanco))
            {
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                        unidades.Add(new Unidade
                        {
                            Codigo = Convert.ToInt32(dr["CodUnidade"]),
                            Descricao = Convert.ToString(Funcoes.dbNull(dr, "Descrição"))
                        });
                }
            }

            // An empty table gives an empty list, never null.
            return unidades;
        }
    }
}
