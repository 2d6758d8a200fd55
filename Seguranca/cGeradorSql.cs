using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace Seguranca
{
    /// <summary>
    /// Base of every library class: binds the class to its table, builds that table's SELECT,
    /// INSERT, UPDATE and DELETE from addCampo/addWhere (values always go as parameters) and runs
    /// any SQL on the class's connection and transaction. base(tabela, null, "") opens its own
    /// connection and transaction; base(tabela) waits for the caller to set trasacao/conexao and
    /// opens its own only when it runs something without them.
    /// </summary>
    public class cGeradorSql : IDisposable
    {
        private static readonly Dictionary<string, HashSet<string>> colunasPorTabela = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

        private readonly string tabela;
        private readonly string stringConexao;
        private readonly List<KeyValuePair<string, object>> campos = new List<KeyValuePair<string, object>>();
        private readonly List<Tuple<string, object, string, string, string, string>> condicoes = new List<Tuple<string, object, string, string, string, string>>();
        private readonly Dictionary<string, object> parametros = new Dictionary<string, object>();
        private SqlConnection conexaoPropria;
        private DataRow registro;

        public SqlTransaction trasacao { get; set; }
        public SqlConnection conexao { get; set; }
        public int chave { get; private set; }
        public bool temregistro { get; private set; }

        public cGeradorSql(string tabela)
        {
            this.tabela = tabela;
            stringConexao = LerStringConexao("");
        }

        public cGeradorSql(string tabela, SqlTransaction transacao, string conexaoBancodedados = "")
        {
            this.tabela = tabela;
            stringConexao = LerStringConexao(conexaoBancodedados);
            if (transacao != null)
            {
                trasacao = transacao;
                conexao = transacao.Connection;
            }
            else
            {
                AbrirConexao();
            }
        }

        /// <summary>
        /// An empty name means the "Seguranca" connection string of the configuration file; any
        /// other value is a connection string name, or else the connection string itself.
        /// </summary>
        private static string LerStringConexao(string conexaoBancodedados)
        {
            string nome = string.IsNullOrEmpty(conexaoBancodedados) ? "Seguranca" : conexaoBancodedados;
            ConnectionStringSettings configurada = ConfigurationManager.ConnectionStrings[nome];
            return configurada != null ? configurada.ConnectionString : conexaoBancodedados;
        }

        private void AbrirConexao()
        {
            conexaoPropria = new SqlConnection(stringConexao);
            conexaoPropria.Open();
            conexao = conexaoPropria;
            trasacao = conexao.BeginTransaction();
        }

        private bool TransacaoAtiva
        {
            get { return trasacao != null && trasacao.Connection != null; }
        }

        private SqlCommand NovoComando(string sql)
        {
            if (conexao == null || conexao.State != ConnectionState.Open)
            {
                AbrirConexao();
            }
            else if (!TransacaoAtiva)
            {
                trasacao = conexao.BeginTransaction();
            }
            SqlCommand comando = new SqlCommand(sql, conexao, trasacao) { CommandTimeout = 0 };
            foreach (var parametro in parametros)
            {
                AdicionarParametro(comando, parametro.Key, parametro.Value);
            }
            parametros.Clear();
            return comando;
        }

        /// <summary>
        /// Gives a value to "@nome" in the SQL of the next executa* call.
        /// </summary>
        protected void addParametro(string nome, object valor)
        {
            parametros["@" + nome] = valor;
        }

        /// <summary>
        /// Ends this object's unit of work when asked to: commits and closes the connection the
        /// object opened itself. A connection borrowed from a caller is left to that caller.
        /// </summary>
        private void Concluir(bool fecharConexao)
        {
            if (fecharConexao && ConexaoEhPropria)
            {
                fechaTransacao();
            }
        }

        public void fechaTransacao()
        {
            if (TransacaoAtiva)
            {
                trasacao.Commit();
            }
            FecharConexaoPropria();
        }

        public void cancelaTransacao()
        {
            if (TransacaoAtiva)
            {
                trasacao.Rollback();
            }
            FecharConexaoPropria();
        }

        public void fechaConexao()
        {
            Concluir(true);
        }

        private bool ConexaoEhPropria
        {
            get { return conexaoPropria != null && conexao == conexaoPropria; }
        }

        private void FecharConexaoPropria()
        {
            if (ConexaoEhPropria)
            {
                conexaoPropria.Close();
            }
        }

        public void Dispose()
        {
            if (conexaoPropria != null)
            {
                conexaoPropria.Dispose();
            }
        }

        #region Campos e filtros

        /// <summary>
        /// The third argument is taken for the callers that pass it; every value goes as a
        /// parameter either way. Without a value the column is set to NULL. A column given again
        /// takes the later value.
        /// </summary>
        public void addCampo(string campo, object valor = null, bool parametro = false)
        {
            campos.RemoveAll(c => c.Key.Equals(campo.Trim(), StringComparison.OrdinalIgnoreCase));
            campos.Add(new KeyValuePair<string, object>(campo.Trim(), valor));
        }

        /// <summary>
        /// Adds "campo operador valor" to the WHERE, joined to the previous condition by
        /// conector, with abre/fecha written before and after it (for parentheses). A null value
        /// gives IS NULL (IS NOT NULL for "&lt;&gt;"); "IN" takes a comma-separated list.
        /// </summary>
        public void addWhere(string campo, object valor, string operador = "=", string conector = "AND", string abre = "", string fecha = "")
        {
            condicoes.Add(Tuple.Create(campo.Trim(), valor, operador, conector, abre, fecha));
        }

        public void AllClean()
        {
            camposClean();
            WhereClean();
        }

        public void camposClean()
        {
            campos.Clear();
        }

        public void WhereClean()
        {
            condicoes.Clear();
        }

        public void valoresClean()
        {
            registro = null;
            temregistro = false;
        }

        private string MontarWhere(SqlCommand comando)
        {
            string where = "";
            foreach (var condicao in condicoes)
            {
                string operador = condicao.Item3.Trim();
                string expressao;
                if (condicao.Item2 == null || condicao.Item2 is DBNull)
                {
                    expressao = condicao.Item1 + (operador == "<>" || operador == "!=" ? " IS NOT NULL" : " IS NULL");
                }
                else if (operador.Equals("IN", StringComparison.OrdinalIgnoreCase) || operador.Equals("NOT IN", StringComparison.OrdinalIgnoreCase))
                {
                    var nomes = new List<string>();
                    foreach (string item in Convert.ToString(condicao.Item2).Split(','))
                    {
                        nomes.Add(NovoParametro(comando, item.Trim()));
                    }
                    expressao = condicao.Item1 + " " + operador + " (" + string.Join(", ", nomes) + ")";
                }
                else
                {
                    expressao = condicao.Item1 + " " + operador + " " + NovoParametro(comando, condicao.Item2);
                }
                where += (where == "" ? " WHERE " : " " + condicao.Item4 + " ") + condicao.Item5 + expressao + condicao.Item6;
            }
            return where;
        }

        private static string NovoParametro(SqlCommand comando, object valor)
        {
            string nome = "@p" + comando.Parameters.Count;
            AdicionarParametro(comando, nome, valor);
            return nome;
        }

        private static void AdicionarParametro(SqlCommand comando, string nome, object valor)
        {
            if (valor is Newtonsoft.Json.Linq.JValue)
            {
                valor = ((Newtonsoft.Json.Linq.JValue)valor).Value;
            }
            if (valor is char || valor is Enum)
            {
                valor = valor is char ? valor.ToString() : (object)Convert.ToInt32(valor);
            }
            comando.Parameters.AddWithValue(nome, valor ?? DBNull.Value);
        }

        #endregion

        #region Registro da tabela

        public void Carregar()
        {
            DataTable dt = getTodosRegistros(false);
            registro = dt.Rows.Count > 0 ? dt.Rows[0] : null;
            temregistro = registro != null;
        }

        /// <summary>
        /// Loads the first row that the filters match and copies its columns into the properties
        /// of the same name.
        /// </summary>
        public void CarregarObj()
        {
            Carregar();
            if (registro == null)
            {
                return;
            }
            foreach (PropertyInfo propriedade in PropriedadesDaTabela())
            {
                propriedade.SetValue(this, ConverterValor(registro[propriedade.Name], propriedade.PropertyType));
            }
        }

        private static object ConverterValor(object valor, Type tipo)
        {
            Type tipoBase = Nullable.GetUnderlyingType(tipo) ?? tipo;
            if (valor == null || valor is DBNull)
            {
                return tipo.IsValueType && tipoBase == tipo ? Activator.CreateInstance(tipo) : null;
            }
            if (tipoBase.IsInstanceOfType(valor))
            {
                return valor;
            }
            if (tipoBase == typeof(string))
            {
                return Convert.ToString(valor);
            }
            if (tipoBase.IsEnum)
            {
                return Enum.ToObject(tipoBase, Convert.ToInt32(valor));
            }
            return Convert.ChangeType(valor, tipoBase);
        }

        public DataTable getTodosRegistros(bool fecharConexao = true)
        {
            using (SqlCommand comando = NovoComando(""))
            {
                comando.CommandText = "SELECT * FROM " + tabela + MontarWhere(comando);
                DataTable dt = Preencher(comando);
                Concluir(fecharConexao);
                return dt;
            }
        }

        public object getValor(string campo)
        {
            return registro != null ? registro[campo] : DBNull.Value;
        }

        public string getValorAsString(string campo, string valorPadrao = null)
        {
            object valor = getValor(campo);
            return valor is DBNull ? (valorPadrao ?? "") : Convert.ToString(valor);
        }

        public int getValorAsInt(string campo)
        {
            object valor = getValor(campo);
            return valor is DBNull ? 0 : Convert.ToInt32(valor);
        }

        public decimal getValorAsDecimal(string campo)
        {
            object valor = getValor(campo);
            return valor is DBNull ? 0 : Convert.ToDecimal(valor);
        }

        #endregion

        #region Gravação

        /// <summary>
        /// Inserts the columns given by addCampo and keeps the new identity key in chave (0 when
        /// the table has none). idUsuario is the user the caller acts for.
        /// </summary>
        public void Insert(int? idUsuario = null)
        {
            InserirCampos(campos);
        }

        private void InserirCampos(List<KeyValuePair<string, object>> lista)
        {
            using (SqlCommand comando = NovoComando(""))
            {
                var nomes = lista.Select(c => NovoParametro(comando, c.Value)).ToList();
                comando.CommandText = "INSERT INTO " + tabela + " (" + string.Join(", ", lista.Select(c => c.Key)) + ") VALUES (" + string.Join(", ", nomes) + "); SELECT CAST(SCOPE_IDENTITY() AS int)";
                object novaChave = comando.ExecuteScalar();
                chave = novaChave == null || novaChave is DBNull ? 0 : Convert.ToInt32(novaChave);
            }
        }

        public void Update(int idUsuario = 0)
        {
            AtualizarCampos(campos);
        }

        private void AtualizarCampos(List<KeyValuePair<string, object>> lista)
        {
            using (SqlCommand comando = NovoComando(""))
            {
                var atribuicoes = lista.Select(c => c.Key + " = " + NovoParametro(comando, c.Value)).ToList();
                comando.CommandText = "UPDATE " + tabela + " SET " + string.Join(", ", atribuicoes) + MontarWhere(comando);
                comando.ExecuteNonQuery();
            }
        }

        public void Delete(int idUsuario)
        {
            using (SqlCommand comando = NovoComando(""))
            {
                comando.CommandText = "DELETE FROM " + tabela + MontarWhere(comando);
                comando.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts the object's properties that are columns of the table, and the columns given by
        /// addCampo, leaving out the key marked IsPk, which receives the new identity. A foreign key
        /// (IsFk) of 0 and an unset date go as NULL.
        /// </summary>
        public void InsertObj(int? idUsuario = null, bool fechaConexao = false)
        {
            InserirCampos(CamposDoObjeto().Concat(campos).ToList());
            PropertyInfo pk = PropriedadesDaTabela().FirstOrDefault(p => Marcacao(p)?.IsPk == true);
            if (pk != null && chave != 0)
            {
                pk.SetValue(this, ConverterValor(chave, pk.PropertyType));
            }
            Concluir(fechaConexao);
        }

        /// <summary>
        /// Updates the row the addWhere filters select (those of the last load stay until cleaned),
        /// or, without filters, the row whose key marked IsPk holds the object's key.
        /// </summary>
        public void UpdateObj(int idUsuarioSession = 0, bool fechaConexao = false)
        {
            if (condicoes.Count == 0)
            {
                PropertyInfo pk = PropriedadesDaTabela().First(p => Marcacao(p)?.IsPk == true);
                addWhere(pk.Name, pk.GetValue(this));
            }
            AtualizarCampos(CamposDoObjeto());
            Concluir(fechaConexao);
        }

        private static AtributoAttribute Marcacao(PropertyInfo propriedade)
        {
            return propriedade.GetCustomAttribute<AtributoAttribute>();
        }

        private List<KeyValuePair<string, object>> CamposDoObjeto()
        {
            var lista = new List<KeyValuePair<string, object>>();
            foreach (PropertyInfo propriedade in PropriedadesDaTabela())
            {
                AtributoAttribute marcacao = Marcacao(propriedade);
                if (marcacao != null && marcacao.IsPk)
                {
                    continue;
                }
                object valor = propriedade.GetValue(this);
                if ((marcacao != null && marcacao.IsFk && Convert.ToString(valor) == "0") || (valor is DateTime && (DateTime)valor == DateTime.MinValue))
                {
                    valor = null;
                }
                lista.Add(new KeyValuePair<string, object>(propriedade.Name, valor));
            }
            return lista;
        }

        /// <summary>
        /// The public read-write properties of the derived class whose names are columns of the
        /// table (the columns are read once per table).
        /// </summary>
        private IEnumerable<PropertyInfo> PropriedadesDaTabela()
        {
            HashSet<string> colunas;
            lock (colunasPorTabela)
            {
                colunasPorTabela.TryGetValue(tabela, out colunas);
            }
            if (colunas == null)
            {
                using (SqlCommand comando = NovoComando("SELECT * FROM " + tabela + " WHERE 1 = 0"))
                {
                    colunas = new HashSet<string>(Preencher(comando).Columns.Cast<DataColumn>().Select(c => c.ColumnName), StringComparer.OrdinalIgnoreCase);
                }
                lock (colunasPorTabela)
                {
                    colunasPorTabela[tabela] = colunas;
                }
            }
            return GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.DeclaringType != typeof(cGeradorSql) && p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && colunas.Contains(p.Name));
        }

        #endregion

        #region SQL livre

        private static DataTable Preencher(SqlCommand comando)
        {
            DataTable dt = new DataTable();
            using (SqlDataAdapter adaptador = new SqlDataAdapter(comando))
            {
                adaptador.Fill(dt);
            }
            return dt;
        }

        public DataTable executaQuerySql(string sql, bool fecharConexao = true)
        {
            using (SqlCommand comando = NovoComando(sql))
            {
                DataTable dt = Preencher(comando);
                Concluir(fecharConexao);
                return dt;
            }
        }

        /// <summary>
        /// Each row as a dictionary of column name to value; NULL becomes null, and the names are
        /// matched without regard to case.
        /// </summary>
        public List<Dictionary<string, object>> executaQuerySqlListObj(string sql, bool fecharConexao = true)
        {
            var lista = new List<Dictionary<string, object>>();
            foreach (DataRow linha in executaQuerySql(sql, fecharConexao).Rows)
            {
                var dicionario = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (DataColumn coluna in linha.Table.Columns)
                {
                    dicionario[coluna.ColumnName] = linha[coluna] is DBNull ? null : linha[coluna];
                }
                lista.Add(dicionario);
            }
            return lista;
        }

        /// <summary>
        /// As executaQuerySqlListObj, for callers that read the values as dynamic. The third
        /// argument is taken for the callers that pass it.
        /// </summary>
        public List<Dictionary<string, dynamic>> executaQuerySqlListDynamic(string sql, bool fecharConexao = true, bool opcao = false)
        {
            return executaQuerySqlListObj(sql, fecharConexao);
        }

        /// <summary>
        /// Each row as a dictionary of column name to the value as text (NULL gives "").
        /// </summary>
        public List<Dictionary<string, string>> executaQuerySqlList(string sql, bool fecharConexao = true)
        {
            return executaQuerySqlListObj(sql, fecharConexao)
                .Select(linha => linha.ToDictionary(c => c.Key, c => Convert.ToString(c.Value), StringComparer.OrdinalIgnoreCase))
                .ToList();
        }

        /// <summary>
        /// The first column of the first row (DBNull when it is NULL), or null when there is no row.
        /// </summary>
        public object executaEscalar(string sql, bool fecharConexao = true)
        {
            using (SqlCommand comando = NovoComando(sql))
            {
                object valor = comando.ExecuteScalar();
                Concluir(fecharConexao);
                return valor;
            }
        }

        public void executaNaoQuery(string sql, bool fecharConexao = true)
        {
            using (SqlCommand comando = NovoComando(sql))
            {
                comando.ExecuteNonQuery();
                Concluir(fecharConexao);
            }
        }

        #endregion
    }
}
