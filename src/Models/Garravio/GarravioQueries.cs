/*
 * Builds T-SQL SELECT text for an accounting export and returns it without running it. Every
 * method that takes a company string first passes it through SanitizeEmpresa, then pastes the
 * result and both dates, as yyyy-MM-dd, straight into the text. Except GetValidaEntidadeQuery,
 * each query yields rows with Data, Debito, Credito, Valor, an empty CodHistoricoPadrao, Historico
 * and a constant Fixo of '1', and some add client, result-centre or cash-account columns. No state
 * is kept, so the methods can be called in any order. The ledger is split between the queries by
 * opposing filters: open versus settled, cash account versus none, interest versus principal,
 * transfers versus other loose cash rows.
 */
using System;
using System.Globalization;

namespace NorsaLor.Models.Garravio
{
    /// <summary>
    /// Has no fields; every query string is built fresh from the arguments alone.
    /// </summary>
    public class GarravioQueries
    {
        /// <summary>
        /// The trimmed input must parse as one whole 64-bit integer under invariant culture, and
        /// the parsed value is written back with no formatting. So ' 42 ' gives '42', '007' gives
        /// '7' and '+7' gives '7', because NumberStyles.Integer accepts a leading sign. Null, '',
        /// '1,2' and any number outside the long range give the literal NULL. Only a single company
        /// code gets through. With NULL the SQL reads 'Empresa = NULL', which matches no row under
        /// standard SQL null comparison, so bad input gives an empty result instead of a malformed
        /// statement.
        /// </summary>
        private static string SanitizeEmpresa(string empresas)
        {
            long codigo;
            // A null argument makes empresas?.Trim() null, and TryParse returns false for null, so
            // that case also ends in NULL.
            return long.TryParse(empresas?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out codigo)
                ? codigo.ToString(CultureInfo.InvariantCulture)
                : "NULL";
        }

        /// <summary>
        /// Historico starts with a retention label when Operação is RetISSQN, RetINSS, RetIRRF,
        /// RetPIS, RetCOFINS or RetCSLL, and with a plain entry label otherwise. For example,
        /// NotaFiscal ' 123 ', Série '1', CFOP 1102 and no retention give 'LANÇAMENTO NOTA FISCAL
        /// ENTRADA Nº: 123 SÉRIE: 1 CFOP: 1102 - ' followed by the supplier name. DISTINCT folds
        /// identical rows, such as those produced when several entry-note rows share one Planílha.
        /// This is the only query here with an ORDER BY, and it sorts by Historico.
        /// </summary>
        public string GetContasPagarLancadasQuery(DateTime dataIni, DateTime dataFim, string empresas)
        {
            // Has to run before the string is built, because {empresas} goes into the SQL text
            // exactly as it stands after this line.
            empresas = SanitizeEmpresa(empresas);
            // Selects payables issued in the range that are still open (Pago 0 with no
            // DataPagamento) or whose ContasMovimento lookup gives FormaPgto 'Avulso'. AND binds
            // tighter than OR, so the test is (open) OR (Avulso), and the date and company filters
            // apply to both. Credito is the supplier's export account, reached through the
            // left-joined entry note. When no note shares the Planílha, Credito and the supplier
            // name are NULL, and CONCAT treats the missing name as empty text. Debito is the
            // subaccount of the payable's result centre.
            return $@"SELECT DISTINCT
					CP.DataEmissão AS Data,
					CP.Fornecedor,
					CP.CentroResultados,
					(SELECT ContaExportacao
					 FROM Clientes
					 WHERE CodCliente = NFE.CodFornecedor) AS Credito,
					(SELECT ContaExportacao
					 FROM SubContas
					 WHERE CodInterno = CP.CentroResultados) AS Debito,
					CP.ValorDuplicata AS Valor,
					'' AS CodHistoricoPadrao,
					CASE
						WHEN CP.Operação = 'RetISSQN' THEN
							Concat('LANÇAMENTO RETENÇÃO DE ISSQN NOTA FISCAL ENTRADA Nº: ', 
								   Rtrim(Ltrim(CP.NotaFiscal)), ' SÉRIE: ', Rtrim(Ltrim(CP.Série)), 
								   ' CFOP: ', NFE.CFOP, ' - ',
								   (SELECT Nome FROM Clientes WHERE CodCliente = NFE.CodFornecedor))
						WHEN CP.Operação = 'RetINSS' THEN
							Concat('LANÇAMENTO RETENÇÃO DE INSS NOTA FISCAL ENTRADA Nº: ', 
								   Rtrim(Ltrim(CP.NotaFiscal)), ' SÉRIE: ', Rtrim(Ltrim(CP.Série)), 
								   ' CFOP: ', NFE.CFOP, ' - ',
								   (SELECT Nome FROM Clientes WHERE CodCliente = NFE.CodFornecedor))
						WHEN CP.Operação = 'RetIRRF' THEN
							Concat('LANÇAMENTO RETENÇÃO DE IRRF NOTA FISCAL ENTRADA Nº: ', 
								   Rtrim(Ltrim(CP.NotaFiscal)), ' SÉRIE: ', Rtrim(Ltrim(CP.Série)), 
								   ' CFOP: ', NFE.CFOP, ' - ',
								   (SELECT Nome FROM Clientes WHERE CodCliente = NFE.CodFornecedor))
						WHEN CP.Operação = 'RetPIS' THEN
							Concat('LANÇAMENTO RETENÇÃO DE PIS NOTA FISCAL ENTRADA Nº: ', 
								   Rtrim(Ltrim(CP.NotaFiscal)), ' SÉRIE: ', Rtrim(Ltrim(CP.Série)), 
								   ' CFOP: ', NFE.CFOP, ' - ',
								   (SELECT Nome FROM Clientes WHERE CodCliente = NFE.CodFornecedor))
						WHEN CP.Operação = 'RetCOFINS' THEN
							Concat('LANÇAMENTO RETENÇÃO DE COFINS NOTA FISCAL ENTRADA Nº: ', 
								   Rtrim(Ltrim(CP.NotaFiscal)), ' SÉRIE: ', Rtrim(Ltrim(CP.Série)), 
								   ' CFOP: ', NFE.CFOP, ' - ',
								   (SELECT Nome FROM Clientes WHERE CodCliente = NFE.CodFornecedor))
						WHEN CP.Operação = 'RetCSLL' THEN
							Concat('LANÇAMENTO RETENÇÃO DE CSLL NOTA FISCAL ENTRADA Nº: ', 
								   Rtrim(Ltrim(CP.NotaFiscal)), ' SÉRIE: ', Rtrim(Ltrim(CP.Série)), 
								   ' CFOP: ', NFE.CFOP, ' - ',
								   (SELECT Nome FROM Clientes WHERE CodCliente = NFE.CodFornecedor))
						ELSE
							Concat('LANÇAMENTO NOTA FISCAL ENTRADA Nº: ', 
								   Rtrim(Ltrim(CP.NotaFiscal)), ' SÉRIE: ', Rtrim(Ltrim(CP.Série)), 
								   ' CFOP: ', NFE.CFOP, ' - ',
								   (SELECT Nome FROM Clientes WHERE CodCliente = NFE.CodFornecedor))
					END AS Historico,
					'1' AS Fixo

					From
						ContasPagar CP
						LEFT JOIN NotasFiscaisEntrada NFE ON CP.Planílha = NFE.Planilha
	
					Where
						(CP.Pago = 0
						AND CP.DataPagamento IS NULL
						OR (SELECT TOP(1) FormaPgto FROM ContasMovimento WHERE Duplicata = CP.CodInterno) = 'Avulso')
						And CP.DataEmissão between '{dataIni:yyyy-MM-dd}' and '{dataFim:yyyy-MM-dd}'
						And CP.Empresa = {empresas}

					Order by
						Historico";
        }

        /// <summary>
        /// Returns payables settled through a cash account. Each row is a ContasMovimento payment
        /// with RecPag 'P', joined to MovimentoCaixa by PlanílhaCaixa and to the payable by
        /// Duplicata. The row is dated by the movement date, not the issue date.
        /// </summary>
        public string GetContasPagarLiquidadasQuery(DateTime dataIni, DateTime dataFim, string empresas)
        {
            // The same normalized code is used for the cp.Empresa filter below.
            empresas = SanitizeEmpresa(empresas);
            // Needs the payable to be Pago 1 with a DataPagamento and the cash row to carry a
            // nonzero Caixa; GetContasPagarLiquidadasAvulsaQuery takes payments whose picked Caixa
            // is zero or missing. Credito is the cash account's export account, Debito the
            // supplier's, and Valor is cm.Valor. For suppliers 513 or 554 whose company has
            // Unidade 1592, Historico is mc.Complemento, or one space when that is NULL. Otherwise
            // a retention or plain label is built, e.g. 'LIQUIDAÇÃO CONTA PAGAR 10-A DE 17-' plus
            // the supplier name.
            return $@"SELECT DISTINCT
						cm.DataMovimento AS Data,
						(SELECT ContaExportacao FROM ContasCaixa WHERE CodCaixa = mc.Caixa) AS Credito,
						(SELECT ContaExportacao FROM Clientes WHERE CodCliente = cp.Fornecedor) AS Debito,
						cm.Valor,
						'' AS CodHistoricoPadrao,
						CASE
							WHEN CP.Fornecedor IN (513, 554) AND (SELECT Unidade FROM Empresas WHERE Empresas.CodEmpresa = cp.Empresa) = 1592 THEN
								ISNULL(mc.Complemento, ' ')
								WHEN CP.Operação = 'RetISSQN' THEN
								Concat('LIQUIDAÇÃO CONTA PAGAR DE ISSQN NOTA FISCAL ENTRADA Nº: ', 
									   Rtrim(Ltrim(CP.NotaFiscal)), ' SÉRIE: ', Rtrim(Ltrim(CP.Série)),
									   CONCAT(RTRIM(LTRIM(cp.Número)), '-', RTRIM(LTRIM(cp.Letra))), ' DE ', 
									   cp.Fornecedor, '-', (SELECT Nome FROM Clientes WHERE CodCliente = cp.Fornecedor))
							WHEN CP.Operação = 'RetINSS' THEN
								Concat('LIQUIDAÇÃO CONTA PAGAR DE INSS NOTA FISCAL ENTRADA Nº: ', 
									   Rtrim(Ltrim(CP.NotaFiscal)), ' SÉRIE: ', Rtrim(Ltrim(CP.Série)),
									   CONCAT(RTRIM(LTRIM(cp.Número)), '-', RTRIM(LTRIM(cp.Letra))), ' DE ', 
									   cp.Fornecedor, '-', (SELECT Nome FROM Clientes WHERE CodCliente = cp.Fornecedor))
							WHEN CP.Operação = 'RetIRRF' THEN
								Concat('LIQUIDAÇÃO CONTA PAGAR DE IRRF NOTA FISCAL ENTRADA Nº: ', 
									   Rtrim(Ltrim(CP.NotaFiscal)), ' SÉRIE: ', Rtrim(Ltrim(CP.Série)), 
									   CONCAT(RTRIM(LTRIM(cp.Número)), '-', RTRIM(LTRIM(cp.Letra))), ' DE ', 
									   cp.Fornecedor, '-', (SELECT Nome FROM Clientes WHERE CodCliente = cp.Fornecedor))
							WHEN CP.Operação = 'RetPIS' THEN
								Concat('LIQUIDAÇÃO CONTA PAGAR DE PIS NOTA FISCAL ENTRADA Nº: ', 
									   Rtrim(Ltrim(CP.NotaFiscal)), ' SÉRIE: ', Rtrim(Ltrim(CP.Série)),
									   CONCAT(RTRIM(LTRIM(cp.Número)), '-', RTRIM(LTRIM(cp.Letra))), ' DE ', 
									   cp.Fornecedor, '-', (SELECT Nome FROM Clientes WHERE CodCliente = cp.Fornecedor))
							WHEN CP.Operação = 'RetCOFINS' THEN
								Concat('LIQUIDAÇÃO CONTA PAGAR DE COFINS NOTA FISCAL ENTRADA Nº: ', 
									   Rtrim(Ltrim(CP.NotaFiscal)), ' SÉRIE: ', Rtrim(Ltrim(CP.Série)),
									   CONCAT(RTRIM(LTRIM(cp.Número)), '-', RTRIM(LTRIM(cp.Letra))), ' DE ', 
									   cp.Fornecedor, '-', (SELECT Nome FROM Clientes WHERE CodCliente = cp.Fornecedor))
							WHEN CP.Operação = 'RetCSLL' THEN
								Concat('LIQUIDAÇÃO CONTA PAGAR DE CSLL NOTA FISCAL ENTRADA Nº: ', 
								CONCAT(RTRIM(LTRIM(cp.Número)), '-', RTRIM(LTRIM(cp.Letra))), ' DE ', 
									   cp.Fornecedor, '-', (SELECT Nome FROM Clientes WHERE CodCliente = cp.Fornecedor))
							ELSE
								CONCAT('LIQUIDAÇÃO CONTA PAGAR ', CONCAT(RTRIM(LTRIM(cp.Número)), '-', RTRIM(LTRIM(cp.Letra))), ' DE ', 
									   cp.Fornecedor, '-', (SELECT Nome FROM Clientes WHERE CodCliente = cp.Fornecedor))                   
						END AS Historico,  
						'1' AS Fixo,
						cp.Fornecedor AS CodCli,
						(SELECT Descreve FROM ContasCaixa WHERE CodCaixa = mc.Caixa) AS DescCaixa

						FROM MovimentoCaixa mc
						INNER JOIN ContasMovimento cm ON (cm.PlanílhaCaixa = mc.Planílha)
						INNER JOIN ContasPagar cp ON (cp.CodInterno = cm.Duplicata)
						LEFT JOIN (SELECT DISTINCT Planilha, CodFornecedor, CFOP, NotaFiscal, Serie FROM NotasFiscaisEntrada) NFE ON (CP.Planílha = NFE.Planilha)

						Where cm.RecPag = 'P'
						  AND cp.Pago = 1
						  AND cp.DataPagamento IS NOT NULL
						  AND cm.DataMovimento BETWEEN '{dataIni:yyyy-MM-dd}' and '{dataFim:yyyy-MM-dd}'
						  AND cp.Empresa = {empresas}
						  AND ISNULL(mc.Caixa, 0) <> 0";
        }

        /// <summary>
        /// Returns payable payments whose picked cash row has no Caixa, using the Movimentacoes
        /// CTE. The main SELECT takes Valor from CP.Debito and reads only CodCaixa from the CTE,
        /// for the filter and for DescCaixa. Credito is the supplier's export account and Debito
        /// the payable's result-centre subaccount. Historico uses CM.ObsBaixaAvulsa in the 513/554
        /// and Unidade 1592 case. Otherwise it appends ' - Nota Fiscal Entrada : n - Série: s' when
        /// an entry note shares the payable's Planílha.
        /// </summary>
        public string GetContasPagarLiquidadasAvulsaQuery(DateTime dataIni, DateTime dataFim, string empresas)
        {
            // Normalized before use in the CP.Empresa filter at the end of the query.
            empresas = SanitizeEmpresa(empresas);
            // Movimentacoes gives one row per RecPag 'P' payment and picks values from the live
            // (Eliminado 0) MovimentoCaixa rows of its PlanílhaCaixa. With more than one live row,
            // it prefers a row whose Complemento contains 'Número-Letra' and falls back to any
            // live row through ISNULL. With a single row it takes that row, and Valor sums Saída
            // the same way. Example: for payable 100-B, a sheet with 'PAG 100-B' and 'TARIFA'
            // picks the first row. A sheet with no live rows leaves CodCaixa NULL, which
            // IsNull(M.CodCaixa, 0) = 0 accepts.
            return $@"WITH Movimentacoes AS (
						SELECT 
							CP.CodInterno,
							CASE 
								WHEN (SELECT Count(1) FROM MovimentoCaixa WHERE Planílha = CM.PlanílhaCaixa AND Eliminado = 0) > 1 
									THEN ISNULL(
										(SELECT TOP(1) Complemento 
										 FROM MovimentoCaixa 
										 WHERE Planílha = CM.PlanílhaCaixa 
										 AND Complemento LIKE CONCAT('%', CP.Número, '-', CP.Letra, '%') 
										 AND Eliminado = 0),
										(SELECT TOP(1) Complemento 
										 FROM MovimentoCaixa 
										 WHERE Planílha = CM.PlanílhaCaixa 
										 AND Eliminado = 0)
									)
									ELSE (SELECT TOP(1) Complemento 
										  FROM MovimentoCaixa 
										  WHERE Planílha = CM.PlanílhaCaixa 
										  AND Eliminado = 0)
							END AS Complemento,
        
							CASE 
								WHEN (SELECT Count(1) FROM MovimentoCaixa WHERE Planílha = CM.PlanílhaCaixa AND Eliminado = 0) > 1 
									THEN ISNULL(
										(SELECT TOP(1) CentroResultados 
										 FROM MovimentoCaixa 
										 WHERE Planílha = CM.PlanílhaCaixa 
										 AND Complemento LIKE CONCAT('%', CP.Número, '-', CP.Letra, '%') 
										 AND Eliminado = 0),
										(SELECT TOP(1) CentroResultados 
										 FROM MovimentoCaixa 
										 WHERE Planílha = CM.PlanílhaCaixa 
										 AND Eliminado = 0)
									)
									ELSE (SELECT TOP(1) CentroResultados 
										  FROM MovimentoCaixa 
										  WHERE Planílha = CM.PlanílhaCaixa 
										  AND Eliminado = 0)
							END AS ContaResultados,
        
							CASE 
								WHEN (SELECT Count(1) FROM MovimentoCaixa WHERE Planílha = CM.PlanílhaCaixa AND Eliminado = 0) > 1 
									THEN ISNULL(
										(SELECT TOP(1) Caixa 
										 FROM MovimentoCaixa 
										 WHERE Planílha = CM.PlanílhaCaixa 
										 AND Complemento LIKE CONCAT('%', CP.Número, '-', CP.Letra, '%') 
										 AND Eliminado = 0),
										(SELECT TOP(1) Caixa 
										 FROM MovimentoCaixa 
										 WHERE Planílha = CM.PlanílhaCaixa 
										 AND Eliminado = 0)
									)
									ELSE (SELECT TOP(1) Caixa 
										  FROM MovimentoCaixa 
										  WHERE Planílha = CM.PlanílhaCaixa 
										  AND Eliminado = 0)
							END AS CodCaixa,
        
							CASE 
								WHEN (SELECT Count(1) FROM MovimentoCaixa WHERE Planílha = CM.PlanílhaCaixa AND Eliminado = 0) > 1 
									THEN ISNULL(
										(SELECT SUM(Saída) 
										 FROM MovimentoCaixa 
										 WHERE Planílha = CM.PlanílhaCaixa 
										 AND Complemento LIKE CONCAT('%', CP.Número, '-', CP.Letra, '%') 
										 AND Eliminado = 0),
										(SELECT SUM(Saída) 
										 FROM MovimentoCaixa 
										 WHERE Planílha = CM.PlanílhaCaixa 
										 AND Eliminado = 0)
									)
									ELSE (SELECT SUM(Saída) 
										  FROM MovimentoCaixa 
										  WHERE Planílha = CM.PlanílhaCaixa 
										  AND Eliminado = 0)
							END AS Valor
						FROM 
							ContasMovimento CM
						INNER JOIN 
							ContasPagar CP ON CP.CodInterno = CM.Duplicata
						WHERE 
							CM.RecPag = 'P'
					)

					SELECT 
						CM.DataMovimento AS DATA,
    
						(SELECT ContaExportacao 
						 FROM Clientes 
						 WHERE CodCliente = CP.Fornecedor) AS Credito,
    
						(SELECT ContaExportacao 
						 FROM SubContas 
						 WHERE CodInterno = CP.CentroResultados) AS Debito,
    
						CP.Debito AS Valor,
						'' AS CodHistoricoPadrao,

						CASE
							WHEN CP.Fornecedor IN (513, 554)
								 AND (SELECT Unidade FROM Empresas WHERE Empresas.CodEmpresa = CP.Empresa) = 1592 
								THEN ISNULL(CM.ObsBaixaAvulsa, ' ')
							WHEN CP.Operação = 'RetISSQN' 
								THEN CONCAT('LIQUIDAÇÃO AVULSA CONTA PAGAR DE ISSQN NOTA FISCAL ENTRADA Nº: ', 
											RTRIM(LTRIM(CP.NotaFiscal)), 
											' SÉRIE: ', RTRIM(LTRIM(CP.Série)), 
											CONCAT(RTRIM(LTRIM(CP.Número)), '-', RTRIM(LTRIM(CP.Letra))), 
											' DE ', CP.Fornecedor, '-', 
											(SELECT Nome FROM Clientes WHERE CodCliente = CP.Fornecedor), 
											CASE WHEN NFE.NotaFiscal IS NOT NULL 
												 THEN CONCAT(' - Nota Fiscal Entrada : ', NFE.NotaFiscal, ' - Série: ', NFE.Serie)
											END)
							WHEN CP.Operação = 'RetINSS' 
								THEN CONCAT('LIQUIDAÇÃO AVULSA CONTA PAGAR DE INSS NOTA FISCAL ENTRADA Nº: ', 
											CONCAT(RTRIM(LTRIM(CP.Número)), '-', RTRIM(LTRIM(CP.Letra))), 
											' DE ', CP.Fornecedor, '-', 
											(SELECT Nome FROM Clientes WHERE CodCliente = CP.Fornecedor), 
											CASE WHEN NFE.NotaFiscal IS NOT NULL 
												 THEN CONCAT(' - Nota Fiscal Entrada : ', NFE.NotaFiscal, ' - Série: ', NFE.Serie)
											END)
							WHEN CP.Operação = 'RetIRRF' 
								THEN CONCAT('LIQUIDAÇÃO AVULSA CONTA PAGAR DE IRRF NOTA FISCAL ENTRADA Nº: ', 
											CONCAT(RTRIM(LTRIM(CP.Número)), '-', RTRIM(LTRIM(CP.Letra))), 
											' DE ', CP.Fornecedor, '-', 
											(SELECT Nome FROM Clientes WHERE CodCliente = CP.Fornecedor), 
											CASE WHEN NFE.NotaFiscal IS NOT NULL 
												 THEN CONCAT(' - Nota Fiscal Entrada : ', NFE.NotaFiscal, ' - Série: ', NFE.Serie)
											END)
							WHEN CP.Operação = 'RetPIS' 
								THEN CONCAT('LIQUIDAÇÃO AVULSA CONTA PAGAR DE PIS NOTA FISCAL ENTRADA Nº: ', 
											CONCAT(RTRIM(LTRIM(CP.Número)), '-', RTRIM(LTRIM(CP.Letra))), 
											' DE ', CP.Fornecedor, '-', 
											(SELECT Nome FROM Clientes WHERE CodCliente = CP.Fornecedor), 
											CASE WHEN NFE.NotaFiscal IS NOT NULL 
												 THEN CONCAT(' - Nota Fiscal Entrada : ', NFE.NotaFiscal, ' - Série: ', NFE.Serie)
											END)
							WHEN CP.Operação = 'RetCOFINS' 
								THEN CONCAT('LIQUIDAÇÃO AVULSA CONTA PAGAR DE COFINS NOTA FISCAL ENTRADA Nº: ', 
											CONCAT(RTRIM(LTRIM(CP.Número)), '-', RTRIM(LTRIM(CP.Letra))), 
											' DE ', CP.Fornecedor, '-', 
											(SELECT Nome FROM Clientes WHERE CodCliente = CP.Fornecedor), 
											CASE WHEN NFE.NotaFiscal IS NOT NULL 
												 THEN CONCAT(' - Nota Fiscal Entrada : ', NFE.NotaFiscal, ' - Série: ', NFE.Serie)
											END)
							WHEN CP.Operação = 'RetCSLL' 
								THEN CONCAT('LIQUIDAÇÃO AVULSA CONTA PAGAR DE CSLL NOTA FISCAL ENTRADA Nº: ', 
											CONCAT(RTRIM(LTRIM(CP.Número)), '-', RTRIM(LTRIM(CP.Letra))), 
											' DE ', CP.Fornecedor, '-', 
											(SELECT Nome FROM Clientes WHERE CodCliente = CP.Fornecedor), 
											CASE WHEN NFE.NotaFiscal IS NOT NULL 
												 THEN CONCAT(' - Nota Fiscal Entrada : ', NFE.NotaFiscal, ' - Série: ', NFE.Serie)
											END)
							ELSE 
								CONCAT('LIQUIDAÇÃO AVULSA CONTA PAGAR ', 
									   CONCAT(RTRIM(LTRIM(CP.Número)), '-', RTRIM(LTRIM(CP.Letra))), 
									   ' DE ', CP.Fornecedor, '-', 
									   (SELECT Nome FROM Clientes WHERE CodCliente = CP.Fornecedor), 
									   CASE WHEN NFE.NotaFiscal IS NOT NULL 
											THEN CONCAT(' - Nota Fiscal Entrada : ', NFE.NotaFiscal, ' - Série: ', NFE.Serie)
									   END)
						END AS Historico,

						'1' AS Fixo,
						CP.Fornecedor AS CodCli,

						(SELECT Descreve 
						 FROM ContasCaixa 
						 WHERE CodCaixa = M.CodCaixa) AS DescCaixa

					FROM 
						ContasMovimento CM
					INNER JOIN 
						ContasPagar CP ON CP.CodInterno = CM.Duplicata
					INNER JOIN 
						Movimentacoes M ON M.CodInterno = CM.Duplicata
					LEFT JOIN 
						(SELECT DISTINCT Planilha, NotaFiscal, Serie FROM NotasFiscaisEntrada) NFE 
						ON CP.Planílha = NFE.Planilha
					WHERE 
						CM.RecPag = 'P'
						AND CP.Pago = 1
						AND DataPagamento IS NOT NULL
						AND CM.DataMovimento BETWEEN '{dataIni:yyyy-MM-dd}' AND '{dataFim:yyyy-MM-dd}'
						AND CP.Empresa = {empresas}
						AND IsNull(M.CodCaixa, 0) = 0";
        }

        /// <summary>
        /// Returns receivables issued in the range that are open or marked Avulso, with the same
        /// open-or-Avulso test as GetContasPagarLancadasQuery. Debito is the client's export
        /// account and Credito the result-centre subaccount.
        /// </summary>
        public string GetContasReceberLancadasQuery(DateTime dataIni, DateTime dataFim, string empresas)
        {
            // Normalized before use in the CR.Empresa filter.
            empresas = SanitizeEmpresa(empresas);
            // The left join to NotasFiscaisSaída with NFS.CodInterno is null keeps only
            // receivables with no outgoing note on the same Planílha. Receivables tied to a note
            // come out of GetNotasFiscaisSaidaQuery, which joins ContasReceber on that same
            // Planílha. Historico example: Número ' 250 ', Letra 'A' and client 17 give
            // 'LANÇAMENTO CONTA RECEBER 250-A DE 17-' followed by the client name. Unlike the
            // payable version, this query has no DISTINCT and no ORDER BY.
            return $@"Select
						CR.DataEmissão Data,
						(Select ContaExportacao From Clientes where CodCliente = CR.Cliente) AS Debito,
						(Select ContaExportacao From SubContas Where CodInterno = CR.CentroResultados) AS Credito,
						CR.ValorDuplicata Valor,
						'' CodHistoricoPadrao,
						Concat('LANÇAMENTO CONTA RECEBER ', Concat(Rtrim(Ltrim(CR.Número)), '-', RTrim(Ltrim(CR.Letra))), ' DE ', CR.Cliente, '-', (Select Nome From Clientes Where CodCliente = CR.Cliente)) AS Historico,
						'1' Fixo, 
						CR.Cliente as CodCli,
						CR.CentroResultados AS ContaResultados
					From
						ContasReceber CR
						Left Join NotasFiscaisSaída NFS on CR.Planílha = NFS.Planílha
					Where
						(CR.Pago = 0
						And DataPagamento is null 
						Or (Select Top(1) FormaPgto from ContasMovimento Where Duplicata = CR.CodInterno) = 'Avulso')
						And CR.DataEmissão between '{dataIni:yyyy-MM-dd}' and '{dataFim:yyyy-MM-dd}'
						And CR.Empresa = {empresas}
						And NFS.CodInterno is null";
        }

        /// <summary>
        /// Returns cash-account settlements of receivables whose movement is not FormaPgto
        /// 'Avulso'. Debito is the export account of the Caixa picked by the CTE. With a
        /// ContasReceberServiçosAdicionais row, Credito is that service's CentroResultadosCrédito
        /// subaccount; without one, it is the CTE's result centre. Valor is the service value when
        /// the sheet has more than one live row and that value is above zero; otherwise it is
        /// CR.Debito. Example: services of 60 and 40 on a two-row sheet give two rows, 60 and 40.
        /// Historico adds note and RPS text when they match.
        /// </summary>
        public string GetContasReceberLiquidadasQuery(DateTime dataIni, DateTime dataFim, string empresas)
        {
            // Normalized before use in the CR.Empresa filter.
            empresas = SanitizeEmpresa(empresas);
            // This CTE leaves out cash rows whose Complemento begins with JUROS when it counts and
            // picks Complemento and ContaResultados, and when it picks Caixa. Interest lines
            // therefore never choose the account; GetContasReceberJuros posts them. Example: a
            // sheet with 'REC 300-A' (Entrada 1000) and 'JUROS 300-A' (Entrada 15) has one
            // non-interest row, so the Else branch picks 'REC 300-A' and its CentroResultados. The
            // CodCaixa count still includes interest rows, but each of its picks filters them out.
            return $@"With Movimentacoes as(
						Select
							CR.CodInterno,
							Case
								When (Select Count(1) from MovimentoCaixa Where Planílha = CM.PLanílhaCaixa and Eliminado = 0 and Complemento not like 'JUROS%') > 1
								Then IsNull((Select Top(1) Complemento From MovimentoCaixa Where Planílha = CM.PlanílhaCaixa and Complemento like Concat('%',CR.Número, '-', CR.Letra, '%') and Eliminado = 0 and Complemento not like 'JUROS%'),
									(Select Top(1) Complemento From MovimentoCaixa Where Planílha = CM.PlanílhaCaixa and Eliminado = 0 and Complemento not like 'JUROS%'))
								Else (Select Top(1) Complemento From MovimentoCaixa Where Planílha = CM.PlanílhaCaixa and Eliminado = 0 and Complemento not like 'JUROS%')
							End AS Complemento,
							Case
								When (Select Count(1) from MovimentoCaixa Where Planílha = CM.PLanílhaCaixa and Eliminado = 0 and Complemento not like 'JUROS%') > 1
								Then IsNull((Select Top(1) CentroResultados From MovimentoCaixa Where Planílha = CM.PlanílhaCAixa and Complemento like Concat('%',CR.Número, '-', CR.Letra, '%') and Eliminado = 0 and Complemento not like 'JUROS%'),
									(Select Top(1) CentroResultados From MovimentoCaixa Where Planílha = CM.PlanílhaCaixa and Eliminado = 0 and Complemento not like 'JUROS%'))
								Else (Select Top(1) CentroResultados From MovimentoCaixa Where Planílha = CM.PlanílhaCaixa and Eliminado = 0 and Complemento not like 'JUROS%') 
							End AS ContaResultados,
							Case 
								When (Select Count(1) from MovimentoCaixa Where Planílha = CM.PLanílhaCaixa and Eliminado = 0) > 1
								Then IsNull((Select Top(1) Caixa from MovimentoCaixa Where Planílha = CM.PlanílhaCaixa and Complemento like Concat('%',CR.Número, '-', CR.Letra, '%') and Eliminado = 0 and Complemento not like 'JUROS%'), 
									(Select Top(1) Caixa From MovimentoCaixa Where Planílha = CM.PlanílhaCaixa and Eliminado = 0 and Complemento not like 'JUROS%'))
								Else (Select Top(1) Caixa From MovimentoCaixa Where Planílha = CM.PlanílhaCaixa and Eliminado = 0 and Complemento not like 'JUROS%')
							End AS CodCaixa
						From
							ContasMovimento CM
							Inner Join ContasReceber CR ON CR.CodInterno = CM.Duplicata
						Where
							CM.RecPag = 'R')

						Select
							CM.DataMovimento Data,
							(Select ContaExportacao From ContasCaixa where CodCaixa = M.CodCaixa) Debito,
							Case 
								When CSA.CodInterno is not null Then (Select ContaExportacao from SubContas where CodInterno = (select CentroResultadosCrédito from ServiçosAdicionais where CodInterno = CSA.CodServiço ))
								Else (Select ContaExportacao from SubContas where CodInterno = M.ContaResultados)
							End Credito,
							Case 
								When (Select Count(1) from MovimentoCaixa Where Planílha = CM.PLanílhaCaixa and Eliminado = 0) > 1 And CSA.ValorServiço > 0
								Then IsNull(CSA.ValorServiço, 0)
								Else CR.Debito
							End AS Valor,
							'' CodHistoricoPadrao,
							Concat('LIQUIDAÇÃO CONTA RECEBER ', Concat(Rtrim(Ltrim(CR.Número)), '-', RTrim(Ltrim(CR.Letra))), ' DE ', CR.Cliente, '-', (Select Nome From Clientes Where CodCliente = CR.Cliente), Case When NFS.NúmeroNota is not null
																																						Then Concat(' | Nota Fiscal : ', NFS.NúmeroNota, ' - Série: ', NFS.Série, Case When RPS.NumeroRPS is not null 
																																																						Then ' - NumRPS: ' + Cast(NumeroRPS as Varchar(max)) end) end) AS Historico,
							'1'Fixo,
							CR.Cliente as CodCli,
							M.ContaResultados AS ContaResultados
						From
							ContasMovimento CM
							Inner Join ContasReceber CR on CR.CodInterno = CM.Duplicata
							Left Join ContasReceberServiçosAdicionais as CSA on CSA.CodDuplicata = CR.CodInterno
							Inner Join Movimentacoes M on  M.CodInterno = CR.CodInterno
							Left Join (Select DISTINCT NúmeroNota, Série from NotasFiscaisSaída) NFS on CR.NotaFiscal = NFS.NúmeroNota and CR.Série = NFS.Série
							Left Join RPS On NFS.NúmeroNota = RPS.NumeroRPS and NFS.Série = 'RPS'
						Where
							CM.RecPag = 'R'
							and CM.FormaPgto <> 'Avulso'
							And CR.Pago = 1
							And CR.DataPagamento is not null
							And CM.DataMovimento between '{dataIni:yyyy-MM-dd}' and '{dataFim:yyyy-MM-dd}'
							And CR.Empresa = {empresas}
							And IsNull(M.CodCaixa, 0) <> 0";
        }

        /// <summary>
        /// Returns receivable settlements whose picked cash row has no Caixa, the opposite of the
        /// nonzero filter in GetContasReceberLiquidadasQuery. This query neither excludes FormaPgto
        /// 'Avulso' nor skips JUROS lines. Debito is the receivable's result-centre subaccount,
        /// Credito the client's export account, and Valor is CR.Debito. Historico carries the same
        /// note and RPS suffixes as the settlement query.
        /// </summary>
        public string GetContasReceberLiquidadasAvulsaQuery(DateTime dataIni, DateTime dataFim, string empresas)
        {
            // Normalized before use in the CR.Empresa filter.
            empresas = SanitizeEmpresa(empresas);
            // Movimentacoes applies the same preference rule as the payable CTE but sums Entrada
            // instead of Saída. The main SELECT reads only CodCaixa and ContaResultados from it. A
            // receivable whose sheet has no live cash row gets a NULL CodCaixa and so lands in
            // this query.
            return $@"With Movimentacoes as(
						Select
							CR.CodInterno,
							Case
								When (Select Count(1) from MovimentoCaixa Where Planílha = CM.PLanílhaCaixa and Eliminado = 0) > 1
								Then IsNull((Select Top(1) Complemento From MovimentoCaixa Where Planílha = CM.PlanílhaCaixa and Complemento like Concat('%',CR.Número, '-', CR.Letra, '%') and Eliminado = 0),
									(Select Top(1) Complemento From MovimentoCaixa Where Planílha = CM.PlanílhaCaixa and Eliminado = 0))
								Else (Select Top(1) Complemento From MovimentoCaixa Where Planílha = CM.PlanílhaCaixa and Eliminado = 0) 
							End AS Complemento,
							Case
								When (Select Count(1) from MovimentoCaixa Where Planílha = CM.PLanílhaCaixa and Eliminado = 0) > 1
								Then IsNull((Select Top(1) CentroResultados From MovimentoCaixa Where Planílha = CM.PlanílhaCAixa and Complemento like Concat('%',CR.Número, '-', CR.Letra, '%') and Eliminado = 0),
									(Select Top(1) CentroResultados From MovimentoCaixa Where Planílha = CM.PlanílhaCaixa and Eliminado = 0))
								Else (Select Top(1) CentroResultados From MovimentoCaixa Where Planílha = CM.PlanílhaCaixa and Eliminado = 0) 
							End AS ContaResultados,
							Case 
								When (Select Count(1) from MovimentoCaixa Where Planílha = CM.PLanílhaCaixa and Eliminado = 0) > 1
								Then IsNull((Select Top(1) Caixa from MovimentoCaixa Where Planílha = CM.PlanílhaCaixa and Complemento like Concat('%',CR.Número, '-', CR.Letra, '%') and Eliminado = 0), 
									(Select Top(1) Caixa From MovimentoCaixa Where Planílha = CM.PlanílhaCaixa and Eliminado = 0))
								Else (Select Top(1) Caixa From MovimentoCaixa Where Planílha = CM.PlanílhaCaixa and Eliminado = 0)
							End AS CodCaixa,
							Case 
								When (Select Count(1) from MovimentoCaixa Where Planílha = CM.PLanílhaCaixa and Eliminado = 0) > 1
								Then IsNull((Select Sum(Entrada) from MovimentoCaixa Where Planílha = CM.PlanílhaCaixa and Complemento like Concat('%',CR.Número, '-', CR.Letra, '%') and Eliminado = 0),
									(Select Sum(Entrada) From MovimentoCaixa Where Planílha = CM.PlanílhaCaixa and Eliminado = 0))
								Else (Select Sum(Entrada) From MovimentoCaixa Where Planílha = CM.PlanílhaCaixa and Eliminado = 0) 
							End AS Valor
						From
							ContasMovimento CM
							Inner Join ContasReceber CR ON CR.CodInterno = CM.Duplicata
						Where
							CM.RecPag = 'R')

						Select
							CM.DataMovimento Data,
							(Select ContaExportacao From SubContas Where CodInterno = CR.CentroResultados) Debito,
							(Select ContaExportacao From Clientes where CodCliente = CR.Cliente) Credito, 
							CR.Debito Valor,
							'' CodHistoricoPadrao,
                            Concat('LIQUIDAÇÃO AVULSA CONTA RECEBER  ', Concat(Rtrim(Ltrim(CR.Número)), '-', RTrim(Ltrim(CR.Letra))), ' DE ', CR.Cliente, '-', (Select Nome From Clientes Where CodCliente = CR.Cliente), Case When NFS.NúmeroNota is not null
                                                                                                                                                                                                                    Then Concat(' | Nota Fiscal : ', NFS.NúmeroNota, ' - Série: ', NFS.Série, Case When RPS.NumeroRPS is not null 
                                                                                                                                                                                                                                                                        Then ' - NumRPS: ' + Cast(NumeroRPS as Varchar(max)) end) end) AS Historico,
							'1'Fixo,
							CR.Cliente as CodCli,
							M.ContaResultados AS ContaResultados
						From
							ContasMovimento CM
							Inner Join ContasReceber CR on CR.CodInterno = CM.Duplicata
							Inner Join Movimentacoes M on  M.CodInterno = CR.CodInterno
                            Left Join (Select DISTINCT NúmeroNota, Série from NotasFiscaisSaída) NFS on CR.NotaFiscal = NFS.NúmeroNota and CR.Série = NFS.Série
	                        Left Join RPS On NFS.NúmeroNota = RPS.NumeroRPS and NFS.Série = 'RPS'
						Where
							CM.RecPag = 'R'
							And CR.Pago = 1
							And CR.DataPagamento is not null
							And CM.DataMovimento between '{dataIni:yyyy-MM-dd}' and '{dataFim:yyyy-MM-dd}'
							And CR.Empresa = {empresas}
							And IsNull(M.CodCaixa, 0) = 0";
        }

        /// <summary>
        /// Returns the interest part of receivable settlements. Valor is the CTE's sum of Entrada
        /// over live JUROS rows. It is debited to the export account of the interest row's Caixa
        /// and credited to the subaccount of that row's CentroResultados. Example: with 'REC 300-A'
        /// 1000 and 'JUROS 300-A' 15 on one sheet, the row count is 2. The pick must match both
        /// '%300-A%' and 'JUROS%', so Valor is 15.
        /// </summary>
        public string GetContasReceberJuros(DateTime dataIni, DateTime dataFim, string empresas)
        {
            // Normalized before use in the CR.Empresa filter.
            empresas = SanitizeEmpresa(empresas);
            // In Movimentacoes, the counts for Complemento and ContaResultados look only at JUROS
            // rows, while the counts for CodCaixa and Valor look at all live rows. Every pick and
            // sum keeps the JUROS filter. A payment with no interest line gets a NULL CodCaixa and
            // is removed by IsNull(M.CodCaixa, 0) <> 0, so only payments with interest give a row.
            // Historico starts with 'JUROS - LIQUIDAÇÃO CONTA RECEBER' and carries the usual note
            // and RPS suffixes.
            return $@"With Movimentacoes as(
						Select
							CR.CodInterno,
							Case
								When (Select Count(1) from MovimentoCaixa Where Planílha = CM.PLanílhaCaixa and Eliminado = 0 and Complemento  like 'JUROS%') > 1
								Then IsNull((Select Top(1) Complemento From MovimentoCaixa Where Planílha = CM.PlanílhaCaixa and Complemento like Concat('%',CR.Número, '-', CR.Letra, '%') and Eliminado = 0 and Complemento  like 'JUROS%'),
									(Select Top(1) Complemento From MovimentoCaixa Where Planílha = CM.PlanílhaCaixa and Eliminado = 0 and Complemento  like 'JUROS%'))
								Else (Select Top(1) Complemento From MovimentoCaixa Where Planílha = CM.PlanílhaCaixa and Eliminado = 0 and Complemento like 'JUROS%')
							End AS Complemento,
							Case
								When (Select Count(1) from MovimentoCaixa Where Planílha = CM.PLanílhaCaixa and Eliminado = 0 and Complemento like 'JUROS%') > 1
								Then IsNull((Select Top(1) CentroResultados From MovimentoCaixa Where Planílha = CM.PlanílhaCAixa and Complemento like Concat('%',CR.Número, '-', CR.Letra, '%') and Eliminado = 0 and Complemento like 'JUROS%'),
									(Select Top(1) CentroResultados From MovimentoCaixa Where Planílha = CM.PlanílhaCaixa and Eliminado = 0 and Complemento  like 'JUROS%'))
								Else (Select Top(1) CentroResultados From MovimentoCaixa Where Planílha = CM.PlanílhaCaixa and Eliminado = 0 and Complemento like 'JUROS%') 
							End AS ContaResultados,
							Case 
								When (Select Count(1) from MovimentoCaixa Where Planílha = CM.PLanílhaCaixa and Eliminado = 0) > 1
								Then IsNull((Select Top(1) Caixa from MovimentoCaixa Where Planílha = CM.PlanílhaCaixa and Complemento like Concat('%',CR.Número, '-', CR.Letra, '%') and Eliminado = 0 and Complemento like 'JUROS%'), 
									(Select Top(1) Caixa From MovimentoCaixa Where Planílha = CM.PlanílhaCaixa and Eliminado = 0 and Complemento like 'JUROS%'))
								Else (Select Top(1) Caixa From MovimentoCaixa Where Planílha = CM.PlanílhaCaixa and Eliminado = 0 and Complemento like 'JUROS%')
							End AS CodCaixa,
							Case 
								When (Select Count(1) from MovimentoCaixa Where Planílha = CM.PLanílhaCaixa and Eliminado = 0) > 1
								Then IsNull((Select Sum(Entrada) from MovimentoCaixa Where Planílha = CM.PlanílhaCaixa and Complemento like Concat('%',CR.Número, '-', CR.Letra, '%') and Eliminado = 0 and Complemento like 'JUROS%'),
									(Select Sum(Entrada) From MovimentoCaixa Where Planílha = CM.PlanílhaCaixa and Eliminado = 0 and complemento like 'JUROS%'))
								Else (Select Sum(Entrada) From MovimentoCaixa Where Planílha = CM.PlanílhaCaixa and Eliminado = 0 and complemento like 'JUROS%') 
							End AS Valor
						From
							ContasMovimento CM
							Inner Join ContasReceber CR ON CR.CodInterno = CM.Duplicata
						Where CM.RecPag = 'R')

						Select
							CM.DataMovimento Data,
							--(Select ContaExportacao From Clientes where CodCliente = CR.Cliente) Debito,
                            (Select ContaExportacao From ContasCaixa where CodCaixa = M.CodCaixa) Debito,
	                        (Select ContaExportacao From SubContas where CodInterno = M.ContaResultados) Credito, 
							M.Valor Valor,
							'' CodHistoricoPadrao,
                            Concat('JUROS - LIQUIDAÇÃO CONTA RECEBER ', Concat(Rtrim(Ltrim(CR.Número)), '-', RTrim(Ltrim(CR.Letra))), ' DE ', CR.Cliente, '-', (Select Nome From Clientes Where CodCliente = CR.Cliente), Case When NFS.NúmeroNota is not null
                                                                                                                                                                                                                    Then Concat(' | Nota Fiscal : ', NFS.NúmeroNota, ' - Série: ', NFS.Série, Case When RPS.NumeroRPS is not null 
                                                                                                                                                                                                                                                                        Then ' - NumRPS: ' + Cast(NumeroRPS as Varchar(max)) end) end) AS Historico,
							'1'Fixo,
							CR.Cliente as CodCli,
							M.ContaResultados AS ContaResultados
						From
							ContasMovimento CM
							Inner Join ContasReceber CR on CR.CodInterno = CM.Duplicata
							Inner Join Movimentacoes M on  M.CodInterno = CR.CodInterno
                            Left Join (Select DISTINCT NúmeroNota, Série from NotasFiscaisSaída) NFS on CR.NotaFiscal = NFS.NúmeroNota and CR.Série = NFS.Série
	                        Left Join RPS On NFS.NúmeroNota = RPS.NumeroRPS and NFS.Série = 'RPS'
						Where
							CM.RecPag = 'R'
							And CR.Pago = 1
							And CR.DataPagamento is not null
							And CM.DataMovimento between '{dataIni:yyyy-MM-dd}' and '{dataFim:yyyy-MM-dd}'
							And CR.Empresa = {empresas}
							And IsNull(M.CodCaixa, 0) <> 0";
        }

        /// <summary>
        /// Loose cash movements with no link to any payable or receivable (CM.CodInterno is null),
        /// leaving out transfers. The first SELECT covers non-investment cash accounts (Aplicação
        /// 0) and debits the result centre; the second covers investment accounts and swaps debit
        /// and credit. Valor is Entrada when positive, otherwise Saída. Only the given company's
        /// movements are returned.
        /// </summary>
        public string GetMovimentacoesAvulsasQuery(DateTime dataIni, DateTime dataFim, string empresas)
        {
            // One normalized code goes into both halves of the UNION ALL.
            empresas = SanitizeEmpresa(empresas);
            // The left join to ContasMovimento with CM.CodInterno is null drops cash rows whose
            // sheet belongs to a payment. IsNull on CC.Aplicação sends a NULL flag to the first
            // half, so each row meets the Aplicação test of exactly one half. UNION ALL keeps
            // every row. Debit and credit depend only on the half, not on the direction: Entrada
            // 50 gives Valor 50, and Entrada 0 with Saída 80 gives 80. The transfer query needs
            // both the 'Transferencia' text and TransferenciaCaixa 1; this one takes only rows
            // that meet neither.
            return $@"Select
					MC.Movimento AS Data,
					(Select ContaExportacao From SubContas Where CodInterno = HC.CentroResultados) AS Debito,
					(Select ContaExportacao From ContasCaixa Where CodCaixa = MC.Caixa) AS Credito,
					Case
						  When MC.Entrada > 0
						  Then MC.Entrada
						  Else MC.Saída 
					End AS Valor,
					'' CodHistoricoPadrao,
					RTRIM(LTRIM(MC.Complemento)) AS Historico,
					'1' Fixo,
					(Select Descreve from ContasCaixa Where CodCaixa = MC.Caixa) DescContaCaixa 
					  From 
						MovimentoCaixa MC
						Inner Join HistóricosCaixa HC On (MC.Histórico = HC.CodHistórico and HC.Histórico not like '%Transferencia%' and IsNull(TransferenciaCaixa, 0) = 0)
						Left Join ContasMovimento CM On (MC.Planílha = CM.PlanílhaCaixa)
						Inner Join ContasCaixa CC ON CC.CodCaixa = MC.Caixa
					  Where
						CM.CodInterno is null
						And MC.Movimento between '{dataIni:yyyy-MM-dd}' and '{dataFim:yyyy-MM-dd}'
						And MC.Empresa = {empresas}
						And IsNull(HC.CentroResultados, 0) <> 0
						And IsNull(CC.Aplicação,0) = 0
						And IsNull(Eliminado,0) = 0
					  Union All 
					  Select
						MC.Movimento AS Data,
						(Select ContaExportacao From ContasCaixa Where CodCaixa = MC.Caixa) AS Debito,
						(Select ContaExportacao From SubContas Where CodInterno = HC.CentroResultados) AS Credito,
						Case
						  When MC.Entrada > 0
						  Then MC.Entrada
						  Else MC.Saída 
						End AS Valor,
						'' CodHistoricoPadrao,
						RTRIM(LTRIM(MC.Complemento)) AS Historico,
						'1' Fixo,
						(Select Descreve from ContasCaixa Where CodCaixa = MC.Caixa) DescContaCaixa 
					  From 
						MovimentoCaixa MC
						Inner Join HistóricosCaixa HC On (MC.Histórico = HC.CodHistórico and HC.Histórico not like '%Transferencia%' and IsNull(TransferenciaCaixa, 0) = 0)
						Left Join ContasMovimento CM On (MC.Planílha = CM.PlanílhaCaixa)
						Inner Join ContasCaixa CC ON CC.CodCaixa = MC.Caixa
					  Where
						CM.CodInterno is null
						And MC.Movimento between '{dataIni:yyyy-MM-dd}' and '{dataFim:yyyy-MM-dd}'
						And MC.Empresa = {empresas}
						And IsNull(HC.CentroResultados, 0) <> 0
						And IsNull(CC.Aplicação,0) <> 0
						And IsNull(Eliminado,0) = 0";
        }

        /// <summary>
        /// Returns outgoing-note postings in three parts joined by UNION. Besides each part's
        /// DISTINCT, UNION removes identical rows across parts, so two services with the same
        /// account and value on one note become one row. Every part skips cancelled notes and
        /// debits the client's export account. Each also adds EstoqueMovimento (the count of stock
        /// movements on the note's Planílha) and RamoAtividade (the upper-cased entity 6
        /// description for the client's CodOcupação, 0 when that is NULL). The last added column is
        /// the subaccount of the client's own CentroResultados.
        /// </summary>
        public string GetNotasFiscaisSaidaQuery(DateTime dataIni, DateTime dataFim, string empresas)
        {
            // Normalized once here and reused in all three parts.
            empresas = SanitizeEmpresa(empresas);
            // Part one takes notes with a ContasReceber on the same Planílha and a nonzero result
            // centre. Its Credito and Valor fall through COALESCE from note service, to receivable
            // service, to the receivable, so a note with no services posts ValorDuplicata to CR's
            // result centre. Part two takes grouped-receivable notes with note-level services and
            // Locação 0, posting each rounded service value, with Credito 0 when no account is
            // found. Part three takes grouped-receivable notes without note services, valued by
            // services on the ContasReceber whose Planílha is DuplAgrupada.
            return $@"Select DISTINCT
						NFS.DataEmissão Data,
						(Select ContaExportacao From Clientes Where CodCliente = NFS.Cliente) Debito,
						Coalesce((Select ContaExportacao from SubContas where CodInterno = (select CentroResultadosCrédito from 
																							  ServiçosAdicionais where CodInterno = CSA.CodServiço )),
								(Select ContaExportacao from SubContas Where CodInterno = (Select CentroResultadosCrédito From 
																									ServiçosAdicionais Where CodInterno = CRSA.CodServiço)),
								 (Select ContaExportacao from SubContas where CodInterno = CR.CentroResultados)) Credito,
						Coalesce(Round(CSA.ValorServiço,2),CRSA.ValorServiço,CR.ValorDuplicata) as Valor,
						'' CodHistoricoPadrao,
						Concat('LANÇAMENTO NOTA FISCAL SAIDA N: ', RTrim(Ltrim(NFS.NúmeroNota)), ' SERIE: ', Rtrim(Ltrim(NFS.Série)), ' CFOP: ', Rtrim(Ltrim(NFS.CFOP)), ' - ', (Select Nome From Clientes Where CodCliente = NFS.Cliente)) Historico,
						'1' Fixo,
						NFS.Cliente as CodCli,
						CR.CentroResultados as ContaResultados,
						(SELECT COUNT(1) FROM EstoqueMovimento WHERE Planílha = NFS.Planílha) AS EstoqueMovimento,
						(SELECT UPPER(Descreve) FROM DadosEntidades WHERE CodEntidade = 6 AND CodInterno = (SELECT ISNULL(CodOcupação, 0) 
																											FROM Clientes 
																											WHERE CodCliente = NFS.Cliente)) AS RamoAtividade,
						(SELECT ContaExportacao FROM SubContas WHERE CodInterno = (SELECT CentroResultados 
																				   FROM Clientes 
																				   WHERE CodCliente = NFS.Cliente)) AS ContaExportacaoRamoAtividade
					From
						NotasFiscaisSaída NFS
						Inner Join ContasReceber CR On CR.Planílha = NFS.Planílha
						Left Join NotasServiçosAdicionais CSA on CSA.Planílha = NFS.Planílha
						Left Join ContasReceberServiçosAdicionais CRSA ON CRSA.CodDuplicata = CR.CodInterno
					Where
						IsNull(CR.CentroResultados, 0) <> 0
						And NFS.CancelamentoData is null
						And NFS.DataEmissão between '{dataIni:yyyy-MM-dd}' and '{dataFim:yyyy-MM-dd}'
						And NFS.Empresa = {empresas}
	
					Union

					Select DISTINCT
						NFS.DataEmissão Data,
						(Select ContaExportacao From Clientes Where CodCliente = NFS.Cliente) Debito,
						IsNull((Select ContaExportacao from SubContas where CodInterno = (select CentroResultadosCrédito from 
																							  ServiçosAdicionais where CodInterno = CSA.CodServiço)),0) Credito,
						Round(CSA.ValorServiço,2) as Valor,
						'' CodHistoricoPadrao,
						Concat('LANÇAMENTO NOTA FISCAL SAIDA N: ', RTrim(Ltrim(NFS.NúmeroNota)), ' SERIE: ', Rtrim(Ltrim(NFS.Série)), ' CFOP: ', Rtrim(Ltrim(NFS.CFOP)), ' - ', (Select Nome From Clientes Where CodCliente = NFS.Cliente)) Historico,
						'1' Fixo,
						NFS.Cliente as CodCli,
						CR.CentroResultados as ContaResultados,
						(SELECT COUNT(1) FROM EstoqueMovimento WHERE Planílha = NFS.Planílha) AS EstoqueMovimento,
						(SELECT UPPER(Descreve) FROM DadosEntidades WHERE CodEntidade = 6 AND CodInterno = (SELECT ISNULL(CodOcupação, 0) 
																											FROM Clientes 
																											WHERE CodCliente = NFS.Cliente)) AS RamoAtividade,
						(SELECT ContaExportacao FROM SubContas WHERE CodInterno = (SELECT CentroResultados 
																				   FROM Clientes 
																				   WHERE CodCliente = NFS.Cliente)) AS ContaExportacaoRamoAtividade
					From
						NotasFiscaisSaída NFS
						Inner Join ContasReceberAgrupadas CR On CR.Planílha = NFS.Planílha
						Left Join NotasServiçosAdicionais CSA on CSA.Planílha = NFS.Planílha
						--Left Join ContasReceberAgrupadasServiçosAdicionais CRASA ON CRASA.CodDuplicata = CR.CodInternoOriginal
						--Left Join ContasReceber CCR ON CCR.Planílha = CR.DuplAgrupada
						--Left Join ContasReceberServiçosAdicionais CRSA ON CRSA.CodDuplicata = CCR.CodInterno
					Where
						NFS.Planílha in (Select N.Planílha From NotasServiçosAdicionais N)
						And NFS.CancelamentoData is null
						And IsNull(Locação,0)  = 0
						And NFS.DataEmissão between '{dataIni:yyyy-MM-dd}' and '{dataFim:yyyy-MM-dd}'
						And NFS.Empresa = {empresas}

					Union

					Select DISTINCT
						NFS.DataEmissão Data,
						(Select ContaExportacao From Clientes Where CodCliente = NFS.Cliente) Debito,
						Coalesce((Select ContaExportacao from SubContas Where CodInterno = (Select CentroResultadosCrédito From 
																									ServiçosAdicionais Where CodInterno = CRASA.CodServiço)),
								 (Select ContaExportacao from SubContas where CodInterno = CR.CentroResultados)) Credito,
						Round(CRSA.ValorServiço,2) as Valor,
						'' CodHistoricoPadrao,
						Concat('LANÇAMENTO NOTA FISCAL SAIDA N: ', RTrim(Ltrim(NFS.NúmeroNota)), ' SERIE: ', Rtrim(Ltrim(NFS.Série)), ' CFOP: ', Rtrim(Ltrim(NFS.CFOP)), ' - ', (Select Nome From Clientes Where CodCliente = NFS.Cliente)) Historico,
						'1' Fixo,
						NFS.Cliente as CodCli,
						CR.CentroResultados as ContaResultados,
						(SELECT COUNT(1) FROM EstoqueMovimento WHERE Planílha = NFS.Planílha) AS EstoqueMovimento,
						(SELECT UPPER(Descreve) FROM DadosEntidades WHERE CodEntidade = 6 AND CodInterno = (SELECT ISNULL(CodOcupação, 0) 
																											FROM Clientes 
																											WHERE CodCliente = NFS.Cliente)) AS RamoAtividade,
						(SELECT ContaExportacao FROM SubContas WHERE CodInterno = (SELECT CentroResultados 
																				   FROM Clientes 
																				   WHERE CodCliente = NFS.Cliente)) AS ContaExportacaoRamoAtividade
					From
						NotasFiscaisSaída NFS
						Inner Join ContasReceberAgrupadas CR On CR.Planílha = NFS.Planílha
						--Left Join NotasServiçosAdicionais CSA on CSA.Planílha = NFS.Planílha
						Left Join ContasReceberAgrupadasServiçosAdicionais CRASA ON CRASA.CodDuplicata = CR.CodInternoOriginal
						Left Join ContasReceber CCR ON CCR.Planílha = CR.DuplAgrupada
						Left Join ContasReceberServiçosAdicionais CRSA ON CRSA.CodDuplicata = CCR.CodInterno
					Where
						IsNull(CR.CentroResultados, 0) <> 0
						And NFS.Planílha not in (Select N.Planílha From NotasServiçosAdicionais N)
						And NFS.CancelamentoData is null
						And IsNull(Locação,0) = 0
						And NFS.DataEmissão between '{dataIni:yyyy-MM-dd}' and '{dataFim:yyyy-MM-dd}'
						And NFS.Empresa = {empresas}";
        }

        /// <summary>
        /// Returns entry notes whose first payable with the same Planilha and supplier has a
        /// nonzero result centre. That correlated subquery appears three times, for Debito,
        /// ContaResultados and the WHERE filter; editing one copy without the others lets the
        /// posted account and the filter disagree. Credito is the supplier's export account and
        /// Valor the whole ValorNota.
        /// </summary>
        public string GetNotasFiscaisEntradaQuery(DateTime dataIni, DateTime dataFim, string empresas)
        {
            // Normalized before use in the NFE.Empresa filter.
            empresas = SanitizeEmpresa(empresas);
            // Payables with a CentroResultados of 0 or NULL are skipped inside the subquery. So a
            // note with one such payable and one with centre 12 is still exported, using centre
            // 12.
            return $@"Select DISTINCT
						NFE.DataEmissão Data,
						(Select ContaExportacao From Clientes Where CodCliente = NFE.CodFornecedor) Credito,
						(Select ContaExportacao From SubContas Where Codinterno = (Select Top(1) CentroResultados From ContasPagar Where ContasPagar.Planílha = NFE.Planilha and IsNull(CentroResultados, 0) <> 0 And NFE.CodFornecedor = ContasPagar.Fornecedor)) Debito,
						NFE.ValorNota as Valor,
						'' CodHistoricoPadrao ,
						Concat('LANÇAMENTO NOTA FISCAL ENTRADA N: ', RTrim(Ltrim(NFE.NotaFiscal)), ' SERIE: ', Rtrim(Ltrim(NFE.Serie)), ' CFOP: ', Rtrim(Ltrim(NFE.CFOP)), ' - ', (Select Nome From Clientes Where CodCliente = NFE.CodFornecedor)) Historico,
						'1' Fixo,
						NFE.CodFornecedor as CodCli,
						(Select Top(1) CentroResultados From ContasPagar Where ContasPagar.Planílha = NFE.Planilha and IsNull(CentroResultados, 0) <> 0 And NFE.CodFornecedor = ContasPagar.Fornecedor) as ContaResultados
					From
						NotasFiscaisEntrada NFE
					Where
						IsNull((Select Top(1) CentroResultados From ContasPagar Where ContasPagar.Planílha = NFE.Planilha and IsNull(CentroResultados, 0) <> 0 And NFE.CodFornecedor = ContasPagar.Fornecedor), 0) <> 0
						And NFE.DataEmissão between '{dataIni:yyyy-MM-dd}' and '{dataFim:yyyy-MM-dd}'
						And NFE.Empresa = {empresas}";
        }

        /// <summary>
        /// Returns outgoing notes that are not cancelled and have no ContasReceber on their
        /// Planílha, an anti-join through CR.CodInterno is null. The normalized company code also
        /// reads the company's own result centres. Operação 'Comodato' credits the subaccount of
        /// CentroResultadosClienteLocado; any other value credits that of
        /// CentroResultadosClienteVendido. ContaResultados returns the chosen centre code itself,
        /// Debito is the client's export account, and Valor is ValorNota.
        /// </summary>
        public string GetNotasFiscaisSemCRQuery(DateTime dataIni, DateTime dataFim, string empresas)
        {
            // Used four times below, in the Empresas lookups as well as the filter.
            empresas = SanitizeEmpresa(empresas);
            // The comparison with 'Comodato' is exact, and a NULL Operação falls to the Else
            // branch.
            return $@"Select DISTINCT
						NFS.DataEmissão Data,
						(Select ContaExportacao From Clientes Where CodCliente = NFS.Cliente) Debito,
						Case
							When NFS.Operação = 'Comodato'
							Then (Select ContaExportacao From SubContas Where Codinterno = (Select CentroResultadosClienteLocado From Empresas Where CodEmpresa = {empresas}))
							Else (Select ContaExportacao From SubContas Where Codinterno = (Select CentroResultadosClienteVendido From Empresas Where CodEmpresa = {empresas}))
						End as Credito,
						NFS.ValorNota as Valor,
						'' CodHistoricoPadrao,
						Concat('LANÇAMENTO NOTA FISCAL SAIDA N: ', RTrim(Ltrim(NFS.NúmeroNota)), ' SERIE: ', Rtrim(Ltrim(NFS.Série)), ' CFOP: ', Rtrim(Ltrim(NFS.CFOP)), ' - ', (Select Nome From Clientes Where CodCliente = NFS.Cliente)) Historico,
						'1' Fixo,
						NFS.Cliente as CodCli,
						Case
							When NFS.Operação = 'Comodato'
							Then (Select CentroResultadosClienteLocado From Empresas Where CodEmpresa = {empresas})
							Else (Select CentroResultadosClienteVendido From Empresas Where CodEmpresa = {empresas}) 
						End as ContaResultados
					From
						NotasFiscaisSaída NFS
						Left Join ContasReceber CR ON NFS.Planílha = CR.Planílha
					Where
						NFS.CancelamentoData is null
						And CR.CodInterno is null
						And NFS.DataEmissão between '{dataIni:yyyy-MM-dd}' and '{dataFim:yyyy-MM-dd}'
						And NFS.Empresa = {empresas}";
        }

        /// <summary>
        /// Returns one entry per retained tax on active notes (Status 'A'), in six UNION ALL
        /// branches for ISS, INSS, IRPF, PIS, COFINS and CSLL. Each branch needs its D column
        /// (DISS, DINSS and so on) nonzero and its V column above zero. Debito is the subaccount
        /// whose CodInterno equals the Descreve stored under that code in entity 65, so a missing
        /// entity row leaves Debito NULL. Credito is the client's export account.
        /// </summary>
        public string GetRetencoesQuery(DateTime dataIni, DateTime dataFim, string empresas)
        {
            // The same code filters all six branches.
            empresas = SanitizeEmpresa(empresas);
            // Example: note ' 1234 ', Série '1', client 17, with DISS nonzero and VISS 25, gives
            // Valor 25. Its Historico is 'VL. ISS RETIDO NF 1234-1 - 17-' followed by NomeCliente.
            // The IRPF branch writes IRRF in its text. A note with several retentions gives one
            // row per tax.
            return $@"/*ISS*/
					Select
						NFS.DataEmissão AS Data,
						(Select ContaExportacao from SubContas Where CodInterno = (Select Descreve From DadosEntidades Where CodEntidade = 65 and Codigo='ISS')) AS Debito,
						(Select ContaExportacao from Clientes Where CodCliente = NFS.Cliente) as Credito,
						NFS.VISS AS Valor,
						'' CodHistoricoPadrao,
						Concat('VL. ISS RETIDO NF ', Ltrim(Rtrim(NúmeroNota)), '-', NFS.Série, ' - ', NFS.Cliente, '-', NFS.NomeCliente) as Historico,
						'1' as Fixo,
						NFS.Cliente as CodCli
					From 
						NotasFiscaisSaída NFS
					Where
						NFS.Status = 'A'
						And (IsNull(NFS.DISS, 0) <> 0
							And NFS.VISS > 0)
						And NFS.DataEmissão between '{dataIni:yyyy-MM-dd}' and '{dataFim:yyyy-MM-dd}'
						And NFS.Empresa = {empresas}
					
					UNION ALL

					/*INSS*/
					Select
						NFS.DataEmissão AS Data,
						(Select ContaExportacao From SubContas Where CodInterno = (Select IsNull(Descreve, '') From DadosEntidades Where CodEntidade = 65 and Codigo='INSS')) AS Debito,
						(Select ContaExportacao from Clientes Where CodCliente = NFS.Cliente) as Credito,
						NFS.VINSS AS Valor,
						'' CodHistoricoPadrao,
						Concat('VL. INSS RETIDO NF ', Ltrim(Rtrim(NúmeroNota)), '-', NFS.Série, ' - ', NFS.Cliente, '-', NFS.NomeCliente) as Historico,
						'1' as Fixo,
						NFS.Cliente as CodCli
					From 
						NotasFiscaisSaída NFS
					Where
						NFS.Status = 'A'
						And (IsNull(NFS.DINSS, 0) <> 0
							And NFS.VINSS > 0)
						And NFS.DataEmissão between '{dataIni:yyyy-MM-dd}' and '{dataFim:yyyy-MM-dd}'
						And NFS.Empresa = {empresas}

					UNION ALL

					/*IRPF*/
					Select
						NFS.DataEmissão AS Data,
						(Select ContaExportacao From SubContas Where CodInterno = (Select IsNull(Descreve, '') From DadosEntidades Where CodEntidade = 65 and Codigo='IRPF')) AS Debito,
						(Select ContaExportacao from Clientes Where CodCliente = NFS.Cliente) as Credito,
						NFS.VIRPF AS Valor,
						'' CodHistoricoPadrao,
						Concat('VL. IRRF RETIDO NF ', Ltrim(Rtrim(NúmeroNota)), '-', NFS.Série, ' - ', NFS.Cliente, '-', NFS.NomeCliente) as Historico,
						'1' as Fixo,
						NFS.Cliente as CodCli
					From 
						NotasFiscaisSaída NFS
					Where
						NFS.Status = 'A'
						And (IsNull(NFS.DIRPF, 0) <> 0
							And NFS.VIRPF > 0)
						And NFS.DataEmissão between '{dataIni:yyyy-MM-dd}' and '{dataFim:yyyy-MM-dd}'
						And NFS.Empresa = {empresas}
			
					UNION ALL

					/*PIS*/
					Select
						NFS.DataEmissão AS Data,
						(Select ContaExportacao From SubContas Where CodInterno = (Select IsNull(Descreve, '') From DadosEntidades Where CodEntidade = 65 and Codigo='PIS')) AS Debito,
						(Select ContaExportacao from Clientes Where CodCliente = NFS.Cliente) as Credito,
						NFS.VPIS AS Valor,
						'' CodHistoricoPadrao,
						Concat('VL. PIS RETIDO NF ', Ltrim(Rtrim(NúmeroNota)), '-', NFS.Série, ' - ', NFS.Cliente, '-', NFS.NomeCliente) as Historico,
						'1' as Fixo,
						NFS.Cliente as CodCli
					From 
						NotasFiscaisSaída NFS
					Where
						NFS.Status = 'A'
						And (IsNull(NFS.DPIS, 0) <> 0
							And NFS.VPIS > 0)
						And NFS.DataEmissão between '{dataIni:yyyy-MM-dd}' and '{dataFim:yyyy-MM-dd}'
						And NFS.Empresa = {empresas}

					UNION ALL

					/*COFINS*/
					Select
						NFS.DataEmissão AS Data,
						(Select ContaExportacao From SubContas Where CodInterno = (Select IsNull(Descreve, '') From DadosEntidades Where CodEntidade = 65 and Codigo='COFINS')) AS Debito,
						(Select ContaExportacao from Clientes Where CodCliente = NFS.Cliente) as Credito,
						NFS.VCOFINS AS Valor,
						'' CodHistoricoPadrao,
						Concat('VL. COFINS RETIDO NF ', Ltrim(Rtrim(NúmeroNota)), '-', NFS.Série, ' - ', NFS.Cliente, '-', NFS.NomeCliente) as Historico,
						'1' as Fixo,
						NFS.Cliente as CodCli
					From 
						NotasFiscaisSaída NFS
					Where
						NFS.Status = 'A'
						And (IsNull(NFS.DCOFINS, 0) <> 0
							And NFS.VCOFINS > 0)
						And NFS.DataEmissão between '{dataIni:yyyy-MM-dd}' and '{dataFim:yyyy-MM-dd}'
						And NFS.Empresa = {empresas}

					UNION ALL

					/*CSLL*/
					Select
						NFS.DataEmissão AS Data,
						(Select ContaExportacao From SubContas Where CodInterno = (Select IsNull(Descreve, '') From DadosEntidades Where CodEntidade = 65 and Codigo='CSLL')) AS Debito,
						(Select ContaExportacao from Clientes Where CodCliente = NFS.Cliente) as Credito,
						NFS.VCSLL AS Valor,
						'' CodHistoricoPadrao,
						Concat('VL. CSLL RETIDO NF ', Ltrim(Rtrim(NúmeroNota)), '-', NFS.Série, ' - ', NFS.Cliente, '-', NFS.NomeCliente) as Historico,
						'1' as Fixo,
						NFS.Cliente as CodCli
					From 
						NotasFiscaisSaída NFS
					Where
						NFS.Status = 'A'
						And (IsNull(NFS.DCSLL, 0) <> 0
							And NFS.VCSLL > 0)
						And NFS.DataEmissão between '{dataIni:yyyy-MM-dd}' and '{dataFim:yyyy-MM-dd}'
						And NFS.Empresa = {empresas}";
        }

        /// <summary>
        /// Lists Codigo and Descreve for the six entity-65 entries that GetRetencoesQuery reads for
        /// its debit accounts, so a caller can check which tax codes are set up.
        /// </summary>
        public string GetValidaEntidadeQuery()
        {
            // Takes no input, so nothing is interpolated despite the $ prefix. A code missing from
            // this result leaves that tax's retention rows with a NULL Debito.
            return  $@"Select
						Codigo,
						Descreve
					From
						DadosEntidades
					Where
						CodEntidade = 65
						and Codigo in ('ISS', 'INSS', 'IRPF', 'PIS', 'COFINS', 'CSLL')";
        }

        /// <summary>
        /// Returns cash transfers: rows whose history contains 'Transferencia' with
        /// TransferenciaCaixa 1, not tied to a payment, not eliminated, and with a nonzero history
        /// result centre. Each sheet is read as an outgoing row (Saída &gt; 0) plus its incoming
        /// partner.
        /// </summary>
        public string GetMovimentacoesTransferenciasQuery(DateTime dataIni, DateTime dataFim, string empresas)
        {
            // Normalized before use in the mc.Empresa filter.
            empresas = SanitizeEmpresa(empresas);
            // Example: sheet P has row A (caixa 1, Saída 500) and row B (caixa 2, Entrada 500).
            // For B, Debito is caixa 2's account; Saída is 0, so Credito is the Saída row's
            // account, caixa 1; Valor is 500. For A, Entrada is 0, so Debito is the Saída row's
            // account, caixa 1, and Credito is the history's result-centre subaccount; Valor is
            // 500. The scalar subquery needs at most one Saída row per sheet, or SQL Server stops
            // with a multiple-values error.
            return $@"SELECT mc.Movimento AS Data,
							 CASE
								WHEN MC.Entrada > 0
								THEN (SELECT ContaExportacao FROM ContasCaixa WHERE CodCaixa = mc.Caixa)
								ELSE (SELECT ContaExportacao FROM ContasCaixa WHERE CodCaixa = (SELECT Caixa
																								FROM MovimentoCaixa
																								WHERE Planílha = mc.Planílha
																									AND Saída > 0))
								END AS Debito,
							 CASE
								WHEN MC.Saída > 0
								THEN (SELECT ContaExportacao FROM SubContas WHERE CodInterno = hc.CentroResultados)
								ELSE (SELECT ContaExportacao FROM ContasCaixa WHERE CodCaixa = (SELECT Caixa
																								FROM MovimentoCaixa
																								WHERE Planílha = mc.Planílha
																									AND Saída > 0))
								END AS Credito,
							 CASE
 		 						WHEN mc.Entrada > 0 THEN mc.Entrada
 		 							ELSE mc.Saída 
 		 						 END AS Valor,
							 '' CodHistoricoPadrao,
							 RTRIM(LTRIM(mc.Complemento)) AS Historico,
							 '1' Fixo,
							 (SELECT Descreve FROM ContasCaixa WHERE CodCaixa = mc.Caixa) AS DescContaCaixa 
					  FROM MovimentoCaixa mc
					  INNER JOIN HistóricosCaixa hc ON (mc.Histórico = hc.CodHistórico 
														AND hc.Histórico LIKE '%Transferencia%' 
														AND ISNULL(TransferenciaCaixa, 0) = 1)
					  LEFT JOIN ContasMovimento cm ON (cm.PlanílhaCaixa = mc.Planílha)
					  WHERE cm.CodInterno IS NULL
					 	AND mc.Movimento BETWEEN '{dataIni:yyyy-MM-dd}' AND '{dataFim:yyyy-MM-dd}'
						AND mc.Empresa = {empresas}
                        AND mc.Eliminado = 0
						AND ISNULL(hc.CentroResultados, 0) <> 0";
        }
    }
}
