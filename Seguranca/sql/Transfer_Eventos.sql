-- Transfer list of an event (package @idEvento): one row per passenger of each transfer-in ('TI') and
-- transfer-out ('TO') item of the event's sales that are not cancelled, by presentation date and time.
CREATE PROCEDURE dbo.Transfer_Eventos
    @idEvento int
AS
BEGIN
    SET NOCOUNT ON
    SELECT  vi.IDVENDA,
            vi.IDITEM,
            vp.idVendaPax,
            s.dsCateg AS tipo,
            s.dsNome AS servico,
            vi.DATAAPRESENTACAO,
            vi.HORAAPRESENTACAO,
            vi.DSCIAIN,
            vi.DSVOOIN,
            vi.DSHORAIN,
            vi.DSCIAOUT,
            vi.DSVOOOUT,
            vi.DSHORAOUT,
            ISNULL(NULLIF(hot.nmfantasia, ''), hot.dsrazao) AS hotel,
            vp.dsNome,
            vp.dsSobrenome,
            vp.dsTipoPax
    FROM    vendaitens vi
            JOIN vendames vm ON vm.idVenda = vi.IDVENDA
            JOIN servicos s ON s.idservico = vi.IDSERVICO
            JOIN vendapax vp ON vp.idVenda = vi.IDVENDA AND vp.idSeqItens = vi.IDSEQITENS
            LEFT JOIN pessoas hot ON hot.idpessoa = vi.IDHOTELITEM
    WHERE   vm.IdPacote = @idEvento AND vm.nSituacao <> 3 AND s.dsCateg IN ('TI', 'TO')
    ORDER BY vi.DATAAPRESENTACAO, vi.HORAAPRESENTACAO, s.dsCateg, vi.IDVENDA, vp.idSeqPax
END
GO
