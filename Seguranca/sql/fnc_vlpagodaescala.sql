-- Amount already paid (sum of pagamentos.nvalor) on the accounts of one creditor/debtor on a service schedule (escala); 0 when none.
-- The two dates ('' = no limit) keep only the items presented between them.
CREATE FUNCTION dbo.fnc_vlpagodaescala(@idescala int, @idcreddev int, @DataInicial varchar(10), @DataFinal varchar(10))
RETURNS decimal(18,2)
AS
BEGIN
    RETURN (SELECT ISNULL(SUM(pg.nvalor), 0)
            FROM vendaitens vi
            JOIN contas c ON c.idvenda = vi.IDVENDA AND c.idseqitens = vi.IDSEQITENS
            JOIN pagamentos pg ON pg.idconta = c.idconta
            WHERE vi.IDESCALA = @idescala AND c.idcreddev = @idcreddev
              AND (@DataInicial = '' OR vi.DATAAPRESENTACAO >= CAST(NULLIF(@DataInicial, '') AS datetime))
              AND (@DataFinal = '' OR vi.DATAAPRESENTACAO <= CAST(NULLIF(@DataFinal, '') AS datetime)))
END
GO
