/*
 * Tests the Banco SQL helper and a class built on it against the database. The first test covers
 * transaction ownership: an insert followed by cancelaTransacao leaves no row. Lending a Banco's
 * transaction to cRegimeHotel still lets that Banco keep inserting on it. The second test composes
 * WHERE filters and reads a default value when no row loads. The third checks key and null
 * handling in cVendaItensReceptivo's InsertObj and UpdateObj.
 */
using System.Linq;
using Seguranca;
using Xunit;

namespace Tests
{
    public class cGeradorSqlTests
    {
        /// <summary>
        /// Results are ordered by dsNome so assertions can compare arrays position by position.
        /// </summary>
        private static string[] Nomes(string filtro)
        {
            return Banco.Consultar("SELECT dsNome FROM regimehotel WHERE dsNome LIKE '" + filtro + "%' ORDER BY dsNome").Select(l => (string)l["dsNome"]).ToArray();
        }

        [Fact]
        public void Transacao_propria_e_desfeita_pelo_cancelamento_e_gravada_ao_fechar_e_a_emprestada_segue_aberta()
        {
            var cancelada = new Banco("regimehotel");
            cancelada.addCampo("dsNome", "TX CANCELADA");
            cancelada.Insert();
            // Cancelling undoes the insert, so "TX CANCELADA" must be absent from the final
            // result.
            cancelada.cancelaTransacao();

            var gravada = new Banco("regimehotel");
            gravada.addCampo("dsNome", "TX GRAVADA");
            gravada.Insert();
            // cRegimeHotel runs on gravada's transaction; gravada inserts again afterwards, so the
            // lent transaction must still be open.
            new cRegimeHotel(gravada.trasacao).listaCadastroRegimeHotel();
            // Clearing the fields makes the second Insert write only the new name.
            gravada.camposClean();
            gravada.addCampo("dsNome", "TX GRAVADA 2");
            gravada.Insert();
            // Both gravada rows are expected to be visible after this call.
            gravada.executaQuerySql("SELECT 1");

            Assert.Equal(new[] { "TX GRAVADA", "TX GRAVADA 2" }, Nomes("TX "));
        }

        [Fact]
        public void Filtros_com_IN_LIKE_nulo_e_parenteses_e_valor_padrao_sem_registro()
        {
            int a = Banco.Inserir("regimehotel", "dsNome", "FILTRO A");
            int b = Banco.Inserir("regimehotel", "dsNome", "FILTRO B");
            Banco.Inserir("regimehotel", "dsNome", null);

            var banco = new Banco("regimehotel");
            // Combined: IdRegimeHotel IN (a, b) AND (dsNome LIKE '%b' OR dsNome = null); IN
            // excludes the null-name row, and only b is expected.
            banco.addWhere("IdRegimeHotel", a + "," + b, "IN");
            banco.addWhere("dsNome", "%b", "like", "AND", "(", "");
            banco.addWhere("dsNome", null, "=", "OR", "", ")");
            Assert.Equal(new[] { b }, banco.getTodosRegistros().Rows.Cast<System.Data.DataRow>().Select(r => (int)r["IdRegimeHotel"]).ToArray());

            // AllClean drops the previous filters; id -1 matches no row, so temregistro is false
            // and getValorAsString returns the given fallback "*".
            banco.AllClean();
            banco.addWhere("IdRegimeHotel", -1);
            banco.Carregar();
            Assert.False(banco.temregistro);
            Assert.Equal("*", banco.getValorAsString("dsNome", "*"));
        }

        [Fact]
        public void InsertObj_da_a_chave_ao_IsPk_grava_IsFk_zero_como_nulo_e_UpdateObj_usa_a_chave()
        {
            // InsertObj is expected to fill IDITEM with the generated key and store IDFATCOMISSAO,
            // left at 0, as NULL; after AllClean, UpdateObj changes NPAX to 5 using IDITEM as its
            // key.
            var item = new cVendaItensReceptivo { IDVENDA = 9301, IDSEQITENS = 1, NPAX = 2 };
            item.InsertObj();
            item.AllClean();
            item.NPAX = 5;
            item.UpdateObj();
            // The transaction is closed before the check, so Banco.Consultar can read the written
            // row.
            item.fechaTransacao();

            var gravado = Banco.Consultar("SELECT IDITEM, IDFATCOMISSAO, NPAX FROM vendaitens WHERE IDVENDA = 9301").Single();
            Assert.Equal(item.IDITEM, gravado["IDITEM"]);
            Assert.Null(gravado["IDFATCOMISSAO"]);
            Assert.Equal(5, gravado["NPAX"]);
            // A fresh instance reloaded by IDITEM must see the updated 5.
            var carregado = new cVendaItensReceptivo().CarregarItens(item.IDITEM);
            Assert.Equal(5, carregado.NPAX);
        }
    }
}
