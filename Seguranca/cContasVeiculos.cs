/*
 * Reads contasVeiculos rows for one or more title ids and returns them as a DataTable through the
 * inherited query helper. The rows are joined to pessoas on idVeiculoPessoa to get dsRazao and
 * left-joined to pagamentos.
 */
using System.Text.RegularExpressions;

namespace Seguranca
{
    public class cContasVeiculos : cGeradorSql
    {
        public cContasVeiculos() : base("contasVeiculos") { }
        public cContasVeiculos(System.Data.SqlClient.SqlTransaction ttransacao) : base("contasVeiculos")
        {
            if (ttransacao != null)
            {
                base.trasacao = ttransacao;
                base.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// idTitulo may hold a comma list such as "12, 15"; every character other than digits,
        /// commas and whitespace is removed before it enters the IN list.
        /// </summary>
        public System.Data.DataTable getContasVeiculosByIDTitulo(string idTitulo, bool fechaconexao = true)
        {
            // A null id becomes empty first, and for example "12a, 15;" becomes "12, 15".
            string ids = Regex.Replace(idTitulo ?? "", @"[^0-9,\s]", "");
            // An empty or blank result becomes "in (null)", which matches no row, rather than "in
            // ()", which SQL Server rejects.
            if (ids.Trim().Length == 0) ids = "null";
            // The left join keeps rows that have no payment, with idpagamento null. A conta with
            // several payments repeats the row once for each payment.
            string sql = @" select 
	                        cv.idContaVeiculo,
	                        cv.idConta,
	                        cv.idVeiculoPessoa,
                            p.dsRazao,
	                        cv.qtdeLitros,
	                        cv.quilometragem,
	                        cv.valor,
	                        cv.idtitulo, pg.idpagamento
                        from contasVeiculos cv
                       -- join contas c on c.idconta = cv.idConta
                        join pessoas p on p.idPessoa = cv.idVeiculoPessoa
                        left join pagamentos pg on pg.idconta = cv.idConta
                        where cv.idtitulo in (" + ids + ")";

            return base.executaQuerySql(sql, fechaconexao);
        }
    }
}
