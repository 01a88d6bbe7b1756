-- Stand-in data (test/dev only): what a first sign-in reads. User MARIA signs in with the password Maria@2024
-- (SenhaSis written by the program's own Funcoes.CriptografaSenha); ADMIN signs in through the sign-in service.
INSERT INTO Unidades (CodUnidade, Descrição, CentroResultadosClienteLocado) VALUES (1, 'Matriz', NULL);
INSERT INTO Empresas (CodEmpresa, Unidade, CGC, RazãoSocial, Município, Uf, Cep, InscriçãoEstadual, ContaExportacao)
    VALUES (1, 1, '12.345.678/0001-90', 'EMPRESA EXEMPLO LTDA', 'Curitiba', 'PR', '80000-000', 'ISENTO', '10');
INSERT INTO Senhas (IDUsuário, Usuário, Empresa, Email, EmailCadastro, SenhaSis, UsuárioInativo, NívelLiberação)
    VALUES (1, 'ADMIN', 1, 'suporte@fornecedor.example', 'suporte@fornecedor.example', '', 0, 9);
INSERT INTO Senhas (IDUsuário, Usuário, Empresa, Email, EmailCadastro, SenhaSis, UsuárioInativo, NívelLiberação)
    VALUES (2, 'MARIA', 1, 'maria@empresa.example', 'maria@empresa.example', 'JjshOWoKr3Q1bTq+vq59eQ==', 0, 1);
INSERT INTO DadosEntidades (CodEntidade, CodInterno, Codigo, Descreve) VALUES (341, 1, '-1', 'Acesso de desenvolvedor desativado');
INSERT INTO Mensagens (Mensagem) VALUES ('Bom trabalho! Lembre-se de conferir as exportações do mês.');
