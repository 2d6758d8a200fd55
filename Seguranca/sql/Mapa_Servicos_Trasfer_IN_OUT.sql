-- The rest of a sale's package for its transfer row on the service map: names of the sale's other services (category
-- other than @tipo, 'TI' or 'TO'), from @data on for a transfer in and up to @data for a transfer out, comma-separated.
CREATE FUNCTION dbo.Mapa_Servicos_Trasfer_IN_OUT(@idvenda int, @data datetime, @tipo varchar(2))
RETURNS varchar(max)
AS
BEGIN
    RETURN STUFF((
        SELECT ', ' + s.dsNome
        FROM VendaItens vi
             JOIN Servicos s ON s.IdServico = vi.IDSERVICO
        WHERE vi.IDVENDA = @idvenda
              AND s.dsCateg <> @tipo
              AND (@data IS NULL
                   OR (@tipo = 'TI' AND COALESCE(vi.DATAAPRESENTACAO, vi.DDATAIN) >= @data)
                   OR (@tipo = 'TO' AND COALESCE(vi.DATAAPRESENTACAO, vi.DDATAIN) <= @data))
        ORDER BY COALESCE(vi.DATAAPRESENTACAO, vi.DDATAIN), vi.IDSEQITENS
        FOR XML PATH('')), 1, 2, '')
END
GO
