-- 1 when the hotel (pessoas) lies in a national city, i.e. its city's state belongs to a Brazilian region
-- (estados.IdRegiaoBrasil); 0 for a foreign hotel, an unknown city or no hotel.
CREATE FUNCTION dbo.VerificarHotelNacional(@idhotel int)
RETURNS int
AS
BEGIN
    RETURN (SELECT CASE WHEN COUNT(*) > 0 THEN 1 ELSE 0 END
            FROM pessoas p
                 JOIN cepcidades c ON c.idcepcidade = p.idCidade
                 JOIN estados    e ON e.idestado    = c.IdEstado
            WHERE p.idpessoa = @idhotel AND e.IdRegiaoBrasil IS NOT NULL)
END
GO
