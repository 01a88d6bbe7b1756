-- ERP tables (T-SQL) that the program reads and writes; the SQL Server stand-in in stubs/TdsServer builds its SQLite database from this file.

CREATE TABLE ContasPagar (
    CodInterno int IDENTITY(1,1) PRIMARY KEY,
    Empresa int,
    Fornecedor int,
    CentroResultados int NULL,
    DataEmissão datetime,
    DataPagamento datetime NULL,
    Pago bit,
    ValorDuplicata money,
    Debito money,
    Número varchar(20),
    Letra varchar(3),
    NotaFiscal varchar(20),
    Série varchar(20),
    Operação varchar(20),
    Planílha int,
    DataVencimento datetime NULL,
    Observações varchar(500) NULL,
    FormaPgto varchar(20) NULL
);

CREATE TABLE ContasReceber (
    CodInterno int NOT NULL PRIMARY KEY,
    Empresa int,
    Cliente int,
    CentroResultados int NULL,
    DataEmissão datetime,
    DataPagamento datetime NULL,
    Pago bit,
    ValorDuplicata money,
    Debito money,
    Número varchar(20),
    Letra varchar(3),
    NotaFiscal int,
    Série varchar(10),
    Planílha int,
    Protesto bit NULL,
    Saldo money,
    Vencimento datetime,
    VencimentoOriginal datetime NULL,
    NomeAssessoria varchar(50),
    Assessoria bit
);

CREATE TABLE ContasMovimento (
    CodInterno int NOT NULL PRIMARY KEY,
    Duplicata int,
    RecPag char(1),
    FormaPgto varchar(20),
    DataMovimento datetime,
    Valor money,
    PlanílhaCaixa int,
    ObsBaixaAvulsa varchar(255) NULL
);

CREATE TABLE MovimentoCaixa (
    CodInterno int NOT NULL PRIMARY KEY,
    Planílha int,
    Empresa int,
    Caixa int NULL,
    Movimento datetime,
    Entrada money,
    Saída money,
    Complemento varchar(500),
    CentroResultados int NULL,
    Histórico int,
    Eliminado bit,
    CodRetorno int NULL
);

CREATE TABLE ContasCaixa (
    CodCaixa int NOT NULL PRIMARY KEY,
    Descreve varchar(60),
    ContaExportacao varchar(20) NULL,
    Aplicação bit NULL
);

CREATE TABLE HistóricosCaixa (
    CodHistórico int NOT NULL PRIMARY KEY,
    Histórico varchar(60),
    CentroResultados int NULL,
    TransferenciaCaixa bit NULL
);

CREATE TABLE Clientes (
    CodCliente int NOT NULL PRIMARY KEY,
    Nome varchar(100),
    Fantasia varchar(100),
    Tipo char(1),
    Inativo bit NULL,
    NãoGuias bit NULL,
    ContaExportacao varchar(100) NULL,
    CentroResultados int NULL,
    CodOcupação int NULL,
    CGCCPF varchar(18),
    InscriçãoEstadual varchar(20) NULL,
    InscriçãoMunicipal varchar(20),
    Fone1 varchar(20),
    Fone2 varchar(20),
    Celular varchar(20),
    Email varchar(100) NULL,
    EmailNotaDigital varchar(100) NULL,
    EmailCobrança varchar(100) NULL,
    CEP varchar(9),
    Endereço varchar(100),
    NumCasa varchar(10),
    ComplEndereço varchar(50),
    Bairro varchar(50),
    Cidade varchar(50),
    Estado char(2),
    CEPCobrança varchar(9),
    EndereçoCobrança varchar(100),
    NumCasaCobrança varchar(10),
    ComplementoEndCobrança varchar(50),
    BairroCobrança varchar(50),
    Praça varchar(50),
    EstadoCobrança char(2),
    DataCadastro datetime
);

CREATE TABLE SubContas (
    CodInterno int NOT NULL PRIMARY KEY,
    ContaExportacao varchar(20),
    Descrição varchar(60)
);

CREATE TABLE Empresas (
    CodEmpresa int NOT NULL PRIMARY KEY,
    Unidade int,
    CGC varchar(18),
    RazãoSocial varchar(100),
    Município varchar(50),
    Uf char(2),
    Cep varchar(9),
    InscriçãoEstadual varchar(20),
    ContaExportacao varchar(20),
    EstabelecimentoFortes varchar(10),
    CentroResultadosClienteLocado int NULL,
    CentroResultadosClienteVendido int NULL,
    Conciliadora int NULL
);

CREATE TABLE Unidades (
    CodUnidade int NOT NULL PRIMARY KEY,
    Descrição varchar(60),
    CentroResultadosClienteLocado int
);

CREATE TABLE DadosEntidades (
    CodEntidade int,
    CodInterno int,
    Codigo varchar(30),
    Descreve varchar(100) NULL,
    Unidade int NULL
);

CREATE TABLE NotasFiscaisEntrada (
    Planilha int,
    Empresa int,
    CodFornecedor int,
    NotaFiscal varchar(20),
    Serie varchar(5),
    CFOP int,
    DataEmissão datetime,
    ValorNota money,
    Observações varchar(500),
    Observações2 varchar(500),
    CodServiçoPrestado varchar(10),
    BaseISS money,
    PercentualISS decimal(9,4),
    ValorISSRetido money,
    ValorPISRetido money,
    ValorCOFINSRetido money,
    ValorCSLLRetido money,
    ValorIRRFRetido money,
    ValorINSSRetido money
);

CREATE TABLE NotasFiscaisSaída (
    CodInterno int NOT NULL PRIMARY KEY,
    Planílha int,
    Empresa int,
    Cliente int,
    NomeCliente varchar(100),
    NúmeroNota int,
    Série varchar(5),
    CFOP int,
    DataEmissão datetime,
    CancelamentoData datetime NULL,
    Status char(1),
    Operação varchar(30),
    ValorNota money,
    ValorNF money,
    Locação money NULL,
    CodTipoServiço varchar(10),
    ISS decimal(9,4),
    BaseISS money,
    VISS money,
    VINSS money,
    VIRPF money,
    VPIS money,
    VCOFINS money,
    VCSLL money,
    DISS bit NOT NULL DEFAULT 0,
    DINSS bit NOT NULL DEFAULT 0,
    DIRPF bit NOT NULL DEFAULT 0,
    DPIS bit NOT NULL DEFAULT 0,
    DCOFINS bit NOT NULL DEFAULT 0,
    DCSLL bit NOT NULL DEFAULT 0,
    RetComINSS money NULL,
    PIS decimal(9,4),
    COFINS decimal(9,4),
    BPIS money,
    BCOFINS money,
    TextoNF1 varchar(100),
    TextoNF2 varchar(100),
    TextoNF3 varchar(100),
    TextoNF4 varchar(100),
    TextoNF5 varchar(100),
    TextoNF6 varchar(100),
    TextoNF7 varchar(100),
    TextoNF8 varchar(100),
    TextoNF9 varchar(100),
    TextoNF10 varchar(100),
    TextoReciboLocação varchar(500),
    Inscrição varchar(20),
    UltUsuárioAlteração varchar(30) NULL,
    DataUltAlteração datetime NULL
);

CREATE TABLE NotasServiçosAdicionais (
    Planílha int,
    CodServiço int,
    ValorServiço money
);

CREATE TABLE ContasReceberServiçosAdicionais (
    CodInterno int NOT NULL PRIMARY KEY,
    CodDuplicata int,
    CodServiço int,
    ValorServiço money
);

CREATE TABLE ContasReceberAgrupadas (
    Planílha int,
    CentroResultados int NULL,
    CodInternoOriginal int,
    DuplAgrupada int
);

CREATE TABLE ContasReceberAgrupadasServiçosAdicionais (
    CodDuplicata int,
    CodServiço int
);

CREATE TABLE ServiçosAdicionais (
    CodInterno int NOT NULL PRIMARY KEY,
    CentroResultadosCrédito int
);

CREATE TABLE EstoqueMovimento (
    Planílha int,
    CodProduto int,
    CFOPProduto int,
    Entrada decimal(18,4),
    Compra decimal(18,4)
);

CREATE TABLE Produtos (
    CodProduto int NOT NULL PRIMARY KEY,
    CodFabricante varchar(50),
    Descriçao varchar(120),
    Custo decimal(18,4)
);

CREATE TABLE ProdutosFornecedores (
    CodProduto int,
    CodFabricante varchar(50)
);

CREATE TABLE LocalizaProdutos (
    CodProduto int,
    CodEmpresa int,
    TipoEstoque int,
    Custo decimal(18,4),
    PreçoVenda decimal(18,4) NULL,
    EventosProduto varchar(max)
);

CREATE TABLE CaixaCompetência (
    Planílha int,
    CentroResultado int NULL,
    Saída money,
    Eliminado bit NULL
);

CREATE TABLE ContasPagarAgrupadas (
    Planílha int,
    CentroResultados int NULL
);

CREATE TABLE RPS (
    NumeroRPS int,
    SerieRPS varchar(5),
    StatusRPS char(1),
    NumeroNFSe varchar(20) NULL
);

CREATE TABLE ParametrosNfse (
    CodEmpresa int
);

CREATE TABLE ProspectsContatos (
    CodContato int NOT NULL PRIMARY KEY,
    CodCliente int,
    Nome varchar(100),
    Nascimento datetime NULL,
    Inativo bit NULL
);

CREATE TABLE Senhas (
    IDUsuário int NOT NULL PRIMARY KEY,
    Usuário varchar(30),
    Empresa int,
    Email varchar(100),
    EmailSenha varchar(100),
    EmailSmtp varchar(100),
    EmailNomeExibição varchar(100),
    EmailUsuário varchar(100),
    EmailCópias varchar(255),
    EmailCadastro varchar(100),
    SSL int,
    PortaEmail int,
    EmailAutenticado bit,
    ConfirmaEmail bit,
    CopiaEmail bit,
    UsuárioInativo bit,
    Smtp bit,
    EmailDireto bit,
    DataDesativação datetime NULL,
    SenhaSis varchar(100),
    NívelLiberação int,
    AssinaturaEmail varchar(max),
    GeraEmailToken varchar(100)
);

CREATE TABLE Mensagens (
    Mensagem varchar(255)
);

CREATE TABLE LogInOutUsuário (
    ID int IDENTITY(1,1) PRIMARY KEY,
    Usuário varchar(30),
    Ação varchar(10),
    Ocorrência datetime,
    Versão varchar(20),
    Plataforma varchar(50)
);

CREATE TABLE OrdensServiço (
    NúmeroOS int NOT NULL PRIMARY KEY,
    CodEtapa int,
    Awb varchar(30) NULL,
    NotaFiscal int NULL,
    DataColeta datetime NULL,
    PrevisãoEntrega datetime NULL,
    DataEntrega datetime NULL,
    Transportadora varchar(60) NULL,
    LinkRastreio varchar(255) NULL,
    RecebidoPor varchar(60) NULL,
    UltUsuárioAlteração varchar(30) NULL,
    DataUltAlteração datetime NULL
);

CREATE TABLE PrevisãoOrçamentária (
    CentroResultados int NOT NULL,
    Ano int NOT NULL,
    Mês int NOT NULL,
    Valor money,
    PRIMARY KEY (CentroResultados, Ano, Mês)
);

CREATE TABLE Municípios (
    CodigoIBGE int NOT NULL PRIMARY KEY,
    Município varchar(60),
    Uf char(2)
);
