-- Daily hotel rate of a suggestion city: the lowest non-zero vldiaria of its hotel suggestions, as text with a decimal comma; NULL when it has none.
CREATE FUNCTION dbo.fnVlTarifaCidade(@idcidade int)
RETURNS varchar(50)
AS
BEGIN
    RETURN (SELECT REPLACE(CAST(MIN(CAST(REPLACE(REPLACE(vldiaria, '.', ''), ',', '.') AS decimal(18,2))) AS varchar(50)), '.', ',')
            FROM OtaSugestaoHotel
            WHERE idcidade = @idcidade AND vldiaria <> '0,00')
END
GO
