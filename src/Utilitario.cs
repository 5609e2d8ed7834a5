/*
 * Common helpers for a COM-exposed class that handles CT-e documents: a licence check keyed by
 * tipoCli, extraction of the issuer CNPJ from a CT-e XML, reading the status code and message from
 * a web-service reply, UF-code lookup, and reading endpoint settings from CTe_Util_WS.xml beside
 * the assembly. Every helper reports through an int code plus an out message, with 0 meaning
 * success. The cancellation and inutilization builders take the first request element and the
 * first reply element and wrap them in one envelope string.
 */
using System;
using System.IO;
using System.Xml;
using System.Runtime.InteropServices;

namespace CTe_Util
{
    /// <summary>
    /// COM contract of Util; the fixed DispIds let late-bound callers bind by number, so
    /// renumbering or reusing an id breaks callers that already use it.
    /// </summary>
    [Guid("4b11037f-2f15-4558-a7b7-ba46801844a7")]
    public interface CTe_Util_Interface
    {
        [DispId(1)] string Versao();
        /// <summary>
        /// Each method returns an int status and fills its out parameters; the helpers below return
        /// 0 on success and a nonzero code paired with a message.
        /// </summary>
        [DispId(2)] int Assinar(string XMLString, string RefUri, string Nome, out string XMLAssinado, out string msgResultado);
        [DispId(3)] int PegaNomeCertificado(ref string Nome, out string MsgResultado);
        [DispId(4)] int PegaDadosCertificado(ref string Nome, out string MsgResultado, out string Titular, out string CNPJ, out string NroSerie, out string Emissor, out string InicioValidade, out string FimValidade);
        [DispId(5)] int CriaChaveCTe(string cUF, string Ano, string Mes, string CNPJ, string modelo, string serie, string numero, string codigoSeguranca, out string msgResultado, out string cCT, out string cDV, out string chaveCTe);
        [DispId(6)] int ValidaXML(string XML, int tipoXML, out string msgResultado, out int qtdeErros, out string erroXML);
        [DispId(7)] int ConsultaStatus(string siglaWS, string siglaUF, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out string msgResultado,string proxy,string usuario,string senha);
        /// <summary>
        /// msgDados is passed by ref, unlike the other web-service calls where it is only an out
        /// value.
        /// </summary>
        [DispId(8)] int EnviaLote(string siglaWS, string siglaUF, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, out string msgRetWS, out string msgResultado,string proxy,string usuario,string senha,string licenca);
        [DispId(9)] int BuscaLote(string siglaWS, string siglaUF, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out string msgResultado, string nroRecibo,string proxy,string usuario,string senha);
        [DispId(10)] int ConsultaCT(string siglaWS, string siglaUF, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out string msgResultado, string chaveCTe,string proxy,string usuario,string senha);
        [DispId(11)] int CancelaCT(string siglaWS, string siglaUF, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out string msgResultado, out string procCanc, string chaveCTe, string nProtocolo, string justificativa,string proxy,string usuario,string senha,string licenca);
        [DispId(12)] int InutilizaNroCT(string siglaWS, string siglaUF, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out string msgResultado, out string procInut, string cUF, string ano, string CNPJ, string modelo, string serie, string nroCTeInicial, string nroCTeFinal, string justificativa, string proxy, string usuario, string senha,string licenca);
        [DispId(13)] int EnviaCTe(string siglaWS, ref string CTe, out string nroRecibo, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out string msgResultado, out string CTeAssinado,string proxy,string usuario,string senha,string licenca);
        [DispId(14)] int BuscaCTe(string siglaWS, int tipoAmbiente, string siglaUF, ref string CTeAssinado, ref string nroRecibo, out string procCTe, out string nroProtocolo, out string dAutorizacao, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out string msgResultado, string proxy, string usuario, string senha,string licenca);
        [DispId(15)] int ConsultaCad(string siglaUF, int tipoAmbiente, string nomeCertificado, out string msgCabec,out string msgDados, out string msgRetWS, out string msgResultado,string tpArgumento,string argumento,string proxy,string usuario,string senha);
    }

    /// <summary>
    /// Dispatch-only event interface with no members, so it adds no callbacks.
    /// </summary>
    [Guid("68ebc417-33bf-48cf-9833-1b738f4cdd5e")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CTe_Util_Events
    {
    }

    public partial class Util : CTe_Util_Interface
    {
        #region PRIVADOS

        /// <summary>
        /// Licence gate keyed by tipoCli. For 1 it checks the CNPJ and licence in order, stopping
        /// at the first failure (12 empty CNPJ, 13 length not 14, 14 empty licence, 15 length not
        /// 128). It then calls VerificaLicencaCNPJ; on a mismatch with permiteRegistro set,
        /// RegistraCNPJ decides between 0 and 16, and without permiteRegistro it returns 17. For 2
        /// it returns 0 at once, and any other value returns 7.
        /// </summary>
        internal int Valida_Chave_Consulta(
            int tipoCli,
            string ident_cnpj,
            string licenca,
            out string msgResultado,
            string nomeCertificado,
            bool permiteRegistro)
        {
            msgResultado = Cifra.Decodifica("");
            if (tipoCli == 1)
            {
                if (string.IsNullOrEmpty(ident_cnpj))
                {
                    msgResultado = Cifra.Decodifica("MQAyACAALQAgAEUAcgByAG8AOgAgAE8AIABDAE4AUABKACAAZABvACAAZQBtAGkAdABlAG4AdABlACAAaQBuAGYAbwByAG0AYQBkAG8AIAB0AGUAbQAgAHQAYQBtAGEAbgBoAG8AIAAoADAAKQA=");
                    return 12;
                }
                // The length is checked only after the empty test, so a null CNPJ returns 12
                // rather than throwing here.
                if (ident_cnpj.Length != 14)
                {
                    msgResultado = Cifra.Decodifica("MQAzACAALQAgAEUAcgByAG8AOgAgAE8AIABDAE4AUABKACAAZABvACAAZQBtAGkAdABlAG4AdABlACAAaQBuAGYAbwByAG0AYQBkAG8AIAB0AGUAbQAgAHQAYQBtAGEAbgBoAG8AIABkAGkAZgBlAHIAZQBuAHQAZQAgAGQAZQAgADEANAAgAC0AIAAoAA==") + ident_cnpj + Cifra.Decodifica("KQAgAC0AIAB0AGEAbQAgACgA") + ident_cnpj.Length + Cifra.Decodifica("KQA=");
                    return 13;
                }

                if (string.IsNullOrEmpty(licenca))
                {
                    msgResultado = Cifra.Decodifica("MQA0ACAALQAgAEUAcgByAG8AOgAgAEEAIABsAGkAYwBlAG4A5wBhACAAaQBuAGYAbwByAG0AYQBkAGEAIAB0AGUAbQAgAHQAYQBtAGEAbgBoAG8AIAB0AGEAbQBhAG4AaABvACAAKAAwACkA");
                    return 14;
                }

                if (licenca.Length != 128)
                {
                    msgResultado = Cifra.Decodifica("MQA1ACAALQAgAEUAcgByAG8AOgAgAEEAIABsAGkAYwBlAG4A5wBhACAAaQBuAGYAbwByAG0AYQBkAGEAIAB0AGUAbQAgAHQAYQBtAGEAbgBoAG8AIABkAGkAZgBlAHIAZQBuAHQAZQAgAGQAZQAgADEAMgA4ACAALQAgACgA") + licenca + Cifra.Decodifica("KQAgAC0AIAB0AGEAbQAgACgA") + licenca.Length + Cifra.Decodifica("KQA=");
                    return 15;
                }

                // A failed check is not fatal when permiteRegistro is true: a successful
                // RegistraCNPJ makes the call succeed with 0.
                if (!VerificaLicencaCNPJ(ident_cnpj, licenca))
                {
                    if (permiteRegistro)
                    {
                        if (!RegistraCNPJ(ident_cnpj, licenca))
                        {
                            msgResultado = Cifra.Decodifica("MQA2ACAALQAgAEUAcgByAG8AOgAgAEYAdQBuAGMAaQBvAG4AYQBsAGkAZABhAGQAZQAgACgA") + nomeCertificado + Cifra.Decodifica("KQAgAG4A4wBvACAAbABpAGMAZQBuAGMAaQBhAGQAYQAgAHAAYQByAGEAIABvACAAQwBOAFAASgAgACgA") + ident_cnpj + Cifra.Decodifica("") + licenca + Cifra.Decodifica("KQAsACAAbwAgAHUAcwBvACAAZABlAHMAdABhACAAZgB1AG4AYwBpAG8AbgBhAGwAaQBkAGEAZABlACAAZQBtACAAYQBtAGIAaQBlAG4AdABlACAAZABlACAAcAByAG8AZAB1AOcA4wBvACAAcgBlAHEAdQBlAHIAIABvACAAbABpAGMAZQBuAGMAaQBhAG0AZQBuAHQAbwAgAGQAbwAgAEMATgBQAEoAIABkAG8AIABlAG0AaQBzAHMAbwByACAAaQBuAGYAbwByAG0AYQBkAG8AIABlAG0AIAB3AHcAdwAuAGYAbABlAHgAZABvAGMAcwAuAGMAbwBtAC4AYgByAC4A");
                            return 16;
                        }
                        msgResultado = Cifra.Decodifica("TwBLACAALQAgAEMATgBQAEoAIAByAGUAZwBpAHMAdAByAGEAZABvAA==");
                        return 0;
                    }

                    msgResultado = Cifra.Decodifica("MQA3ACAALQBFAHIAcgBvADoAIABGAHUAbgBjAGkAbwBuAGEAbABpAGQAYQBkAGUAIAAoAA==") + nomeCertificado + Cifra.Decodifica("KQAgAG4A4wBvACAAbABpAGMAZQBuAGMAaQBhAGQAYQAgAGUAIABuAGUAbQAgAHIAZQBnAGkAcwB0AHIAYQBkAGEAIABwAGEAcgBhACAAbwAgAEMATgBQAEoAIAAoAA==") + ident_cnpj + Cifra.Decodifica("") + licenca + Cifra.Decodifica("KQAsACAAbwAgAHUAcwBvACAAZABlAHMAdABhACAAZgB1AG4AYwBpAG8AbgBhAGwAaQBkAGEAZABlACAA6QAgAGcAcgBhAHQAdQBpAHQAYQAsACAAbQBhAHMAIAByAGUAcQB1AGUAcgAgAHIAZQBnAGkAcwB0AHIAbwAgAGQAbwAgAEMATgBQAEoAIABkAG8AIABlAG0AaQBzAHMAbwByACAAaQBuAGYAbwByAG0AYQBkAG8AIABlAG0AIAB3AHcAdwAuAGYAbABlAHgAZABvAGMAcwAuAGMAbwBtAC4AYgByAC4A");
                    return 17;
                }
            }
            else
            {
                // tipoCli 2 skips every CNPJ and licence check.
                if (tipoCli == 2)
                {
                    msgResultado = Cifra.Decodifica("MAAgAC0AIABPAEsAIAAtACAAQwBOAFAASgAgAGwAaQBjAGUAbgBjAGkAYQBkAG8A");
                    return 0;
                }
                msgResultado = Cifra.Decodifica("NwAgAC0AIABFAHIAcgBvADoAIAB0AGkAcABvACAAZABlACAAYQBtAGIAaQBlAG4AdABlACAAaQBuAGYAbwByAG0AYQBkAG8AIAAoAA==") + tipoCli.ToString() + Cifra.Decodifica("KQAgAGkAbgB2AOEAbABpAGQAbwA=");
                return 7;
            }
            // Reached only for tipoCli 1 once VerificaLicencaCNPJ accepts the pair; msgResultado
            // then keeps the value set at the top.
            return 0;
        }

        //Extrai o CNPJ do emitente a partir da chave do CTe no XML
        internal int Valida_DocXML(string xmlCTe, out string CNPJ, out string msgResultado)
        {
            // CNPJ is cleared first, so every failure path returns an empty string in it.
            CNPJ = "";

            //Instancia o documento
            XmlDocument docCTe = new XmlDocument();

            //Carrega o XML
            try
            {
                docCTe.LoadXml(xmlCTe);
            }
            catch (Exception erro)
            {
                // Any LoadXml exception, whether from malformed text or null input, becomes code
                // 10 with the parser message appended.
                msgResultado = Cifra.Decodifica("MQAwACAALQAgAEUAcgByAG8AOgAgAE8AIABkAG8AYwB1AG0AZQBuAHQAbwAgAG4A4wBvACAA6QAgAHUAbQAgAFgATQBMACAAZABlACAAdgDhAGwAaQBkAG8AIAAtACAAKAA=") + erro.Message + Cifra.Decodifica("KQA=");
                return 10;
            }

            //Verifica se existe a Tag
            if (docCTe.GetElementsByTagName("infCte").Count == 0)
            {
                msgResultado = Cifra.Decodifica("MQA5ACAALQAgAEUAcgByAG8AOgAgAEEAIAB0AGEAZwAgAGkAbgBmAEMAdABlACAAbgDjAG8AIABmAG8AaQAgAGwAbwBjAGEAbABpAHoAYQBkAGEAIABuAG8AIABkAG8AYwB1AG0AZQBuAHQAbwAgACgATABvAHQAZQAgAG8AdQAgAEMAVAAtAGUAKQA=");
                return 19;
            }

            //Recuperar o valor da Tag
            XmlNodeList nodeCTe = docCTe.GetElementsByTagName("infCte");
            // Only the first infCte element is read, even when the document holds several (for
            // example a batch), so just the first CT-e's CNPJ is returned.
            XmlNode atributoId = nodeCTe.Item(0).Attributes.GetNamedItem(Cifra.Decodifica("SQBkAA=="));
            // A missing attribute becomes an empty string so that it shares the code 20 path with
            // an empty value.
            string chCTe = atributoId == null ? "" : atributoId.InnerText;

            if (string.IsNullOrEmpty(chCTe))
            {
                msgResultado = Cifra.Decodifica("MgAwACAALQAgAEUAcgByAG8AOgAgAE8AIABBAHQAcgBpAGIAdQB0AG8AIABJAGQAIABkAGEAIAB0AGEAZwAgAGkAbgBmAEMAdABlACAAbgDjAG8AIABmAG8AaQAgAGwAbwBjAGEAbABpAHoAYQBkAGEAIABuAG8AIABkAG8AYwB1AG0AZQBuAHQAbwAgACgATABvAHQAZQAgAG8AdQAgAEMAVAAtAGUAKQA=");
                return 20;
            }

            //Conteúdo diferente de 47 posições
            if (chCTe.Length != 47)
            {
                msgResultado = Cifra.Decodifica("MgAxACAALQAgAEUAcgByAG8AOgAgAE8AIABjAG8AbgB0AGUA+gBkAG8AIABkAG8AIABBAHQAcgBpAGIAdQB0AG8AIABJAGQAIAAoAA==") + chCTe + Cifra.Decodifica("KQBkAGEAIAB0AGEAZwAgAGkAbgBmAEMAdABlACAAYwBvAG0AIAB0AGEAbQBhAG4AaABvACAAaQBuAHYA4QBsAGkAZABvACAAKAA=") + chCTe.Length.ToString() + Cifra.Decodifica("KQA=");
                return 21;
            }

            // Takes the 14 characters starting at index 9 of the 47-character value. In the
            // standard CT-e key layout with a three-letter prefix, this skips the prefix, the
            // two-digit UF code and the four-digit year-month, leaving the issuer CNPJ.
            CNPJ = chCTe.Substring(9, 14);
            msgResultado = Cifra.Decodifica("TwBLAA==");
            return 0;
        }

        //Pega o cStat e o xMotivo da tag de retorno informada
        internal int Valida_Retorno(XmlDocument docRetorno, string nomeTag, out string msgResultado)
        {
            // Returns the parsed cStat as its result, so a successful call gives the service
            // status itself rather than 0, and the caller must tell it apart from codes 14, 15 and
            // 16.
            try
            {
                int cStat;
                XmlNodeList nodeRetorno = docRetorno.GetElementsByTagName(nomeTag);
                // When nomeTag is absent, retorno is null and the first indexer call throws inside
                // the inner try, so a missing tag yields 14, not 16.
                XmlNode retorno = nodeRetorno.Item(0);

                try
                {
                    // A missing child or non-numeric text both throw here: a missing child gives a
                    // null node whose InnerText throws, and int.Parse rejects text such as "10a".
                    // Both are reported as 14.
                    cStat = int.Parse(retorno[Cifra.Decodifica("YwBTAHQAYQB0AA==")].InnerText);
                }
                catch (Exception erro)
                {
                    msgResultado = Cifra.Decodifica("MQA0ACAALQAgAEUAcgByAG8AOgAgAFQAYQBnACAAYwBTAHQAYQB0ACAAaQBuAGUAeABpAHMAdABlAG4AdABlACAAbgBhACAAbQBlAG4AcwBhAGcAZQBtACAAZABlACAAcgBlAHQAbwByAG4AbwAgAA==") + erro.Message;
                    return 14;
                }

                try
                {
                    msgResultado = retorno[Cifra.Decodifica("eABNAG8AdABpAHYAbwA=")].InnerText;
                }
                catch (Exception erro)
                {
                    msgResultado = Cifra.Decodifica("MQA1ACAALQAgAEUAcgByAG8AOgAgAFQAYQBnACAAeABNAG8AdABpAHYAbwAgAGkAbgBlAHgAaQBzAHQAZQBuAHQAZQAgAG4AYQAgAG0AZQBuAHMAYQBnAGUAbQAgAGQAZQAgAHIAZQB0AG8AcgBuAG8AIAA=") + erro.Message;
                    return 15;
                }

                return cStat;
            }
            catch (Exception erro)
            {
                // Reached only for exceptions outside the inner blocks, such as a null docRetorno.
                msgResultado = Cifra.Decodifica("MQA2ACAALQAgAEUAcgByAG8AOgAgAFQAYQBnACAAKAA=") + nomeTag + Cifra.Decodifica("KQAgAGkAbgBlAHgAaQBzAHQAZQBuAHQAZQAgAG4AYQAgAG0AZQBuAHMAYQBnAGUAbQAgAGQAZQAgAHIAZQB0AG8AcgBuAG8AIAA=") + erro.Message;
                return 16;
            }
        }

        //Tabela das siglas das UF com os códigos do IBGE
        private static readonly string[,] TabelaUF = {
            { "RO", "11" }, { "AC", "12" }, { "AM", "13" }, { "RR", "14" }, { "PA", "15" }, { "AP", "16" }, { "TO", "17" },
            { "MA", "21" }, { "PI", "22" }, { "CE", "23" }, { "RN", "24" }, { "PB", "25" }, { "PE", "26" }, { "AL", "27" },
            { "SE", "28" }, { "BA", "29" }, { "MG", "31" }, { "ES", "32" }, { "RJ", "33" }, { "SP", "35" }, { "PR", "41" },
            { "SC", "42" }, { "RS", "43" }, { "MS", "50" }, { "MT", "51" }, { "GO", "52" }, { "DF", "53" } };

        //Retorna o código IBGE da UF informada
        internal string Obtem_codigo_UF(string siglaUF)
        {
            // Linear scan using ordinal, case-sensitive string equality, so "SP" yields "35" but
            // "sp" or " SP" matches nothing.
            for (int i = 0; i < TabelaUF.GetLength(0); i++)
            {
                if (TabelaUF[i, 0] == siglaUF)
                {
                    return TabelaUF[i, 1];
                }
            }
            // An unknown or null sigla returns this fixed literal, which contains no two-digit
            // code from the table.
            return "LQAxAA==";
        }

        //Obtém do arquivo de configuração o endereço, o timeout e a versão SOAP do webservice
        internal int Obtem_endereco(string siglaWS, int tipoAmbiente, string servico, out string endereco, out string msgResultado, out string timeout, out string versaoSoap)
        {
            endereco = "";
            timeout = "";
            versaoSoap = "";
            // The configuration path comes from the directory of the loaded assembly, not the
            // process working directory, so the XML must sit beside the DLL.
            string arquivo = Path.Combine(Path.GetDirectoryName(typeof(Util).Assembly.Location), "CTe_Util_WS.xml");
            XmlDocument docConfig = new XmlDocument();
            try
            {
                // Any load failure, whether a missing file, a locked file or invalid XML, is
                // reported as 31 and includes the full path.
                docConfig.Load(arquivo);
            }
            catch (Exception erro)
            {
                msgResultado = "31 - Erro: Arquivo de configuração dos webservices (" + arquivo + ") não pôde ser lido - " + erro.Message;
                return 31;
            }
            // The first ws element that matches on all three attributes wins, so a duplicate entry
            // later in the file is ignored.
            foreach (XmlElement ws in docConfig.GetElementsByTagName("ws"))
            {
                // GetAttribute returns an empty string for a missing attribute, so an entry
                // without tpAmb never matches; tipoAmbiente 2 is compared as the text "2".
                if (ws.GetAttribute("siglaWS") == siglaWS && ws.GetAttribute("tpAmb") == tipoAmbiente.ToString() && ws.GetAttribute("servico") == servico)
                {
                    endereco = ws.GetAttribute("url");
                    timeout = ws.GetAttribute("timeout");
                    // timeout and versaoSoap are passed on as raw text, and an absent attribute
                    // comes back as empty, so the caller does any parsing or defaulting.
                    versaoSoap = ws.GetAttribute("versaoSoap");
                    msgResultado = "OK";
                    return 0;
                }
            }
            // Code 32 means the file loaded but no entry matched this sigla, ambiente and service.
            msgResultado = "32 - Erro: Webservice (" + servico + ") não configurado para a sigla (" + siglaWS + ") e o ambiente (" + tipoAmbiente.ToString() + ") em " + arquivo;
            return 32;
        }

        //Trata as falhas na chamada ao webservice que não têm tratamento próprio
        internal string Trata_Erros(string mensagem, out int codRetWS)
        {
            // Always sets 99 in the out code and prefixes the given text, so callers report
            // unhandled communication failures the same way.
            codRetWS = 99;
            return "99 - Erro: Falha na comunicação com o WS: " + mensagem;
        }
        #endregion

        #region PROCESSAMENTO DOCUMENTOS SEFAZ

        //Monta o processo de cancelamento
        internal string MontaProcCancelamento(string versao, XmlDocument docCanc, XmlDocument docRetCanc)
        {
            //Pegar o pedido de cancelamento
            XmlNodeList nodeCanc = docCanc.GetElementsByTagName(Cifra.Decodifica("YwBhAG4AYwBDAFQAZQA="));
            // Indexing [0] on an empty list gives null, so a document without the request element
            // throws a NullReferenceException here instead of returning a code.
            string cancXML = nodeCanc[0].OuterXml;

            //Pegar o retorno do cancelamento
            XmlNodeList nodeRetCanc = docRetCanc.GetElementsByTagName(Cifra.Decodifica(""));
            string retCancXML = nodeRetCanc[0].OuterXml;

            // The envelope is one string: an opening fragment, the trimmed versao, a closing
            // fragment, the request XML, then the reply XML, and finally a closing tag; a null
            // versao throws on Trim.
            return Cifra.Decodifica("") + versao.Trim() + Cifra.Decodifica("IgA+AA==") + cancXML + retCancXML + Cifra.Decodifica("PAAvAHAAcgBvAGMAQwBhAG4AYwBDAFQAZQA+AA==");
        }

        //Monta o processo de inutilização
        internal string MontaProcInutilizacao(string versao, XmlDocument docInut, XmlDocument docRetInut)
        {
            //Pegar o pedido de inutilização
            XmlNodeList nodeInut = docInut.GetElementsByTagName(Cifra.Decodifica("aQBuAHUAdABDAFQAZQA="));
            // As in cancellation, only the first matching element is used, and a missing one
            // throws when OuterXml is read.
            string inutXML = nodeInut[0].OuterXml;

            //Pegar o retorno da inutilização
            XmlNodeList nodeRetInut = docRetInut.GetElementsByTagName(Cifra.Decodifica("cgBlAHQASQBuAHUAdABDAFQAZQA="));
            string retInutXML = nodeRetInut[0].OuterXml;

            // Same layout as the cancellation envelope, holding the inutilization request followed
            // by its reply.
            return Cifra.Decodifica("") + versao.Trim() + Cifra.Decodifica("IgA+AA==") + inutXML + retInutXML + Cifra.Decodifica("PAAvAHAAcgBvAGMASQBuAHUAdABDAFQAZQA+AA==");
        }
        #endregion
    }
}
