-- Room list of event sales (sales of a package): one row per passenger of each hotel item, sent to the
-- hotel (DDATAENVIO_ROOM set, @enviados 1) or not yet (@enviados 0); @idVenda / @idHotel 0 mean all.
CREATE PROCEDURE dbo.Room_List_Eventos
    @idVenda  int,
    @idHotel  int,
    @enviados int
AS
BEGIN
    SET NOCOUNT ON
    SELECT  vp.idVendaPax,
            vi.IDITEM,
            vi.IDVENDA,
            vi.IDSEQITENS,
            pac.DsNome AS evento,
            ISNULL(vi.IDHOTELITEM, vi.IDFORNECEDOR) AS idHotel,
            ISNULL(NULLIF(hot.nmfantasia, ''), hot.dsrazao) AS hotel,
            vi.DSTIPOAPARTAMENTO,
            vi.DSREGIME,
            vi.DDATAIN,
            vi.DDATAOUT,
            vp.nControleQuarto,
            vp.dsNome,
            vp.dsSobrenome,
            vp.dsTipoPax,
            vi.DDATAENVIO_ROOM
    FROM    vendaitens vi
            JOIN vendames vm ON vm.idVenda = vi.IDVENDA
            JOIN pacotes pac ON pac.IdPacote = vm.IdPacote
            JOIN servicos s ON s.idservico = vi.IDSERVICO
            JOIN vendapax vp ON vp.idVenda = vi.IDVENDA AND vp.idSeqItens = vi.IDSEQITENS
            LEFT JOIN pessoas hot ON hot.idpessoa = ISNULL(vi.IDHOTELITEM, vi.IDFORNECEDOR)
    WHERE   s.dsCateg = 'H' AND vm.nSituacao <> 3
            AND (@idVenda = 0 OR vi.IDVENDA = @idVenda)
            AND (@idHotel = 0 OR ISNULL(vi.IDHOTELITEM, vi.IDFORNECEDOR) = @idHotel)
            AND ((@enviados = 1 AND vi.DDATAENVIO_ROOM IS NOT NULL) OR (@enviados = 0 AND vi.DDATAENVIO_ROOM IS NULL))
    ORDER BY hotel, vi.DDATAIN, vi.IDVENDA, vp.nControleQuarto, vp.idSeqPax
END
GO
