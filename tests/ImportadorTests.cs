/*
 * End-to-end import tests. Each builds a message with Base, runs it through the factory's importer
 * for type 1 (Cerca), 2 (Alvo) or 3 (Rota), and checks both the rows stored in dbSE and the status
 * posts in dbIASWS. Every test builds fresh names with Unico, so rows left by earlier runs don't
 * affect the exact row matches. Terminal 00A1 is expected to be registered and 00A2 not. Posts
 * carry CodMsg -49 for fences, -48 for targets and -47 for routes.
 */
using System;
using Xunit;

namespace ConsumidorIASWS.Tests
{
    public class ImportadorTests : Base
    {
        [Fact]
        public void ImportaCercasEAssociaAoVeiculoCadastrado()
        {
            // The &amp; in the group name is parsed to "&". The database query undoes the escape,
            // while the post is expected to hold it escaped again.
            String grupo = Unico("Grupo &amp; Cia"), sul = Unico("Cerca Sé"), norte = Unico("Cerca Norte");
            String posts = Importa(1, Grupo("Cerca", grupo, 0, 0, Cerca(sul, "-23.5505", "-46.6333") + Cerca(norte, "10.5", "20.25"), "00A1", "00A2"));

            // Coordinates are stored as sent, and the 1 is the Formato value that Cerca places in
            // every profile tag.
            Assert.Equal(sul + "|-23.5505|1\n" + norte + "|10.5|1", Le(se, "select c.Nome, c.Latitude, c.Formato from tCerca c join tGrupoCerca g on g.idGrupoCerca = c.idGrupoCerca where g.Nome = '" + grupo.Replace("&amp;", "&") + "' order by c.idCerca"));
            // There is one row per fence, both for terminal 00A1, which read as hex is 161. 00A2
            // gets a warning instead of a link.
            Assert.Equal("161\n161", Le(se, "select v.idVeiculo from tCercaVeic v join tCerca c on c.idCerca = v.idCerca where c.Nome in ('" + sul + "', '" + norte + "')"));
            Assert.Contains("<MsgErro>Veiculo 00A2 nao esta cadastrado.</MsgErro>", posts);
            Assert.Contains("<CodMsg>-49</CodMsg>", posts);
            Assert.Contains("<NomeGrupo>" + grupo + "</NomeGrupo>", posts);
            // In posts, accents are stripped (Sé becomes Se), and decimal degrees are written as
            // degrees, minutes, seconds and hemisphere, such as -23.5505 to 23°33''01.8" S.
            Assert.Contains("<NomeCerca>" + sul.Replace("é", "e") + "</NomeCerca><Latitude>23°33''01.8\" S</Latitude><Longitutde>46°37''59.9\" W</Longitutde><StsImportacao>SUCESSO</StsImportacao><Veiculo><IdTerminal>00A1</IdTerminal><StsAssociacao>SUCESSO</StsAssociacao></Veiculo><Veiculo><IdTerminal>00A2</IdTerminal><StsAssociacao>NAO ASSOCIADO</StsAssociacao>", posts);
            Assert.Contains("<Latitude>10°30''00.0\" N</Latitude><Longitutde>20°15''00.0\" E</Longitutde><StsImportacao>SUCESSO", posts);

            // An unconnected CSQL makes every vehicle lookup fail, so even 00A1 is reported as
            // unregistered. The connection is restored right after the import, before any assert
            // can fail.
            VeiculoDAO.sql_princMR = new CSQL();
            posts = Importa(1, Grupo("Cerca", grupo, 0, 0, Cerca(Unico("Cerca sem MR"), "-1", "-1"), "00A1"));
            VeiculoDAO.sql_princMR = mr;
            Assert.Contains("<MsgErro>Veiculo 00A1 nao esta cadastrado.</MsgErro>", posts);
        }

        [Fact]
        public void RegrasDeNovosCadastradosECoordenadas()
        {
            String grupo = Unico("Grupo regras"), nome = Unico("Cerca");
            // acaoNovos 1 refuses a fence that does not exist yet, and no row is written.
            Assert.Contains("nao foi inserida! Opcao para cercas novas", Importa(1, Grupo("Cerca", grupo, 1, 0, Cerca(nome, "-1", "-1"))));
            Assert.Equal(0, se.ExecSqlRetLong("select count(1) from tCerca where Nome = '" + nome + "'"));
            // A non-numeric latitude aborts the message with the generic error post.
            Assert.Contains("Erro na importacao do XML.", Importa(1, Grupo("Cerca", grupo, 0, 0, Cerca(Unico("Cerca"), "abc", "-1"))));

            // This run stores the fence. Then acaoCadastrados 2 refuses it (Santos), 1 saves a
            // copy as "nome 00001" (Campinas), and 0 overwrites the original, whose city becomes
            // Recife.
            Importa(1, Grupo("Cerca", grupo, 0, 0, Cerca(nome, "-1", "-1")));
            Assert.Contains("nao foi inserida! Opcao para cercas cadastradas", Importa(1, Grupo("Cerca", grupo, 0, 2, Cerca(nome, "-1", "-1", "Santos"))));
            Assert.Contains("<NomeCerca>" + nome + " 00001</NomeCerca>", Importa(1, Grupo("Cerca", grupo, 0, 1, Cerca(nome, "-1", "-1", "Campinas"))));
            Importa(1, Grupo("Cerca", grupo, 0, 0, Cerca(nome, "-1", "-1", "Recife")));
            Assert.Equal(nome + "|Recife\n" + nome + " 00001|Campinas", Le(se, "select Nome, Cidade from tCerca where Nome like '" + nome + "%' order by idCerca"));

            String vazia = Unico("Cerca vazia");
            // Empty coordinates are refused before any write, so the name never reaches tCerca.
            Assert.Contains("<MsgErro>Latitude e Longitude invalidas!</MsgErro>", Importa(1, Grupo("Cerca", grupo, 0, 0, Cerca(vazia, "", ""))));
            Assert.Equal(0, se.ExecSqlRetLong("select count(1) from tCerca where Nome = '" + vazia + "'"));
        }

        [Fact]
        public void ImportaAlvosComPerfilDoBanco()
        {
            // The profile's values 1 to 8 must reappear on every imported target that uses it.
            se.ExecSqlCmd("insert into tPerfilDefinicaoAlvo (Nabert_Alvo, Tabert_Alvo, Deseng_Alvo, Tmanobra_Alvo, Dmanobra_Alvo, Tolerancia_Alvo, PAbertBau, PManobra) values (1, 2, 3, 4, 5, 6, 7, 8)");
            long perfil = se.ExecSqlRetLong("select max(IdPerfilDefinicao) from tPerfilDefinicaoAlvo");
            String grupo = Unico("Grupo"), loja = Unico("Loja"), doca = Unico("Doca &amp; Cais");
            String alvos = "<IdPerfilDefinicao>" + perfil + "</IdPerfilDefinicao><Alvo>" + Endereco("Alvo", loja, "-23.1", "-46.5", "Osasco") + "</Alvo><Alvo>" + Endereco("Alvo", doca, "-23.2", "-46.6", "Osasco") + "</Alvo>";
            // The failing run comes first, so the exact two-row match below also shows that it
            // stored no targets.
            Assert.Contains("Erro na importacao do XML.", Importa(2, Grupo("Alvo", grupo, 0, 0, alvos.Replace("-23.1", "abc"))));
            String posts = Importa(2, Grupo("Alvo", grupo, 0, 0, alvos, "00A1", "00A2"));

            Assert.Equal(loja + "|1|2|3|4|5|6|7|8|161\n" + doca.Replace("&amp;", "&") + "|1|2|3|4|5|6|7|8|161", Le(se, "select a.Nome, Nabert_Alvo, Tabert_Alvo, Deseng_Alvo, Tmanobra_Alvo, Dmanobra_Alvo, Tolerancia_Alvo, PAbertBau, PManobra, v.idVeiculo from tAlvo a join tGrupoAlvo g on g.idGrupoAlvo = a.idGrupoAlvo join tAlvoVeic v on v.idAlvo = a.idAlvo where g.Nome = '" + grupo + "' order by a.idAlvo"));
            Assert.Contains("<CodMsg>-48</CodMsg>", posts);
            Assert.Contains("<NomeAlvo>" + doca + "</NomeAlvo><Latitude>23°12''00.0\" S</Latitude><Longitutde>46°36''00.0\" W</Longitutde><StsImportacao>SUCESSO</StsImportacao><Veiculo><IdTerminal>00A1</IdTerminal><StsAssociacao>SUCESSO</StsAssociacao>", posts);
            // Unlike the fence warning, the target warning has no final period.
            Assert.Contains("<MsgErro>Veiculo 00A2 nao esta cadastrado</MsgErro>", posts);
            // A new message with only 00A2 warns again, because unregistered terminals are tracked
            // per message.
            Assert.Contains("<MsgErro>Veiculo 00A2 nao esta cadastrado</MsgErro>", Importa(2, Grupo("Alvo", grupo, 0, 0, alvos, "00A2")));
        }

        [Fact]
        public void ImportaRotasComPontosEmOrdem()
        {
            String grupo = Unico("Grupo"), longa = Unico("Rota longa"), curta = Unico("Rota curta &amp; reta");
            // Two routes with tolerances 50 and 80, both linked to 00A1, are expected in document
            // order.
            String posts = Importa(3, Grupo("Rota", grupo, 0, 0, Rota(longa, 50, "-23.1", "-23.2", "-23.3") + Rota(curta, 80, "-22.1", "-22.2"), "00A1"));

            Assert.Equal(longa + "|50|161\n" + curta.Replace("&amp;", "&") + "|80|161", Le(se, "select r.Nome, r.Tolerancia, v.idVeiculo from tRota r join tGrupoRota g on g.idGrupoRota = r.idGrupoRota join tRotaVeic v on v.idRota = r.idRota where g.Nome = '" + grupo + "' order by r.idRota"));
            // Points are stored with Ordem 1, 2, 3, following their order in the message.
            Assert.Equal("1|-23.1\n2|-23.2\n3|-23.3", Le(se, "select Ordem, Latitude from tPontoRota p join tRota r on r.idRota = p.idRota where r.Nome = '" + longa + "' order by Ordem"));
            Assert.Contains("<CodMsg>-47</CodMsg>", posts);
            Assert.Contains("<NomeRota>" + curta + "</NomeRota><StsImportacao>SUCESSO</StsImportacao><Veiculo><IdTerminal>00A1</IdTerminal><StsAssociacao>SUCESSO</StsAssociacao>", posts);
        }

        [Fact]
        public void RotaSobrescritaTemSoOsPontosNovos()
        {
            String grupo = Unico("Grupo"), rota = Unico("Rota");
            Importa(3, Grupo("Rota", grupo, 0, 0, Rota(rota, 50, "-23.1", "-23.2", "-23.3"), "00A1"));
            // The same name with acaoCadastrados 0 overwrites the route. The tolerance becomes 60,
            // only the two new points remain, and Longitude equals Latitude because of how Rota
            // builds points.
            Importa(3, Grupo("Rota", grupo, 0, 0, Rota(rota, 60, "-21.7", "-21.8"), "00A1"));

            Assert.Equal("60|1|-21.7\n60|2|-21.8", Le(se, "select Tolerancia, Ordem, Longitude from tPontoRota p join tRota r on r.idRota = p.idRota where r.Nome = '" + rota + "' order by Ordem"));
        }
    }
}
