/*
 * Imports supplier costs from the first worksheet of an Excel file, looks up each manufacturer
 * code in the database, and writes costs from a given list back to it. ProcessarPlanilha reads
 * rows into CustoProduto objects and passes them to BuscarCustoBD. BuscarCustoBD splits the codes
 * by whether they have a supplier link, then fills CodProduto, CustoAntigo, Descricao and
 * Selecionado through one of two lookup queries. AtualizarLocalizaProdutos and AtualizarProdutos
 * then write each item's cost to LocalizaProdutos and Produtos. When the new cost is zero or less,
 * they write the stored cost instead. All database work goes through the shared Funcoes.connBanco
 * connection.
 */
using OfficeOpenXml;
using NorsaLor.Models.TabelaPreco;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

namespace NorsaLor.Models.CustoProduto
{
    /// <summary>
    /// One spreadsheet row: a manufacturer code and a new cost, plus the product id, description
    /// and stored cost filled in from the database. CodProduto stays 0 when no database row
    /// matches.
    /// </summary>
    public class CustoProduto
    {
        public CustoProduto(string codFabricante, decimal custo)
        {
            CodFabricante = codFabricante;
            Custo = custo;
        }

        public int CodProduto { get; set; }
        public string CodFabricante { get; set; }
        public decimal Custo { get; set; }
        public string Descricao { get; set; }
        public decimal CustoAntigo { get; set; }
        /// <summary>
        /// Set true when the rounded stored cost differs from the sheet cost, marking rows whose
        /// price changed.
        /// </summary>
        public bool Selecionado { get; set; }

        public static List<CustoProduto> ProcessarPlanilha(string arquivo, int empresa)
        {
            using (ExcelPackage excelPackage = new ExcelPackage())
            {
                using (FileStream stream = File.OpenRead(arquivo))
                {
                    excelPackage.Load(stream);
                }

                var worksheet = excelPackage.Workbook.Worksheets.First();
                if (worksheet.Dimension == null)
                    return new List<CustoProduto>();

                var lista = new List<CustoProduto>();

                // Row 1 is treated as a header. Reading stops at the first row whose column A text
                // is empty, so anything below a blank code is ignored.
                for (int i = 2; i <= worksheet.Dimension.End.Row; i++)
                {
                    var CodFabricante = worksheet.Cells[i, 1].Text;

                    if (string.IsNullOrEmpty(CodFabricante))
                        break;

                    try
                    {
                        // Column B holds the cost, and an empty cell gives 0. A leading "R$" is
                        // removed before culture-dependent parsing, so "R$ 12.50" becomes "12.50".
                        lista.Add(new CustoProduto(CodFabricante, string.IsNullOrEmpty(worksheet.Cells[i, 2].Text) ? 0 : Convert.ToDecimal(worksheet.Cells[i, 2].Text.Replace("R$", "").Trim())));
                    }
                    catch (Exception ex)
                    {
                        // Any parse failure aborts the whole import and wraps the original
                        // message.
                        throw new Exception("Existem dados que não podem ser lidos, verifique o arquivo selecionado :" + ex.Message);
                    }
                }

                // Lookup is skipped for an empty list because the IN clauses built later would be
                // empty.
                if (lista.Any())
                    return BuscarCustoBD(lista, empresa);
                else
                    return lista;
            }
        }

        /// <summary>
        /// Mutates and returns the same list instance. Items are split by whether their code has a
        /// ProdutosFornecedores row for this company with TipoEstoque 1, and each group is filled
        /// in by one batched query.
        /// </summary>
        public static List<CustoProduto> BuscarCustoBD(List<CustoProduto> listaProdutos, int empresa)
        {
            try
            {
                var possuemVinculo = new List<CustoProduto>();
                var naoPossuemVinculo = new List<CustoProduto>();

                foreach (var item in listaProdutos)
                {
                    // Runs one COUNT query per item. Codes are quoted with apostrophes doubled, so
                    // O'K becomes 'O''K'.
                    if (Convert.ToBoolean(Funcoes.pesquisa(@"COUNT(1)", @"ProdutosFornecedores pf WITH(NOLOCK) INNER JOIN LocalizaProdutos lp WITH(NOLOCK) ON(lp.CodProduto = pf.CodProduto) INNER JOIN Produtos p WITH(NOLOCK) ON(p.CodProduto = pf.CodProduto)", $"lp.CodEmpresa = {empresa} AND pf.CodFabricante = {string.Format("'{0}'", item.CodFabricante.Replace("'", "''"))} AND lp.TipoEstoque = 1")))
                        possuemVinculo.Add(item);
                    else
                        naoPossuemVinculo.Add(item);
                }

                if (possuemVinculo.Any())
                {
                    var produtos = string.Join(",", possuemVinculo.Select(x => string.Format("'{0}'", x.CodFabricante.Replace("'", "''"))));
                    // Passes the full list so that matches are written into the original objects.
                    BuscarProdutosFornecedores(listaProdutos, produtos, empresa);
                }

                if (naoPossuemVinculo.Any())
                {
                    var produtos = string.Join(",", naoPossuemVinculo.Select(y => string.Format("'{0}'", y.CodFabricante.Replace("'", "''"))));
                    BuscarProdutos(listaProdutos, produtos, empresa);
                }

                return listaProdutos;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Company codes are joined without quotes, so codes 1 and 2 give IN (1,2). Each update
        /// touches every listed company for the product.
        /// </summary>
        public static int AtualizarLocalizaProdutos(List<CustoProduto> produtos, List<Empresa> conciliadas)
        {
            try
            {
                var strConciliadas = string.Join(",", conciliadas.Select(x => x.Codigo));
                int linhasAfetadas = 0;

                foreach (var item in produtos)
                {
                    // The log line carries the current time and the new cost. It is built per
                    // item, so the SQL text is rebuilt for each product.
                    var strLog = string.Format(" INTELBRAS IMPORTADOR  - {0} - Altera Cadastro - Custo: R$ {1}", DateTime.Now, item.Custo);

                    using (var cmd = new SqlCommand(SqlAtualizaLocalizaProdutos(strConciliadas, strLog), Funcoes.connBanco))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@CodProduto", item.CodProduto);
                        // A zero or negative cost keeps the stored value: Custo 0 with CustoAntigo
                        // 9.90 writes 9.90.
                        cmd.Parameters.AddWithValue("@Custo", item.Custo > 0 ? item.Custo : item.CustoAntigo);
                        // The return value is the sum of rows updated across all products and
                        // companies.
                        linhasAfetadas += cmd.ExecuteNonQuery();
                    }
                }

                return linhasAfetadas;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public static void AtualizarProdutos(List<CustoProduto> produtos)
        {
            try
            {
                foreach (var item in produtos)
                {
                    using (var cmd = new SqlCommand(SqlAtualizaProdutos(), Funcoes.connBanco))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@CodProduto", item.CodProduto);
                        // Uses the same cost fallback as AtualizarLocalizaProdutos, but the
                        // affected rows are not counted here.
                        cmd.Parameters.AddWithValue("@Custo", item.Custo > 0 ? item.Custo : item.CustoAntigo);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Builds a SQL CASE keyed on CodEmpresa. For codes 1 and 2 it yields (CASE CodEmpresa WHEN
        /// 1 THEN(...) WHEN 2 THEN(...)END), and each branch reads EventosProduto from locProd as
        /// NVARCHAR(MAX).
        /// </summary>
        private static string RetornarCaseEmpresas(List<Empresa> conciliadas)
        {
            var strRetorno = "(CASE CodEmpresa";

            foreach (var empresa in conciliadas)
            {
                strRetorno += $@" WHEN {empresa.Codigo}
                                    THEN(SELECT CAST(EventosProduto AS NVARCHAR(MAX)) FROM locProd WHERE locProd.CodEmpresa = {empresa.Codigo})";
            }

            strRetorno += "END)";

            return strRetorno;
        }

        private static void BuscarProdutosFornecedores(List<CustoProduto> listaProdutos, string produtos, int empresa)
        {
            try
            {
                using (var cmd = new SqlCommand(SqlLocalizaProdutosFornecedores(produtos), Funcoes.connBanco))
                {
                    cmd.Parameters.AddWithValue("@Empresa", empresa);

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Matching ignores trailing spaces and case. List.Find returns the
                            // first match, so when a code appears twice in the sheet only the
                            // first item is filled.
                            var item = listaProdutos.Find(x => string.Equals(x.CodFabricante.TrimEnd(), dr["CodFabricante"].ToString().TrimEnd(), StringComparison.OrdinalIgnoreCase));
                            item.CodProduto = Convert.ToInt32(dr["CodProduto"]);
                            // The stored cost is rounded to 2 places before the comparison, so
                            // 10.004 becomes 10.00 and equals a sheet cost of 10.
                            item.CustoAntigo = Math.Round(Convert.ToDecimal(Funcoes.dbNull(dr, "Custo")), 2);
                            item.Descricao = Convert.ToString(dr["Descriçao"]);
                            item.Selecionado = item.CustoAntigo != item.Custo;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Fills items the same way as BuscarProdutosFornecedores, but matches against the Produtos
        /// table's own CodFabricante.
        /// </summary>
        private static void BuscarProdutos(List<CustoProduto> listaProdutos, string produtos, int empresa)
        {
            try
            {
                using (var cmd = new SqlCommand(SqlLocalizaProdutos(produtos), Funcoes.connBanco))
                {
                    cmd.Parameters.AddWithValue("@Empresa", empresa);

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var item = listaProdutos.Find(x => string.Equals(x.CodFabricante.TrimEnd(), dr["CodFabricante"].ToString().TrimEnd(), StringComparison.OrdinalIgnoreCase));
                            item.CodProduto = Convert.ToInt32(dr["CodProduto"]);
                            item.CustoAntigo = Math.Round(Convert.ToDecimal(Funcoes.dbNull(dr, "Custo")), 2);
                            item.Descricao = Convert.ToString(dr["Descriçao"]);
                            item.Selecionado = item.CustoAntigo != item.Custo;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        private static string SqlLocalizaProdutosFornecedores(string produtos)
        {
            // Expects a non-empty quoted list. It matches on the supplier code in
            // ProdutosFornecedores and reads the cost from LocalizaProdutos for stock type 1.
            var strSql = $@"SELECT lp.CodProduto, pf.CodFabricante, lp.Custo, p.Descriçao 
              FROM ProdutosFornecedores pf WITH(NOLOCK) 
              INNER JOIN LocalizaProdutos lp WITH(NOLOCK) ON (lp.CodProduto = pf.CodProduto)
              INNER JOIN Produtos p WITH(NOLOCK) ON (p.CodProduto = pf.CodProduto)
              WHERE CodEmpresa = @Empresa AND pf.CodFabricante IN ({produtos}) AND TipoEstoque = 1";
            return strSql;
        }

        private static string SqlLocalizaProdutos(string produtos)
        {
            // Same shape as the supplier query, but matches codes stored in
            // Produtos.CodFabricante.
            var strSql = $@"SELECT lp.CodProduto, p.CodFabricante, lp.Custo, p.Descriçao 
              FROM LocalizaProdutos lp WITH(NOLOCK) 
              INNER JOIN Produtos p WITH(NOLOCK) ON (p.CodProduto = lp.CodProduto)
              WHERE CodEmpresa = @Empresa AND p.CodFabricante IN ({produtos}) AND TipoEstoque = 1";
            return strSql;
        }

        private static string SqlAtualizaLocalizaProdutos(string strConciliadas, string strLog)
        {
            // Appends the log to EventosProduto on a new CRLF line prefixed with '-'. The log text
            // is inlined into a string literal, while the cost and product id stay parameters.
            var strSql = $@"UPDATE LocalizaProdutos 
                    SET Custo = @Custo, EventosProduto = CONCAT(EventosProduto, CHAR(13), CHAR(10), '-{strLog}')                                         
                WHERE CodEmpresa IN ({strConciliadas})  AND CodProduto = @CodProduto AND TipoEstoque = 1";

            return strSql;
        }

        private static string SqlAtualizaProdutos()
        {
            // Updates the product-level cost, without regard to company.
            return "UPDATE Produtos SET Custo = @Custo WHERE CodProduto = @CodProduto";
        }
    }
}
