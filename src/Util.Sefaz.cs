/*
 * Runs the CT-e web service operations: sending and querying lotes, status and single-document
 * queries, cancellation, number inutilization and the cadastro lookup. Each method follows one
 * pattern. It checks the version, UF and sometimes the license, then resolves the endpoint,
 * timeout and SOAP version through Obtem_endereco and selects a certificate. It then configures
 * the generated SOAP client, sends the XML with a cUF/versaoDados header, and maps the reply
 * through Valida_Retorno to an int code. EnviaCTe signs a CT-e and wraps it for EnviaLote;
 * BuscaCTe calls BuscaLote and builds the cteProc. msgDados carries the request, msgRetWS the raw
 * reply and msgResultado the text.
 */
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Windows.Forms;
namespace CTe_Util
{
	public partial class Util : CTe_Util_Interface
	{
		/// <summary>
		/// Sends a lote already built by the caller in msgDados and returns an int code. The checks
		/// run in this order: version, XML well-formedness, Valida_DocXML, Valida_Chave_Consulta,
		/// then UF. The first failure returns at once, so no network call is made. msgDados is
		/// taken by ref but is never reassigned here.
		/// </summary>
		public int EnviaLote(string siglaWS, string siglaUF,int tipoAmbiente, string nomeCertificado, string versao,ref string msgDados, out string msgRetWS, out string msgResultado, string proxy, string usuario, string senha, string licenca)
		{
			// Holds the code of each later step in turn: Obtem_endereco, Seleciona_Certificado,
			// Valida_Retorno or an exception handler.
			int codRetWS=0;
			// msgResultado starts as a success literal so it is set on every return path; the
			// helpers and failed checks below overwrite it.
			msgResultado="VwBTACAAZABlACAAZQBuAHYAaQBvACAAZABlACAATABvAHQAZQAgAGEAYwBlAHMAcwBhAGQAbwAgAGMAbwBtACAAcwB1AGMAZQBzAHMAbwA=";
			msgRetWS="";
			//---------------------------------------------------------------------------------
			if((versao!="MQAuADAAMgA=")&&(versao!="MQAuADAAMwA=")){
				// This method accepts a pair of version literals that differs in its first value
				// from the pair the other methods accept, and it rejects with 30 instead of 13.
				msgResultado="MwAwACAALQAgAEUAcgByAG8AOgAgAFYAZQByAHMAYQBvACAAaQBuAGYAbwByAG0AYQBkAGEAIADpACAAaQBuAHYA4QBsAGkAZABhACAALQAgACgA" + versao + "KQA=";
				return 30; //VERSAO INFORMADA INVALIDA
			}
			//---------------------------------------------------------------------------------
			System.Xml.XmlDocument doc =new System.Xml.XmlDocument();
			try
			{
				// Parsing first turns a malformed lote into code 10 before the stricter checks
				// run; the same parsed doc is later handed to the service, so the text is not
				// parsed a second time.
				doc.LoadXml(msgDados);
			}
			catch(System.Exception e)
			{
				msgResultado="MQAwACAALQAgAEUAcgByAG8AOgAgAE8AIABkAG8AYwB1AG0AZQBuAHQAbwAgAG4A4wBvACAA6QAgAHUAbQAgAFgATQBMACAAZABlACAAdgDhAGwAaQBkAG8AIAAtACAAKAA=" + e.Message + "KQA=";
				return 10; //DOCUMENTOXML INVALIDO
			}
			string chave;
			// Valida_DocXML yields through chave the value that Valida_Chave_Consulta then checks
			// against licenca; a positive code from either ends the call with that helper's
			// message.
			int iRet=Valida_DocXML(msgDados,out chave,out msgResultado);
			if(iRet>0){return iRet;}
			// The literal passed here is the operation name Valida_Chave_Consulta receives,
			// alongside the flag true.
			iRet=Valida_Chave_Consulta(tipoAmbiente, chave, licenca, out msgResultado, "RQBuAHYAaQBhAEwAbwB0AGUA",true);
			if(iRet>0){return iRet;}
			
			// Obtem_codigo_UF maps the sigla to the code put in the SOAP header; a result equal to
			// the literal below is the rejected case and returns 2 with the sigla in the text.
			string cUF=Obtem_codigo_UF(siglaUF);
			if(cUF=="LQAxAA=="){
				msgResultado="MgAgAC0AIABFAHIAcgBvADoAIABBACAAcwBpAGcAbABhACAAZABhACAAVQBGACAAKAA=" + siglaUF + "KQAgAGkAbgBmAG8AcgBtAGEAZABhACAA6QAgAGkAbgB2AOEAbABpAGQAYQA=";
				return 2; //SIGLA DA UF INVALIDA
			}
			//---------------------------------------------------------------------------------
			string endereco;
			string ctWS_timeout;
			string ctWS_version;
			//---------------------------------------------------------------------------------
			//---------------------------------------------------------------------------------

			codRetWS = Obtem_endereco(siglaWS,tipoAmbiente, "UgBlAGMAZQBwAGMAYQBvAA==", out endereco, out msgResultado, out ctWS_timeout, out ctWS_version);

			// Obtem_endereco, called just above with siglaWS, tipoAmbiente and the service
			// literal, fills endereco, the timeout string and the SOAP version string; a nonzero
			// code skips the whole call and is returned with its message.
			if(codRetWS==0){
				// The certificate object starts empty and Seleciona_Certificado fills it by ref;
				// it may also rewrite nomeCertificado through its ref parameter.
				System.Security.Cryptography.X509Certificates.X509Certificate2 cert = new System.Security.Cryptography.X509Certificates.X509Certificate2();
				codRetWS = Seleciona_Certificado(ref nomeCertificado, out msgResultado, ref cert);
				// Seleciona_Certificado results 0 and 1 both count as usable. The code is reset to
				// 0 and the success text is restored because both helpers already wrote
				// msgResultado through their out parameters.
				if(codRetWS<=1){
				
					//se chegou até aqui é pq nenhum erro aconteceu, então grava msg como cadeia de sucesso
					codRetWS = 0;
					msgResultado="VwBTACAAZABlACAAZQBuAHYAaQBvACAAZABlACAATABvAHQAZQAgAGEAYwBlAHMAcwBhAGQAbwAgAGMAbwBtACAAcwB1AGMAZQBzAHMAbwA=";

					//---------------------------------------------------------------------------------
					//---------------------------------------------------------------------------------
					//---------------------------------------------------------------------------------
					//Inicia instância de um objeto que representa o WebService
					CTe_Util.cteRecepcaoLote.CteRecepcao cttServiceEvent = new cteRecepcaoLote.CteRecepcao();
					
					//Define o tempo de resposta do WebService						
					cttServiceEvent.Timeout = Int32.Parse(ctWS_timeout);
					
					// The timeout set just above is read with Int32.Parse outside the try block,
					// so a non-numeric value throws to the caller instead of becoming a code. Only
					// a trimmed version string equal to this literal selects SOAP 1.1; any other
					// value, including empty, selects SOAP 1.2.
					if(ctWS_version.Trim()=="MQAuADEA"){cttServiceEvent.SoapVersion = SoapProtocolVersion.Soap11;}else{cttServiceEvent.SoapVersion = SoapProtocolVersion.Soap12;}

					//Define a URL do WebService
					cttServiceEvent.Url = endereco;
					
					//Passa para o objeto o certificado digital a ser utilizado
					cttServiceEvent.ClientCertificates.Add(cert);

					//Passa para o objeto dados do proxy, caso ele esteja habilitado
					if(proxy!="")
					{
						// The second WebProxy argument turns on bypass for local addresses.
						// Credentials are attached whenever a proxy is given, even when usuario
						// and senha are empty.
						WebProxy prox = new WebProxy(proxy, true);
						prox.Credentials = new NetworkCredential(usuario, senha);
						cttServiceEvent.Proxy = prox;
					}
					
					
					//---------------------------------------------------------------------------------
					//---------------------------------------------------------------------------------
					//Faz as chamadas pertinentes aos webservices
					try
					{
						//Cria documentos XML que irão receber o XML de resposta dos webservices						
						CTe_Util.cteRecepcaoLote.cteCabecMsg cabecMsgValue = new cteRecepcaoLote.cteCabecMsg();
						// The header carries the UF code from Obtem_codigo_UF and the caller's
						// versao. It is assigned to the client before the call so that it goes out
						// with the request.
						cabecMsgValue.cUF = cUF;
						cabecMsgValue.versaoDados = versao;
						cttServiceEvent.cteCabecMsgValue = cabecMsgValue;

						System.Xml.XmlDocument xmlRetEvent = new System.Xml.XmlDocument();

						// The reply is turned back into text with OuterXml and kept in msgRetWS
						// before it is validated, so the caller gets the raw reply even when
						// Valida_Retorno rejects it.
						msgRetWS = cttServiceEvent.cteRecepcaoLote(doc).OuterXml;
						
						// Reparsing the reply text gives Valida_Retorno its own document; a parse
						// failure here lands in the XmlException handler with code 13.
						xmlRetEvent.LoadXml(msgRetWS);
						
						// Valida_Retorno reads the reply under the element named by this literal
						// and sets the final code and message; EnviaCTe treats 103 from here as
						// the cue to read nRec.
						codRetWS = Valida_Retorno(xmlRetEvent,"cgBlAHQARQBuAHYAaQBDAHQAZQA=", out msgResultado);
					}
					catch (System.TimeoutException e) 
					{
						// A timed-out call maps to 11, with the exception text appended to a fixed
						// literal prefix.
						msgResultado="MQAxACAALQAgAEUAcgByAG8AOgAgAEYAYQBsAGgAYQAgAG4AYQAgAEMAbwBtAHUAbgBpAGMAYQDnAOMAbwAgAGMAbwBtACAAbwAgAFcAUwAsACAAdABlAG0AcABvACAAbABpAG0AaQB0AGUAIABkAGUAIAB0AGkAbQBlAC0AbwB1AHQAIABhAGwAYwBhAG4A5wBhAGQAbwAgACgAMwAwADAAMAAwADAAbQBzACkAOgAgAA==" + e.Message;
						codRetWS = 11;
					} 
					catch (System.Security.Cryptography.CryptographicException e) 
					{					
						// Any CryptographicException raised in the try block maps to 12.
						msgResultado="MQAyACAALQAgAEUAcgByAG8AOgAgAEYAYQBsAGgAYQAgAG4AYQAgAEMAbwBtAHUAbgBpAGMAYQDnAOMAbwAgAGMAbwBtACAAbwAgAFcAUwAsACAAZgBhAGwAaABhACAAZABhACAAQgBpAGIAbABpAG8AdABlAGMAYQAgAEMAcgBpAHAAdABvAGcAcgBhAGYAaQBjAGEAOgAgAA==" + e.Message;
						codRetWS = 12;
					} 
					catch (System.Xml.XmlException e) 
					{
						// An XmlException, such as one from reparsing the reply, maps to 13 with
						// the exception text inside the literal wrapper.
						msgResultado="MQAzACAALQAgAEUAcgByAG8AOgAgAEYAYQBsAGgAYQAgAGEAbwAgAHQAcgBhAHQAYQByACAAbwAgAFgATQBMACAAZABlACAAcgBlAHQAbwByAG4AbwAgAGQAbwAgAFcAUwAgACgA" + e.Message + "KQA=";
						codRetWS = 13;
					} 
					catch (System.Exception e) 
					{
						// Any other exception goes to Trata_Erros, which returns the text and sets
						// codRetWS through its out parameter. This catch must stay last because C#
						// rejects a catch clause that an earlier one already covers.
						msgResultado=Trata_Erros(e.Message, out codRetWS);
					} 
					//---------------------------------------------------------------------------------
					//---------------------------------------------------------------------------------
				}
			}
			// A nonzero Obtem_endereco code, a certificate code above 1, the Valida_Retorno result
			// or a handler's code all end up here.
			return codRetWS;
		}	
		
		/// <summary>
		/// Queries a processed lote by its receipt number. Unlike EnviaLote, it runs no license or
		/// document check and builds the request itself, returning that request text in msgDados.
		/// </summary>
		public int BuscaLote(string siglaWS, string siglaUF,int tipoAmbiente, string nomeCertificado, string versao,out string msgDados, out string msgRetWS, out string msgResultado, string nroRecibo, string proxy, string usuario, string senha){
			int codRetWS=0;
			// Every out string is given a value before the first check, so early returns still
			// leave them set.
			msgResultado="VwBTACAAZABlACAAQgB1AHMAYwBhACAAZABlACAATABvAHQAZQAgAGEAYwBlAHMAcwBhAGQAbwAgAGMAbwBtACAAcwB1AGMAZQBzAHMAbwA=";
			msgDados="";
			msgRetWS="";
			//---------------------------------------------------------------------------------
			if((versao!="MQAuADAAMQA=")&&(versao!="MQAuADAAMwA=")){
				msgResultado="MQAzACAALQAgAEUAcgByAG8AOgAgAFYAZQByAHMAYQBvACAAaQBuAGYAbwByAG0AYQBkAGEAIADpACAAaQBuAHYA4QBsAGkAZABhACAALQAgACgA" + versao + "KQA=";
				return 13; //VERSAO INFORMADA INVALIDA
			}
			//---------------------------------------------------------------------------------
			string endereco;
			string ctWS_timeout;
			string ctWS_version;
			//---------------------------------------------------------------------------------
			string cUF=Obtem_codigo_UF(siglaUF);
			// The UF check comes before any endpoint or certificate work, so a bad sigla costs no
			// lookup.
			if(cUF=="LQAxAA=="){
				msgResultado="MgAgAC0AIABFAHIAcgBvADoAIABBACAAcwBpAGcAbABhACAAZABhACAAVQBGACAAKAA=" + siglaUF + "KQAgAGkAbgBmAG8AcgBtAGEAZABhACAA6QAgAGkAbgB2AOEAbABpAGQAYQA=";
				return 2; //SIGLA DA UF INVALIDA
			}
			//---------------------------------------------------------------------------------
			codRetWS = Obtem_endereco(siglaWS,tipoAmbiente, "UgBlAHQAUgBlAGMAZQBwAGMAYQBvAA==", out endereco, out msgResultado, out ctWS_timeout, out ctWS_version);
			//---------------------------------------------------------------------------------
			if(codRetWS==0){
				// The endpoint lookup just above uses this method's own service literal; the
				// certificate step runs only when it returned 0.
				System.Security.Cryptography.X509Certificates.X509Certificate2 cert = new System.Security.Cryptography.X509Certificates.X509Certificate2();
				codRetWS = Seleciona_Certificado(ref nomeCertificado, out msgResultado, ref cert);
				// Codes 0 and 1 from certificate selection both continue; the reset to 0 stops a 1
				// from leaking into the result.
				if(codRetWS<=1){
					//se chegou até aqui é pq nenhum erro aconteceu, então grava msg como cadeia de sucesso
					codRetWS = 0;
					msgResultado="VwBTACAAZABlACAAQgB1AHMAYwBhACAAZABlACAATABvAHQAZQAgAGEAYwBlAHMAcwBhAGQAbwAgAGMAbwBtACAAcwB1AGMAZQBzAHMAbwA=";

					//---------------------------------------------------------------------------------
					//---------------------------------------------------------------------------------
					//---------------------------------------------------------------------------------
					//Inicia instância de um objeto que representa o WebService
					CTe_Util.cteRetRecepcaoLote.CteRetRecepcao cttServiceEvent = new CTe_Util.cteRetRecepcaoLote.CteRetRecepcao();
					
					//Define o tempo de resposta do WebService						
					cttServiceEvent.Timeout = Int32.Parse(ctWS_timeout);
					// Same SOAP rule as the other methods: only the one trimmed literal selects
					// 1.1, and everything else falls to 1.2.
					if(ctWS_version.Trim()=="MQAuADEA"){cttServiceEvent.SoapVersion = SoapProtocolVersion.Soap11;}else{cttServiceEvent.SoapVersion = SoapProtocolVersion.Soap12;}

					//Define a URL do WebService
					cttServiceEvent.Url = endereco;
					
					//Passa para o objeto o certificado digital a ser utilizado
					cttServiceEvent.ClientCertificates.Add(cert);

					//Passa para o objeto dados do proxy, caso ele esteja habilitado
					if(proxy!="")
					{
						// The proxy is built only for a non-empty proxy string; with an empty
						// string the client keeps its default proxy setting.
						WebProxy prox = new WebProxy(proxy, true);
						prox.Credentials = new NetworkCredential(usuario, senha);
						cttServiceEvent.Proxy = prox;
					}
					//---------------------------------------------------------------------------------
					//---------------------------------------------------------------------------------
					//Faz as chamadas pertinentes aos webservices
					try
					{
						// Each generated service has its own header class, so this header type
						// comes from the cteRetRecepcaoLote namespace, not from the one EnviaLote
						// uses.
						CTe_Util.cteRetRecepcaoLote.cteCabecMsg cabecMsgValue = new CTe_Util.cteRetRecepcaoLote.cteCabecMsg();
						cabecMsgValue.cUF = cUF;
						cabecMsgValue.versaoDados = versao;
						cttServiceEvent.cteCabecMsgValue = cabecMsgValue;

						//Cria documentos XML que irão receber o XML de resposta dos webservices						
						if(versao=="MQAuADAAMQA="){
							// One of two request templates is picked by versao. tipoAmbiente and
							// the receipt go between fixed literal pieces. nroRecibo is trimmed
							// and left-padded with '0' to 15 characters, so "4567" becomes
							// "000000000004567". A longer value passes unchanged, and a null one
							// throws inside the try and is handled by Trata_Erros.
							msgDados = "PAA/AHgAbQBsACAAdgBlAHIAcwBpAG8AbgA9ACIAMQAuADAAIgAgAGUAbgBjAG8AZABpAG4AZwA9ACIAVQBUAEYALQA4ACIAIAA/AD4APABjAG8AbgBzAFIAZQBjAGkAQwBUAGUAIAB4AG0AbABuAHMAPQAiAGgAdAB0AHAAOgAvAC8AdwB3AHcALgBwAG8AcgB0AGEAbABmAGkAcwBjAGEAbAAuAGkAbgBmAC4AYgByAC8AYwB0AGUAIgAgAHYAZQByAHMAYQBvAD0AIgAxAC4AMAAxACIAPgA8AHQAcABBAG0AYgA+AA==" + tipoAmbiente + "" +
								"PAAvAHQAcABBAG0AYgA+ADwAbgBSAGUAYwA+AA==" + nroRecibo.Trim().PadLeft(15, '0') + "" +
								"PAAvAG4AUgBlAGMAPgA8AC8AYwBvAG4AcwBSAGUAYwBpAEMAVABlAD4A";
						}else{
							msgDados = "PAA/AHgAbQBsACAAdgBlAHIAcwBpAG8AbgA9ACIAMQAuADAAIgAgAGUAbgBjAG8AZABpAG4AZwA9ACIAVQBUAEYALQA4ACIAIAA/AD4APABjAG8AbgBzAFIAZQBjAGkAQwBUAGUAIAB4AG0AbABuAHMAPQAiAGgAdAB0AHAAOgAvAC8AdwB3AHcALgBwAG8AcgB0AGEAbABmAGkAcwBjAGEAbAAuAGkAbgBmAC4AYgByAC8AYwB0AGUAIgAgAHYAZQByAHMAYQBvAD0AIgAxAC4AMAAzACIAPgA8AHQAcABBAG0AYgA+AA==" + tipoAmbiente + "" +
								"PAAvAHQAcABBAG0AYgA+ADwAbgBSAGUAYwA+AA==" + nroRecibo.Trim().PadLeft(15, '0') + "" +
								"PAAvAG4AUgBlAGMAPgA8AC8AYwBvAG4AcwBSAGUAYwBpAEMAVABlAD4A";
						}	

						// One document holds the request to send and the other holds the parsed
						// reply for validation.
						System.Xml.XmlDocument docCTeRetRecepcao =new System.Xml.XmlDocument();
						System.Xml.XmlDocument xmlRetConsSitCTe =new System.Xml.XmlDocument();

						// A template that does not parse raises XmlException here and returns 13
						// before any network call.
						docCTeRetRecepcao.LoadXml(msgDados);

						// The raw reply text goes to msgRetWS first, so the caller keeps it
						// whatever the validation decides.
						msgRetWS = cttServiceEvent.cteRetRecepcao(docCTeRetRecepcao).OuterXml;
						
						xmlRetConsSitCTe.LoadXml(msgRetWS);
						
						// The tag argument is empty here, unlike the other calls. BuscaCTe goes on
						// to search the reply only when this returns 104.
						codRetWS = Valida_Retorno(xmlRetConsSitCTe, "", out msgResultado);
					}
					catch (System.TimeoutException e) 
					{
						// The timeout, cryptographic and XML handlers give the same codes as in
						// EnviaLote: 11, 12 and 13.
						msgResultado="MQAxACAALQAgAEUAcgByAG8AOgAgAEYAYQBsAGgAYQAgAG4AYQAgAEMAbwBtAHUAbgBpAGMAYQDnAOMAbwAgAGMAbwBtACAAbwAgAFcAUwAsACAAdABlAG0AcABvACAAbABpAG0AaQB0AGUAIABkAGUAIAB0AGkAbQBlAC0AbwB1AHQAIABhAGwAYwBhAG4A5wBhAGQAbwAgACgAMwAwADAAMAAwADAAbQBzACkAOgAgAA==" + e.Message;
						codRetWS = 11;
					} 
					catch (System.Security.Cryptography.CryptographicException e) 
					{					
						msgResultado="MQAyACAALQAgAEUAcgByAG8AOgAgAEYAYQBsAGgAYQAgAG4AYQAgAEMAbwBtAHUAbgBpAGMAYQDnAOMAbwAgAGMAbwBtACAAbwAgAFcAUwAsACAAZgBhAGwAaABhACAAZABhACAAQgBpAGIAbABpAG8AdABlAGMAYQAgAEMAcgBpAHAAdABvAGcAcgBhAGYAaQBjAGEAOgAgAA==" + e.Message;
						codRetWS = 12;
					} 
					catch (System.Xml.XmlException e) 
					{
						msgResultado="MQAzACAALQAgAEUAcgByAG8AOgAgAEYAYQBsAGgAYQAgAGEAbwAgAHQAcgBhAHQAYQByACAAbwAgAFgATQBMACAAZABlACAAcgBlAHQAbwByAG4AbwAgAGQAbwAgAFcAUwAgACgA" + e.Message + "KQA=";
						codRetWS = 13;
					} 
					catch (System.Exception e) 
					{ 						
						// Trata_Erros chooses both the code and the text for anything not caught
						// above.
						msgResultado=Trata_Erros(e.Message, out codRetWS);
					} 
					//---------------------------------------------------------------------------------
					//---------------------------------------------------------------------------------
				}
			}			
			// The result is 0 only when certificate selection passed and Valida_Retorno itself
			// returned 0.
			return codRetWS;
		}
		
		/// <summary>
		/// Calls the status service with a request that carries only tipoAmbiente, so no license,
		/// key or document check runs before it.
		/// </summary>
		public int ConsultaStatus(string siglaWS, string siglaUF,int tipoAmbiente, string nomeCertificado, string versao,out string msgDados,out string msgRetWS, out string msgResultado, string proxy, string usuario, string senha){
			int codRetWS=0;
			msgResultado="VwBTACAAQwBvAG4AcwB1AGwAdABhACAAUwB0AGEAdAB1AHMAIABTAGUAcgB2AGkA5wBvACAAYQBjAGUAcwBzAGEAZABhACAAYwBvAG0AIABzAHUAYwBlAHMAcwBvAA==";
			msgDados="";
			msgRetWS="";
			//---------------------------------------------------------------------------------
			if((versao!="MQAuADAAMQA=")&&(versao!="MQAuADAAMwA=")){
				msgResultado="MQAzACAALQAgAEUAcgByAG8AOgAgAFYAZQByAHMAYQBvACAAaQBuAGYAbwByAG0AYQBkAGEAIADpACAAaQBuAHYA4QBsAGkAZABhACAALQAgACgA" + versao + "KQA=";
				// A rejected version returns 13 before the UF is looked at.
				return 13; //VERSAO INFORMADA INVALIDA
			}
			//---------------------------------------------------------------------------------
			string endereco;
			string ctWS_timeout;
			string ctWS_version;
			//---------------------------------------------------------------------------------
			string cUF=Obtem_codigo_UF(siglaUF);
			// The sigla is resolved before Obtem_endereco; the code is needed later for the
			// header.
			if(cUF=="LQAxAA=="){
				msgResultado="MgAgAC0AIABFAHIAcgBvADoAIABBACAAcwBpAGcAbABhACAAZABhACAAVQBGACAAKAA=" + siglaUF + "KQAgAGkAbgBmAG8AcgBtAGEAZABhACAA6QAgAGkAbgB2AOEAbABpAGQAYQA=";
				return 2; //SIGLA DA UF INVALIDA
			}
			//---------------------------------------------------------------------------------
			codRetWS = Obtem_endereco(siglaWS,tipoAmbiente, "UwB0AGEAdAB1AHMAUwBlAHIAdgBpAGMAbwA=", out endereco, out msgResultado, out ctWS_timeout, out ctWS_version);
			//---------------------------------------------------------------------------------
			if(codRetWS==0){
				// The status endpoint is looked up with its own service literal just above; a
				// nonzero result skips the rest and is returned.
				System.Security.Cryptography.X509Certificates.X509Certificate2 cert = new System.Security.Cryptography.X509Certificates.X509Certificate2();
				codRetWS = Seleciona_Certificado(ref nomeCertificado, out msgResultado, ref cert);
				// After certificate selection passes, the code is forced back to 0 and the success
				// text rewritten.
				if(codRetWS<=1){
					//se chegou até aqui é pq nenhum erro aconteceu, então grava msg como cadeia de sucesso
					codRetWS = 0;
					msgResultado="VwBTACAAQwBvAG4AcwB1AGwAdABhACAAUwB0AGEAdAB1AHMAIABTAGUAcgB2AGkA5wBvACAAYQBjAGUAcwBzAGEAZABhACAAYwBvAG0AIABzAHUAYwBlAHMAcwBvAA==";

					//---------------------------------------------------------------------------------
					//---------------------------------------------------------------------------------
					//---------------------------------------------------------------------------------
					//Inicia instância de um objeto que representa o WebService
					CTe_Util.cteStatusServicoCT.CteStatusServico cttServiceEvent = new CTe_Util.cteStatusServicoCT.CteStatusServico();
					
					//Define o tempo de resposta do WebService						
					cttServiceEvent.Timeout = Int32.Parse(ctWS_timeout);
					// The trimmed version string decides the SOAP protocol; anything but the one
					// literal means 1.2.
					if(ctWS_version.Trim()=="MQAuADEA"){cttServiceEvent.SoapVersion = SoapProtocolVersion.Soap11;}else{cttServiceEvent.SoapVersion = SoapProtocolVersion.Soap12;}

					//Define a URL do WebService
					cttServiceEvent.Url = endereco;
					
					//Passa para o objeto o certificado digital a ser utilizado
					cttServiceEvent.ClientCertificates.Add(cert);

					//Passa para o objeto dados do proxy, caso ele esteja habilitado
					if(proxy!="")
					{
						// Proxy credentials are tied to this client instance only.
						WebProxy prox = new WebProxy(proxy, true);
						prox.Credentials = new NetworkCredential(usuario, senha);
						cttServiceEvent.Proxy = prox;
					}					
					
					//---------------------------------------------------------------------------------
					//---------------------------------------------------------------------------------
					//Faz as chamadas pertinentes aos webservices
					try
					{
						// The header fields are set before the body is built, both inside the try,
						// so any failure while assigning them is mapped like a call failure.
						CTe_Util.cteStatusServicoCT.cteCabecMsg cabecMsgValue = new CTe_Util.cteStatusServicoCT.cteCabecMsg();
						cabecMsgValue.cUF = cUF;
						cabecMsgValue.versaoDados = versao;
						cttServiceEvent.cteCabecMsgValue = cabecMsgValue;					
					
						//Cria documentos XML que irão receber o XML de resposta dos webservices						
						if(versao=="MQAuADAAMQA="){
							// tipoAmbiente is written with ToString() here; the other builders
							// rely on string concatenation, which gives the same digits.
							msgDados = "PAA/AHgAbQBsACAAdgBlAHIAcwBpAG8AbgA9ACIAMQAuADAAIgAgAGUAbgBjAG8AZABpAG4AZwA9ACIAVQBUAEYALQA4ACIAIAA/AD4APABjAG8AbgBzAFMAdABhAHQAUwBlAHIAdgBDAHQAZQAgAHgAbQBsAG4AcwA9ACIAaAB0AHQAcAA6AC8ALwB3AHcAdwAuAHAAbwByAHQAYQBsAGYAaQBzAGMAYQBsAC4AaQBuAGYALgBiAHIALwBjAHQAZQAiACAAdgBlAHIAcwBhAG8APQAiADEALgAwADEAIgA+ADwAdABwAEEAbQBiAD4A" + tipoAmbiente.ToString() + "" +
								"PAAvAHQAcABBAG0AYgA+ADwAeABTAGUAcgB2AD4AUwBUAEEAVABVAFMAPAAvAHgAUwBlAHIAdgA+ADwALwBjAG8AbgBzAFMAdABhAHQAUwBlAHIAdgBDAHQAZQA+AA==";
						}else{
							msgDados = "PAA/AHgAbQBsACAAdgBlAHIAcwBpAG8AbgA9ACIAMQAuADAAIgAgAGUAbgBjAG8AZABpAG4AZwA9ACIAVQBUAEYALQA4ACIAIAA/AD4APABjAG8AbgBzAFMAdABhAHQAUwBlAHIAdgBDAHQAZQAgAHgAbQBsAG4AcwA9ACIAaAB0AHQAcAA6AC8ALwB3AHcAdwAuAHAAbwByAHQAYQBsAGYAaQBzAGMAYQBsAC4AaQBuAGYALgBiAHIALwBjAHQAZQAiACAAdgBlAHIAcwBhAG8APQAiADEALgAwADMAIgA+ADwAdABwAEEAbQBiAD4A" + tipoAmbiente.ToString() + "" +
								"PAAvAHQAcABBAG0AYgA+ADwAeABTAGUAcgB2AD4AUwBUAEEAVABVAFMAPAAvAHgAUwBlAHIAdgA+ADwALwBjAG8AbgBzAFMAdABhAHQAUwBlAHIAdgBDAHQAZQA+AA==";
						}
				
						// The names of the two documents do not match their roles: the first holds
						// the request, the second the reply.
						System.Xml.XmlDocument docCteCabecMsg =new System.Xml.XmlDocument();
						System.Xml.XmlDocument docCTeResultOfCteConsultaCT =new System.Xml.XmlDocument();

						// The built request is parsed because the generated client method takes an
						// XmlNode, not a string.
						docCteCabecMsg.LoadXml(msgDados);

						// The reply is kept as text in msgRetWS before validation.
						msgRetWS = cttServiceEvent.cteStatusServicoCT(docCteCabecMsg).OuterXml;
						
						docCTeResultOfCteConsultaCT.LoadXml(msgRetWS);
						
						// Valida_Retorno reads the reply under the element named by this literal.
						codRetWS = Valida_Retorno(docCTeResultOfCteConsultaCT,"cgBlAHQAQwBvAG4AcwBTAHQAYQB0AFMAZQByAHYAQwB0AGUA", out msgResultado);
					}
					catch (System.TimeoutException e) 
					{
						// This timeout text also includes the trimmed configured timeout before
						// the exception message, which the other methods do not.
						msgResultado="MQAxACAALQAgAEUAcgByAG8AOgAgAEYAYQBsAGgAYQAgAG4AYQAgAEMAbwBtAHUAbgBpAGMAYQDnAOMAbwAgAGMAbwBtACAAbwAgAFcAUwAsACAAdABlAG0AcABvACAAbABpAG0AaQB0AGUAIABkAGUAIAB0AGkAbQBlAC0AbwB1AHQAIABhAGwAYwBhAG4A5wBhAGQAbwAgACgA" + ctWS_timeout.Trim() + "" + e.Message;
						codRetWS = 11;
					} 
					catch (System.Security.Cryptography.CryptographicException e) 
					{						
						// Any CryptographicException in the block maps to 12.
						msgResultado="MQAyACAALQAgAEUAcgByAG8AOgAgAEYAYQBsAGgAYQAgAG4AYQAgAEMAbwBtAHUAbgBpAGMAYQDnAOMAbwAgAGMAbwBtACAAbwAgAFcAUwAsACAAZgBhAGwAaABhACAAZABhACAAQgBpAGIAbABpAG8AdABlAGMAYQAgAEMAcgBpAHAAdABvAGcAcgBhAGYAaQBjAGEAOgAgAA==" + e.Message;
						codRetWS = 12;
					} 
					catch (System.Xml.XmlException e) 
					{
						// Reply parse failures map to 13, the same number as a rejected version.
						msgResultado="MQAzACAALQAgAEUAcgByAG8AOgAgAEYAYQBsAGgAYQAgAGEAbwAgAHQAcgBhAHQAYQByACAAbwAgAFgATQBMACAAZABlACAAcgBlAHQAbwByAG4AbwAgAGQAbwAgAFcAUwAgACgA" + e.Message + "KQA=";
						codRetWS = 13;
					} 
					catch (System.Exception e) 
					{		 				
						// Every remaining exception type is passed to Trata_Erros.
						msgResultado=Trata_Erros(e.Message, out codRetWS);
					} 
					//---------------------------------------------------------------------------------
					//---------------------------------------------------------------------------------
				}
			}
			// Returns the helper, validation or handler code as left by the last step that ran.
			return codRetWS;
		}
		
		/// <summary>
		/// Queries one CT-e by chaveCTe. The key is put into the request as given; no length,
		/// format or license check is done on it here.
		/// </summary>
		public int ConsultaCT( string siglaWS, string siglaUF,int tipoAmbiente, string nomeCertificado, string versao,out string msgDados,out string msgRetWS, out string msgResultado, string chaveCTe, string proxy, string usuario, string senha)
		{
			int codRetWS=0;
			// The initial success text is replaced by any failing helper and restored after
			// certificate selection.
			msgResultado="VwBTACAAZABlACAAQwBvAG4AcwB1AGwAdABhACAAUwBpAHQAdQBhAOcA4wBvACAAZABlACAAQwBUAC0AZQAgAGEAYwBlAHMAcwBhAGQAbwAgAGMAbwBtACAAcwB1AGMAZQBzAHMAbwA=";
			msgDados="";
			msgRetWS="";
			//---------------------------------------------------------------------------------
			if((versao!="MQAuADAAMQA=")&&(versao!="MQAuADAAMwA=")){
				msgResultado="MQAzACAALQAgAEUAcgByAG8AOgAgAFYAZQByAHMAYQBvACAAaQBuAGYAbwByAG0AYQBkAGEAIADpACAAaQBuAHYA4QBsAGkAZABhACAALQAgACgA" + versao + "KQA=";
				// A version outside the accepted pair stops here with 13.
				return 13; //VERSAO INFORMADA INVALIDA
			}
			//---------------------------------------------------------------------------------
			string endereco;
			string ctWS_timeout;
			string ctWS_version;
			//---------------------------------------------------------------------------------
			string cUF=Obtem_codigo_UF(siglaUF);
			// An unmapped sigla returns 2 and the sigla is echoed in the message.
			if(cUF=="LQAxAA=="){
				msgResultado="MgAgAC0AIABFAHIAcgBvADoAIABBACAAcwBpAGcAbABhACAAZABhACAAVQBGACAAKAA=" + siglaUF + "KQAgAGkAbgBmAG8AcgBtAGEAZABhACAA6QAgAGkAbgB2AOEAbABpAGQAYQA=";
				return 2; //SIGLA DA UF INVALIDA
			}
			//---------------------------------------------------------------------------------
			codRetWS = Obtem_endereco(siglaWS,tipoAmbiente, "", out endereco, out msgResultado, out ctWS_timeout, out ctWS_version);
			//---------------------------------------------------------------------------------
			if(codRetWS==0){
				// Obtem_endereco, just above, receives an empty service name for this query, so
				// the endpoint depends on how that helper treats "".
				System.Security.Cryptography.X509Certificates.X509Certificate2 cert = new System.Security.Cryptography.X509Certificates.X509Certificate2();
				codRetWS = Seleciona_Certificado(ref nomeCertificado, out msgResultado, ref cert);
				// Certificate codes 0 and 1 both let the query proceed.
				if(codRetWS<=1){
					//se chegou até aqui é pq nenhum erro aconteceu, então grava msg como cadeia de sucesso
					codRetWS = 0;
					msgResultado="VwBTACAAZABlACAAQwBvAG4AcwB1AGwAdABhACAAUwBpAHQAdQBhAOcA4wBvACAAZABlACAAQwBUAC0AZQAgAGEAYwBlAHMAcwBhAGQAbwAgAGMAbwBtACAAcwB1AGMAZQBzAHMAbwA=";

					//---------------------------------------------------------------------------------
					//---------------------------------------------------------------------------------
					//---------------------------------------------------------------------------------
					//Inicia instância de um objeto que representa o WebService
					CTe_Util.cteConsultaCT.CteConsulta cttServiceEvent = new CTe_Util.cteConsultaCT.CteConsulta();
					
					//Define o tempo de resposta do WebService						
					cttServiceEvent.Timeout = Int32.Parse(ctWS_timeout);
					// SOAP 1.1 only for the exact trimmed literal; otherwise 1.2.
					if(ctWS_version.Trim()=="MQAuADEA"){cttServiceEvent.SoapVersion = SoapProtocolVersion.Soap11;}else{cttServiceEvent.SoapVersion = SoapProtocolVersion.Soap12;}

					//Define a URL do WebService
					cttServiceEvent.Url = endereco;
					
					//Passa para o objeto o certificado digital a ser utilizado
					cttServiceEvent.ClientCertificates.Add(cert);

					//Passa para o objeto dados do proxy, caso ele esteja habilitado
					if(proxy!="")
					{
						// The proxy uses the given user and password, with local addresses
						// bypassed.
						WebProxy prox = new WebProxy(proxy, true);
						prox.Credentials = new NetworkCredential(usuario, senha);
						cttServiceEvent.Proxy = prox;
					}					
					
					//---------------------------------------------------------------------------------
					//---------------------------------------------------------------------------------
					//Faz as chamadas pertinentes aos webservices
					try
					{
						// Instancia o objeto de "cabeçalho" das mensagens aos serviços do SEFAZ
						CTe_Util.cteConsultaCT.cteCabecMsg cabecMsgValue = new CTe_Util.cteConsultaCT.cteCabecMsg();
						// The header fields must be set on cttServiceEvent before the call below
						// sends it.
						cabecMsgValue.cUF = cUF;
						cabecMsgValue.versaoDados = versao;
						cttServiceEvent.cteCabecMsgValue = cabecMsgValue;
						
						//----------------------------------------------------------
						//Cria documentos XML que irão receber o XML de resposta dos webservices
						if(versao=="MQAuADAAMQA="){
							// The version picks the template; tipoAmbiente and chaveCTe are
							// inserted between fixed pieces in that order.
							msgDados = "PAA/AHgAbQBsACAAdgBlAHIAcwBpAG8AbgA9ACIAMQAuADAAIgAgAGUAbgBjAG8AZABpAG4AZwA9ACIAVQBUAEYALQA4ACIAIAA/AD4APABjAG8AbgBzAFMAaQB0AEMAVABlACAAeABtAGwAbgBzAD0AIgBoAHQAdABwADoALwAvAHcAdwB3AC4AcABvAHIAdABhAGwAZgBpAHMAYwBhAGwALgBpAG4AZgAuAGIAcgAvAGMAdABlACIAIAB2AGUAcgBzAGEAbwA9ACIAMQAuADAAMQAiAD4APAB0AHAAQQBtAGIAPgA=" + tipoAmbiente + "" +
								"PAAvAHQAcABBAG0AYgA+ADwAeABTAGUAcgB2AD4AQwBPAE4AUwBVAEwAVABBAFIAPAAvAHgAUwBlAHIAdgA+ADwAYwBoAEMAVABlAD4A" + chaveCTe + "" +
								"PAAvAGMAaABDAFQAZQA+ADwALwBjAG8AbgBzAFMAaQB0AEMAVABlAD4A";
						}else{
							msgDados = "PAA/AHgAbQBsACAAdgBlAHIAcwBpAG8AbgA9ACIAMQAuADAAIgAgAGUAbgBjAG8AZABpAG4AZwA9ACIAVQBUAEYALQA4ACIAIAA/AD4APABjAG8AbgBzAFMAaQB0AEMAVABlACAAeABtAGwAbgBzAD0AIgBoAHQAdABwADoALwAvAHcAdwB3AC4AcABvAHIAdABhAGwAZgBpAHMAYwBhAGwALgBpAG4AZgAuAGIAcgAvAGMAdABlACIAIAB2AGUAcgBzAGEAbwA9ACIAMQAuADAAMwAiAD4APAB0AHAAQQBtAGIAPgA=" + tipoAmbiente + "" +
								"PAAvAHQAcABBAG0AYgA+ADwAeABTAGUAcgB2AD4AQwBPAE4AUwBVAEwAVABBAFIAPAAvAHgAUwBlAHIAdgA+ADwAYwBoAEMAVABlAD4A" + chaveCTe + "" +
								"PAAvAGMAaABDAFQAZQA+ADwALwBjAG8AbgBzAFMAaQB0AEMAVABlAD4A";
						}
						
						System.Xml.XmlDocument docCteCabecMsg =new System.Xml.XmlDocument();
						System.Xml.XmlDocument docCTeResultOfCteConsultaCT =new System.Xml.XmlDocument();
						
						// A key containing markup characters would make this parse fail, which
						// maps to 13.
						docCteCabecMsg.LoadXml(msgDados);
						
						// The generated method returns an XmlNode whose OuterXml becomes msgRetWS.
						msgRetWS = cttServiceEvent.cteConsultaCT(docCteCabecMsg).OuterXml;
						
						docCTeResultOfCteConsultaCT.LoadXml(msgRetWS);
						
						// The tag literal tells Valida_Retorno which element of the reply to read.
						codRetWS = Valida_Retorno(docCTeResultOfCteConsultaCT,"cgBlAHQAQwBvAG4AcwBTAGkAdABDAFQAZQA=", out msgResultado);
					}
					catch (System.TimeoutException e) 
					{
						// A timeout maps to 11.
						msgResultado="MQAxACAALQAgAEUAcgByAG8AOgAgAEYAYQBsAGgAYQAgAG4AYQAgAEMAbwBtAHUAbgBpAGMAYQDnAOMAbwAgAGMAbwBtACAAbwAgAFcAUwAsACAAdABlAG0AcABvACAAbABpAG0AaQB0AGUAIABkAGUAIAB0AGkAbQBlAC0AbwB1AHQAIABhAGwAYwBhAG4A5wBhAGQAbwAgACgAMwAwADAAMAAwADAAbQBzACkAOgAgAA==" + e.Message;
						codRetWS = 11;
					} 
					catch (System.Security.Cryptography.CryptographicException e) 
					{						
						msgResultado="MQAyACAALQAgAEUAcgByAG8AOgAgAEYAYQBsAGgAYQAgAG4AYQAgAEMAbwBtAHUAbgBpAGMAYQDnAOMAbwAgAGMAbwBtACAAbwAgAFcAUwAsACAAZgBhAGwAaABhACAAZABhACAAQgBpAGIAbABpAG8AdABlAGMAYQAgAEMAcgBpAHAAdABvAGcAcgBhAGYAaQBjAGEAOgAgAA==" + e.Message;
						codRetWS = 12;
					} 
					catch (System.Xml.XmlException e) 
					{
						msgResultado="MQAzACAALQAgAEUAcgByAG8AOgAgAEYAYQBsAGgAYQAgAGEAbwAgAHQAcgBhAHQAYQByACAAbwAgAFgATQBMACAAZABlACAAcgBlAHQAbwByAG4AbwAgAGQAbwAgAFcAUwAgACgA" + e.Message + "KQA=";
						codRetWS = 13;
					} 
					catch (System.Exception e) 
					{ 
						// Trata_Erros sets both msgResultado and codRetWS for unlisted exceptions.
						msgResultado=Trata_Erros(e.Message, out codRetWS);
					} 
					//---------------------------------------------------------------------------------
					//---------------------------------------------------------------------------------
				}
			}
			// Gives the caller the code from validation, a handler or an earlier helper.
			return codRetWS;
		}

		/// <summary>
		/// Cancels an authorized CT-e. It builds a cancCTe request, signs its infCanc element and
		/// sends it. When the reply validates to 101, it also returns a proc document in procCanc.
		/// </summary>
		public int CancelaCT(string siglaWS, string siglaUF,int tipoAmbiente, string nomeCertificado, string versao,out string msgDados, out string msgRetWS, out string msgResultado, out string procCanc, string chaveCTe, string nProtocolo, string justificativa, string proxy, string usuario, string senha, string licenca)
		{
			int codRetWS=0;
			// These literals are plain text, unlike the other methods' messages; msgResultado is
			// still overwritten by any failing helper.
			msgResultado="WS de Cancelamento de CT-e acessado com sucesso";
			msgDados="";
			msgRetWS="";
			procCanc="";
			//---------------------------------------------------------------------------------
			if((versao!="MQAuADAAMQA=")&&(versao!="MQAuADAAMwA=")){
				msgResultado="MQAzACAALQAgAEUAcgByAG8AOgAgAFYAZQByAHMAYQBvACAAaQBuAGYAbwByAG0AYQBkAGEAIADpACAAaQBuAHYA4QBsAGkAZABhACAALQAgACgA" + versao + "KQA=";
				return 13; //VERSAO INFORMADA INVALIDA
			}
			// Characters 6 to 19 of the 44-digit access key hold the issuer CNPJ, after the
			// 2-digit cUF and 4-digit year-month. That slice is checked against the license. A
			// chaveCTe shorter than 20 characters makes Substring throw before any try block, and
			// the exception reaches the caller.
			int iRet=Valida_Chave_Consulta(tipoAmbiente, chaveCTe.Substring(6, 14), licenca, out msgResultado, "CancelaCT", true);
			if(iRet>0){return iRet;}
			//---------------------------------------------------------------------------------
			string cUF=Obtem_codigo_UF(siglaUF);
			// The UF check comes after the license check here, the reverse of EnviaLote's order.
			if(cUF=="LQAxAA=="){
				msgResultado="MgAgAC0AIABFAHIAcgBvADoAIABBACAAcwBpAGcAbABhACAAZABhACAAVQBGACAAKAA=" + siglaUF + "KQAgAGkAbgBmAG8AcgBtAGEAZABhACAA6QAgAGkAbgB2AOEAbABpAGQAYQA=";
				return 2; //SIGLA DA UF INVALIDA
			}
			//---------------------------------------------------------------------------------
			string endereco;
			string ctWS_timeout;
			string ctWS_version;
			//---------------------------------------------------------------------------------
			codRetWS = Obtem_endereco(siglaWS,tipoAmbiente, "Cancelamento", out endereco, out msgResultado, out ctWS_timeout, out ctWS_version);
			//---------------------------------------------------------------------------------
			if(codRetWS==0){
				// The cancellation endpoint is resolved just above using the plain name
				// Cancelamento.
				System.Security.Cryptography.X509Certificates.X509Certificate2 cert = new System.Security.Cryptography.X509Certificates.X509Certificate2();
				codRetWS = Seleciona_Certificado(ref nomeCertificado, out msgResultado, ref cert);
				// Certificate codes up to 1 continue; the code is then reset and the text
				// restored.
				if(codRetWS<=1){
					//se chegou até aqui é pq nenhum erro aconteceu, então grava msg como cadeia de sucesso
					codRetWS = 0;
					msgResultado="WS de Cancelamento de CT-e acessado com sucesso";

					//---------------------------------------------------------------------------------
					//Inicia instância de um objeto que representa o WebService
					CTe_Util.cteCancelamentoCT.CteCancelamento cttServiceEvent = new CTe_Util.cteCancelamentoCT.CteCancelamento();
					
					//Define o tempo de resposta do WebService
					cttServiceEvent.Timeout = Int32.Parse(ctWS_timeout);
					// The SOAP protocol is chosen from the trimmed version string.
					if(ctWS_version.Trim()=="MQAuADEA"){cttServiceEvent.SoapVersion = SoapProtocolVersion.Soap11;}else{cttServiceEvent.SoapVersion = SoapProtocolVersion.Soap12;}

					//Define a URL do WebService
					cttServiceEvent.Url = endereco;
					
					//Passa para o objeto o certificado digital a ser utilizado
					cttServiceEvent.ClientCertificates.Add(cert);

					//Passa para o objeto dados do proxy, caso ele esteja habilitado
					if(proxy!="")
					{
						// Proxy settings apply only when a proxy address is given.
						WebProxy prox = new WebProxy(proxy, true);
						prox.Credentials = new NetworkCredential(usuario, senha);
						cttServiceEvent.Proxy = prox;
					}
					//---------------------------------------------------------------------------------
					//Faz as chamadas pertinentes aos webservices
					try
					{
						// The header uses the cUF from siglaUF and the caller's versao.
						CTe_Util.cteCancelamentoCT.cteCabecMsg cabecMsgValue = new CTe_Util.cteCancelamentoCT.cteCabecMsg();
						cabecMsgValue.cUF = cUF;
						cabecMsgValue.versaoDados = versao;
						cttServiceEvent.cteCabecMsgValue = cabecMsgValue;

						//Monta o pedido de cancelamento e assina a tag infCanc
						msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cancCTe xmlns=\"http://www.portalfiscal.inf.br/cte\" versao=\"" + versao + "\"><infCanc Id=\"ID" + chaveCTe + "\"><tpAmb>" + tipoAmbiente + "</tpAmb><xServ>CANCELAR</xServ><chCTe>" + chaveCTe + "</chCTe><nProt>" + nProtocolo + "</nProt><xJust>" + justificativa + "</xJust></infCanc></cancCTe>";
						// msgDados, built just above, holds the unsigned cancCTe request whose
						// infCanc Id is "ID" followed by chaveCTe. The request carries
						// tipoAmbiente, chaveCTe, nProtocolo and justificativa as given.
						string cancAssinado;
						// Assinar signs the infCanc element using nomeCertificado, which
						// Seleciona_Certificado may have rewritten, and returns the signed text in
						// cancAssinado.
						codRetWS = Assinar(msgDados, "infCanc", nomeCertificado, out cancAssinado, out msgResultado);
						// A nonzero code from Assinar skips the call and is returned with
						// Assinar's message; msgDados then still holds the unsigned request.
						if(codRetWS==0){
							// From here on, msgDados is the signed request, the exact text that is
							// sent.
							msgDados = cancAssinado;

							System.Xml.XmlDocument docCanc =new System.Xml.XmlDocument();
							System.Xml.XmlDocument xmlRetCanc =new System.Xml.XmlDocument();

							// The signed text is parsed so the same document can be sent and later
							// passed to MontaProcCancelamento.
							docCanc.LoadXml(msgDados);

							// The raw reply is kept in msgRetWS before validation.
							msgRetWS = cttServiceEvent.cteCancelamentoCT(docCanc).OuterXml;

							xmlRetCanc.LoadXml(msgRetWS);

							// The reply is validated under retCancCTe.
							codRetWS = Valida_Retorno(xmlRetCanc, "retCancCTe", out msgResultado);
							// Only code 101 makes MontaProcCancelamento combine the sent document
							// and the reply into procCanc; every other outcome leaves procCanc
							// empty.
							if(codRetWS==101){procCanc = MontaProcCancelamento(versao, docCanc, xmlRetCanc);}
						}
					}
					catch (System.TimeoutException e) 
					{
						// A timeout during the call maps to 11.
						msgResultado="MQAxACAALQAgAEUAcgByAG8AOgAgAEYAYQBsAGgAYQAgAG4AYQAgAEMAbwBtAHUAbgBpAGMAYQDnAOMAbwAgAGMAbwBtACAAbwAgAFcAUwAsACAAdABlAG0AcABvACAAbABpAG0AaQB0AGUAIABkAGUAIAB0AGkAbQBlAC0AbwB1AHQAIABhAGwAYwBhAG4A5wBhAGQAbwAgACgAMwAwADAAMAAwADAAbQBzACkAOgAgAA==" + e.Message;
						codRetWS = 11;
					} 
					catch (System.Security.Cryptography.CryptographicException e) 
					{					
						// Cryptographic failures in the block, signing included, map to 12.
						msgResultado="MQAyACAALQAgAEUAcgByAG8AOgAgAEYAYQBsAGgAYQAgAG4AYQAgAEMAbwBtAHUAbgBpAGMAYQDnAOMAbwAgAGMAbwBtACAAbwAgAFcAUwAsACAAZgBhAGwAaABhACAAZABhACAAQgBpAGIAbABpAG8AdABlAGMAYQAgAEMAcgBpAHAAdABvAGcAcgBhAGYAaQBjAGEAOgAgAA==" + e.Message;
						codRetWS = 12;
					} 
					catch (System.Xml.XmlException e) 
					{
						// XML parse failures of the request or the reply map to 13.
						msgResultado="MQAzACAALQAgAEUAcgByAG8AOgAgAEYAYQBsAGgAYQAgAGEAbwAgAHQAcgBhAHQAYQByACAAbwAgAFgATQBMACAAZABlACAAcgBlAHQAbwByAG4AbwAgAGQAbwAgAFcAUwAgACgA" + e.Message + "KQA=";
						codRetWS = 13;
					} 
					catch (System.Exception e) 
					{
						// Everything else goes to Trata_Erros.
						msgResultado=Trata_Erros(e.Message, out codRetWS);
					} 
					//---------------------------------------------------------------------------------
				}
			}
			// Returns 101 on the path where procCanc was built.
			return codRetWS;
		}

		/// <summary>
		/// Two UF codes are involved. The cUF parameter goes into the request body and its Id,
		/// while cUFAutorizador, derived from siglaUF, goes into the SOAP header and picks nothing
		/// else.
		/// </summary>
		public int InutilizaNroCT(string siglaWS, string siglaUF,int tipoAmbiente, string nomeCertificado, string versao,out string msgDados, out string msgRetWS, out string msgResultado, out string procInut, string cUF, string ano, string CNPJ, string modelo, string serie, string nroCTeInicial, string nroCTeFinal, string justificativa, string proxy, string usuario, string senha, string licenca)
		{
			int codRetWS=0;
			// This plain-text success message is restored after certificate selection.
			msgResultado="WS de Inutilização de Numeração de CT-e acessado com sucesso";
			msgDados="";
			msgRetWS="";
			procInut="";
			//---------------------------------------------------------------------------------
			if((versao!="MQAuADAAMQA=")&&(versao!="MQAuADAAMwA=")){
				msgResultado="MQAzACAALQAgAEUAcgByAG8AOgAgAFYAZQByAHMAYQBvACAAaQBuAGYAbwByAG0AYQBkAGEAIADpACAAaQBuAHYA4QBsAGkAZABhACAALQAgACgA" + versao + "KQA=";
				return 13; //VERSAO INFORMADA INVALIDA
			}
			// The CNPJ parameter is the value checked against the license; the operation name
			// passed is InutilizaNroCT.
			int iRet=Valida_Chave_Consulta(tipoAmbiente, CNPJ, licenca, out msgResultado, "InutilizaNroCT", true);
			if(iRet>0){return iRet;}
			//---------------------------------------------------------------------------------
			string cUFAutorizador=Obtem_codigo_UF(siglaUF);
			// An unmapped siglaUF returns 2 even if the cUF parameter is valid.
			if(cUFAutorizador=="LQAxAA=="){
				msgResultado="MgAgAC0AIABFAHIAcgBvADoAIABBACAAcwBpAGcAbABhACAAZABhACAAVQBGACAAKAA=" + siglaUF + "KQAgAGkAbgBmAG8AcgBtAGEAZABhACAA6QAgAGkAbgB2AOEAbABpAGQAYQA=";
				return 2; //SIGLA DA UF INVALIDA
			}
			//---------------------------------------------------------------------------------
			string endereco;
			string ctWS_timeout;
			string ctWS_version;
			//---------------------------------------------------------------------------------
			codRetWS = Obtem_endereco(siglaWS,tipoAmbiente, "Inutilizacao", out endereco, out msgResultado, out ctWS_timeout, out ctWS_version);
			//---------------------------------------------------------------------------------
			if(codRetWS==0){
				// The endpoint is looked up just above with the name Inutilizacao.
				System.Security.Cryptography.X509Certificates.X509Certificate2 cert = new System.Security.Cryptography.X509Certificates.X509Certificate2();
				codRetWS = Seleciona_Certificado(ref nomeCertificado, out msgResultado, ref cert);
				// Both 0 and 1 from certificate selection go on to build the request.
				if(codRetWS<=1){
					//se chegou até aqui é pq nenhum erro aconteceu, então grava msg como cadeia de sucesso
					codRetWS = 0;
					msgResultado="WS de Inutilização de Numeração de CT-e acessado com sucesso";

					//---------------------------------------------------------------------------------
					//Inicia instância de um objeto que representa o WebService
					CTe_Util.cteInutilizacaoCT.CteInutilizacao cttServiceEvent = new CTe_Util.cteInutilizacaoCT.CteInutilizacao();
					
					//Define o tempo de resposta do WebService
					cttServiceEvent.Timeout = Int32.Parse(ctWS_timeout);
					// The SOAP version follows the trimmed version string.
					if(ctWS_version.Trim()=="MQAuADEA"){cttServiceEvent.SoapVersion = SoapProtocolVersion.Soap11;}else{cttServiceEvent.SoapVersion = SoapProtocolVersion.Soap12;}

					//Define a URL do WebService
					cttServiceEvent.Url = endereco;
					
					//Passa para o objeto o certificado digital a ser utilizado
					cttServiceEvent.ClientCertificates.Add(cert);

					//Passa para o objeto dados do proxy, caso ele esteja habilitado
					if(proxy!="")
					{
						// The proxy and its credentials are set only for a non-empty address.
						WebProxy prox = new WebProxy(proxy, true);
						prox.Credentials = new NetworkCredential(usuario, senha);
						cttServiceEvent.Proxy = prox;
					}
					//---------------------------------------------------------------------------------
					//Faz as chamadas pertinentes aos webservices
					try
					{
						CTe_Util.cteInutilizacaoCT.cteCabecMsg cabecMsgValue = new CTe_Util.cteInutilizacaoCT.cteCabecMsg();
						// The header takes the authorizing UF, not the cUF parameter.
						cabecMsgValue.cUF = cUFAutorizador;
						cabecMsgValue.versaoDados = versao;
						cttServiceEvent.cteCabecMsgValue = cabecMsgValue;

						//Monta o pedido de inutilização e assina a tag infInut
						msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><inutCTe xmlns=\"http://www.portalfiscal.inf.br/cte\" versao=\"" + versao + "\"><infInut Id=\"ID" + cUF.PadLeft(2, '0') + CNPJ.PadLeft(14, '0') + modelo.PadLeft(2, '0') + serie.PadLeft(3, '0') + nroCTeInicial.PadLeft(9, '0') + nroCTeFinal.PadLeft(9, '0') + "\"><tpAmb>" + tipoAmbiente + "</tpAmb><xServ>INUTILIZAR</xServ><cUF>" + cUF + "</cUF><ano>" + ano + "</ano><CNPJ>" + CNPJ + "</CNPJ><mod>" + modelo + "</mod><serie>" + serie + "</serie><nCTIni>" + nroCTeInicial + "</nCTIni><nCTFin>" + nroCTeFinal + "</nCTFin><xJust>" + justificativa + "</xJust></infInut></inutCTe>";
						// The Id built just above pads its parts to 2, 14, 2, 3, 9 and 9
						// characters after "ID". For example, cUF "35", a 14-digit CNPJ, modelo
						// "57", serie "1", start "10" and end "15" give "ID35" + CNPJ +
						// "57001000000010000000015". Values longer than their width are not cut,
						// and ano is not part of the Id.
						string inutAssinado;
						// Assinar signs infInut; the signed text comes back in inutAssinado.
						codRetWS = Assinar(msgDados, "infInut", nomeCertificado, out inutAssinado, out msgResultado);
						// When signing fails, its code and message are returned and no service
						// call is made.
						if(codRetWS==0){
							msgDados = inutAssinado;

							System.Xml.XmlDocument docInut =new System.Xml.XmlDocument();
							System.Xml.XmlDocument xmlRetInut =new System.Xml.XmlDocument();

							// The parsed signed request is reused by MontaProcInutilizacao.
							docInut.LoadXml(msgDados);

							// The reply text is stored before it is parsed.
							msgRetWS = cttServiceEvent.cteInutilizacaoCT(docInut).OuterXml;

							xmlRetInut.LoadXml(msgRetWS);

							// The reply is validated under retInutCTe.
							codRetWS = Valida_Retorno(xmlRetInut, "retInutCTe", out msgResultado);
							// procInut is built only when validation returns 102; it stays empty
							// otherwise.
							if(codRetWS==102){procInut = MontaProcInutilizacao(versao, docInut, xmlRetInut);}
						}
					}
					catch (System.TimeoutException e) 
					{
						// A timeout maps to 11.
						msgResultado="MQAxACAALQAgAEUAcgByAG8AOgAgAEYAYQBsAGgAYQAgAG4AYQAgAEMAbwBtAHUAbgBpAGMAYQDnAOMAbwAgAGMAbwBtACAAbwAgAFcAUwAsACAAdABlAG0AcABvACAAbABpAG0AaQB0AGUAIABkAGUAIAB0AGkAbQBlAC0AbwB1AHQAIABhAGwAYwBhAG4A5wBhAGQAbwAgACgAMwAwADAAMAAwADAAbQBzACkAOgAgAA==" + e.Message;
						codRetWS = 11;
					} 
					catch (System.Security.Cryptography.CryptographicException e) 
					{					
						msgResultado="MQAyACAALQAgAEUAcgByAG8AOgAgAEYAYQBsAGgAYQAgAG4AYQAgAEMAbwBtAHUAbgBpAGMAYQDnAOMAbwAgAGMAbwBtACAAbwAgAFcAUwAsACAAZgBhAGwAaABhACAAZABhACAAQgBpAGIAbABpAG8AdABlAGMAYQAgAEMAcgBpAHAAdABvAGcAcgBhAGYAaQBjAGEAOgAgAA==" + e.Message;
						codRetWS = 12;
					} 
					catch (System.Xml.XmlException e) 
					{
						msgResultado="MQAzACAALQAgAEUAcgByAG8AOgAgAEYAYQBsAGgAYQAgAGEAbwAgAHQAcgBhAHQAYQByACAAbwAgAFgATQBMACAAZABlACAAcgBlAHQAbwByAG4AbwAgAGQAbwAgAFcAUwAgACgA" + e.Message + "KQA=";
						codRetWS = 13;
					} 
					catch (System.Exception e) 
					{
						// Unlisted exceptions get their code and text from Trata_Erros.
						msgResultado=Trata_Erros(e.Message, out codRetWS);
					} 
					//---------------------------------------------------------------------------------
				}
			}
			// Returns the last code set on the path taken.
			return codRetWS;
		}

		/// <summary>
		/// Signs a CT-e, wraps it in an enviCTe lote and sends it through EnviaLote. The
		/// environment and UF are read from the signed document instead of being passed in. On code
		/// 103 it also returns the receipt number.
		/// </summary>
		public int EnviaCTe(string siglaWS, ref string CTe, out string nroRecibo, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out string msgResultado, out string CTeAssinado, string proxy, string usuario, string senha, string licenca)
		{
			// The out values start empty so that an early return after a signing failure still
			// leaves them set.
			nroRecibo="";
			msgDados="";
			msgRetWS="";
			//---------------------------------------------------------------------------------
			//Assina a tag infCte do CT-e
			int codRetWS=Assinar(CTe, "infCte", nomeCertificado, out CTeAssinado, out msgResultado);
			// Assinar, just above, signs infCte. Any positive code returns at once, with
			// CTeAssinado as Assinar left it.
			if(codRetWS>0){return codRetWS;}
			//---------------------------------------------------------------------------------
			//Pega o ambiente e a UF na tag ide do CT-e
			System.Xml.XmlDocument docCTe =new System.Xml.XmlDocument();
			// The signed text is parsed so its root element can be copied into the lote; a parse
			// failure here is not caught and reaches the caller.
			docCTe.LoadXml(CTeAssinado);
			// These defaults stay when ide, tpAmb or cUF is missing, and are then judged by
			// EnviaLote's own UF and license checks.
			int tipoAmbiente=0;
			string siglaUF="";
			// Item(0) is null when the document has no ide element, and the check below then skips
			// the lookup.
			System.Xml.XmlNode ide=docCTe.GetElementsByTagName("ide").Item(0);
			if((ide!=null)&&(ide["tpAmb"]!=null)&&(ide["cUF"]!=null)){
				// TryParse leaves tipoAmbiente at 0 when tpAmb is not an integer.
				Int32.TryParse(ide["tpAmb"].InnerText, out tipoAmbiente);
				// Scans TabelaUF, whose column 1 is matched against the numeric cUF and whose
				// column 0 gives the sigla.
				for(int i=0;i<TabelaUF.GetLength(0);i++){
					// The loop does not stop at a match, so if a code appears twice the last row
					// wins.
					if(TabelaUF[i,1]==ide["cUF"].InnerText){siglaUF=TabelaUF[i,0];}
				}
			}
			//---------------------------------------------------------------------------------
			//Monta o lote com o CT-e assinado e envia
			msgDados="<?xml version=\"1.0\" encoding=\"UTF-8\" ?><enviCTe xmlns=\"http://www.portalfiscal.inf.br/cte\" versao=\"" + versao + "\"><idLote>" + DateTime.Now.ToString("yyMMddHHmmssfff") + "</idLote>" + docCTe.DocumentElement.OuterXml + "</enviCTe>";
			// msgDados, built just above, gets an idLote from the local clock formatted as
			// yyMMddHHmmssfff: 15 digits from year down to milliseconds. Two lotes built in the
			// same millisecond share an id. The lote is passed by ref to EnviaLote.
			codRetWS=EnviaLote(siglaWS, siglaUF, tipoAmbiente, nomeCertificado, versao, ref msgDados, out msgRetWS, out msgResultado, proxy, usuario, senha, licenca);
			// Only code 103 leads to reading the receipt; every other code is returned as is.
			if(codRetWS==103){
				System.Xml.XmlDocument docRetEnvi =new System.Xml.XmlDocument();
				docRetEnvi.LoadXml(msgRetWS);
				// Takes the first nRec in the reply; if there is none, Item(0) is null and the
				// InnerText access throws to the caller.
				nroRecibo=docRetEnvi.GetElementsByTagName("nRec").Item(0).InnerText;
			}
			// Returns the EnviaLote code, or the Assinar code on an early failure.
			return codRetWS;
		}

		/// <summary>
		/// Fetches the outcome of a lote by receipt for one signed CT-e. It calls BuscaLote, finds
		/// the protCTe whose key matches the CT-e, and on code 100 builds the cteProc document.
		/// CTeAssinado and nroRecibo are ref but are not reassigned here.
		/// </summary>
		public int BuscaCTe(string siglaWS, int tipoAmbiente, string siglaUF, ref string CTeAssinado, ref string nroRecibo, out string procCTe, out string nroProtocolo, out string dAutorizacao, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out string msgResultado, string proxy, string usuario, string senha, string licenca)
		{
			// Every out string starts empty so that early returns leave them set.
			procCTe="";
			nroProtocolo="";
			dAutorizacao="";
			msgDados="";
			msgRetWS="";
			//---------------------------------------------------------------------------------
			string CNPJ;
			// Valida_DocXML checks the signed CT-e and yields the value passed next to
			// Valida_Chave_Consulta.
			int iRet=Valida_DocXML(CTeAssinado,out CNPJ,out msgResultado);
			if(iRet>0){return iRet;}
			// The license check runs before any network call; a positive code ends the method.
			iRet=Valida_Chave_Consulta(tipoAmbiente, CNPJ, licenca, out msgResultado, "BuscaCTe", true);
			if(iRet>0){return iRet;}
			//---------------------------------------------------------------------------------
			int codRetWS=BuscaLote(siglaWS, siglaUF, tipoAmbiente, nomeCertificado, versao, out msgDados, out msgRetWS, out msgResultado, nroRecibo, proxy, usuario, senha);
			// Any BuscaLote result other than 104 is returned unchanged, with BuscaLote's message
			// and raw reply.
			if(codRetWS!=104){return codRetWS;}
			//---------------------------------------------------------------------------------
			//Procura no retorno do lote o protocolo do CT-e
			System.Xml.XmlDocument docCTe =new System.Xml.XmlDocument();
			// The signed CT-e and the lote reply are both parsed so the key can be matched across
			// them.
			System.Xml.XmlDocument docRetLote =new System.Xml.XmlDocument();
			docCTe.LoadXml(CTeAssinado);
			docRetLote.LoadXml(msgRetWS);
			// The key comes from the infCte attribute whose name Cifra.Decodifica yields, with its
			// first three characters dropped. A missing infCte or attribute throws here, outside
			// any try block.
			string chCTe=docCTe.GetElementsByTagName("infCte").Item(0).Attributes.GetNamedItem(Cifra.Decodifica("SQBkAA==")).InnerText.Substring(3);
			// Every protCTe in the reply is checked; a lote can hold protocols for several
			// documents.
			foreach(System.Xml.XmlElement protCTe in docRetLote.GetElementsByTagName("protCTe")){
				System.Xml.XmlElement infProt=protCTe["infProt"];
				// A protocol counts only when its infProt has a chCTe equal to the key; when none
				// match, codRetWS stays 104 and the protocol outputs stay empty.
				if((infProt!=null)&&(infProt["chCTe"]!=null)&&(infProt["chCTe"].InnerText==chCTe)){
					System.Xml.XmlDocument docProt =new System.Xml.XmlDocument();
					docProt.LoadXml(protCTe.OuterXml);
					// Each matching protCTe is copied into its own document so Valida_Retorno
					// reads only that protocol's infProt; with several matches, the last one
					// decides the result.
					codRetWS=Valida_Retorno(docProt, "infProt", out msgResultado);
					// The protocol number and the receipt time are taken whenever present, even if
					// the protocol did not validate to 100.
					if(infProt["nProt"]!=null){nroProtocolo=infProt["nProt"].InnerText;}
					if(infProt["dhRecbto"]!=null){dAutorizacao=infProt["dhRecbto"].InnerText;}
					if(codRetWS==100){
						// Only on 100 is procCTe built: a cteProc holding the signed CT-e root
						// followed by the matching protCTe, with the caller's versao as its
						// version.
						procCTe="<cteProc xmlns=\"http://www.portalfiscal.inf.br/cte\" versao=\"" + versao + "\">" + docCTe.DocumentElement.OuterXml + protCTe.OuterXml + "</cteProc>";
					}
				}
			}
			// Returns 104 when nothing matched, or the Valida_Retorno code of the last matching
			// protocol.
			return codRetWS;
		}

		/// <summary>
		/// Looks up a taxpayer in the state cadastro by CNPJ, CPF or IE. It uses the cadastro
		/// service's own header class and fixed header version, and returns the header text it
		/// sends in msgCabec.
		/// </summary>
		public int ConsultaCad(string siglaUF, int tipoAmbiente, string nomeCertificado, out string msgCabec, out string msgDados, out string msgRetWS, out string msgResultado, string tpArgumento, string argumento, string proxy, string usuario, string senha)
		{
			int codRetWS=0;
			msgResultado="WS de Consulta Cadastro acessado com sucesso";
			msgCabec="";
			msgDados="";
			msgRetWS="";
			//---------------------------------------------------------------------------------
			if((tpArgumento!="CNPJ")&&(tpArgumento!="CPF")&&(tpArgumento!="IE")){
				// tpArgumento must be exactly CNPJ, CPF or IE with that casing, because it becomes
				// the element name of the query; anything else returns 33.
				msgResultado="33 - Erro: Tipo de argumento informado é inválido - (" + tpArgumento + "), informe CNPJ, CPF ou IE";
				return 33; //TIPO DE ARGUMENTO INVALIDO
			}
			//---------------------------------------------------------------------------------
			string cUF=Obtem_codigo_UF(siglaUF);
			// The UF code is needed both for the header and to reject an unknown sigla with 2.
			if(cUF=="LQAxAA=="){
				msgResultado="MgAgAC0AIABFAHIAcgBvADoAIABBACAAcwBpAGcAbABhACAAZABhACAAVQBGACAAKAA=" + siglaUF + "KQAgAGkAbgBmAG8AcgBtAGEAZABhACAA6QAgAGkAbgB2AOEAbABpAGQAYQA=";
				return 2; //SIGLA DA UF INVALIDA
			}
			//---------------------------------------------------------------------------------
			string endereco;
			string ctWS_timeout;
			string ctWS_version;
			//---------------------------------------------------------------------------------
			codRetWS = Obtem_endereco(siglaUF,tipoAmbiente, "ConsultaCadastro", out endereco, out msgResultado, out ctWS_timeout, out ctWS_version);
			//---------------------------------------------------------------------------------
			if(codRetWS==0){
				// The endpoint lookup just above passes siglaUF where the other methods pass
				// siglaWS, so this service is located by the taxpayer's UF.
				System.Security.Cryptography.X509Certificates.X509Certificate2 cert = new System.Security.Cryptography.X509Certificates.X509Certificate2();
				codRetWS = Seleciona_Certificado(ref nomeCertificado, out msgResultado, ref cert);
				// Certificate codes 0 and 1 continue; the code is then reset and the text
				// restored.
				if(codRetWS<=1){
					//se chegou até aqui é pq nenhum erro aconteceu, então grava msg como cadeia de sucesso
					codRetWS = 0;
					msgResultado="WS de Consulta Cadastro acessado com sucesso";

					//---------------------------------------------------------------------------------
					//Inicia instância de um objeto que representa o WebService
					CTe_Util.CadConsultaCadastro2.CadConsultaCadastro2 cttServiceEvent = new CTe_Util.CadConsultaCadastro2.CadConsultaCadastro2();
					
					//Define o tempo de resposta do WebService
					cttServiceEvent.Timeout = Int32.Parse(ctWS_timeout);
					// The trimmed version string from the lookup picks SOAP 1.1 or 1.2 in the same
					// way here.
					if(ctWS_version.Trim()=="MQAuADEA"){cttServiceEvent.SoapVersion = SoapProtocolVersion.Soap11;}else{cttServiceEvent.SoapVersion = SoapProtocolVersion.Soap12;}

					//Define a URL do WebService
					cttServiceEvent.Url = endereco;
					
					//Passa para o objeto o certificado digital a ser utilizado
					cttServiceEvent.ClientCertificates.Add(cert);

					//Passa para o objeto dados do proxy, caso ele esteja habilitado
					if(proxy!="")
					{
						// The proxy is used only when an address is given.
						WebProxy prox = new WebProxy(proxy, true);
						prox.Credentials = new NetworkCredential(usuario, senha);
						cttServiceEvent.Proxy = prox;
					}
					//---------------------------------------------------------------------------------
					//Faz as chamadas pertinentes aos webservices
					try
					{
						// This header type and the versaoDados value of "2.00" are fixed for the
						// cadastro service and do not depend on any versao argument.
						CTe_Util.CadConsultaCadastro2.nfeCabecMsg cabecMsgValue = new CTe_Util.CadConsultaCadastro2.nfeCabecMsg();
						cabecMsgValue.cUF = cUF;
						cabecMsgValue.versaoDados = "2.00";
						cttServiceEvent.nfeCabecMsgValue = cabecMsgValue;

						// msgCabec is a hand-built text copy of the header values assigned just
						// above, for the caller; it is not what the client serializes.
						msgCabec = "<nfeCabecMsg xmlns=\"http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro2\"><cUF>" + cUF + "</cUF><versaoDados>2.00</versaoDados></nfeCabecMsg>";

						//Monta a consulta ao cadastro de contribuintes
						msgDados = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><ConsCad xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"2.00\"><infCons><xServ>CONS-CAD</xServ><UF>" + siglaUF + "</UF><" + tpArgumento + ">" + argumento + "</" + tpArgumento + "></infCons></ConsCad>";

						// One document holds the ConsCad request and the other the parsed reply.
						System.Xml.XmlDocument docConsCad =new System.Xml.XmlDocument();
						System.Xml.XmlDocument xmlRetConsCad =new System.Xml.XmlDocument();

						// An argumento containing markup characters makes this parse fail, which
						// maps to 13.
						docConsCad.LoadXml(msgDados);

						// The reply text is stored in msgRetWS before validation.
						msgRetWS = cttServiceEvent.consultaCadastro2(docConsCad).OuterXml;

						xmlRetConsCad.LoadXml(msgRetWS);

						// The reply is validated under infCons, which sets the returned code and
						// message.
						codRetWS = Valida_Retorno(xmlRetConsCad, "infCons", out msgResultado);
					}
					catch (System.TimeoutException e) 
					{
						// A timeout maps to 11.
						msgResultado="MQAxACAALQAgAEUAcgByAG8AOgAgAEYAYQBsAGgAYQAgAG4AYQAgAEMAbwBtAHUAbgBpAGMAYQDnAOMAbwAgAGMAbwBtACAAbwAgAFcAUwAsACAAdABlAG0AcABvACAAbABpAG0AaQB0AGUAIABkAGUAIAB0AGkAbQBlAC0AbwB1AHQAIABhAGwAYwBhAG4A5wBhAGQAbwAgACgAMwAwADAAMAAwADAAbQBzACkAOgAgAA==" + e.Message;
						codRetWS = 11;
					} 
					catch (System.Security.Cryptography.CryptographicException e) 
					{					
						// Cryptographic failures in the block map to 12.
						msgResultado="MQAyACAALQAgAEUAcgByAG8AOgAgAEYAYQBsAGgAYQAgAG4AYQAgAEMAbwBtAHUAbgBpAGMAYQDnAOMAbwAgAGMAbwBtACAAbwAgAFcAUwAsACAAZgBhAGwAaABhACAAZABhACAAQgBpAGIAbABpAG8AdABlAGMAYQAgAEMAcgBpAHAAdABvAGcAcgBhAGYAaQBjAGEAOgAgAA==" + e.Message;
						codRetWS = 12;
					} 
					catch (System.Xml.XmlException e) 
					{
						// Parse failures of the request or the reply map to 13.
						msgResultado="MQAzACAALQAgAEUAcgByAG8AOgAgAEYAYQBsAGgAYQAgAGEAbwAgAHQAcgBhAHQAYQByACAAbwAgAFgATQBMACAAZABlACAAcgBlAHQAbwByAG4AbwAgAGQAbwAgAFcAUwAgACgA" + e.Message + "KQA=";
						codRetWS = 13;
					} 
					catch (System.Exception e) 
					{
						// Anything else gets its code and text from Trata_Erros.
						msgResultado=Trata_Erros(e.Message, out codRetWS);
					} 
					//---------------------------------------------------------------------------------
				}
			}
			// Returns the code of the last step that ran on the path taken.
			return codRetWS;
		}
	}
}
