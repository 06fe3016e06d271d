/*
 * Imports a group of routes from one control message. The fragment is wrapped in a Rotas root and
 * parsed into the shared GrupoRota. The group is then found or created, each route that passes
 * validar is written with its points, the listed terminals are linked to the stored routes, and a
 * status document is saved through StatusImportacaoDAO. Warnings and errors along the way are
 * saved as separate short documents under the same sequence number. getInstance hands out one
 * instance whose group, DAOs and buffer are reused, so executar must not run for two messages at
 * once, and liberar empties the lists after every call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;

namespace ConsumidorIASWS
{
    class ImportadorRota : Importador
    {
        private static ImportadorRota importadorRota;

        #region CONSTANTES SEGUNDO O PROTOCOLO

        // AÇAO -> NOVOS
        const Int16 ACAO_NOVOS_INCLUIR = 0;
        /// <summary>
        /// validar only checks acaoNovos against ACAO_NOVOS_INCLUIR, so any value other than 0
        /// refuses new routes.
        /// </summary>
        const Int16 ACAO_NOVOS_NAO_INCLUIR = 1;

        // AÇÃO -> CADASTRADOS
        const Int16 ACAO_CADASTRADOS_SOBRESCREVER = 0;
        /// <summary>
        /// validar tests only for 1 and 2. A value of 0, or any other value, keeps the existing
        /// name, and the stored route is overwritten, as the overwrite test shows.
        /// </summary>
        const Int16 ACAO_CADASTRADOS_INCLUIR_NOVO = 1;
        const Int16 ACAO_CADASTRADOS_NAO_INCLUIR = 2;

        #endregion

        private GrupoRota               grupo;
        private GrupoRotaDAO            grupoRotaDAO;
        private RotaDAO                 rotaDAO;
        private PontoRotaDAO            pontoRotaDAO;
        private VeiculoDAO              veiculoDAO;
        private StatusImportacaoDAO     statusImportacaoDAO;

        /// <summary>
        /// This buffer is reused for every status document and cleared at the start of each build.
        /// </summary>
        private StringBuilder xml_status;

        // Lista para conter os alarmes de veículos não cadastrados.
        private List<int> VeiculoNaoCadastrado;

        private ImportadorRota()
        {
            grupo                   = new GrupoRota();
            grupoRotaDAO            = new GrupoRotaDAO();
            rotaDAO                 = new RotaDAO();
            pontoRotaDAO            = new PontoRotaDAO();
            veiculoDAO              = new VeiculoDAO();
            xml_status              = new StringBuilder();
            statusImportacaoDAO     = new StatusImportacaoDAO();
            VeiculoNaoCadastrado    = new List<int>();
        }

        public static ImportadorRota getInstance()
        {
            if (importadorRota == null)
                importadorRota = new ImportadorRota();
            return importadorRota;
        }

        public override void executar(string xml, string NumSeq)
        {
            try
            {
                // The sequence number is set before parsing, so every error document written from
                // here on carries it.
                grupo.numSequenciaCtrl = NumSeq;
                // The message holds a GrupoRota element followed by an optional Veiculo sibling,
                // so a wrapping root is needed to make it one XML document.
                processarXML("<?xml version=\"1.0\"?><Rotas>" + xml + "</Rotas>");
                gravar(grupo);
                associarVeiculo();
                enviar_Status_Importacao();
            }
            catch (Exception)
            {
                // Any failure, such as a missing element or a non-numeric value, replaces the full
                // status with one generic MsgErro. Routes written before the failure are not
                // undone here.
                enviar_Erro_Status_Importacao("Erro na importação do XML.");
            }
            // This runs on success and failure alike. Without it, the routes and terminals of one
            // message would be imported again with the next.
            liberar(grupo);
        }

        private void processarXML(string xml)
        {
            XDocument xDoc = null;
            // The list is reset per message, so each unregistered terminal is reported once per
            // message even though validar runs once per route.
            VeiculoNaoCadastrado.Clear();

            try
            {
                xDoc = XDocument.Parse(xml);
            }
            catch (Exception)
            {
                // The parser's error is swapped for an ArgumentException carrying the whole text,
                // and executar reports it with the generic message.
                throw new ArgumentException("Erro na tradução do XML: " + xml);
            }

            // Element returns null for a missing element, so .Value throws here and aborts the
            // message.
            XElement xml_Grupo = xDoc.Root.Element("GrupoRota");
            grupo.nomeGrupo = xml_Grupo.Element("NomeGrupo").Value;
            grupo.setAcaoNovos(xml_Grupo.Element("AcaoNovos").Value);
            grupo.setAcaoCadastrados(xml_Grupo.Element("AcaoCadastrados").Value);
            grupo.setAssociacaoVeiculo(xml_Grupo.Element("AssociacaoVeiculos").Value);

            foreach (XElement xml_Rota in xml_Grupo.Elements("Rota"))
            {
                Rota rota = new Rota();
                rota.nome = xml_Rota.Element("NomeRota").Value;
                // An empty or non-numeric tolerance makes int.Parse throw, which aborts every
                // route in the message.
                rota.tolerancia = int.Parse(xml_Rota.Element("Tolerancia").Value);

                foreach (XElement xml_Ponto in xml_Rota.Elements("Ponto"))
                {
                    PontoRota ponto = new PontoRota();
                    ponto.latitude = xml_Ponto.Element("Latitude").Value;
                    ponto.longitude = xml_Ponto.Element("Longitude").Value;
                    // Points keep document order, and that order is what pontoRotaDAO.gravar
                    // receives.
                    rota.pontos.Add(ponto);
                }

                grupo.rotas.Add(rota);
            }

            // Each child of the optional Veiculo element holds a terminal id in hex. For example,
            // 00A1 becomes 161. Blank children are skipped, and duplicates are kept as listed.
            if (xDoc.Root.Element("Veiculo") != null)
            {
                foreach (XElement xml_veiculo in xDoc.Root.Element("Veiculo").Elements())
                {
                    string idTerminal = xml_veiculo.Value;

                    if (idTerminal != null && !idTerminal.Trim().Equals(String.Empty))
                    {
                        grupo.IdTerminal.Add(int.Parse(idTerminal, System.Globalization.NumberStyles.HexNumber));
                    }
                }
            }
        }

        private void gravar(GrupoRota grupo)
        {
            // The group is found or created by name. A newly inserted group gets its id from the
            // buscar call in validar.
            if (!grupoRotaDAO.buscar(grupo))
            {
                grupoRotaDAO.inserir(grupo);
            }

            foreach (Rota rota in grupo.rotas)
            {
                // validar must run before the write because it sets idGrupoRota and may rename the
                // route.
                if (validar(rota))
                {
                    rotaDAO.gravar(rota);
                    // The route is looked up again after writing, so its stored record is loaded
                    // before its points are written.
                    rotaDAO.buscar(rota);
                    pontoRotaDAO.gravar(rota);
                }
            }
        }

        private Boolean validar(Rota rota)
        {
            // The group is queried again for every route, so the id is current even right after
            // inserir.
            grupoRotaDAO.buscar(grupo);
            rota.idGrupoRota = grupo.idGrupoRota;

            // Valida se os veículos da lista vão existir. Caso não existam é criado um alarme para que o administrador fique.
            foreach (int idTerminal in grupo.IdTerminal)
            {
                // An unknown terminal does not block the route. It only triggers one MsgErro, and
                // VeiculoNaoCadastrado stops repeats for the later routes of the same message.
                if ((!veiculoDAO.buscar(idTerminal)) && !(VeiculoNaoCadastrado.Contains(idTerminal)))
                {
                    enviar_Erro_Status_Importacao(String.Format("Veículo {0} não está cadastrado", Metodos.IntToHex(idTerminal, 4)));
                    VeiculoNaoCadastrado.Add(idTerminal);
                }
            }

            foreach (PontoRota ponto in rota.pontos)
            {
                String latitude = Metodos.ConverteCoordenada(ponto.latitude, TipoCoordenada.latitude);
                String longitude = Metodos.ConverteCoordenada(ponto.longitude, TipoCoordenada.longitude);
                // The check compares converted text, not numbers. Because && binds tighter than
                // ||, three pairs are refused: the two fixed strings shown, and two empty strings.
                // The first refused point rejects the route before anything is written.
                if (latitude.Equals("90°00''00.0\" S") && longitude.Equals("90°00''00.0\" W") ||
                    latitude.Equals("00°00''00.0\" S") && longitude.Equals("00°00''00.0\" W") ||
                    latitude.Equals("") && longitude.Equals(""))
                {
                    enviar_Erro_Status_Importacao("Latitude e Longitude inválidas!");
                    return false;
                }
            }

            // For a route that is not yet stored, only acaoNovos decides, and acaoCadastrados is
            // not consulted.
            if (!rotaDAO.buscar(rota))
            {
                if (grupo.acaoNovos == ACAO_NOVOS_INCLUIR)
                    return true;
                enviar_Msg_Status_Importacao(String.Format("A rota {0} não foi inserida! Opção para rotas novas é igual a não incluir.", rota.nome));
                return false;
            }
            if (grupo.acaoCadastrados == ACAO_CADASTRADOS_NAO_INCLUIR)
            {
                enviar_Msg_Status_Importacao(String.Format("A rota {0} não foi inserida! Opção para rotas cadastradas é igual a não incluir.", rota.nome));
                return false;
            }
            // Suffixes are tried as five-digit numbers until a name is free. For example, if "Rota
            // 00001" exists, the route is saved as "Rota 00002".
            if (grupo.acaoCadastrados == ACAO_CADASTRADOS_INCLUIR_NOVO)
            {
                int i = 1;
                String nome = String.Format("{0} {1,5:D5}", rota.nome, i);
                while (rotaDAO.buscarPorNome(nome))
                {
                    nome = String.Format("{0} {1,5:D5}", rota.nome, ++i);
                }
                rota.nome = nome;
            }
            return true;
        }

        private void associarVeiculo()
        {
            foreach (int idTerminal in grupo.IdTerminal)
            {
                if (veiculoDAO.buscar(idTerminal))
                {
                    // In mode 0, each registered terminal's existing route links are removed
                    // first, so it ends up linked only to this message's routes. Other modes only
                    // add links.
                    if (grupo.associacaoVeiculos == 0) // Sincronizar
                        rotaDAO.removerAssociacaoRotaVeiculo(idTerminal);
                }
            }

            foreach (Rota rota in grupo.rotas)
            {
                foreach (int idTerminal in grupo.IdTerminal)
                {
                    // Links each route the database now holds to each registered terminal.
                    // Unregistered terminals are skipped.
                    if (rotaDAO.buscar(rota) && veiculoDAO.buscar(idTerminal))
                    {
                        rotaDAO.associarRotaVeiculo(rota.idRota, idTerminal);
                    }
                }
            }
        }

        private void enviar_Status_Importacao()
        {
            xml_status.Clear();
            xml_status.Append("<TeleEventoCtrl>");
            xml_status.Append("<CodMsg>-47</CodMsg>");
            xml_status.Append("<GrupoRota>");
            xml_status.Append(String.Format("<NumeroSequenciaCtrl>{0}</NumeroSequenciaCtrl>", grupo.numSequenciaCtrl));
            // DateTime.Now is written in the current culture's default format.
            xml_status.Append(String.Format("<DataHoraEm>{0}</DataHoraEm>", DateTime.Now));
            // Names are XML-escaped. A name sent as "Grupo &amp; Cia" is parsed to "Grupo & Cia"
            // and appears escaped again here.
            xml_status.Append(String.Format("<NomeGrupo>{0}</NomeGrupo>", System.Security.SecurityElement.Escape(grupo.nomeGrupo)));

            foreach (Rota rota in grupo.rotas)
            {
                // The status comes from a fresh lookup, not from validar's result. A route found
                // under its final name counts as SUCESSO.
                bool importada = rotaDAO.buscar(rota);

                xml_status.Append("<Rota>");
                xml_status.Append(String.Format("<NomeRota>{0}</NomeRota>", System.Security.SecurityElement.Escape(rota.nome)));
                xml_status.Append(String.Format("<StsImportacao>{0}</StsImportacao>", importada ? "SUCESSO" : "NÃO IMPORTADO"));

                if (importada)
                {
                    foreach (int idTerminal in grupo.IdTerminal)
                    {
                        xml_status.Append("<Veiculo>");
                        xml_status.Append(String.Format("<IdTerminal>{0}</IdTerminal>", Metodos.IntToHex(idTerminal, 4)));
                        xml_status.Append(String.Format("<StsAssociacao>{0}</StsAssociacao>",
                            rotaDAO.buscarAssociacaoRotaVeiculo(rota.idRota, idTerminal) ? "SUCESSO" : "NÃO ASSOCIADO"));
                        xml_status.Append("</Veiculo>");
                    }
                }
                xml_status.Append("</Rota>");
            }
            xml_status.Append("</GrupoRota>");
            xml_status.Append("</TeleEventoCtrl>");

            // NormatizaTexto runs over the whole document. The tests expect accents removed, so
            // NÃO ASSOCIADO arrives as NAO ASSOCIADO.
            statusImportacaoDAO.gravar(Metodos.NormatizaTexto(xml_status.ToString()));
        }

        private void enviar_Erro_Status_Importacao(string msg)
        {
            enviar_Mensagem("MsgErro", msg);
        }

        private void enviar_Msg_Status_Importacao(string msg)
        {
            enviar_Mensagem("Mensagem", msg);
        }

        // erro ou aviso da importação, no elemento tag
        private void enviar_Mensagem(string tag, string msg)
        {
            // Each warning is saved as its own small document with the same CodMsg and sequence
            // number. The text is escaped, then normalised, while tag goes in as given.
            statusImportacaoDAO.gravar(String.Format("<TeleEventoCtrl><CodMsg>-47</CodMsg><DataHoraEm>{0}</DataHoraEm><NumeroSequenciaCtrl>{1}</NumeroSequenciaCtrl><{2}>{3}</{2}></TeleEventoCtrl>",
                DateTime.Now, grupo.numSequenciaCtrl, tag, Metodos.NormatizaTexto(System.Security.SecurityElement.Escape(msg))));
        }

        /// <summary>
        /// This clears only the two lists. The name, actions and ids are overwritten when the next
        /// message is parsed and looked up.
        /// </summary>
        public void liberar(GrupoRota grupo)
        {
            grupo.rotas.Clear();
            grupo.IdTerminal.Clear();
        }
    }
}
