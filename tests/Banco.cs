using System;
using System.Collections.Generic;
using System.Linq;
using Seguranca;
using Xunit;

// All tests share one database, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Puts the rows a test needs into the database through the library's own base class, each
    /// call in its own committed transaction.
    /// </summary>
    public class Banco : cGeradorSql
    {
        public Banco(string tabela) : base(tabela, null, "")
        {
        }

        /// <summary>
        /// Inserts one row given as column, value, column, value… and returns its identity key.
        /// </summary>
        public static int Inserir(string tabela, params object[] colunasEValores)
        {
            using (Banco banco = new Banco(tabela))
            {
                for (int i = 0; i < colunasEValores.Length; i += 2)
                {
                    banco.addCampo((string)colunasEValores[i], colunasEValores[i + 1]);
                }
                banco.Insert(0);
                banco.fechaTransacao();
                return banco.chave;
            }
        }

        /// <summary>
        /// The code names the account categories by fixed ids (1 client, 5 prepayment, 6 agency
        /// commission, 8 supplier, 11 promoter): makes sure the rows up to that id exist and points
        /// that one at the ledger account.
        /// </summary>
        public static void Categoria(int id, int idcontacontabil, string sigla)
        {
            Executar("WHILE (SELECT ISNULL(MAX(idtpcategoria), 0) FROM tipocategoria) < " + id + " INSERT INTO tipocategoria (siglatpcategoria) VALUES (NULL)");
            Executar("UPDATE tipocategoria SET idcontacontabil = " + idcontacontabil + ", siglatpcategoria = '" + sigla + "' WHERE idtpcategoria = " + id);
        }

        /// <summary>
        /// The code names other categories by sigla (USUVI, USUVE) and finds a person's ledger
        /// account by the siglas of its categories: makes sure a row of that sigla exists and
        /// points the rows of that sigla at the ledger account and title type.
        /// </summary>
        public static void Categoria(string sigla, int idcontacontabil, int idtipotitulo = 0)
        {
            Executar("IF NOT EXISTS (SELECT 1 FROM tipocategoria WHERE siglatpcategoria = '" + sigla + "') INSERT INTO tipocategoria (siglatpcategoria) VALUES ('" + sigla + "')");
            Executar("UPDATE tipocategoria SET idcontacontabil = " + idcontacontabil + ", idtipotitulo = " + idtipotitulo + " WHERE siglatpcategoria = '" + sigla + "'");
        }

        /// <summary>
        /// The column, value pairs of padroes with those of colunasEValores put over them.
        /// </summary>
        public static object[] ComPadroes(object[] colunasEValores, params object[] padroes)
        {
            var valores = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var lista in new[] { padroes, colunasEValores })
            {
                for (int i = 0; i < lista.Length; i += 2)
                {
                    valores[(string)lista[i]] = lista[i + 1];
                }
            }
            return valores.SelectMany(v => new[] { v.Key, v.Value }).ToArray();
        }

        public static List<Dictionary<string, object>> Consultar(string sql)
        {
            using (Banco banco = new Banco("vendames"))
            {
                return banco.executaQuerySqlListObj(sql);
            }
        }

        public static void Executar(string sql)
        {
            using (Banco banco = new Banco("vendames"))
            {
                banco.executaNaoQuery(sql);
            }
        }
    }
}
