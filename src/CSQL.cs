/*
 * Wraps one SqlConnection opened by Conecta, which must succeed, with Log set, before any other
 * call. Failures are logged through Log and not thrown: Conecta returns 1, a failed command is
 * skipped after logging, and ExecSqlRetLong returns 0. Callers therefore cannot tell a failure
 * from a missing row.
 */
using System;
using System.Data.SqlClient;
using System.Linq;

namespace ConsumidorIASWS
{
    class CSQL
    {
        public CLog Log;
        public SqlConnection conn;

        public int Conecta(String banco, String usuario, String senha, String servidor)
        {
            try
            {
                conn = new SqlConnection(String.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3}", servidor, banco, usuario, senha));
                conn.Open();
                return 0;
            }
            catch (Exception e)
            {
                Log.GravaLogNivel1(1, "[CSQL] [Conecta] - ERRO]" + e.Message);
                return 1;
            }
        }

        public void ExecSqlCmd(String sql)
        {
            Executa(new SqlCommand(sql, conn));
        }

        // insere (id 0) ou atualiza a linha da tabela com os valores dos campos, passados como parâmetros
        public void Grava(String tabela, String chave, int id, String[] campos, params object[] valores)
        {
            // For example, Grava("tGrupoRota", "idGrupoRota", 0, {"Nome"}, x) builds insert into
            // tGrupoRota (Nome) values (@Nome). With id 7 it builds update tGrupoRota set Nome =
            // @Nome where idGrupoRota = 7.
            String query = id > 0
                ? String.Format("update {0} set {1} where {2} = {3}", tabela, String.Join(", ", campos.Select(c => c + " = @" + c)), chave, id)
                : String.Format("insert into {0} ({1}) values (@{2})", tabela, String.Join(", ", campos), String.Join(", @", campos));
            SqlCommand command = new SqlCommand(query, conn);
            for (int i = 0; i < campos.Length; i++)
                command.Parameters.AddWithValue("@" + campos[i], valores[i] ?? DBNull.Value);
            Executa(command);
        }

        private void Executa(SqlCommand command)
        {
            try
            {
                command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Log.GravaLogNivel1(1, "[CSQL] [ExecSqlCmd] - ERRO]" + e.Message);
                Log.GravaLogNivel1(1, "[CSQL] [ExecSqlCmd] - ERRO]" + command.CommandText);
            }
        }

        public long ExecSqlRetLong(String sql)
        {
            try
            {
                object valor = new SqlCommand(sql, conn).ExecuteScalar();
                // A query with no row gives null and a SQL NULL gives DBNull. Both map to 0, which
                // the DAOs read as no id.
                return valor == null || valor is DBNull ? 0 : Convert.ToInt64(valor);
            }
            catch (Exception e)
            {
                Log.GravaLogNivel1(1, "[CSQL] [ExecSqlRetLong] - ERRO]" + e.Message);
                Log.GravaLogNivel1(1, "[CSQL] [ExecSqlRetLong] - ERRO]" + sql);
                return 0;
            }
        }
    }
}
