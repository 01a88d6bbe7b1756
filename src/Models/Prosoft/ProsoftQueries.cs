/*
 * Builds SQL Server query text that turns Prosoft ledger, cash and invoice tables into accounting
 * entry rows for a date range and a set of companies. Each query method except
 * GetValidaEntidadeQuery first passes the caller's comma-separated company list through
 * ListaEmpresas and places the result inside an IN (...) clause. It writes the two dates as
 * yyyy-MM-dd literals in an inclusive BETWEEN. The query rows share a column layout of
 * CNPJEmpresa, Data, Debito, Credito, Valor, NumeroDocumento, Historico, ContaResultados and
 * CNPJParticipante, with CodCli or cash-account descriptions added by some queries. The class
 * holds no state and runs nothing; callers execute the returned strings. GetValidaEntidadeQuery
 * reads the CodEntidade 65 rows whose Descreve values GetRetencoesQuery uses as sub-account keys.
 */
using System;
using System.Linq;

namespace NorsaLor.Models.Prosoft
{
    /// <summary>
    /// Has no fields, so its methods can be called in any order and on a shared instance.
    /// </summary>
    public class ProsoftQueries
    {
        /// <summary>
        /// Returns payables issued (DataEmissão) in the range that are still open, or whose first
        /// returned movement has FormaPgto 'Avulso'. Debit is the result center's sub-account and
        /// credit is the supplier's export account.
        /// </summary>
        public string GetContasPagarLancadasQuery(DateTime dataIni, DateTime dataFim, string empresas)
        {
            // Normalizes the list before it is spliced into the IN clause; ToString("yyyy-MM-dd")
            // drops the time of day of both dates.
            empresas = ListaEmpresas(empresas);
            // The parentheses make the test (Pago = 0 And DataPagamento is null) Or Avulso, so a
            // paid bill still appears when its movement is Avulso. Rows with a null or zero
            // CentroResultados are excluded because they have no sub-account to debit.
            return @"Select
						(Select CGC from Empresas Where CodEmpresa = CP.Empresa) AS CNPJEmpresa,
						CP.DataEmissão	AS Data,
						(Select ContaExportacao From SubContas Where CodInterno = CP.CentroResultados) AS Debito,
						(Select ContaExportacao From Clientes where CodCliente = CP.Fornecedor) AS Credito,
						CP.ValorDuplicata Valor,
						Concat(Rtrim(Ltrim(CP.Número)), '-', RTrim(Ltrim(CP.Letra))) AS NumeroDocumento,
						Concat('LANÇAMENTO DUPLICATA ', Concat(Rtrim(Ltrim(CP.Número)), '-', RTrim(Ltrim(CP.Letra))), ' DE ', CP.Fornecedor, '-', (Select Nome From Clientes Where CodCliente = CP.Fornecedor)) AS Historico,
						CP.CentroResultados AS ContaResultados,
						(Select CGCCPF From Clientes Where CodCliente = CP.Fornecedor) as CNPJParticipante,
						CP.Fornecedor as CodCli
					From
						ContasPagar CP
					Where
						(CP.Pago = 0
						And DataPagamento is null
						Or (Select Top(1) FormaPgto from ContasMovimento Where Duplicata = CP.CodInterno) = 'Avulso')
						And CP.DataEmissão between '" + dataIni.ToString("yyyy-MM-dd") + "' and '" + dataFim.ToString("yyyy-MM-dd") + @"'
						And CP.Empresa in (" + empresas + @")
						And IsNull(CP.CentroResultados, 0) <> 0";
        }

        /// <summary>
        /// Returns payment movements of settled payables, one row per cash movement on the payment
        /// sheet, dated by the ContasMovimento movement date and credited to the cash account used.
        /// </summary>
        public string GetContasPagarLiquidadasQuery(DateTime dataIni, DateTime dataFim, string empresas)
        {
            // Same normalization as the other queries; an empty or blank list is passed through
            // unchanged.
            empresas = ListaEmpresas(empresas);
            // Because AND binds tighter than OR, the 957 check in the Debito CASE applies only to
            // RECIBO, and the DESCONTOS test on the complement (after CR, LF and tab are removed)
            // stands alone. A matching series or complement takes the sub-account of
            // mc.CentroResultados; anything else gets the literal 33. The Historico prefixes do
            // not mirror that list exactly. For example, Série 'salario' with center 100 is
            // debited to the sub-account but keeps the raw complement, because its prefix also
            // needs center 868. CSRF gets a prefix but falls to 33 for Debito. Valor reads Entrada
            // when Histórico is 86 and Saída otherwise. DISTINCT collapses duplicate rows that the
            // joins produce.
            return @"SELECT DISTINCT e.CGC AS CNPJEmpresa,
							 cm.DataMovimento AS Data,
							 CASE 
								WHEN UPPER(cp.Série) = 'IOF' 
								  OR UPPER(cp.Série) = 'TARIFA' 
								  OR UPPER(cp.Série) = 'FERIAS'
								  OR UPPER(cp.Série) = 'COFINS'
                                  OR UPPER(cp.Série) = 'ISSQN'
                                  OR UPPER(cp.Série) = 'PIS'
                                  OR UPPER(cp.Série) = 'PENSAO'
                                  OR UPPER(cp.Série) = 'PROLABORE'
                                  OR UPPER(cp.Série) = 'SALARIO'
                                  OR UPPER(cp.Série) = 'RESCISAO'
                                  OR UPPER(cp.Série) = 'SINDICATO'
                                  OR UPPER(cp.Série) = 'INSS'
                                  OR UPPER(cp.Série) = 'IRRF'
                                  OR UPPER(cp.Série) = 'FGTS'
                                  OR UPPER(cp.Série) = 'RECIBO' AND mc.CentroResultados = 957
                                  OR RTRIM(LTRIM(REPLACE(REPLACE(REPLACE(mc.Complemento, CHAR(13), ''), CHAR(10), ''), CHAR(9), ''))) LIKE 'DESCONTOS%'
								THEN (SELECT ContaExportacao FROM SubContas WHERE CodInterno = mc.CentroResultados)
								--ELSE (SELECT ContaExportacao FROM Clientes WHERE CodCliente = cp.Fornecedor)
                                ELSE 33
							 END AS Debito, 
							 (SELECT ContaExportacao FROM ContasCaixa WHERE CodCaixa = mc.Caixa) AS Credito,
							 CASE WHEN mc.Histórico = 86 THEN mc.Entrada 
									 ELSE mc.Saída
							 END AS Valor,
							 CONCAT(RTRIM(LTRIM(cp.Número)), '-', RTRIM(LTRIM(cp.Letra))) AS NumeroDocumento,
							 CASE 
								WHEN UPPER(cp.Série) = 'FERIAS' THEN CONCAT('REF FERIAS', ' ', RTRIM(LTRIM(mc.Complemento)))
								WHEN UPPER(cp.Série) = 'COFINS' THEN CONCAT('REF COFINS', ' ', RTRIM(LTRIM(mc.Complemento)))
                                WHEN UPPER(cp.Série) = 'ISSQN' THEN CONCAT('REF ISS', ' ', RTRIM(LTRIM(mc.Complemento)))
                                WHEN UPPER(cp.Série) = 'PIS' THEN CONCAT('REF PIS', ' ', RTRIM(LTRIM(mc.Complemento)))
                                WHEN UPPER(cp.Série) = 'PENSAO' THEN CONCAT('REF PENSÃO', ' ', RTRIM(LTRIM(mc.Complemento)))
                                WHEN UPPER(cp.Série) = 'PROLABORE' AND mc.CentroResultados = 965 THEN CONCAT('REF PRO-LABORE', ' ', RTRIM(LTRIM(mc.Complemento)))
								WHEN UPPER(cp.Série) = 'RESCISAO' THEN CONCAT('REF RESCISÕES', ' ', RTRIM(LTRIM(mc.Complemento)))
								WHEN UPPER(cp.Série) = 'SALARIO' AND mc.CentroResultados = 868 THEN CONCAT('REF SALARIO', ' ', RTRIM(LTRIM(mc.Complemento)))
                                WHEN UPPER(cp.Série) = 'INSS' THEN CONCAT('REF INSS', ' ', RTRIM(LTRIM(mc.Complemento)))
                                WHEN UPPER(cp.Série) = 'IRRF' THEN CONCAT('REF IRRF', ' ', RTRIM(LTRIM(mc.Complemento)))
                                WHEN UPPER(cp.Série) = 'FGTS' THEN CONCAT('REF FGTS', ' ', RTRIM(LTRIM(mc.Complemento)))
                                WHEN UPPER(cp.Série) = 'RECIBO' AND mc.CentroResultados = 957 THEN CONCAT('REF VALE-TRANSPORTE', ' ', RTRIM(LTRIM(mc.Complemento)))
                                WHEN UPPER(cp.Série) = 'CSRF' THEN CONCAT('REF CSRF', ' ', RTRIM(LTRIM(mc.Complemento)))
								ELSE mc.Complemento
							 END AS Historico, 
							 mc.CentroResultados AS ContaResultados,	
							 c.CGCCPF AS CNPJParticipante,
							 cp.Fornecedor AS CodCli,
							 (SELECT Descreve FROM ContasCaixa WHERE CodCaixa = mc.Caixa) AS DescCaixa
					 FROM MovimentoCaixa mc
					 INNER JOIN ContasMovimento cm ON (cm.PlanílhaCaixa = mc.Planílha)
					 INNER JOIN ContasPagar cp ON (cp.CodInterno = cm.Duplicata)
					 LEFT JOIN Empresas e ON (e.CodEmpresa = cp.Empresa)
					 LEFT JOIn Clientes c ON (c.CodCliente = cp.Fornecedor)
					 WHERE cm.RecPag = 'P'
					   AND cp.Pago = 1
					   AND cp.DataPagamento IS NOT NULL
					   AND cm.DataMovimento BETWEEN '" + dataIni.ToString("yyyy-MM-dd") + "' and '" + dataFim.ToString("yyyy-MM-dd") + @"'
					   AND cp.Empresa IN (" + empresas + @")
					   AND ISNULL(mc.Caixa, 0) <> 0
					   AND ISNULL(mc.CentroResultados, 0) <> 0";
        }

        /// <summary>
        /// Mirror of GetContasPagarLancadasQuery for receivables: the client's export account is
        /// debited and the result center's sub-account is credited. It uses the same open-or-Avulso
        /// rule and the same issue-date range.
        /// </summary>
        public string GetContasReceberLancadasQuery(DateTime dataIni, DateTime dataFim, string empresas)
        {
            // Normalizes the company list for the IN clause below.
            empresas = ListaEmpresas(empresas);
            // As in the payable version, the parentheses group (Pago = 0 And DataPagamento is
            // null) and OR it with the Avulso check on the first returned movement. The
            // unqualified DataPagamento resolves to CR, the only table in FROM.
            return @"Select
						(Select CGC from Empresas Where CodEmpresa = CR.Empresa) AS CNPJEmpresa,
						CR.DataEmissão Data,
						(Select ContaExportacao From Clientes where CodCliente = CR.Cliente) AS Debito,
						(Select ContaExportacao From SubContas Where CodInterno = CR.CentroResultados) AS Credito,
						CR.ValorDuplicata Valor,
						Concat(Rtrim(Ltrim(CR.Número)), '-', RTrim(Ltrim(CR.Letra))) AS NumeroDocumento,
						Concat('LANÇAMENTO DUPLICATA ', Concat(Rtrim(Ltrim(CR.Número)), '-', RTrim(Ltrim(CR.Letra))), ' DE ', CR.Cliente, '-', (Select Nome From Clientes Where CodCliente = CR.Cliente)) AS Historico,
						CR.CentroResultados AS ContaResultados,
						(Select CGCCPF From Clientes Where CodCliente = CR.Cliente) as CNPJParticipante,
						CR.Cliente as CodCli
					From
						ContasReceber CR
					Where
						(CR.Pago = 0
						And DataPagamento is null 
						Or (Select Top(1) FormaPgto from ContasMovimento Where Duplicata = CR.CodInterno) = 'Avulso')
						And CR.DataEmissão between '" + dataIni.ToString("yyyy-MM-dd") + "' and '" + dataFim.ToString("yyyy-MM-dd") + @"'
						And CR.Empresa in (" + empresas + @")
						And IsNull(CR.CentroResultados, 0) <> 0";
        }

        /// <summary>
        /// Returns receipt movements of settled receivables, excluding Avulso movements, debited to
        /// the cash account of each cash movement on the receipt sheet.
        /// </summary>
        public string GetContasReceberLiquidadasQuery(DateTime dataIni, DateTime dataFim, string empresas)
        {
            // Normalizes the company list for the IN clause below.
            empresas = ListaEmpresas(empresas);
            // Credit is the movement center's sub-account only when the cleaned complement starts
            // with DESCONTOS or JUROS; otherwise it is the literal 15. The 'REF DESCONTO' prefix
            // tests the cash account's export (cc) for 416 but the client's export (c) for 471.
            // The last filter drops the center configured as the unit's tariff history
            // (DadosEntidades 18/'Tarifas'), which GetContasReceberTarifasQuery returns instead.
            // For a unit with no such entry the subquery yields NULL, the <> test is not true, and
            // none of that unit's rows pass. The trailing CodInterno and PlanílhaCaixa columns
            // make DISTINCT keep one row per movement.
            return @"SELECT DISTINCT e.CGC AS CNPJEmpresa,
							cm.DataMovimento AS Data,
							cc.ContaExportacao AS Debito,
							CASE 
							WHEN 
								RTRIM(LTRIM(REPLACE(REPLACE(REPLACE(mc.Complemento, CHAR(13), ''), CHAR(10), ''), CHAR(9), ''))) LIKE 'DESCONTOS%'
								OR RTRIM(LTRIM(REPLACE(REPLACE(REPLACE(mc.Complemento, CHAR(13), ''), CHAR(10), ''), CHAR(9), ''))) LIKE 'JUROS%'
							THEN (SELECT ContaExportacao FROM SubContas WHERE CodInterno = mc.CentroResultados)
							ELSE 15
							END AS Credito, 
							mc.Entrada AS Valor,
							CONCAT(RTRIM(LTRIM(CR.Número)), '-', RTRIM(LTRIM(CR.Letra))) AS NumeroDocumento,
							CASE WHEN cc.ContaExportacao = '416' OR c.ContaExportacao = '471' THEN CONCAT('REF DESCONTO', ' ', RTRIM(LTRIM(mc.Complemento)))
								ELSE mc.Complemento
							END AS Historico,
							mc.CentroResultados AS ContaResultados,
							c.CGCCPF AS CNPJParticipante,
							cr.Cliente AS CodCli,
							cc.Descreve AS DescCaixa,
							cr.CodInterno,
							mc.CodInterno,
							cm.PlanílhaCaixa
						FROM MovimentoCaixa mc
						INNER JOIN ContasMovimento cm ON (cm.PlanílhaCaixa = mc.Planílha)
						INNER JOIN ContasReceber cr ON (cr.CodInterno = cm.Duplicata)
						LEFT JOIN Empresas e ON (e.CodEmpresa = cr.Empresa)
						LEFT JOIN Clientes c ON (c.CodCliente = cr.Cliente)
						LEFT JOIN ContasCaixa cc ON (cc.CodCaixa = mc.Caixa)
						WHERE cm.RecPag = 'R'
						AND cm.FormaPgto <> 'Avulso'
						AND cr.Pago = 1
						AND cr.DataPagamento IS NOT NULL
						AND cm.DataMovimento BETWEEN '" + dataIni.ToString("yyyy-MM-dd") + "' AND '" + dataFim.ToString("yyyy-MM-dd") + @"'
						AND cr.Empresa  IN (" + empresas + @")
						AND ISNULL(mc.CentroResultados, 0) <> 0
						AND mc.CentroResultados <> (SELECT hc.CentroResultados
													FROM HistóricosCaixa hc
													INNER JOIN DadosEntidades de ON (hc.CodHistórico = de.Descreve 
							   	 												AND de.CodEntidade = 18 
																				AND de.Codigo = 'Tarifas') 
													WHERE de.Unidade = e.Unidade)";
        }

        /// <summary>
        /// Returns bank-tariff cash movements attached to receivable sheets. It debits the tariff
        /// center's sub-account and credits the cash account for the Saída amount.
        /// </summary>
        public string GetContasReceberTarifasQuery(DateTime dataIni, DateTime dataFim, string empresas)
        {
            // Normalizes the company list for the IN clause below.
            empresas = ListaEmpresas(empresas);
            // The CentroTarifas derived table lists, per unit, the centers of histories named by
            // DadosEntidades 18/'Tarifas' with their sub-account export. Joining on both center
            // and E.Unidade keeps a tariff center configured for one unit from matching another
            // unit's movements. Eliminated movements are skipped. Unlike the settled query there
            // is no Pago test, so tariffs on unpaid bills appear as well.
            return @"Select
						E.CGC CNPJEmpresa,
						CM.DataMovimento Data,
						CentroTarifas.ContaExportacao Debito, 
						(Select ContaExportacao From ContasCaixa where CodCaixa = M.Caixa) Credito,
						M.Saída Valor,
						Concat(Rtrim(Ltrim(CR.Número)), '-', RTrim(Ltrim(CR.Letra))) NumeroDocumento,
						M.Complemento AS Historico,
						CentroTarifas.CentroResultados AS ContaResultados,
						(Select CGCCPF From Clientes where CodCliente = CR.Cliente) AS CNPJParticipante,
						(Select Descreve From ContasCaixa Where CodCaixa = M.Caixa) AS DescContaCaixa,
						CR.Cliente as CodCli
					From
						ContasMovimento CM
						Inner Join ContasReceber CR on CR.CodInterno = CM.Duplicata
						Inner Join MovimentoCaixa M On M.Planílha = CM.PlanílhaCaixa
						Inner Join Empresas E On E.CodEmpresa = CR.Empresa
						Inner Join (Select
										HC.CentroResultados,
										(Select ContaExportacao From SubContas Where CodInterno = HC.CentroResultados) ContaExportacao,
										DE.Unidade Unidade
									From
										HistóricosCaixa HC
										Inner Join DadosEntidades DE On HC.CodHistórico = DE.Descreve and DE.CodEntidade = 18 and DE.Codigo = 'Tarifas') AS CentroTarifas On M.CentroResultados = CentroTarifas.CentroResultados and CentroTarifas.Unidade = E.Unidade
					Where
						CM.RecPag = 'R'
						and M.Eliminado = 0
						And CM.DataMovimento between '" + dataIni.ToString("yyyy-MM-dd") + "' and '" + dataFim.ToString("yyyy-MM-dd") + @"'
						And CR.Empresa in (" + empresas + @")";
        }

        /// <summary>
        /// Returns interest received on settled receivables. The amount, cash account and center
        /// come from the non-eliminated cash movements whose complement starts with JUROS on the
        /// bill's receipt sheet.
        /// </summary>
        public string GetContasReceberJurosQuery(DateTime dataIni, DateTime dataFim, string empresas)
        {
            // Normalizes the company list; it is spliced twice, into the CTE and the outer query.
            empresas = ListaEmpresas(empresas);
            // In the CTE, when a sheet has more than one JUROS line, each value is first taken
            // from lines whose complement contains the bill's Número-Letra (untrimmed). If none
            // match, SUM or TOP gives NULL and ISNULL falls back to all JUROS lines on the sheet.
            // Example: lines 'JUROS 123-A' for 10 and 'JUROS 124-B' for 5 give 10 for bill 123-A,
            // while a bill named in neither gets 15. A sheet with no JUROS line leaves Caixa NULL,
            // and the final ISNULL(m.Caixa, 0) <> 0 drops that bill. TOP(1) has no ORDER BY, so
            // which qualifying line supplies Caixa and CentroResultados is left to the server.
            return @"WITH Movimentacoes AS
					(
						SELECT cr.CodInterno AS CodInternoDuplicata,
								CASE 
									WHEN (SELECT COUNT(1) FROM MovimentoCaixa WHERE Planílha = cm.PlanílhaCaixa AND Eliminado = 0 AND Complemento LIKE 'JUROS%') > 1
									THEN ISNULL((SELECT SUM(Entrada) FROM MovimentoCaixa WHERE Planílha = cm.PlanílhaCaixa AND Complemento LIKE CONCAT('%',cr.Número, '-', cr.Letra, '%') AND Eliminado = 0 AND Complemento LIKE 'JUROS%'),
										(SELECT SUM(Entrada) FROM MovimentoCaixa WHERE Planílha = cm.PlanílhaCaixa AND Eliminado = 0 AND Complemento LIKE 'JUROS%'))
									ELSE (SELECT SUM(Entrada) FROM MovimentoCaixa WHERE Planílha = cm.PlanílhaCaixa AND Eliminado = 0 AND Complemento LIKE 'JUROS%') 
								END AS Valor,
								CASE 
									WHEN (SELECT COUNT(1) FROM MovimentoCaixa WHERE Planílha = cm.PlanílhaCaixa AND Eliminado = 0 AND Complemento  LIKE 'JUROS%') > 1
									THEN ISNULL((SELECT TOP(1) Caixa FROM MovimentoCaixa WHERE Planílha = cm.PlanílhaCaixa AND Complemento LIKE CONCAT('%',cr.Número, '-', cr.Letra, '%') AND Eliminado = 0 AND Complemento LIKE 'JUROS%'), 
										(SELECT TOP(1) Caixa FROM MovimentoCaixa WHERE Planílha = cm.PlanílhaCaixa AND Eliminado = 0 AND Complemento  LIKE 'JUROS%'))
									ELSE (SELECT TOP(1) Caixa FROM MovimentoCaixa WHERE Planílha = cm.PlanílhaCaixa AND Eliminado = 0 AND Complemento  LIKE 'JUROS%')
									END AS Caixa,
								CASE
									WHEN (SELECT COUNT(1) FROM MovimentoCaixa WHERE Planílha = cm.PlanílhaCaixa AND Eliminado = 0 AND Complemento  LIKE 'JUROS%') > 1
									THEN ISNULL((SELECT TOP(1) CentroResultados FROM MovimentoCaixa WHERE Planílha = cm.PlanílhaCAixa AND Complemento LIKE CONCAT('%',cr.Número, '-', cr.Letra, '%') AND Eliminado = 0 AND Complemento LIKE 'JUROS%'),
										(SELECT TOP(1) CentroResultados FROM MovimentoCaixa WHERE Planílha = cm.PlanílhaCaixa AND Eliminado = 0 AND Complemento LIKE 'JUROS%'))
									ELSE (SELECT TOP(1) CentroResultados FROM MovimentoCaixa WHERE Planílha = cm.PlanílhaCaixa AND Eliminado = 0 AND Complemento LIKE 'JUROS%') 
								END AS CentroResultados
						FROM ContasMovimento cm
						INNER JOIN ContasReceber cr ON (cr.CodInterno = cm.Duplicata)
						WHERE cm.RecPag = 'R' 
						  AND cm.DataMovimento BETWEEN '" + dataIni.ToString("yyyy-MM-dd") + "' AND '" + dataFim.ToString("yyyy-MM-dd") + @"'
						  AND cr.Empresa IN (" + empresas + @")
					)

					SELECT e.CGC AS CNPJEmpresa,
						   cm.DataMovimento AS Data,
						   cc.ContaExportacao AS Debito,
						   (SELECT ContaExportacao FROM SubContas WHERE CodInterno = m.CentroResultados) AS Credito,
						   m.Valor,
						   CONCAT(RTRIM(LTRIM(CR.Número)), '-', RTRIM(LTRIM(CR.Letra))) AS NumeroDocumento,
						   CONCAT('JUROS - DUPL ', CONCAT(RTRIM(LTRIM(cr.Número)), '-', RTRIM(LTRIM(cr.Letra))), ' DE ', cr.Cliente, '-', c.Nome) AS Historico,
						   m.CentroResultados AS ContaResultados,
						   c.CGCCPF AS CNPJParticipante,
						   cr.Cliente AS CodCli,
						   cc.Descreve AS DescCaixa
					FROM ContasMovimento cm
					INNER JOIN ContasReceber cr ON (cr.CodInterno = cm.Duplicata)
					INNER JOIN Movimentacoes m ON (m.CodInternoDuplicata = cr.CodInterno)
					LEFT JOIN Empresas e ON (e.CodEmpresa = cr.Empresa)
					LEFT JOIN Clientes c ON (c.CodCliente = cr.Cliente)
					LEFT JOIN ContasCaixa cc ON (cc.CodCaixa = m.Caixa)
					WHERE cm.RecPag = 'R'
						AND cr.Pago = 1
						AND cr.DataPagamento IS NOT NULL
						AND cm.DataMovimento BETWEEN '" + dataIni.ToString("yyyy-MM-dd") + "' AND '" + dataFim.ToString("yyyy-MM-dd") + @"'
						AND cr.Empresa IN (" + empresas + @")
						AND ISNULL(m.Caixa, 0) <> 0";
        }

        /// <summary>
        /// Returns product lines of incoming invoices whose CFOPProduto is in the listed set. The
        /// product value is debited to the invoice's competência center and credited to the
        /// supplier's export account.
        /// </summary>
        public string GetDanfeProductsQuery(DateTime dataIni, DateTime dataFim, string empresas)
        {
            // Normalizes the company list; the IN test here compares against NFSE.Empresa cast to
            // varchar.
            empresas = ListaEmpresas(empresas);
            // Valor is Compra times Entrada for each stock line, e.g. 2.5 × 4 = 10, and only lines
            // with Entrada > 0 qualify. NEC keeps non-eliminated CaixaCompetência rows, and the
            // inner join emits a stock line once per such row on the invoice's sheet. The inner
            // join to Produtos limits output to lines whose product exists. The final literal
            // closes the range with a plain string, as nothing follows it.
            return @"Select
						(Select CGC from Empresas Where CodEmpresa = NFSE.Empresa) AS CNPJEmpresa,
						NFSE.DataEmissão AS Data,
						(Select ContaExportacao From SubContas Where CodInterno = NEC.CentroResultado) AS Debito,
						(Select ContaExportacao from Clientes Where CodCliente = NFSE.CodFornecedor) AS Credito,
						(E.Compra * E.Entrada) AS Valor,
						NFSE.NotaFiscal as NumeroDocumento,
						Concat('PRODUTO ',
							(Select Descriçao from Produtos Where Produtos.CodProduto = E.CodProduto), ' - ',
							' REF NOTA FISCAL ',
							Ltrim(Rtrim(NFSE.NotaFiscal)), '-',
							LTrim(RTrim(NFSE.Serie)),  '/ ', 
							NFSE.CodFornecedor, '-', 
							(Select Nome From Clientes Where CodCliente = NFSE.CodFornecedor), ' - ', 
							NFSE.Observações) AS Historico,
						NEC.CentroResultado AS ContaResultados,
						(Select CGCCPF from Clientes Where CodCliente = NFSE.CodFornecedor) AS CNPJParticipante,
						NFSE.CodFornecedor as CodCli
					From 
						EstoqueMovimento E
						Inner Join Produtos P On E.CodProduto = P.CodProduto
						Inner Join NotasFiscaisEntrada NFSE On NFSE.Planilha = E.Planílha
						Inner Join (Select Planílha, 
										CentroResultado
									From 
										CaixaCompetência 
									Where IsNull(Eliminado, 0) = 0) As NEC On NFSE.Planilha = NEC.Planílha
					Where
						E.Entrada > 0
						And E.CFOPProduto in (1407, 2407, 1556, 2556, 1653, 2653)
						And Cast(NFSE.Empresa as Varchar(Max)) in (" + empresas + @")
						And NFSE.DataEmissão between '" + dataIni.ToString("yyyy-MM-dd") + "' and '" + dataFim.ToString("yyyy-MM-dd") + "'";
        }

        /// <summary>
        /// Returns the rental amount (Locação &gt; 0) of active ('A') outgoing invoices as entries
        /// with fixed debit and credit codes.
        /// </summary>
        public string GetLocacoesQuery(DateTime dataIni, DateTime dataFim, string empresas)
        {
            // Normalizes the company list for the varchar-cast IN test below.
            empresas = ListaEmpresas(empresas);
            // NumeroDocumento is the issue year followed by the result of dbo.fn_zeros on the
            // invoice number, and Historico reuses the same expression. ContaResultados takes the
            // company's CentroResultadosClienteLocado and switches to the unit's value when the
            // company's is null or 0.
            return @"Select
						(Select CGC From Empresas where CodEmpresa = NFS.Empresa) AS CNPJEmpresa,
						NFS.DataEmissão AS Data,
						'00015' AS Debito, --Valor fixo no Service
						'415' AS Credito, --Valor fixo no Service,
						NFS.Locação AS Valor,
						(Cast(Year(DataEmissão) As Nvarchar) + dbo.fn_zeros(NúmeroNota,10)) AS NumeroDocumento,
						Concat('VL. LOCACAO CFC.REC.N. ', Cast(Year(DataEmissão) As Nvarchar) + dbo.fn_zeros(NúmeroNota,10), ' - ', NFS.Cliente, '-', NFS.NomeCliente) as Historico,
						CASE
							When (Select IsNull(CentroResultadosClienteLocado, 0) From Empresas Where CodEmpresa = E.CodEmpresa) = 0
							Then (Select CentroResultadosClienteLocado From Unidades Where CodUnidade = E.Unidade)
							Else (Select CentroResultadosClienteLocado From Empresas Where Codempresa = E.CodEmpresa)
						End AS ContaResultados,
						(Select CGCCPF From Clientes where CodCliente = NFS.Cliente) as CNPJParticipante,
						NFS.Cliente as CodCli
					From 
						NotasFiscaisSaída NFS
						Left Join Empresas E On NFS.Empresa = E.CodEmpresa
					Where
						NFS.Status = 'A'
						And IsNull(NFS.Locação, 0) > 0
						And NFS.DataEmissão between '" + dataIni.ToString("yyyy-MM-dd") + "' and '" + dataFim.ToString("yyyy-MM-dd") + @"'
						And Cast(NFS.Empresa as Varchar(Max)) in (" + empresas + @")";
        }

        /// <summary>
        /// Returns competência amounts of incoming invoices with CFOP 9999 or 1999, debited to the
        /// competência center's sub-account against a fixed credit code.
        /// </summary>
        public string Get1999Query(DateTime dataIni, DateTime dataFim, string empresas)
        {
            // Normalizes the company list for the varchar-cast IN test below.
            empresas = ListaEmpresas(empresas);
            // In Historico, '-' + Serie uses +, so a NULL Serie makes that piece NULL and CONCAT
            // drops both dash and series. ContaResultados tries, in order, the competência center,
            // the ContasPagar center for the sheet, and the ContasPagarAgrupadas center, stopping
            // at the first non-zero one, with '191' when all are zero. Each fallback is a scalar
            // subquery, so it expects at most one row per sheet. Valor is the competência row's
            // Saída, one output row per non-eliminated row on the sheet.
            return @"Select
						(Select CGC from Empresas Where CodEmpresa = NFSE.Empresa) AS CNPJEmpresa,
						NFSE.DataEmissão AS Data,
						(Select ContaExportacao From SubContas Where CodInterno = NEC.CentroResultado) AS Debito,
						'00033' AS Credito, --Valor fixo na regra do Service
						NEC.ValorCentroResultado Valor,
						NFSE.NotaFiscal as NumeroDocumento,
						Concat('REF NOTA FISCAL ', Ltrim(Rtrim(NFSE.NotaFiscal)), '-' + LTrim(RTrim(NFSE.Serie)), '/ ', NFSE.CodFornecedor, '-', (Select Nome From Clientes Where CodCliente = NFSE.CodFornecedor), ' - ', NFSE.Observações) as Historico,
						Case
							When IsNull(NEC.CentroResultado, 0) = 0
							Then Case
									When (Select IsNull(CentroResultado, 0) From ContasPagar Where Planílha = NFSE.Planilha) = 0 
									Then Case 
											When (Select IsNull(CentroResultados, 0) From ContasPagarAgrupadas Where Planílha = NFSE.Planilha) = 0
											Then '191' --Caso não seja possível buscar de nenhum local, a conta de resultado é fixa no 191 (conforme regra do Service)
											Else (Select CentroResultados From ContasPagarAgrupadas Where Planílha = NFSE.Planilha)
										  End
									Else (Select CentroResultados from ContasPagar Where Planílha = NFSE.Planilha)
								 End
							Else NEC.CentroResultado
						END as ContaResultados,
						(Select CGCCPF from Clientes Where CodCliente = NFSE.CodFornecedor) AS CNPJParticipante,
						NFSE.CodFornecedor as CodCli
					From 
						NotasFiscaisEntrada NFSE
						Inner Join (Select Planílha, 
											CentroResultado, 
											Saída as ValorCentroResultado 
										From 
											CaixaCompetência 
										Where IsNull(Eliminado, 0) = 0) As NEC On NFSE.Planilha = NEC.Planílha
					Where
						NFSE.CFOP in (9999, 1999) 
						And Cast(NFSE.Empresa as Varchar(Max)) in (" + empresas + @")
						And NFSE.DataEmissão between '" + dataIni.ToString("yyyy-MM-dd") + "' and '" + dataFim.ToString("yyyy-MM-dd") + "'";
        }

        /// <summary>
        /// Returns one entry per withheld tax on active outgoing invoices. The six blocks (ISS,
        /// INSS, IRPF, PIS, COFINS, CSLL) are joined with UNION ALL, and each keeps only invoices
        /// whose D flag for that tax is non-zero and whose withheld value is positive.
        /// </summary>
        public string GetRetencoesQuery(DateTime dataIni, DateTime dataFim, string empresas)
        {
            // Normalizes the company list; the same text is spliced into all six blocks.
            empresas = ListaEmpresas(empresas);
            // In each block, the DadosEntidades 65 row for the tax supplies Descreve. That value
            // is both the SubContas key whose export account is debited and the ContaResultados
            // column. GetValidaEntidadeQuery reads the same six rows. NumeroDocumento uses the
            // NFS-e number from an active RPS matching the invoice number and series. When no RPS
            // matches, the subquery is NULL, NULL <> '' is not true, and the invoice number is
            // used instead. UNION ALL takes column names from the first (ISS) block, so the blocks
            // must keep the same column order.
            return @"/*ISS*/
					Select
						(Select CGC From Empresas where CodEmpresa = NFS.Empresa) AS CNPJEmpresa,
						NFS.DataEmissão AS Data,
						(Select ContaExportacao from SubContas Where CodInterno = (Select Descreve From DadosEntidades Where CodEntidade = 65 and Codigo='ISS')) AS Debito,
						'00015' AS Credito, --Valor fixo no Service
						NFS.VISS AS Valor,
						Case
							When (Select Top (1) IsNull(Cast(NumeroNFSe as Varchar(Max)), '') From RPS Where NumeroRPS = NFS.NúmeroNota and SerieRPS = NFS.Série and StatusRPS = 'A') <> ''
							Then (Select Top (1) Cast(NumeroNFSe as Varchar(Max)) From RPS Where NumeroRPS = NFS.NúmeroNota and SerieRPS = NFS.Série and StatusRPS = 'A')
							Else NFS.NúmeroNota
						End AS NumeroDocumento,
						Concat('VL. ISS RETIDO NF ', Ltrim(Rtrim(NúmeroNota)), '-', NFS.Série, ' - ', NFS.Cliente, '-', NFS.NomeCliente) as Historico,
						(Select Descreve From DadosEntidades Where CodEntidade = 65 and Codigo='ISS') AS ContaResultados,
						(Select CGCCPF From Clientes where CodCliente = NFS.Cliente) as CNPJParticipante,
						NFS.Cliente as CodCli
					From 
						NotasFiscaisSaída NFS
					Where
						NFS.Status = 'A'
						And (IsNull(NFS.DISS, 0) <> 0
							And NFS.VISS > 0)
						And NFS.DataEmissão between '" + dataIni.ToString("yyyy-MM-dd") + "' and '" + dataFim.ToString("yyyy-MM-dd") + @"'
						And Cast(NFS.Empresa as Varchar(Max)) in (" + empresas + @")
						
					UNION ALL

					/*INSS*/
					Select
						(Select CGC From Empresas where CodEmpresa = NFS.Empresa) AS CNPJEmpresa,
						NFS.DataEmissão AS Data,
						(Select ContaExportacao From SubContas Where CodInterno = (Select IsNull(Descreve, '') From DadosEntidades Where CodEntidade = 65 and Codigo='INSS')) AS Debito,
						'00015' AS Credito, --Valor fixo no Service
						NFS.VINSS AS Valor,
						Case
							When (Select Top (1) IsNull(Cast(NumeroNFSe as Varchar(Max)), '') From RPS Where NumeroRPS = NFS.NúmeroNota and SerieRPS = NFS.Série and StatusRPS = 'A') <> ''
							Then (Select Top (1) Cast(NumeroNFSe as Varchar(Max)) From RPS Where NumeroRPS = NFS.NúmeroNota and SerieRPS = NFS.Série and StatusRPS = 'A')
							Else NFS.NúmeroNota
						End AS NumeroDocumento,
						Concat('VL. INSS RETIDO NF ', Ltrim(Rtrim(NúmeroNota)), '-', NFS.Série, ' - ', NFS.Cliente, '-', NFS.NomeCliente) as Historico,
						(Select IsNull(Descreve, '') From DadosEntidades Where CodEntidade = 65 and Codigo='INSS') AS ContaResultados,
						(Select CGCCPF From Clientes where CodCliente = NFS.Cliente) as CNPJParticipante,
						NFS.Cliente as CodCli
					From 
						NotasFiscaisSaída NFS
					Where
						NFS.Status = 'A'
						And (IsNull(NFS.DINSS, 0) <> 0
							And NFS.VINSS > 0)
						And NFS.DataEmissão between '" + dataIni.ToString("yyyy-MM-dd") + "' and '" + dataFim.ToString("yyyy-MM-dd") + @"'
						And Cast(NFS.Empresa as Varchar(Max)) in (" + empresas + @")

					UNION ALL

					/*IRPF*/
					Select
						(Select CGC From Empresas where CodEmpresa = NFS.Empresa) AS CNPJEmpresa,
						NFS.DataEmissão AS Data,
						(Select ContaExportacao From SubContas Where CodInterno = (Select IsNull(Descreve, '') From DadosEntidades Where CodEntidade = 65 and Codigo='IRPF')) AS Debito,
						'00015' AS Credito, --Valor fixo no Service
						NFS.VIRPF AS Valor,
						Case 
							When (Select Top (1) IsNull(Cast(NumeroNFSe as Varchar(Max)), '') From RPS Where NumeroRPS = NFS.NúmeroNota and SerieRPS = NFS.Série and StatusRPS = 'A') <> ''
							Then (Select Top (1) Cast(NumeroNFSe as Varchar(Max)) From RPS Where NumeroRPS = NFS.NúmeroNota and SerieRPS = NFS.Série and StatusRPS = 'A')
							Else NFS.NúmeroNota
						End AS NumeroDocumento,
						Concat('VL. IRRF RETIDO NF ', Ltrim(Rtrim(NúmeroNota)), '-', NFS.Série, ' - ', NFS.Cliente, '-', NFS.NomeCliente) as Historico,
						(Select IsNull(Descreve, '') From DadosEntidades Where CodEntidade = 65 and Codigo='IRPF') AS ContaResultados,
						(Select CGCCPF From Clientes where CodCliente = NFS.Cliente) as CNPJParticipante,
						NFS.Cliente as CodCli
					From 
						NotasFiscaisSaída NFS
					Where
						NFS.Status = 'A'
						And (IsNull(NFS.DIRPF, 0) <> 0
							And NFS.VIRPF > 0)
						And NFS.DataEmissão between '" + dataIni.ToString("yyyy-MM-dd") + "' and '" + dataFim.ToString("yyyy-MM-dd") + @"'
						And Cast(NFS.Empresa as Varchar(Max)) in (" + empresas + @")
			
					UNION ALL

					/*PIS*/
					Select
						(Select CGC From Empresas where CodEmpresa = NFS.Empresa) AS CNPJEmpresa,
						NFS.DataEmissão AS Data,
						(Select ContaExportacao From SubContas Where CodInterno = (Select IsNull(Descreve, '') From DadosEntidades Where CodEntidade = 65 and Codigo='PIS')) AS Debito,
						'00015' AS Credito, --Valor fixo no Service
						NFS.VPIS AS Valor,
						Case
							When (Select Top (1) IsNull(Cast(NumeroNFSe as Varchar(Max)), '') From RPS Where NumeroRPS = NFS.NúmeroNota and SerieRPS = NFS.Série and StatusRPS = 'A') <> ''
							Then (Select Top (1) Cast(NumeroNFSe as Varchar(Max)) From RPS Where NumeroRPS = NFS.NúmeroNota and SerieRPS = NFS.Série and StatusRPS = 'A')
							Else NFS.NúmeroNota
						End AS NumeroDocumento,
						Concat('VL. PIS RETIDO NF ', Ltrim(Rtrim(NúmeroNota)), '-', NFS.Série, ' - ', NFS.Cliente, '-', NFS.NomeCliente) as Historico,
						(Select IsNull(Descreve, '') From DadosEntidades Where CodEntidade = 65 and Codigo='PIS') AS ContaResultados,
						(Select CGCCPF From Clientes where CodCliente = NFS.Cliente) as CNPJParticipante,
						NFS.Cliente as CodCli
					From 
						NotasFiscaisSaída NFS
					Where
						NFS.Status = 'A'
						And (IsNull(NFS.DPIS, 0) <> 0
							And NFS.VPIS > 0)
						And NFS.DataEmissão between '" + dataIni.ToString("yyyy-MM-dd") + "' and '" + dataFim.ToString("yyyy-MM-dd") + @"'
						And Cast(NFS.Empresa as Varchar(Max)) in (" + empresas + @")

					UNION ALL

					/*COFINS*/
					Select
						(Select CGC From Empresas where CodEmpresa = NFS.Empresa) AS CNPJEmpresa,
						NFS.DataEmissão AS Data,
						(Select ContaExportacao From SubContas Where CodInterno = (Select IsNull(Descreve, '') From DadosEntidades Where CodEntidade = 65 and Codigo='COFINS')) AS Debito,
						'00015' AS Credito, --Valor fixo no Service
						NFS.VCOFINS AS Valor,
						Case 
							When (Select Top (1) IsNull(Cast(NumeroNFSe as Varchar(Max)), '') From RPS Where NumeroRPS = NFS.NúmeroNota and SerieRPS = NFS.Série and StatusRPS = 'A') <> ''
							Then (Select Top (1) Cast(NumeroNFSe as Varchar(Max)) From RPS Where NumeroRPS = NFS.NúmeroNota and SerieRPS = NFS.Série and StatusRPS = 'A')
							Else NFS.NúmeroNota
						End AS NumeroDocumento,
						Concat('VL. COFINS RETIDO NF ', Ltrim(Rtrim(NúmeroNota)), '-', NFS.Série, ' - ', NFS.Cliente, '-', NFS.NomeCliente) as Historico,
						(Select IsNull(Descreve, '') From DadosEntidades Where CodEntidade = 65 and Codigo='COFINS') AS ContaResultados,
						(Select CGCCPF From Clientes where CodCliente = NFS.Cliente) as CNPJParticipante,
						NFS.Cliente as CodCli
					From 
						NotasFiscaisSaída NFS
					Where
						NFS.Status = 'A'
						And (IsNull(NFS.DCOFINS, 0) <> 0
							And NFS.VCOFINS > 0)
						And NFS.DataEmissão between '" + dataIni.ToString("yyyy-MM-dd") + "' and '" + dataFim.ToString("yyyy-MM-dd") + @"'
						And Cast(NFS.Empresa as Varchar(Max)) in (" + empresas + @")

					UNION ALL

					/*CSLL*/
					Select
						(Select CGC From Empresas where CodEmpresa = NFS.Empresa) AS CNPJEmpresa,
						NFS.DataEmissão AS Data,
						(Select ContaExportacao From SubContas Where CodInterno = (Select IsNull(Descreve, '') From DadosEntidades Where CodEntidade = 65 and Codigo='CSLL')) AS Debito,
						'00015' AS Credito, --Valor fixo no Service
						NFS.VCSLL AS Valor,
						Case 
							When (Select Top (1) IsNull(Cast(NumeroNFSe as Varchar(Max)), '') From RPS Where NumeroRPS = NFS.NúmeroNota and SerieRPS = NFS.Série and StatusRPS = 'A') <> ''
							Then (Select Top (1) Cast(NumeroNFSe as Varchar(Max)) From RPS Where NumeroRPS = NFS.NúmeroNota and SerieRPS = NFS.Série and StatusRPS = 'A')
							Else NFS.NúmeroNota
						End AS NumeroDocumento,
						Concat('VL. CSLL RETIDO NF ', Ltrim(Rtrim(NúmeroNota)), '-', NFS.Série, ' - ', NFS.Cliente, '-', NFS.NomeCliente) as Historico,
						(Select IsNull(Descreve, '') From DadosEntidades Where CodEntidade = 65 and Codigo='CSLL') AS ContaResultados,
						(Select CGCCPF From Clientes where CodCliente = NFS.Cliente) as CNPJParticipante,
						NFS.Cliente as CodCli
					From 
						NotasFiscaisSaída NFS
					Where
						NFS.Status = 'A'
						And (IsNull(NFS.DCSLL, 0) <> 0
							And NFS.VCSLL > 0)
						And NFS.DataEmissão between '" + dataIni.ToString("yyyy-MM-dd") + "' and '" + dataFim.ToString("yyyy-MM-dd") + @"'
						And Cast(NFS.Empresa as Varchar(Max)) in (" + empresas + @")";
        }

        /// <summary>
        /// Returns standalone cash movements with no ContasMovimento link. The result center of the
        /// movement's history is debited and the cash account credited, whatever the direction of
        /// the movement.
        /// </summary>
        public string GetMovAvulsasSemTransferenciasQuery(DateTime dataIni, DateTime dataFim, string empresas)
        {
            // Normalizes the company list for the varchar-cast IN test below.
            empresas = ListaEmpresas(empresas);
            // HistóricosCaixa is joined twice on the same key. HC excludes transfer histories and
            // supplies the center, and hist excludes histories containing 'Tarifa'. The LEFT JOIN
            // with CM.CodInterno is null keeps only movements with no ContasMovimento row on their
            // sheet. The last condition drops a row only when both hold: the cleaned, upper-cased
            // complement is 'PAGAMENTO ANTECIPADO', and the center's export account is 70083.
            // CNPJParticipante repeats the company's own CGC, and Valor takes Entrada when
            // positive, otherwise Saída.
            return @"Select
						(Select CGC from Empresas Where CodEmpresa = MC.Empresa) AS CNPJEmpresa,
						MC.Movimento AS Data,
						(Select ContaExportacao From SubContas Where CodInterno = HC.CentroResultados) AS Debito,
						(Select ContaExportacao From ContasCaixa Where CodCaixa = MC.Caixa) AS Credito,
						Case
							When MC.Entrada > 0
							Then MC.Entrada
							Else MC.Saída 
						End AS Valor,
						'' AS NumeroDocumento,
						MC.Complemento as Historico,
						HC.CentroResultados AS ContaResultados,
						(Select CGC from Empresas Where CodEmpresa = MC.Empresa) AS CNPJParticipante,
						(Select Descreve from ContasCaixa Where CodCaixa = MC.Caixa) DescContaCaixa 
					From 
						MovimentoCaixa MC
						Inner Join HistóricosCaixa HC On (MC.Histórico = HC.CodHistórico 
                                                      and HC.Histórico not like '%Transferencia%' 
                                                      and IsNull(TransferenciaCaixa, 0) = 0)
                        Inner Join HistóricosCaixa hist On (MC.Histórico = hist.CodHistórico 
	                                                    and hist.Histórico not like '%Tarifa%')
	                    Left Join ContasMovimento CM On MC.Planílha = CM.PlanílhaCaixa
					Where
						CM.CodInterno is null
						And MC.Movimento between '" + dataIni.ToString("yyyy-MM-dd") + "' and '" + dataFim.ToString("yyyy-MM-dd") + @"'
						And Cast(MC.Empresa as Varchar(Max)) in (" + empresas + @")
						And IsNull(HC.CentroResultados, 0) <> 0 
                        AND (UPPER(LTRIM(RTRIM(REPLACE(MC.Complemento, CHAR(9), '')))) <> 'PAGAMENTO ANTECIPADO' 
							OR (Select ISNULL(ContaExportacao, 0) From SubContas Where CodInterno = HC.CentroResultados) <> 70083)";
        }

        /// <summary>
        /// Returns cash movements whose history is a transfer, either by name or by
        /// TransferenciaCaixa = 1. Side and amount follow the movement's direction.
        /// </summary>
        public string GetMovAvulsasTransferenciasQuery(DateTime dataIni, DateTime dataFim, string empresas)
        {
            // Normalizes the company list; here MC.Empresa is compared without a cast.
            empresas = ListaEmpresas(empresas);
            // Debit and credit are chosen by separate tests. With Saída 100 and Entrada 0, the
            // cash account is debited, the history center's sub-account is credited, and Valor is
            // 100. With Entrada 50 and Saída 0, the sides swap and Valor is 50. This query has no
            // ContasMovimento or Eliminado filter, and ContaResultados is always an empty string.
            return @"Select
						(Select CGC from Empresas Where CodEmpresa = MC.Empresa) AS CNPJEmpresa,
						MC.Movimento AS Data,
						Case
							When MC.Saída > 0
							Then (Select ContaExportacao From ContasCaixa Where CodCaixa = MC.Caixa)
							Else (Select ContaExportacao FROM SubContas WHERE CodInterno = HC.CentroResultados)
						End AS Debito,
						Case
							When MC.Entrada > 0
							Then (Select ContaExportacao From ContasCaixa Where CodCaixa = MC.Caixa)
							Else (Select ContaExportacao FROM SubContas WHERE CodInterno = HC.CentroResultados)
						End AS Credito,
						Case 
							When MC.Entrada > 0
							Then MC.Entrada
							Else MC.Saída
						End AS Valor,
						'' AS NumeroDocumento,
						MC.Complemento as Historico,
						'' ContaResultados,
						(Select CGC from Empresas Where CodEmpresa = MC.Empresa) AS CNPJParticipante,
						(Select Descreve from ContasCaixa Where CodCaixa = MC.Caixa) DescContaCaixa 
					From 
						MovimentoCaixa MC
						Inner Join HistóricosCaixa HC On MC.Histórico = HC.CodHistórico and (HC.Histórico like '%Transferencia%' or IsNull(TransferenciaCaixa, 0) = 1)
					Where
						 MC.Movimento between '" + dataIni.ToString("yyyy-MM-dd") + "' and '" + dataFim.ToString("yyyy-MM-dd") + @"'
						And MC.Empresa in (" + empresas + @")";
        }

        /// <summary>
        /// Returns cash movements created by bank return processing (non-zero CodRetorno) that are
        /// not eliminated and not tied to any ContasMovimento sheet. Both a cash account and a
        /// center are required.
        /// </summary>
        public string GetMovAvuldoRetornoBancarioQuery(DateTime dataIni, DateTime dataFim, string empresas)
        {
            // Normalizes the company list for the IN clause below.
            empresas = ListaEmpresas(empresas);
            // A single Saída > 0 test picks both sides: an outflow debits the center's sub-account
            // and credits the cash account, and any other movement is the reverse with Valor =
            // Entrada. The inner join to Empresas drops movements whose company row is missing.
            // CNPJParticipante is blank, and DescSubConta is added for display.
            return @"SELECT e.CGC AS CNPJEmpresa,
							 mc.Movimento AS Data,
							 CASE
						 		WHEN mc.Saída > 0 THEN (SELECT ContaExportacao FROM SubContas WHERE CodInterno = mc.CentroResultados)
								ELSE (SELECT ContaExportacao FROM ContasCaixa WHERE CodCaixa = mc.Caixa)
							 END AS Debito,
							 CASE
						 		WHEN mc.Saída > 0 THEN (SELECT ContaExportacao FROM ContasCaixa WHERE CodCaixa = mc.Caixa)
								ELSE (SELECT ContaExportacao FROM SubContas WHERE CodInterno = mc.CentroResultados)
							 END AS Credito,
							 CASE
								WHEN mc.Saída > 0 THEN mc.Saída
								ELSE mc.Entrada
							 END Valor,
							 '' AS NumeroDocumento,
							 mc.Complemento AS Historico,
							 mc.CentroResultados AS ContaResultados,
							 '' AS CNPJParticipante,
                             (SELECT Descreve FROM ContasCaixa WHERE CodCaixa = mc.Caixa) AS DescContaCaixa,
	                         (SELECT Descrição FROM SubContas WHERE CodInterno = mc.CentroResultados) AS DescSubConta
					 FROM MovimentoCaixa mc
					 INNER JOIN Empresas e ON (e.CodEmpresa = mc.Empresa)
					 WHERE mc.Empresa IN (" + empresas + @")
					 AND mc.Movimento BETWEEN '" + dataIni.ToString("yyyy-MM-dd") + "' AND '" + dataFim.ToString("yyyy-MM-dd") + @"'
					 AND mc.Eliminado = 0
					 AND ISNULL(mc.CodRetorno, 0) <> 0
					 AND ISNULL(mc.Caixa, 0) <> 0
					 AND ISNULL(mc.CentroResultados, 0) <> 0
					 AND NOT EXISTS (SELECT 1
					 				 FROM ContasMovimento
					 				 WHERE PlanílhaCaixa = mc.Planílha)";
        }

        /// <summary>
        /// Returns the DadosEntidades rows with CodEntidade 65 for the six tax codes used by
        /// GetRetencoesQuery, so a caller can see which codes are configured and with what
        /// Descreve.
        /// </summary>
        public string GetValidaEntidadeQuery()
        {
            // Takes no parameters, so the text is constant.
            return @"Select
						Codigo,
						Descreve
					From
						DadosEntidades
					Where
						CodEntidade = 65
						and Codigo in ('ISS', 'INSS', 'IRPF', 'PIS', 'COFINS', 'CSLL')";
        }

        /// <summary>
        /// Rewrites a comma-separated company list into SQL literals for an IN clause. Items made
        /// only of digits pass bare, and everything else becomes a single-quoted string with inner
        /// quotes doubled. Example: " 12, 'A''B' ,x" becomes "12,'A''B','x'".
        /// </summary>
        private static string ListaEmpresas(string empresas)
        {
            // Null, empty or whitespace-only input is returned unchanged, so string concatenation
            // places it, or nothing for null, between the IN parentheses.
            if (string.IsNullOrWhiteSpace(empresas))
                return empresas;

            // Split keeps empty items, so "1,,2" gives an empty middle item, which comes out as ''
            // and yields "1,'',2".
            return string.Join(",", empresas.Split(',').Select(e =>
            {
                // Trimming lets " 7 " pass as the bare number 7.
                var codigo = e.Trim();
                // Only ASCII 0 to 9 count, so "-1", "1.5" and non-ASCII digits go through the
                // quoting path.
                if (codigo.Length > 0 && codigo.All(c => c >= '0' && c <= '9'))
                    return codigo;
                // An item already wrapped in quotes is unwrapped, and its doubled quotes are
                // collapsed, so "'A''B'" becomes A'B before being re-quoted. A single "'" is too
                // short to unwrap and is quoted as a literal quote.
                if (codigo.Length >= 2 && codigo.StartsWith("'") && codigo.EndsWith("'"))
                    codigo = codigo.Substring(1, codigo.Length - 2).Replace("''", "'");
                // Doubling every quote keeps the item one string literal: A'B becomes 'A''B', and
                // plain x becomes 'x'.
                return "'" + codigo.Replace("'", "''") + "'";
            }));
        }
    }
}
