/*
 * Imports a group of geographic fences (cercas) from an XML fragment, saves them, links them to
 * vehicle terminals and writes status XML records. executar wraps the fragment in one root.
 * processarXML fills the shared GrupoCerca and its terminal id list. gravar inserts the group and
 * the fences that validar accepts, associarVeiculo links fences to terminals, and
 * enviar_Status_Importacao reports the outcome through StatusImportacaoDAO. The single instance
 * reuses one grupo, so liberar runs after each import to return fences to CercaFactory and empty
 * the lists; an exception anywhere in the pipeline produces one error record instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace ConsumidorIASWS
{
    class ImportadorCerca : Importador
    {
        /// <summary>
        /// Shared instance created lazily by getInstance; every caller works on the same grupo,
        /// DAOs and buffers below.
        /// </summary>
        private static ImportadorCerca importadorCerca;
        #region Constantes
        /// <summary>
        /// Only ACAO_NOVOS_INCLUIR is tested in validar; any other acaoNovos value rejects fences
        /// not yet in the database.
        /// </summary>
        private const int ACAO_NOVOS_INCLUIR = 0;
        private const int ACAO_NOVOS_NAO_INCLUIR = 1;
        /// <summary>
        /// Choices for fences already in the database, tested in validar: overwrite, save under a
        /// numbered new name, or skip.
        /// </summary>
        private const int ACAO_CADASTRADOS_SOBRESCREVER = 0;
        private const int ACAO_CADASTRADOS_INCLUIR_NOVO = 1;
        private const int ACAO_CADASTRADOS_NAO_INCLUIR = 2;
        private const int STATUS_IMPORTACAO_SUCESSO = 0;
        private const int STATUS_IMPORTACAO_NAO_IMPORTADO = 1;
        private const int STATUS_ASSOCIACAO_VEICULO_SUCESSO = 0;
        private const int STATUS_ASSOCIACAO_VEICULO_FALHA = 1;
        #endregion
        #region Atributos
        /// <summary>
        /// Reused across imports: executar sets its sequence number, processarXML fills it, and
        /// liberar empties its fence and terminal lists at the end.
        /// </summary>
        private GrupoCerca grupo;
        private GrupoCercaDAO grupoCercaDAO;
        private CercaDAO cercaDAO;
        private VeiculoDAO veiculoDAO;
        private StringBuilder xml_status;
        /// <summary>
        /// Shared by the error and message reports; each of those clears it first and stores it
        /// before returning.
        /// </summary>
        private StringBuilder xml_status_erro;
        private StatusImportacaoDAO statusImportacaoDAO;
        /// <summary>
        /// Terminals already reported as unregistered in the current import, so validar reports
        /// each once rather than once per fence; cleared at the start of processarXML.
        /// </summary>
        private List<int> VeiculoNaoCadastrado;
        #endregion
        #region Construtores
        private ImportadorCerca()
        {
            grupo = new GrupoCerca();
            grupoCercaDAO = new GrupoCercaDAO();
            cercaDAO = new CercaDAO();
            xml_status = new StringBuilder();
            xml_status_erro = new StringBuilder();
            veiculoDAO = new VeiculoDAO();
            statusImportacaoDAO = new StatusImportacaoDAO();
            VeiculoNaoCadastrado = new List<int>();
        }
        #endregion
        #region Métodos
        public static ImportadorCerca getInstance()
        {
            if (importadorCerca == null)
                importadorCerca = new ImportadorCerca();
            return importadorCerca;
        }

        /// <summary>
        /// Step order matters: processarXML fills grupo, gravar saves it before associarVeiculo
        /// looks fences up, and the status report reads the database last. Any exception skips the
        /// remaining steps and stores one generic error record; liberar runs after either path.
        /// </summary>
        public override void executar(string xml, string NumSeq)
        {
            try
            {
                grupo.numSequenciaCtrl = NumSeq;
                processarXML(formatarXML(xml), grupo);
                gravar(grupo);
                associarVeiculo();
                enviar_Status_Importacao();
            }
            catch (Exception )
            {
                enviar_Erro_Status_Importacao("Erro na importação do XML.");
            }
            liberar(grupo);
        }

        /// <summary>
        /// The incoming body holds GrupoCerca and an optional Veiculo as siblings, so a single root
        /// is needed for XDocument.Parse.
        /// "&lt;GrupoCerca&gt;…&lt;/GrupoCerca&gt;&lt;Veiculo&gt;…&lt;/Veiculo&gt;" becomes
        /// "&lt;?xml
        /// version="1.0"?&gt;&lt;Cercas&gt;&lt;GrupoCerca&gt;…&lt;/GrupoCerca&gt;&lt;Veiculo&gt;…&lt;/Veiculo&gt;&lt;/Cercas&gt;".
        /// </summary>
        private string formatarXML(string corpo)
        {
            StringBuilder xmlBuilder = new StringBuilder();
            xmlBuilder.Append("<?xml version=\"1.0\"?>");
            xmlBuilder.Append("<Cercas>");
            xmlBuilder.Append(corpo);
            xmlBuilder.Append("</Cercas>");
            return xmlBuilder.ToString();
        }

        /// <summary>
        /// A missing required element makes Element return null and the following .Value throw,
        /// which executar turns into an error record.
        /// </summary>
        private void processarXML(string xml, GrupoCerca grupo)
        {
            VeiculoNaoCadastrado.Clear();

            XDocument document = null;
            // Left empty when the group names no shared profile; each fence then reads its own
            // PerfilDefinicao.
            string IdPerfilDefinicao = "";

            try
            {
                document = XDocument.Parse(xml);
            }
            catch (Exception )
            {
                // Parse failures are rethrown with the whole text, for executar's catch.
                throw new ArgumentException("Erro na tradução do XML: " + xml);
            }

            grupo.nomeGrupo = document.Root.Element("GrupoCerca").Element("NomeGrupo").Value;
            grupo.setAcaoNovos(document.Root.Element("GrupoCerca").Element("AcaoNovos").Value);
            grupo.setAcaoCadastrados(document.Root.Element("GrupoCerca").Element("AcaoCadastrados").Value);
            grupo.setAssociacaoVeiculo(document.Root.Element("GrupoCerca").Element("AssociacaoVeiculos").Value);
            // IdPerfilDefinicao is optional: when it is absent, the exception is swallowed and the
            // id stays empty.
            try
            {
                IdPerfilDefinicao = document.Root.Element("GrupoCerca").Element("IdPerfilDefinicao").Value;
            }
            catch (Exception )
            {
            }

            // Iterates every child of GrupoCerca, including the settings elements read above; only
            // elements named Cerca become fences.
            foreach (XElement xml_Cerca in document.Root.Element("GrupoCerca").Elements())
            {
                String nomeElemento = xml_Cerca.Name.ToString();

                if (nomeElemento.Equals("Cerca"))
                {
                    // Fences come from the CercaFactory pool and go back to it in liberar.
                    Cerca cerca = CercaFactory.getInstance().getCerca();

                    cerca.latitude = xml_Cerca.Element("Latitude").Value;
                    cerca.longitude = xml_Cerca.Element("Longitude").Value;

                    cerca.nome = xml_Cerca.Element("NomeCerca").Value;
                    cerca.ruaAvenida = xml_Cerca.Element("RuaAvenida").Value;
                    cerca.bairro = xml_Cerca.Element("Bairro").Value;
                    cerca.cidade = xml_Cerca.Element("Cidade").Value;
                    cerca.UF = xml_Cerca.Element("UF").Value;
                    cerca.CEP = xml_Cerca.Element("CEP").Value;
                    cerca.numero = xml_Cerca.Element("Numero").Value;
                    cerca.fone1 = xml_Cerca.Element("Fone1").Value;
                    cerca.fone2 = xml_Cerca.Element("Fone2").Value;
                    cerca.fax = xml_Cerca.Element("Fax").Value;

                    // With a profile id, grupoCercaDAO.obtemPerfil fills the profile fields
                    // through ref and any PerfilDefinicao in the XML is ignored; otherwise each
                    // field is read from PerfilDefinicao, where EntradaExcecao and SaidaExcecao
                    // feed entAcao and saiAcao.
                    if (IdPerfilDefinicao != "")
                    {
                        grupoCercaDAO.obtemPerfil(IdPerfilDefinicao, ref cerca.formato, ref cerca.ladoA, ref cerca.ladoB,
                                                  ref cerca.tipoCerca, ref cerca.entDeslacreBau,
                                                  ref cerca.entDeslacreCabine, ref cerca.entDeslacreCarreta,
                                                  ref cerca.entLibPortas, ref cerca.entDestrava, ref cerca.entLibMov,
                                                  ref cerca.entLacreBau, ref cerca.entLacreCabine,
                                                  ref cerca.entLacreCarreta, ref cerca.entAcao, ref cerca.saiLacreBau,
                                                  ref cerca.saiLacreCabine, ref cerca.saiLacreCarreta,
                                                  ref cerca.saiAtivaRastreador, ref cerca.saiAcao);
                    }else
                    {
                        cerca.formato = xml_Cerca.Element("PerfilDefinicao").Element("Formato").Value;
                        cerca.ladoA = xml_Cerca.Element("PerfilDefinicao").Element("LadoA").Value;
                        cerca.ladoB = xml_Cerca.Element("PerfilDefinicao").Element("LadoB").Value;
                        cerca.tipoCerca = xml_Cerca.Element("PerfilDefinicao").Element("TipoCerca").Value;
                        cerca.entDeslacreBau = xml_Cerca.Element("PerfilDefinicao").Element("EntradaDeslacreBau").Value;
                        cerca.entDeslacreCabine = xml_Cerca.Element("PerfilDefinicao").Element("EntradaDeslacreCabine").Value;
                        cerca.entDeslacreCarreta = xml_Cerca.Element("PerfilDefinicao").Element("EntradaDeslacreCarreta").Value;
                        cerca.entLibPortas = xml_Cerca.Element("PerfilDefinicao").Element("EntradaLiberacaoPortas").Value;
                        cerca.entDestrava = xml_Cerca.Element("PerfilDefinicao").Element("EntradaDestrava").Value;
                        cerca.entLibMov = xml_Cerca.Element("PerfilDefinicao").Element("EntradaLiberacaoMovimento").Value;
                        cerca.entLacreBau = xml_Cerca.Element("PerfilDefinicao").Element("EntradaLacreBau").Value;
                        cerca.entLacreCabine = xml_Cerca.Element("PerfilDefinicao").Element("EntradaLacreCabine").Value;
                        cerca.entLacreCarreta = xml_Cerca.Element("PerfilDefinicao").Element("EntradaLacreCarreta").Value;
                        cerca.entAcao = xml_Cerca.Element("PerfilDefinicao").Element("EntradaExcecao").Value;
                        cerca.saiLacreBau = xml_Cerca.Element("PerfilDefinicao").Element("SaidaLacreBau").Value;
                        cerca.saiLacreCabine = xml_Cerca.Element("PerfilDefinicao").Element("SaidaLacreCabine").Value;
                        cerca.saiLacreCarreta = xml_Cerca.Element("PerfilDefinicao").Element("SaidaLacreCarreta").Value;
                        cerca.saiAtivaRastreador = xml_Cerca.Element("PerfilDefinicao").Element("SaidaAtivarRastreador").Value;
                        cerca.saiAcao = xml_Cerca.Element("PerfilDefinicao").Element("SaidaExcecao").Value;
                    }

                    grupo.cercas.Add(cerca);
                }
            }

            // Each Veiculo child holds a terminal id in hex, and blank entries are skipped; "1A2F"
            // becomes 6703. Non-hex text throws and aborts the import.
            if (document.Root.Element("Veiculo") != null)
            {
                foreach (XElement xml_veiculo in document.Root.Element("Veiculo").Elements())
                {
                    String idVeiculo = xml_veiculo.Value;
                    if (idVeiculo != null && !idVeiculo.Trim().Equals(""))
                    {
                        grupo.IdTerminal.Add(int.Parse(idVeiculo, System.Globalization.NumberStyles.HexNumber));
                    }
                }
            }
        }

        /// <summary>
        /// With associacaoVeiculos equal to 0, the existing fence links of each registered terminal
        /// are removed first, so the import replaces them. Then every fence that cercaDAO.buscar
        /// finds is linked to every registered terminal.
        /// </summary>
        private void associarVeiculo()
        {
            foreach (int idTerminal in grupo.IdTerminal)
                if (grupo.associacaoVeiculos == 0 && veiculoDAO.buscar(idTerminal))
                    cercaDAO.removerAssociacaoCercaVeiculo(idTerminal);

            foreach (Cerca cerca in grupo.cercas)
            {
                foreach (int idTerminal in grupo.IdTerminal)
                {
                    if (cercaDAO.buscar(cerca)){
                        if (veiculoDAO.buscar(idTerminal))
                        {
                            cercaDAO.associarCercaVeiculo(cerca.idCerca, idTerminal);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The group is inserted only if grupoCercaDAO.buscar does not find it, then each fence is
        /// saved only when validar accepts it.
        /// </summary>
        private void gravar(GrupoCerca grupo)
        {
            if (!grupoCercaDAO.buscar(grupo))
            {
                grupoCercaDAO.inserir(grupo);
            }
            foreach (Cerca cerca in grupo.cercas)
            {
                if (validar(cerca))
                    gravar(cerca);
                
            }
        }

        /// <summary>
        /// Decides whether a fence is saved, may rename it, and stores error or message records
        /// along the way.
        /// </summary>
        private bool validar(Cerca cerca)
        {
            // Called before idGrupoCerca is read, which is copied into the fence so it is saved
            // under this group.
            grupoCercaDAO.buscar(grupo);
            cerca.idGrupoCerca = grupo.idGrupoCerca;

            // Runs for every fence, but VeiculoNaoCadastrado limits each unregistered terminal to
            // one error record per import.
            foreach (int idTerminal in grupo.IdTerminal){
                if (!veiculoDAO.buscar(idTerminal) && !VeiculoNaoCadastrado.Contains(idTerminal)){
                    enviar_Erro_Status_Importacao(String.Format("Veículo {0} não está cadastrado.",Metodos.IntToHex(idTerminal,4)));
                    VeiculoNaoCadastrado.Add(idTerminal);
                }
            }

            // Because && binds tighter than ||, each line is one rejected pair: the 90° S / 90° W
            // pair, the zero pair, or both coordinates empty.
            if (cerca.getLatitude().Equals("90°00''00.0\" S") && cerca.getLongitude().Equals("90°00''00.0\" W") ||
                cerca.getLatitude().Equals("00°00''00.0\" S") && cerca.getLongitude().Equals("00°00''00.0\" W") ||
                (cerca.getLatitude().Equals("") && cerca.getLongitude().Equals("")))
            {
                enviar_Erro_Status_Importacao("Latitude e Longitude inválidas!");
                return false;
            }
            else if (!cercaDAO.buscar(cerca))
            {
                // The fence is not in the database yet, so only the include option lets it be
                // saved; otherwise a message record explains the skip.
                if (grupo.acaoNovos != ACAO_NOVOS_INCLUIR)
                {
                    enviar_Msg_Status_Importacao(String.Format("A cerca {0} não foi inserida! Opção para cercas novas é igual a não incluir.",cerca.nome));
                    return false;
                }
                else
                    return true;
            }
            else
            {
                // For a fence that already exists, skip, overwrite or rename; any other value
                // falls to the last branch and saves like overwrite.
                if (grupo.acaoCadastrados == ACAO_CADASTRADOS_NAO_INCLUIR)
                {
                    enviar_Msg_Status_Importacao(String.Format("A cerca {0} não foi inserida! Opção para cercas cadastradas é igual a não incluir.", cerca.nome));
                    return false;
                }
                else if (grupo.acaoCadastrados == ACAO_CADASTRADOS_SOBRESCREVER)
                    return true;
                else if (grupo.acaoCadastrados == ACAO_CADASTRADOS_INCLUIR_NOVO)
                {
                    // Appends a five-digit counter until buscarPorNome finds no match: a fence
                    // named "Depot" tries "Depot 00001", then "Depot 00002". The new name is what
                    // gets saved and reported.
                    int cont = 1;
                    String nome = String.Format("{0} {1,5:D5}",cerca.nome,cont);
                    while (cercaDAO.buscarPorNome(nome))
                    {
                        nome = String.Format("{0} {1,5:D5}", cerca.nome, cont = cont + 1);
                    }
                    cerca.nome = nome;
                    return true;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Saving is left to cercaDAO.gravar.
        /// </summary>
        private void gravar(Cerca cerca)
        {
            cercaDAO.gravar(cerca);
        }

        /// <summary>
        /// A fence counts as imported when cercaDAO.buscar finds it after saving. CodMsg and
        /// DataHoraEvento sit before TeleEventoCtrl, so the record is a fragment without a single
        /// root. Names are escaped, and the whole text passes through Metodos.NormatizaTexto before
        /// it is stored.
        /// </summary>
        private void enviar_Status_Importacao()
        {
            xml_status.Clear();

            //Parte do XML fixo
            xml_status.Append("<CodMsg>-49</CodMsg>");
            xml_status.Append(string.Format("<DataHoraEvento>{0}</DataHoraEvento>", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            xml_status.Append("<TeleEventoCtrl>");

            xml_status.Append("<GrupoCerca>");

            xml_status.Append(string.Format("<NumeroSequenciaCtrl>{0}</NumeroSequenciaCtrl>", grupo.numSequenciaCtrl));
            xml_status.Append(string.Format("<NomeGrupo>{0}</NomeGrupo>", System.Security.SecurityElement.Escape(grupo.nomeGrupo)));
            String status_importacao;
            String status_associacao;
            foreach (Cerca cerca in grupo.cercas)
            {
                if (cercaDAO.buscar(cerca))
                    status_importacao = "SUCESSO";
                else
                    status_importacao = "NÃO IMPORTADO";
                
                xml_status.Append("<Cerca>");

                xml_status.Append(string.Format("<NomeCerca>{0}</NomeCerca>", System.Security.SecurityElement.Escape(cerca.nome)));
                xml_status.Append(string.Format("<Latitude>{0}</Latitude>", cerca.getLatitude()));
                xml_status.Append(string.Format("<Longitutde>{0}</Longitutde>", cerca.getLongitude()));
                xml_status.Append(string.Format("<StsImportacao>{0}</StsImportacao>", status_importacao));

                // Only imported fences list vehicles, each terminal written as four hex digits
                // with its link status from buscarAssociacaoCercaVeiculo.
                if (status_importacao.Equals("SUCESSO"))
                {
                    foreach (int idTerminal in grupo.IdTerminal)
                    {
                        if (cercaDAO.buscarAssociacaoCercaVeiculo(cerca.idCerca, idTerminal))
                            status_associacao = "SUCESSO";
                        else
                            status_associacao = "NÃO ASSOCIADO";
                        xml_status.Append("<Veiculo>");

                        xml_status.Append(string.Format("<IdTerminal>{0}</IdTerminal>", 
                            Metodos.IntToHex(idTerminal,4)));
                        xml_status.Append(string.Format("<StsAssociacao>{0}</StsAssociacao>", status_associacao));

                        xml_status.Append("</Veiculo>");
                    }
                }

                xml_status.Append("</Cerca>");
            }
            xml_status.Append("</GrupoCerca>");
            xml_status.Append("</TeleEventoCtrl>");

            statusImportacaoDAO.gravar(Metodos.NormatizaTexto(xml_status.ToString()));
        }

        /// <summary>
        /// Unlike the other two reports, TeleEventoCtrl wraps CodMsg and there is no timestamp.
        /// </summary>
        private void enviar_Erro_Status_Importacao(String msg)
        {
            xml_status_erro.Clear();
            //Parte do XML fixo
            xml_status_erro.Append("<TeleEventoCtrl>");
            xml_status_erro.Append("<CodMsg>-49</CodMsg>");

            xml_status_erro.Append(string.Format("<NumeroSequenciaCtrl>{0}</NumeroSequenciaCtrl>", grupo.numSequenciaCtrl));
            xml_status_erro.Append(string.Format("<MsgErro>{0}</MsgErro>", Metodos.NormatizaTexto(msg)));

            xml_status_erro.Append("</TeleEventoCtrl>");

            statusImportacaoDAO.gravar(xml_status_erro.ToString());
            
        }

        /// <summary>
        /// Same header layout as the status report; the message is escaped, then normalized.
        /// </summary>
        private void enviar_Msg_Status_Importacao(String msg)
        {
            xml_status_erro.Clear();

            //Parte do XML fixo
            xml_status_erro.Append("<CodMsg>-49</CodMsg>");
            xml_status_erro.Append(string.Format("<DataHoraEvento>{0}</DataHoraEvento>", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            xml_status_erro.Append("<TeleEventoCtrl>");

            xml_status_erro.Append(string.Format("<NumeroSequenciaCtrl>{0}</NumeroSequenciaCtrl>", grupo.numSequenciaCtrl));
            xml_status_erro.Append(string.Format("<Mensagem>{0}</Mensagem>", Metodos.NormatizaTexto(System.Security.SecurityElement.Escape(msg))));

            xml_status_erro.Append("</TeleEventoCtrl>");

            statusImportacaoDAO.gravar(xml_status_erro.ToString());

        }

        /// <summary>
        /// Returns each fence to CercaFactory for reuse and empties both lists, so the next import
        /// on the shared instance starts with no fences or terminals.
        /// </summary>
        public void liberar(GrupoCerca grupo)
        {
            foreach (Cerca cerca in grupo.cercas)
            {
                CercaFactory.getInstance().setCerca(cerca);
            }
            grupo.cercas.Clear();
            grupo.IdTerminal.Clear();
        }
        #endregion
    }
}
