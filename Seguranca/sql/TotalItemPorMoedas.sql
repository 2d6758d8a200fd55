-- An item's total as text in each of its currencies: the local total ('150.00') for currency 1, else the total in the
-- item's currency and the local one ('USD 30.00 / BRL 150.00'); totals or currency left NULL are read from the item.
CREATE FUNCTION dbo.TotalItemPorMoedas(@iditem int, @idmoeda int, @ntotalitem decimal(18,2), @ntotalitemmo decimal(18,2))
RETURNS varchar(100)
AS
BEGIN
    SET @idmoeda = COALESCE(@idmoeda, (SELECT IDMOEDA FROM VendaItens WHERE IDITEM = @iditem), 1)
    SET @ntotalitem = COALESCE(@ntotalitem, (SELECT NTOTALITEM FROM VendaItens WHERE IDITEM = @iditem), 0.00)
    SET @ntotalitemmo = COALESCE(@ntotalitemmo, (SELECT NTOTALITEMMO FROM VendaItens WHERE IDITEM = @iditem), 0.00)

    IF @idmoeda = 1
        RETURN CAST(@ntotalitem AS varchar(30))

    RETURN ISNULL((SELECT dssigla + ' ' FROM Moedas WHERE IdMoeda = @idmoeda), '') + CAST(@ntotalitemmo AS varchar(30))
           + ' / ' + ISNULL((SELECT dssigla + ' ' FROM Moedas WHERE IdMoeda = 1), '') + CAST(@ntotalitem AS varchar(30))
END
GO
