-- Description of a currency for sale screens: its symbol and name, such as 'US$ - DOLAR'; NULL for
-- an unknown currency.
CREATE FUNCTION dbo.fncDadosMoeda(@idMoeda int)
RETURNS varchar(255)
AS
BEGIN
    RETURN (SELECT ISNULL(dsSimbolo, '') + ' - ' + ISNULL(dsNome, '') FROM moedas WHERE IdMoeda = @idMoeda)
END
GO
