-- Stand-in schema of the payroll (Humanus) database that the program reaches through a linked server: only the table it updates.
CREATE TABLE GPRS (
    GRPCODEMPRESA int,
    GRPCODGRPS int,
    grpVAlorRet decimal(15,2)
);
