using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

namespace NorsaLor.Models.TabelaPreco
{
    /// <summary>
    /// One row of a supplier price list: the manufacturer code and new price read from the file,
    /// plus the product, description and current price of the chosen company from the database.
    /// </summary>
    public class PrecoProduto
    {
        public int CodProduto { get; set; }
        public string CodFabricante { get; set; }
        public decimal Preco { get; set; }
        public string Descricao { get; set; }
        public decimal PrecoAntigo { get; set; }
        public bool Selecionado { get; set; }

        /// <summary>
        /// Reads the first sheet (codes in column A, prices in B, from row 2 up to the first empty
        /// code) and looks each code up for the company. An empty sheet gives an empty list.
        /// </summary>
        public static List<PrecoProduto> ProcessarPlanilha(string arquivo, int empresa)
        {
            var lista = new List<PrecoProduto>();
            using (ExcelPackage excelPackage = new ExcelPackage())
            {
                using (FileStream stream = File.OpenRead(arquivo))
                {
                    excelPackage.Load(stream);
                }

                var worksheet = excelPackage.Workbook.Worksheets.First();
                if (worksheet.Dimension == null)
                    return lista;

                for (int i = 2; i <= worksheet.Dimension.End.Row; i++)
                {
                    var codFabricante = worksheet.Cells[i, 1].Text.Trim();
                    if (string.IsNullOrEmpty(codFabricante))
                        break;

                    try
                    {
                        // "R$ 12,50" is read in the current culture, as in the cost import.
                        var texto = worksheet.Cells[i, 2].Text.Replace("R$", "").Trim();
                        lista.Add(new PrecoProduto { CodFabricante = codFabricante, Preco = string.IsNullOrEmpty(texto) ? 0 : Convert.ToDecimal(texto) });
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Existem dados que não podem ser lidos, verifique o arquivo selecionado :" + ex.Message);
                    }
                }
            }

            foreach (var item in lista)
            {
                // A code is found through the supplier link table or as the product's own
                // manufacturer code, in the company's stock type 1.
                using (var cmd = new SqlCommand(@"SELECT lp.CodProduto, lp.PreçoVenda, p.Descriçao
                      FROM LocalizaProdutos lp INNER JOIN Produtos p ON (p.CodProduto = lp.CodProduto)
                     WHERE lp.CodEmpresa = @Empresa AND lp.TipoEstoque = 1
                       AND (p.CodFabricante = @CodFabricante OR lp.CodProduto IN (SELECT CodProduto FROM ProdutosFornecedores WHERE CodFabricante = @CodFabricante))", Funcoes.connBanco))
                {
                    cmd.Parameters.AddWithValue("@Empresa", empresa);
                    cmd.Parameters.AddWithValue("@CodFabricante", item.CodFabricante);
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            item.CodProduto = Convert.ToInt32(dr["CodProduto"]);
                            item.PrecoAntigo = Math.Round(Convert.ToDecimal(Funcoes.dbNull(dr, "PreçoVenda")), 2);
                            item.Descricao = Convert.ToString(dr["Descriçao"]);
                            item.Selecionado = item.Preco > 0 && item.PrecoAntigo != item.Preco;
                        }
                    }
                }
            }
            return lista;
        }

        /// <summary>
        /// Writes each product's new price in every conciliated company and appends the change to
        /// its history. Returns the number of rows changed.
        /// </summary>
        public static int AtualizarPrecos(List<PrecoProduto> produtos, List<Empresa> conciliadas)
        {
            int linhasAfetadas = 0;
            foreach (var item in produtos)
            {
                foreach (var empresa in conciliadas)
                {
                    using (var cmd = new SqlCommand(@"UPDATE LocalizaProdutos
                            SET PreçoVenda = @Preco, EventosProduto = CONCAT(EventosProduto, CHAR(13), CHAR(10), @Log)
                          WHERE CodEmpresa = @Empresa AND CodProduto = @CodProduto AND TipoEstoque = 1", Funcoes.connBanco))
                    {
                        cmd.Parameters.AddWithValue("@Preco", item.Preco);
                        cmd.Parameters.AddWithValue("@Log", string.Format("- IMPORTADOR TABELA DE PREÇOS - {0} - Altera Cadastro - Preço: R$ {1}", DateTime.Now, item.Preco));
                        cmd.Parameters.AddWithValue("@Empresa", empresa.Codigo);
                        cmd.Parameters.AddWithValue("@CodProduto", item.CodProduto);
                        linhasAfetadas += cmd.ExecuteNonQuery();
                    }
                }
            }
            return linhasAfetadas;
        }
    }
}
