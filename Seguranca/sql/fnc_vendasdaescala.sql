-- Sales of a service schedule (escala) that have accounts of one creditor/debtor, as text ("12, 15"); NULL when none.
-- The two dates ('' = no limit) keep only the items presented between them.
CREATE FUNCTION dbo.fnc_vendasdaescala(@idescala int, @idcreddev int, @DataInicial varchar(10), @DataFinal varchar(10))
RETURNS varchar(max)
AS
BEGIN
    RETURN (SELECT STUFF((SELECT DISTINCT ', ' + CAST(vi.IDVENDA AS varchar(10))
                          FROM vendaitens vi
                          JOIN contas c ON c.idvenda = vi.IDVENDA AND c.idseqitens = vi.IDSEQITENS
                          WHERE vi.IDESCALA = @idescala AND c.idcreddev = @idcreddev
                            AND (@DataInicial = '' OR vi.DATAAPRESENTACAO >= CAST(NULLIF(@DataInicial, '') AS datetime))
                            AND (@DataFinal = '' OR vi.DATAAPRESENTACAO <= CAST(NULLIF(@DataFinal, '') AS datetime))
                          FOR XML PATH('')), 1, 2, ''))
END
GO
