// Stand-in for SQL Server, which can't be had here: a small TDS server on 127.0.0.1 that speaks the part of
// the protocol that Mono's SqlClient uses (PRELOGIN, LOGIN7, SQL batches, sp_executesql with nvarchar and int
// parameters, results with integer and nvarchar columns, errors) and runs the SQL in SQLite, one database file
// per name asked at login, created from sql/<name>.sql. It bridges only the T-SQL that the project sends.
// Usage: SqlServer <port> <data folder> <sql folder>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    class Servidor
    {
        static String pastaDados, pastaSql;
        static Dictionary<String, SqliteConnection> bancos = new Dictionary<String, SqliteConnection>();
        static byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        static void Main(String[] args)
        {
            pastaDados = args[1];
            pastaSql = args[2];
            Directory.CreateDirectory(pastaDados);
            TcpListener ouvinte = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            ouvinte.Start();
            while (true)
            {
                TcpClient cliente = ouvinte.AcceptTcpClient();
                new Thread(() => Atende(cliente)) { IsBackground = true }.Start();
            }
        }

        static void Atende(TcpClient cliente)
        {
            Stream rede = cliente.GetStream();
            SqliteConnection banco = null;
            try
            {
                while (true)
                {
                    byte tipo;
                    byte[] dados = LeMensagem(rede, out tipo);
                    MemoryStream resposta = new MemoryStream();
                    BinaryWriter w = new BinaryWriter(resposta);
                    try
                    {
                        if (tipo == 0x12)
                            w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 7, 0xD0, 0, 0, 2 });
                        else if (tipo == 0x10)
                        {
                            // Only the database name is read from the login; user and password are
                            // never checked, and a missing database is created from its script.
                            // SQL Server refuses a bad login or an unknown database.
                            banco = Abre(Encoding.Unicode.GetString(dados, BitConverter.ToUInt16(dados, 68), 2 * BitConverter.ToUInt16(dados, 70)));
                            byte[] nome = Encoding.Unicode.GetBytes("SqlServer");
                            w.Write((byte)0xAD);
                            w.Write((short)(10 + nome.Length));
                            w.Write(new byte[] { 1, 0x74, 0, 0, 4, (byte)(nome.Length / 2) });
                            w.Write(nome);
                            w.Write(new byte[] { 1, 0, 0, 0, 0xE3, 8, 0, 7, 5 });
                            w.Write(collation);
                            w.Write((byte)0);
                            Done(w, 0, 0, 0);
                        }
                        else if (tipo == 0x01)
                        {
                            int inicio = BitConverter.ToInt32(dados, 0);
                            Roda(banco, Encoding.Unicode.GetString(dados, inicio, dados.Length - inicio), new List<KeyValuePair<String, object>>(), w);
                        }
                        else if (tipo == 0x03)
                        {
                            List<KeyValuePair<String, object>> valores = LeParametros(dados, BitConverter.ToInt32(dados, 0) + 6);
                            Roda(banco, (String)valores[0].Value, valores.Skip(2).ToList(), w);
                        }
                        else
                            continue;
                    }
                    catch (Exception e)
                    {
                        resposta.SetLength(0);
                        Erro(w, e.Message);
                    }
                    w.Flush();
                    Envia(rede, resposta.ToArray());
                }
            }
            catch (IOException)
            {
            }
            cliente.Close();
        }

        static byte[] LeMensagem(Stream rede, out byte tipo)
        {
            MemoryStream mensagem = new MemoryStream();
            byte[] cabecalho = new byte[8];
            do
            {
                rede.ReadExactly(cabecalho);
                byte[] corpo = new byte[(cabecalho[2] << 8 | cabecalho[3]) - 8];
                rede.ReadExactly(corpo);
                mensagem.Write(corpo);
            } while ((cabecalho[1] & 1) == 0);
            tipo = cabecalho[0];
            return mensagem.ToArray();
        }

        static void Envia(Stream rede, byte[] dados)
        {
            int inicio = 0;
            do
            {
                int n = Math.Min(4088, dados.Length - inicio);
                bool ultimo = inicio + n == dados.Length;
                rede.Write(new byte[] { 4, (byte)(ultimo ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, 1, 0 });
                rede.Write(dados, inicio, n);
                inicio += n;
            } while (inicio < dados.Length);
        }

        static List<KeyValuePair<String, object>> LeParametros(byte[] dados, int p)
        {
            List<KeyValuePair<String, object>> valores = new List<KeyValuePair<String, object>>();
            while (p < dados.Length)
            {
                String nome = Encoding.Unicode.GetString(dados, p + 1, 2 * dados[p]);
                p += 2 + 2 * dados[p];
                object valor = null;
                if (dados[p++] == 0xE7)
                {
                    int maximo = BitConverter.ToUInt16(dados, p);
                    p += 7;
                    if (maximo == 0xFFFF)
                    {
                        bool nulo = BitConverter.ToInt64(dados, p) == -1;
                        p += 8;
                        if (!nulo)
                        {
                            MemoryStream texto = new MemoryStream();
                            for (int n; (n = BitConverter.ToInt32(dados, p)) != 0; p += 4 + n)
                                texto.Write(dados, p + 4, n);
                            p += 4;
                            valor = Encoding.Unicode.GetString(texto.ToArray());
                        }
                    }
                    else
                    {
                        int n = BitConverter.ToUInt16(dados, p);
                        p += 2;
                        if (n != 0xFFFF)
                        {
                            valor = Encoding.Unicode.GetString(dados, p, n);
                            p += n;
                        }
                    }
                }
                else
                {
                    int n = dados[p + 1];
                    if (n > 0)
                        valor = n == 4 ? BitConverter.ToInt32(dados, p + 2) : BitConverter.ToInt64(dados, p + 2);
                    p += 2 + n;
                }
                valores.Add(new KeyValuePair<String, object>(nome, valor));
            }
            return valores;
        }

        static SqliteConnection Abre(String nome)
        {
            lock (bancos)
            {
                SqliteConnection banco;
                if (bancos.TryGetValue(nome, out banco))
                    return banco;
                String arquivo = Path.Combine(pastaDados, nome + ".db");
                bool novo = !File.Exists(arquivo);
                String script = novo ? File.ReadAllText(Path.Combine(pastaSql, nome + ".sql")) : "";
                banco = new SqliteConnection("Data Source=" + arquivo);
                banco.Open();
                banco.CreateFunction("getdate", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                // The unit argument is ignored and the result is always whole seconds between two
                // text dates, so datediff(minute, ...) yields seconds. SQL Server counts
                // boundaries of the named unit. Non-text dates give null.
                banco.CreateFunction("datediff", (String unidade, object inicio, object fim) => inicio is String && fim is String
                    ? (object)(long)(DateTime.Parse((String)fim).Subtract(DateTime.Parse((String)inicio)).TotalSeconds) : null);
                List<KeyValuePair<String, object>> nenhum = new List<KeyValuePair<String, object>>();
                if (novo)
                    Roda(banco, "create table Procedimento (Nome text primary key, Parametros text, Corpo text)", nenhum, null);
                foreach (String lote in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    if (lote.Trim() != "")
                        Roda(banco, lote, nenhum, null);
                bancos[nome] = banco;
                return banco;
            }
        }

        static void Roda(SqliteConnection banco, String sql, List<KeyValuePair<String, object>> parametros, BinaryWriter w)
        {
            RegexOptions opcoes = RegexOptions.Singleline | RegexOptions.IgnoreCase;
            lock (banco)
            {
                SqliteCommand comando = banco.CreateCommand();
                Match m = Regex.Match(sql, @"^\s*CREATE\s+PROC(?:EDURE)?\s+(\w+)(.*?)\bAS\b(.*)$", opcoes);
                if (m.Success)
                {
                    // Procedures are stored as text with insert or replace, so creating an
                    // existing name overwrites it. SQL Server raises an error that the object
                    // already exists.
                    sql = "insert or replace into Procedimento values (@n, @p, @c)";
                    comando.Parameters.AddWithValue("@n", m.Groups[1].Value);
                    comando.Parameters.AddWithValue("@p", String.Join(",", Regex.Matches(m.Groups[2].Value, @"@\w+").Select(x => x.Value)));
                    comando.Parameters.AddWithValue("@c", m.Groups[3].Value);
                }
                m = Regex.Match(sql, @"^\s*EXEC(?:UTE)?\s+(\w+)(.*)$", opcoes);
                if (m.Success)
                {
                    SqliteCommand busca = banco.CreateCommand();
                    busca.CommandText = "select Parametros, Corpo from Procedimento where Nome = @n";
                    busca.Parameters.AddWithValue("@n", m.Groups[1].Value);
                    parametros = new List<KeyValuePair<String, object>>();
                    using (SqliteDataReader procedimento = busca.ExecuteReader())
                    {
                        if (!procedimento.Read())
                            throw new Exception("Could not find stored procedure '" + m.Groups[1].Value + "'.");
                        String[] nomes = procedimento.GetString(0).Split(',');
                        // Arguments bind to the procedure's parameters by position only and must
                        // be quoted strings or integers. SQL Server also accepts named arguments
                        // such as @p = 1 and other literal types.
                        MatchCollection argumentos = Regex.Matches(m.Groups[2].Value, @"'(?:[^']|'')*'|[^,\s]+");
                        for (int i = 0; i < nomes.Length && i < argumentos.Count; i++)
                        {
                            String v = argumentos[i].Value;
                            parametros.Add(new KeyValuePair<String, object>(nomes[i], v.StartsWith("'") ? v.Substring(1, v.Length - 2).Replace("''", "'") : (object)long.Parse(v)));
                        }
                        sql = procedimento.GetString(1);
                    }
                }
                sql = Regex.Replace(sql, @"\bisnull\s*\(", "ifnull(", opcoes);
                sql = Regex.Replace(sql, @"\bdatediff\s*\(\s*(\w+)\s*,", "datediff('$1',", opcoes);
                sql = Regex.Replace(sql, @"\bint\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)", "INTEGER", opcoes);
                comando.CommandText = Regex.Replace(sql, @"\(\s*max\s*\)", "", opcoes);
                foreach (KeyValuePair<String, object> p in parametros)
                    comando.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
                using (SqliteDataReader leitor = comando.ExecuteReader())
                {
                    do
                    {
                        if (leitor.FieldCount > 0 && w != null)
                            Resultado(leitor, w);
                    } while (leitor.NextResult());
                    if (w != null)
                        Done(w, 0x10, 0, Math.Max(0, leitor.RecordsAffected));
                }
            }
        }

        static void Resultado(SqliteDataReader leitor, BinaryWriter w)
        {
            List<object[]> linhas = new List<object[]>();
            while (leitor.Read())
            {
                object[] linha = new object[leitor.FieldCount];
                leitor.GetValues(linha);
                linhas.Add(linha);
            }
            int[] tamanho = new int[leitor.FieldCount];
            w.Write((byte)0x81);
            w.Write((short)leitor.FieldCount);
            for (int i = 0; i < leitor.FieldCount; i++)
            {
                // Columns go out only as integer or nvarchar. Any non-integer value, such as a
                // real, is sent as invariant-culture text, where SQL Server would send its own
                // type.
                if (linhas.All(l => l[i] is long || l[i] is DBNull))
                    tamanho[i] = linhas.Any(l => l[i] is long && ((long)l[i] > int.MaxValue || (long)l[i] < int.MinValue)) ? 8 : 4;
                w.Write(new byte[] { 0, 0, 0, 0, 1, 0 });
                if (tamanho[i] > 0)
                    w.Write(new byte[] { 0x26, (byte)tamanho[i] });
                else
                {
                    w.Write(new byte[] { 0xE7, 0x40, 0x1F });
                    w.Write(collation);
                }
                w.Write((byte)leitor.GetName(i).Length);
                w.Write(Encoding.Unicode.GetBytes(leitor.GetName(i)));
            }
            foreach (object[] linha in linhas)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < linha.Length; i++)
                {
                    if (linha[i] is DBNull)
                        w.Write(tamanho[i] > 0 ? new byte[] { 0 } : new byte[] { 0xFF, 0xFF });
                    else if (tamanho[i] > 0)
                    {
                        w.Write((byte)tamanho[i]);
                        w.Write(BitConverter.GetBytes((long)linha[i]), 0, tamanho[i]);
                    }
                    else
                    {
                        byte[] texto = Encoding.Unicode.GetBytes(Convert.ToString(linha[i], CultureInfo.InvariantCulture));
                        w.Write((short)texto.Length);
                        w.Write(texto);
                    }
                }
            }
            Done(w, 0x11, 0xC1, linhas.Count);
        }

        static void Done(BinaryWriter w, int estado, int comando, long linhas)
        {
            w.Write((byte)0xFD);
            w.Write((short)estado);
            w.Write((short)comando);
            w.Write(linhas);
        }

        static void Erro(BinaryWriter w, String mensagem)
        {
            byte[] texto = Encoding.Unicode.GetBytes(mensagem);
            byte[] servidor = Encoding.Unicode.GetBytes("SqlServer");
            w.Write((byte)0xAA);
            w.Write((short)(14 + texto.Length + servidor.Length));
            // Every error carries this one fixed number whatever its cause, unlike SQL Server,
            // which gives each kind of error its own number.
            w.Write(50000);
            w.Write(new byte[] { 1, 16 });
            w.Write((short)(texto.Length / 2));
            w.Write(texto);
            w.Write((byte)(servidor.Length / 2));
            w.Write(servidor);
            w.Write((byte)0);
            w.Write(0);
            Done(w, 2, 0, 0);
        }
    }
}
