/*
 * A shared xUnit base that opens three database connections and wires them into the static DAO
 * fields, as the program does at start-up. It also offers helpers to read query results and to
 * build import messages. Tests run one at a time because the DAOs share static connections and the
 * route importer is one shared instance. Importa notes the highest status post id, runs an
 * importer, and returns only the posts written after that point, one per line.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ConsumidorIASWS.Tests
{
    // liga as conexões e os DAOs como Program.Main, no stand-in que test.sh inicia
    public class Base
    {
        internal static CLog Log = new CLog();
        /// <summary>
        /// Static fields initialise in textual order, so Log already exists when Conecta assigns
        /// it. These three connections are shared by every test.
        /// </summary>
        internal static CSQL iasws = Conecta("dbIASWS"), se = Conecta("dbSE"), mr = Conecta("dbZalnono");

        static Base()
        {
            // The fence, target and route DAOs all use dbSE, vehicle lookups use dbZalnono, and
            // status posts go to dbIASWS.
            CercaDAO.sql_princSE = GrupoCercaDAO.sql_princSE = AlvoDAO.sql_princSE = GrupoAlvoDAO.sql_princSE = se;
            RotaDAO.sql_princSE = PontoRotaDAO.sql_princSE = GrupoRotaDAO.sql_princSE = se;
            CercaDAO.Log = GrupoCercaDAO.Log = AlvoDAO.Log = GrupoAlvoDAO.Log = RotaDAO.Log = PontoRotaDAO.Log = GrupoRotaDAO.Log = Log;
            VeiculoDAO.sql_princMR = mr;
            VeiculoDAO.Log = StatusImportacaoDAO.Log = Log;
            StatusImportacaoDAO.sql_princBase = iasws;
        }

        internal static CSQL Conecta(String banco)
        {
            CSQL sql = new CSQL();
            sql.Log = Log;
            // A nonzero result from CSQL.Conecta fails inside the type initialiser, so every test
            // in the class fails.
            Assert.Equal(0, sql.Conecta(banco, "usuario", "senha", Environment.GetEnvironmentVariable("SERVIDOR_SQL")));
            return sql;
        }

        // as linhas da consulta, colunas separadas por |, uma linha por linha
        internal static String Le(CSQL sql, String query)
        {
            List<String> linhas = new List<String>();
            // The using block closes the reader even if a read throws, which frees the shared
            // connection.
            using (SqlDataReader reader = new SqlCommand(query, sql.conn).ExecuteReader())
            {
                while (reader.Read())
                    linhas.Add(String.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => reader[i].ToString())));
            }
            return String.Join("\n", linhas);
        }

        // importa como CTrataMensagem e devolve os posts de status gravados
        internal static String Importa(int tipo, String xml)
        {
            long anterior = iasws.ExecSqlRetLong("select max(IdEvt) from tEvtPostCtrlIASWS01");
            // The importer is the one the factory returns for the given type, and the sequence
            // number is fixed at 77.
            TratadorPacotesFactory.getInstance().getImportador(tipo).executar(xml, "77");
            return Le(iasws, "select Post from tEvtPostCtrlIASWS01 where IdEvt > " + anterior + " order by IdEvt");
        }

        internal static String Unico(String nome)
        {
            // Appends the first eight hex digits of a new Guid, such as "Rota 3f2a9c1b", so names
            // do not clash with rows from earlier runs.
            return nome + " " + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        internal static String Tags(String valor, params String[] nomes)
        {
            // Wraps the same value in each named tag. For example, Tags("1", "A", "B") gives
            // <A>1</A><B>1</B>.
            return String.Concat(nomes.Select(n => String.Format("<{0}>{1}</{0}>", n, valor)));
        }

        internal static String Grupo(String tipo, String nome, int novos, int cadastrados, String itens, params String[] veiculos)
        {
            // Values are not escaped, so callers pass text that is already escaped, such as &amp;.
            // AssociacaoVeiculos is always 0, which for routes means old links are removed first.
            return String.Format("<Grupo{0}><NomeGrupo>{1}</NomeGrupo><AcaoNovos>{2}</AcaoNovos><AcaoCadastrados>{3}</AcaoCadastrados><AssociacaoVeiculos>0</AssociacaoVeiculos>{4}</Grupo{0}><Veiculo>{5}</Veiculo>",
                tipo, nome, novos, cadastrados, itens, String.Concat(veiculos.Select(v => Tags(v, "IdTerminal"))));
        }

        internal static String Endereco(String tipo, String nome, String latitude, String longitude, String cidade)
        {
            return Tags(nome, "Nome" + tipo) + Tags(latitude, "Latitude") + Tags(longitude, "Longitude") + Tags(cidade, "Cidade")
                + Tags("x", "RuaAvenida", "Bairro", "UF", "CEP", "Numero", "Fone1", "Fone2", "Fax", "email");
        }

        internal static String Cerca(String nome, String latitude, String longitude, String cidade = "Sao Paulo")
        {
            return "<Cerca>" + Endereco("Cerca", nome, latitude, longitude, cidade) + "<PerfilDefinicao>" + Tags("1", "Formato", "LadoA", "LadoB", "TipoCerca",
                "EntradaDeslacreBau", "EntradaDeslacreCabine", "EntradaDeslacreCarreta", "EntradaLiberacaoPortas", "EntradaDestrava",
                "EntradaLiberacaoMovimento", "EntradaLacreBau", "EntradaLacreCabine", "EntradaLacreCarreta", "EntradaExcecao", "SaidaLacreBau",
                "SaidaLacreCabine", "SaidaLacreCarreta", "SaidaAtivarRastreador", "SaidaExcecao") + "</PerfilDefinicao></Cerca>";
        }

        internal static String Rota(String nome, int tolerancia, params String[] pontos)
        {
            return String.Format("<Rota><NomeRota>{0}</NomeRota><Tolerancia>{1}</Tolerancia>{2}</Rota>", nome, tolerancia,
                String.Concat(pontos.Select(p => "<Ponto>" + Tags(p, "Latitude") + Tags(p, "Longitude") + "</Ponto>")));
        }
    }
}
