/*
 * Loads companies from the Empresas table and reads back which ones a user ticked in a grid.
 * listaEmpresas returns every company marked as selected. retornaEmpresasSelecionadas turns the
 * checked grid rows back into numeric codes.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace NorsaLor.Models.Humanus
{
    public class Empresa
    {
        public string Codigo { get; set; }
        public int Unidade { get; set; }
        public bool Selecionada { get; set; }

        public Empresa(string Codigo, int Unidade, bool Selecionada)
        {
            this.Codigo = Codigo;
            this.Selecionada = Selecionada;
            this.Unidade = Unidade;
        }

        public static List<Empresa> listaEmpresas()
        {
            try
            {
                List<Empresa> empresas = new List<Empresa>();

                using (SqlCommand cmd = new SqlCommand("SELECT Unidade, CodEmpresa FROM Empresas", Funcoes.connBanco))
                {
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                            empresas.Add(new Empresa(
                                Convert.ToString(Funcoes.dbNull(dr, "CodEmpresa")).PadLeft(4, '0'),
                                Convert.ToInt32(Funcoes.dbNull(dr, "Unidade")),
                                true));
                    }
                }

                return empresas;
            }
            catch (Exception ex)
            {
                // Errors are shown in a message box and then rethrown with the message and source.
                MessageBox.Show(ex.Source + " - " + ex.Message);
                throw new Exception(ex.Message + " - " + ex.Source);
            }
        }

        public static List<int> retornaEmpresasSelecionadas(DataGridView dataGrid)
        {
            var listaEmpresas = new List<int>();

            foreach (DataGridViewRow linha in dataGrid.Rows)
            {
                // Column 0 holds the check state and column 1 holds the code. A padded "0007"
                // converts back to 7.
                if (Convert.ToBoolean(linha.Cells[0].Value))
                    listaEmpresas.Add(Convert.ToInt32(linha.Cells[1].Value));
            }

            return listaEmpresas;
        }
    }
}
