-- Room list rows (as Room_List_Eventos gives them) of the passengers marked on the screen: @ids is a
-- comma-separated list of idVendaPax such as '12,15,40'.
CREATE PROCEDURE dbo.room_List_Eventos_marcados
    @ids varchar(max)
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
    FROM    vendapax vp
            JOIN vendaitens vi ON vi.IDVENDA = vp.idVenda AND vi.IDSEQITENS = vp.idSeqItens
            JOIN vendames vm ON vm.idVenda = vi.IDVENDA
            LEFT JOIN pacotes pac ON pac.IdPacote = vm.IdPacote
            LEFT JOIN pessoas hot ON hot.idpessoa = ISNULL(vi.IDHOTELITEM, vi.IDFORNECEDOR)
    WHERE   ',' + REPLACE(@ids, ' ', '') + ',' LIKE '%,' + CAST(vp.idVendaPax AS varchar(20)) + ',%'
    ORDER BY hotel, vi.DDATAIN, vi.IDVENDA, vp.nControleQuarto, vp.idSeqPax
END
GO
