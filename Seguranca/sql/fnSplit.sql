-- Splits a delimited list ('12,15,20') into one row per element, column item (text, trimmed); empty elements are left out.
CREATE FUNCTION dbo.fnSplit(@lista varchar(max), @delimitador char(1))
RETURNS TABLE
AS
RETURN (SELECT LTRIM(RTRIM(value)) AS item
        FROM STRING_SPLIT(@lista, @delimitador)
        WHERE LTRIM(RTRIM(value)) <> '')
GO
