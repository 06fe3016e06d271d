/*
 * Imports a group of targets from an XML fragment into the database and writes status records
 * about the outcome. executar drives one import in a fixed order: the body is wrapped in an Alvos
 * root and parsed into the shared grupo, the group and each accepted target are saved, vehicles
 * given by hex terminal ids are associated, and a summary record is written. An exception anywhere
 * in that sequence becomes one generic error record, and liberar then returns the parsed targets
 * to the AlvoFactory pool. The singleton reuses one grupo, one set of DAOs and two StringBuilder
 * buffers across imports, so each step clears what it reuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace ConsumidorIASWS
{
    class ImportadorAlvo : Importador
    {
        private static ImportadorAlvo importadorAlvo;

        #region CONSTANTES SEGUNDO O PROTOCOLO

        // AÇAO -> NOVOS
        const Int16 ACAO_NOVOS_INCLUIR = 0;
        /// <summary>
        /// These codes are compared with grupo.acaoNovos and grupo.acaoCadastrados in validar.
        /// </summary>
        const Int16 ACAO_NOVOS_NAO_INCLUIR = 1;

        // AÇÃO -> CADASTRADOS
        const Int16 ACAO_CADASTRADOS_SOBRESCREVER = 0;
        const Int16 ACAO_CADASTRADOS_INCLUIR_NOVO = 1;
        const Int16 ACAO_CADASTRADOS_NAO_INCLUIR = 2;

        // AÇÃO -> IMPORTACAO
        const Int16 STATUS_IMPORTACAO_SUCESSO       = 0;
        const Int16 STATUS_IMPORTACAO_NAO_IMPORTADO = 1;

        // AÇÃO -> ASSOCIACAO_VEICLO
        const Int16 STATUS_ASSOCIACAO_VEICULO_SUCESSO = 0;
        const Int16 STATUS_ASSOCIACAO_VEICULO_FALHA = 1;

        #endregion

        // Objetos genéricos
        private GrupoAlvo               grupo;
        private GrupoAlvoDAO            grupoAlvoDAO;
        private AlvoDAO                 alvoDAO;
        private VeiculoDAO              veiculoDAO;
        private StatusImportacaoDAO     statusImportacaoDAO;
        
        /// <summary>
        /// Reused buffers: xml_status holds the summary, and xml_status_erro holds one error or
        /// message record at a time, cleared before each.
        /// </summary>
        private StringBuilder xml_status, xml_status_erro;

        // Lista para conter os alarmes de veículos não cadastrados.
        private List<int> VeiculoNaoCadastrado = null;

        private ImportadorAlvo()
        {
            grupo                   = new GrupoAlvo();
            grupoAlvoDAO            = new GrupoAlvoDAO();
            alvoDAO                 = new AlvoDAO();
            veiculoDAO              = new VeiculoDAO();
            xml_status              = new StringBuilder();
            xml_status_erro         = new StringBuilder();
            statusImportacaoDAO     = new StatusImportacaoDAO();
            VeiculoNaoCadastrado    = new List<int>();
        }

        /// <summary>
        /// Creates the single importer on the first call; later calls return it, so grupo and the
        /// unregistered-vehicle list carry over between imports.
        /// </summary>
        public static ImportadorAlvo getInstance()
        {
            if (importadorAlvo == null)
                importadorAlvo = new ImportadorAlvo();
            return importadorAlvo;
        }

        /// <summary>
        /// NumSeq is stored on grupo before parsing so that records written at any later step,
        /// including errors, carry the caller's sequence number. liberar sits after the try/catch,
        /// so the pool is refilled on success and after a handled failure alike.
        /// </summary>
        public override void executar(string xml, string NumSeq)
        {
            
            try
            {
                grupo.numSequenciaCtrl = NumSeq;
                processarXML(formatarXML(xml));
                gravar(grupo);
                associarVeiculo();
                enviar_Status_Importacao();

                
            }
            catch (Exception)
            {
                enviar_Erro_Status_Importacao("Erro na importação do XML.");
            }
            liberar(grupo);
        }

        /// <summary>
        /// XDocument.Parse needs a single root, and the fragment holds GrupoAlvo and an optional
        /// Veiculo element side by side; e.g. "&lt;GrupoAlvo&gt;…&lt;/GrupoAlvo&gt;" becomes
        /// "&lt;?xml
        /// version="1.0"?&gt;&lt;Alvos&gt;&lt;GrupoAlvo&gt;…&lt;/GrupoAlvo&gt;&lt;/Alvos&gt;".
        /// </summary>
        private string formatarXML(string corpo)
        {
            StringBuilder xml = new StringBuilder();
            xml.Append("<?xml version=\"1.0\"?>");
            xml.Append("<Alvos>");
            xml.Append(corpo);
            xml.Append("</Alvos>");
            return xml.ToString();
        }

        private void processarXML(string xml)
        {
            // Cleared for each import, so an unregistered terminal is reported once per import.
            VeiculoNaoCadastrado.Clear();

            XDocument xDoc = null;
            String IdPerfilDefinicao="";


            try
            {
                xDoc = XDocument.Parse(xml);
            }
            catch (Exception)
            {
                // The failure is rethrown with the full XML text, but executar's catch records
                // only the generic message.
                throw new ArgumentException("Erro na tradução do XML: " + xml);
            }

            // These four elements are required: a missing one makes Element return null, .Value
            // throws, and the import ends through executar's catch.
            grupo.nomeGrupo = xDoc.Root.Element("GrupoAlvo").Element("NomeGrupo").Value;
            grupo.setAcaoNovos(xDoc.Root.Element("GrupoAlvo").Element("AcaoNovos").Value);
            grupo.setAcaoCadastrados(xDoc.Root.Element("GrupoAlvo").Element("AcaoCadastrados").Value);
            grupo.setAssociacaoVeiculo(xDoc.Root.Element("GrupoAlvo").Element("AssociacaoVeiculos").Value);

            // IdPerfilDefinicao is optional: when it is absent, the null dereference is swallowed
            // and the empty string stays, which selects the per-target values below.
            try
            {
                //versao definicao novo
                //se informado idpefildefinicao, obtem dados do perfil definicao, dados dos alvos devem ser ignorados, obter configuracao do alerta
                IdPerfilDefinicao = xDoc.Root.Element("GrupoAlvo").Element("IdPerfilDefinicao").Value;
            }
            catch (Exception)
            {
                //ignora
            }


            // Only children named Alvo become targets; NomeGrupo and the other setting elements
            // under GrupoAlvo fail the name check and are skipped.
            foreach (XElement xml_Alvo in xDoc.Root.Element("GrupoAlvo").Elements())
            {
                string nomeElemento = xml_Alvo.Name.ToString();

                if (nomeElemento.Equals("Alvo"))
                {
                    // Each field set below overwrites what a recycled object held, and the object
                    // goes back to the pool in liberar even if parsing fails later.
                    Alvo alvo = AlvoFactory.getInstance().getAlvo();
                    alvo.latitude = xml_Alvo.Element("Latitude").Value;
                    alvo.longitude = xml_Alvo.Element("Longitude").Value;
                    alvo.nome = xml_Alvo.Element("NomeAlvo").Value;
                    alvo.ruaAvenida = xml_Alvo.Element("RuaAvenida").Value;
                    alvo.bairro = xml_Alvo.Element("Bairro").Value;
                    alvo.cidade = xml_Alvo.Element("Cidade").Value;
                    alvo.UF = xml_Alvo.Element("UF").Value;
                    alvo.CEP = xml_Alvo.Element("CEP").Value;
                    alvo.numero = xml_Alvo.Element("Numero").Value;
                    alvo.fone1 = xml_Alvo.Element("Fone1").Value;
                    alvo.fone2 = xml_Alvo.Element("Fone2").Value;
                    alvo.fax = xml_Alvo.Element("Fax").Value;
                    alvo.email = xml_Alvo.Element("email").Value;

                    // With a profile id, the eight alert settings come from that profile and any
                    // such elements in the target are ignored; otherwise all eight must be present
                    // as integers, or int.Parse throws and the import fails.
                    if (IdPerfilDefinicao != "")
                    {
                        //obtem dados do perfil definicao
                        grupoAlvoDAO.obtemPerfil(IdPerfilDefinicao, ref alvo.Nabert_Alvo, ref alvo.Tabert_Alvo, ref alvo.Deseng_Alvo, ref alvo.Tmanobra_Alvo, ref alvo.Dmanobra_Alvo, ref alvo.Tolerancia_Alvo, ref alvo.PAbertBau, ref alvo.PManobra);
                    }
                    else
                    {
                        //obtem dados do xml
                        alvo.Nabert_Alvo = int.Parse(xml_Alvo.Element("Nabert_Alvo").Value);
                        alvo.Tabert_Alvo = int.Parse(xml_Alvo.Element("Tabert_Alvo").Value);
                        alvo.Deseng_Alvo = int.Parse(xml_Alvo.Element("Deseng_Alvo").Value);
                        alvo.Tmanobra_Alvo = int.Parse(xml_Alvo.Element("Tmanobra_Alvo").Value);
                        alvo.Dmanobra_Alvo = int.Parse(xml_Alvo.Element("Dmanobra_Alvo").Value);
                        alvo.Tolerancia_Alvo = int.Parse(xml_Alvo.Element("Tolerancia_Alvo").Value);
                        alvo.PAbertBau = int.Parse(xml_Alvo.Element("PAbertBau").Value);
                        alvo.PManobra = int.Parse(xml_Alvo.Element("PManobra").Value);

                    }

                    grupo.alvos.Add(alvo);
                }
            }

            // Veiculo sits beside GrupoAlvo under the root. Each child's text is a hexadecimal
            // terminal id, e.g. "00FF" becomes 255; blank texts are skipped, and non-hex text
            // throws.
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

        /// <summary>
        /// The group row is inserted only when the lookup does not find it. Targets are then saved
        /// one by one, each only if validar accepts it, and validar may also write status records
        /// and rename the target.
        /// </summary>
        private void gravar(GrupoAlvo grupo)
        {
            if (!grupoAlvoDAO.buscar(grupo))
            {
                grupoAlvoDAO.inserir(grupo);
            }
            
            foreach (Alvo alvo in grupo.alvos)
            {
                if (validar(alvo))
                {
                    alvoDAO.gravar(alvo);
                }
            }
        }

        /// <summary>
        /// Returns whether the target should be written, and may change alvo.nome. The group lookup
        /// is repeated here, after gravar may have inserted the group, before idGrupoAlvo is copied
        /// onto the target.
        /// </summary>
        private Boolean validar(Alvo alvo)
        {
            grupoAlvoDAO.buscar(grupo);
            alvo.idGrupoAlvo = grupo.idGrupoAlvo;

            // Valida se os veículos da lista vão existir. Caso não existam é criado um alarme para que o administrador fique.
                foreach (int idTerminal in grupo.IdTerminal)
                {
                    // This loop runs for every target, but the list keeps a terminal from being
                    // reported twice; e.g. three targets and one unknown terminal give one error
                    // record.
                    if ((!veiculoDAO.buscar(idTerminal)) && !(VeiculoNaoCadastrado.Contains(idTerminal)))
                    {
                        enviar_Erro_Status_Importacao(String.Format("Veículo {0} não está cadastrado", Metodos.IntToHex(idTerminal,4)));
                        VeiculoNaoCadastrado.Add(idTerminal);
                    }
                }

            // Three literal coordinate pairs, including both empty, are rejected: the target is
            // reported and not saved, and its summary status later comes from its own lookup.
            if (alvo.getLatitude().Equals("90°00''00.0\" S") && alvo.getLongitude().Equals("90°00''00.0\" W") ||
                alvo.getLatitude().Equals("00°00''00.0\" S") && alvo.getLongitude().Equals("00°00''00.0\" W") ||
                alvo.getLatitude().Equals("") && alvo.getLongitude().Equals(""))
            {
                enviar_Erro_Status_Importacao("Latitude e Longitude inválidas!");
               return false;
            }

            // A target that is not found is saved only when acaoNovos equals ACAO_NOVOS_INCLUIR;
            // any other value skips it with a message.
            if (!alvoDAO.buscar(alvo))
            {
                if (grupo.acaoNovos == ImportadorAlvo.ACAO_NOVOS_INCLUIR)
                    return true;
                else
                {
                    enviar_Msg_Status_Importacao(String.Format("O alvo {0} não foi inserida! Opção para alvos novos é igual a não incluir.", alvo.nome));
                    return false;
                }
            }
            else
            {

                if (grupo.acaoCadastrados == ImportadorAlvo.ACAO_CADASTRADOS_NAO_INCLUIR)
                {
                    enviar_Msg_Status_Importacao(String.Format("O alvo {0} não foi inserido! Opção para alvos cadastrados é igual a não incluir.", alvo.nome));
                    return false;
                }
                else if (grupo.acaoCadastrados == ImportadorAlvo.ACAO_CADASTRADOS_SOBRESCREVER)
                {
                    return true;
                }
                else if (grupo.acaoCadastrados == ImportadorAlvo.ACAO_CADASTRADOS_INCLUIR_NOVO)
                {
                    // Counts up from 1 to the first free numbered name: with nome "Loja", "Loja
                    // 00001" is tried, then "Loja 00002" if that exists, and the target is saved
                    // and reported under the first name not found.
                    int i = 1;
                    
                    String nome = String.Format("{0} {1,5:D5}", alvo.nome, i);
                      
                        while (alvoDAO.buscarPorNome(nome))
                         {
                            nome = String.Format("{0} {1,5:D5}", alvo.nome, ++i);
                         } 
                           alvo.nome = nome;
                          return true;
                    
                }
                else
                {
                    // Any acaoCadastrados value other than the three constants saves the target.
                    return true;

                }
            }
        }

        /// <summary>
        /// Each call stores its own record at once, so one import can yield several error records
        /// besides its summary; the text goes into MsgErro after NormatizaTexto.
        /// </summary>
        private void enviar_Erro_Status_Importacao(string msg)
        {
            xml_status_erro.Clear();
            xml_status_erro.Append("<TeleEventoCtrl>");
            xml_status_erro.Append("<CodMsg>-48</CodMsg>");
            xml_status_erro.Append(String.Format("<DataHoraEm>{0}</DataHoraEm>", DateTime.Now));
            xml_status_erro.Append(String.Format("<NumeroSequenciaCtrl>{0}</NumeroSequenciaCtrl>",grupo.numSequenciaCtrl));
            xml_status_erro.Append(String.Format("<MsgErro>{0}</MsgErro>", Metodos.NormatizaTexto(msg)));
            xml_status_erro.Append("</TeleEventoCtrl>");

            statusImportacaoDAO.gravar(xml_status_erro.ToString());
        }

        /// <summary>
        /// Association runs in two passes. When associacaoVeiculos is 0,
        /// removerAssociacaoAlvoVeiculo runs for each registered terminal before any new link is
        /// made; other values only add links. Unregistered terminals are skipped in both passes.
        /// </summary>
        private void associarVeiculo()
        {
            foreach (int idTerminal in grupo.IdTerminal)
            {
               if (veiculoDAO.buscar(idTerminal))
               {
                   if (grupo.associacaoVeiculos == 0) // Sincronizar
                     alvoDAO.removerAssociacaoAlvoVeiculo(idTerminal);
               }
            }

            // Every target is tried with every terminal, e.g. 2 targets and 3 terminals give 6
            // attempts, and a link is made only when both the target and the vehicle are found.
            foreach (Alvo alvo in grupo.alvos)
            {
                foreach (int idTerminal in grupo.IdTerminal)
                {
                    if (alvoDAO.buscar(alvo))
                    {
                        if (veiculoDAO.buscar(idTerminal))
                        {
                            alvoDAO.associarAlvoVeiculo(alvo.idAlvo, idTerminal);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one summary record for the whole group. Each target's import status comes from a
        /// fresh lookup, not from validar's result, and association status per terminal is listed
        /// only for targets found. Names are XML-escaped, and the whole text passes through
        /// NormatizaTexto before it is stored.
        /// </summary>
        private void enviar_Status_Importacao()
        {
            String importacao;
            String associacao;

            xml_status.Clear();

            xml_status.Append("<TeleEventoCtrl>");
            xml_status.Append("<CodMsg>-48</CodMsg>");
            xml_status.Append("<GrupoAlvo>");
            xml_status.Append(String.Format("<NumeroSequenciaCtrl>{0}</NumeroSequenciaCtrl>", grupo.numSequenciaCtrl));
            xml_status.Append(String.Format("<DataHoraEm>{0}</DataHoraEm>", DateTime.Now));
            xml_status.Append(String.Format("<NomeGrupo>{0}</NomeGrupo>", System.Security.SecurityElement.Escape(grupo.nomeGrupo)));

            foreach (Alvo alvo in grupo.alvos)
            {
                if (alvoDAO.buscar(alvo)) 
                    importacao = "SUCESSO";
                else
                    importacao = "NÃO IMPORTADO";

                xml_status.Append("<Alvo>");
                xml_status.Append(String.Format("<NomeAlvo>{0}</NomeAlvo>", System.Security.SecurityElement.Escape(alvo.nome)));
                xml_status.Append(String.Format("<Latitude>{0}</Latitude>", alvo.getLatitude()));
                xml_status.Append(String.Format("<Longitutde>{0}</Longitutde>", alvo.getLongitude()));
                xml_status.Append(String.Format("<StsImportacao>{0}</StsImportacao>", importacao));

                if (importacao.Equals("SUCESSO"))
                {
                    foreach(int idTerminal in grupo.IdTerminal)
                    {
                       if (alvoDAO.buscarAssociacaoAlvoVeiculo(alvo.idAlvo, idTerminal))
                           associacao = "SUCESSO";
                       else
                           associacao = "NÃO ASSOCIADO";

                        xml_status.Append("<Veiculo>");
                        xml_status.Append(String.Format("<IdTerminal>{0}</IdTerminal>", Metodos.IntToHex(idTerminal,4)));
                        xml_status.Append(String.Format("<StsAssociacao>{0}</StsAssociacao>", associacao));
                        xml_status.Append("</Veiculo>");
                    }
                }
                xml_status.Append("</Alvo>");
            }
            xml_status.Append("</GrupoAlvo>");
            xml_status.Append("</TeleEventoCtrl>");

            statusImportacaoDAO.gravar(Metodos.NormatizaTexto(xml_status.ToString()));
        }

        /// <summary>
        /// Returns every parsed target to the pool and empties both lists, so the next import on
        /// the shared grupo starts with no targets or terminals; the other grupo fields are left as
        /// they are.
        /// </summary>
        public void liberar (GrupoAlvo grupo)
        {
            foreach (Alvo alvo in grupo.alvos)
            {
                AlvoFactory.getInstance().setAlvo(alvo);
            }
            grupo.alvos.Clear();
            grupo.IdTerminal.Clear();
        }

        /// <summary>
        /// Used when a target is skipped by the configured action. Unlike the error records, the
        /// text goes into a Mensagem element, is escaped before NormatizaTexto, and is stored at
        /// once as its own record.
        /// </summary>
        private void enviar_Msg_Status_Importacao(string msg)
        {
            xml_status_erro.Clear();
            xml_status_erro.Append("<TeleEventoCtrl>");
            xml_status_erro.Append("<CodMsg>-48</CodMsg>");
            xml_status_erro.Append(String.Format("<DataHoraEm>{0}</DataHoraEm>", DateTime.Now));
            xml_status_erro.Append(String.Format("<NumeroSequenciaCtrl>{0}</NumeroSequenciaCtrl>", grupo.numSequenciaCtrl));
            xml_status_erro.Append(String.Format("<Mensagem>{0}</Mensagem>", Metodos.NormatizaTexto(System.Security.SecurityElement.Escape(msg))));
            xml_status_erro.Append("</TeleEventoCtrl>");

            statusImportacaoDAO.gravar(xml_status_erro.ToString());
        }
    }
}
