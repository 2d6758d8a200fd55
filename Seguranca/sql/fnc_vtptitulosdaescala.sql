-- Title types (tipotitulo names) of the accounts of one creditor/debtor on a service schedule (escala), as text; NULL when none.
-- The two dates ('' = no limit) keep only the items presented between them.
CREATE FUNCTION dbo.fnc_vtptitulosdaescala(@idescala int, @idcreddev int, @DataInicial varchar(10), @DataFinal varchar(10))
RETURNS varchar(max)
AS
BEGIN
    RETURN (SELECT STUFF((SELECT DISTINCT ', ' + t.dstipotitulo
                          FROM vendaitens vi
                          JOIN contas c ON c.idvenda = vi.IDVENDA AND c.idseqitens = vi.IDSEQITENS
                          JOIN tipotitulo t ON t.idtipotitulo = c.idtptitulo
                          WHERE vi.IDESCALA = @idescala AND c.idcreddev = @idcreddev
                            AND (@DataInicial = '' OR vi.DATAAPRESENTACAO >= CAST(NULLIF(@DataInicial, '') AS datetime))
                            AND (@DataFinal = '' OR vi.DATAAPRESENTACAO <= CAST(NULLIF(@DataFinal, '') AS datetime))
                          FOR XML PATH('')), 1, 2, ''))
END
GO
