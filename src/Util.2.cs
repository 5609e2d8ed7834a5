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
		public int EnviaLote(string siglaWS, string siglaUF,int tipoAmbiente, string nomeCertificado, string versao,ref string msgDados, out string msgRetWS, out string msgResultado, string proxy, string usuario, string senha, string licenca)
		{
			int codRetWS=0;
			msgResultado="VwBTACAAZABlACAAZQBuAHYAaQBvACAAZABlACAATABvAHQAZQAgAGEAYwBlAHMAcwBhAGQAbwAgAGMAbwBtACAAcwB1AGMAZQBzAHMAbwA=";
			msgRetWS="";
			//---------------------------------------------------------------------------------
			if((versao!="MQAuADAAMgA=")&&(versao!="MQAuADAAMwA=")){
				msgResultado="MwAwACAALQAgAEUAcgByAG8AOgAgAFYAZQByAHMAYQBvACAAaQBuAGYAbwByAG0AYQBkAGEAIADpACAAaQBuAHYA4QBsAGkAZABhACAALQAgACgA" + versao + "KQA=";
				return 30; //VERSAO INFORMADA INVALIDA
			}
			//---------------------------------------------------------------------------------
			System.Xml.XmlDocument doc =new System.Xml.XmlDocument();
			try
			{
				doc.LoadXml(msgDados);
			}
			catch(System.Exception e)
			{
				msgResultado="MQAwACAALQAgAEUAcgByAG8AOgAgAE8AIABkAG8AYwB1AG0AZQBuAHQAbwAgAG4A4wBvACAA6QAgAHUAbQAgAFgATQBMACAAZABlACAAdgDhAGwAaQBkAG8AIAAtACAAKAA=" + e.Message + "KQA=";
				return 10; //DOCUMENTOXML INVALIDO
			}
			string chave;
			int iRet=Valida_DocXML(msgDados,out chave,out msgResultado);
			if(iRet>0){return iRet;}
			iRet=Valida_Chave_Consulta(tipoAmbiente, chave, licenca, out msgResultado, "RQBuAHYAaQBhAEwAbwB0AGUA",true);
			if(iRet>0){return iRet;}
			
			string cUF=Organizacao_Data_UF(siglaUF);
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

			if(codRetWS==0){
				System.Security.Cryptography.X509Certificates.X509Certificate2 cert = new System.Security.Cryptography.X509Certificates.X509Certificate2();
				codRetWS = Seleciona_Certificado(ref nomeCertificado, out msgResultado, ref cert);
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
					
					if(ctWS_version.Trim()=="MQAuADEA"){cttServiceEvent.SoapVersion = SoapProtocolVersion.Soap11;}else{cttServiceEvent.SoapVersion = SoapProtocolVersion.Soap12;}

					//Define a URL do WebService
					cttServiceEvent.Url = endereco;
					
					//Passa para o objeto o certificado digital a ser utilizado
					cttServiceEvent.ClientCertificates.Add(cert);

					//Passa para o objeto dados do proxy, caso ele esteja habilitado
					if(proxy!="")
					{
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
						cabecMsgValue.cUF = cUF;
						cabecMsgValue.versaoDados = versao;
						cttServiceEvent.cteCabecMsgValue = cabecMsgValue;

						System.Xml.XmlDocument xmlRetEvent = new System.Xml.XmlDocument();

						msgRetWS = cttServiceEvent.cteRecepcaoLote(doc).OuterXml;
						
						xmlRetEvent.LoadXml(msgRetWS);
						
						codRetWS = Valida_Retorno(xmlRetEvent,"cgBlAHQARQBuAHYAaQBDAHQAZQA=", out msgResultado);
					}
					catch (System.TimeoutException e) 
					{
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
						msgResultado=Trata_Erros(e.Message, out codRetWS);
					} 
					//---------------------------------------------------------------------------------
					//---------------------------------------------------------------------------------
				}
			}
			return codRetWS;
		}	
		
		public int BuscaLote(string siglaWS, string siglaUF,int tipoAmbiente, string nomeCertificado, string versao,out string msgDados, out string msgRetWS, out string msgResultado, string nroRecibo, string proxy, string usuario, string senha){
			int codRetWS=0;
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
			string cUF=Organizacao_Data_UF(siglaUF);
			if(cUF=="LQAxAA=="){
				msgResultado="MgAgAC0AIABFAHIAcgBvADoAIABBACAAcwBpAGcAbABhACAAZABhACAAVQBGACAAKAA=" + siglaUF + "KQAgAGkAbgBmAG8AcgBtAGEAZABhACAA6QAgAGkAbgB2AOEAbABpAGQAYQA=";
				return 2; //SIGLA DA UF INVALIDA
			}
			//---------------------------------------------------------------------------------
			codRetWS = Obtem_endereco(siglaWS,tipoAmbiente, "UgBlAHQAUgBlAGMAZQBwAGMAYQBvAA==", out endereco, out msgResultado, out ctWS_timeout, out ctWS_version);
			//---------------------------------------------------------------------------------
			if(codRetWS==0){
				System.Security.Cryptography.X509Certificates.X509Certificate2 cert = new System.Security.Cryptography.X509Certificates.X509Certificate2();
				codRetWS = Seleciona_Certificado(ref nomeCertificado, out msgResultado, ref cert);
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
					if(ctWS_version.Trim()=="MQAuADEA"){cttServiceEvent.SoapVersion = SoapProtocolVersion.Soap11;}else{cttServiceEvent.SoapVersion = SoapProtocolVersion.Soap12;}

					//Define a URL do WebService
					cttServiceEvent.Url = endereco;
					
					//Passa para o objeto o certificado digital a ser utilizado
					cttServiceEvent.ClientCertificates.Add(cert);

					//Passa para o objeto dados do proxy, caso ele esteja habilitado
					if(proxy!="")
					{
						WebProxy prox = new WebProxy(proxy, true);
						prox.Credentials = new NetworkCredential(usuario, senha);
						cttServiceEvent.Proxy = prox;
					}
					//---------------------------------------------------------------------------------
					//---------------------------------------------------------------------------------
					//Faz as chamadas pertinentes aos webservices
					try
					{
						CTe_Util.cteRetRecepcaoLote.cteCabecMsg cabecMsgValue = new CTe_Util.cteRetRecepcaoLote.cteCabecMsg();
						cabecMsgValue.cUF = cUF;
						cabecMsgValue.versaoDados = versao;
						cttServiceEvent.cteCabecMsgValue = cabecMsgValue;

						//Cria documentos XML que irão receber o XML de resposta dos webservices						
						if(versao=="MQAuADAAMQA="){
							msgDados = "PAA/AHgAbQBsACAAdgBlAHIAcwBpAG8AbgA9ACIAMQAuADAAIgAgAGUAbgBjAG8AZABpAG4AZwA9ACIAVQBUAEYALQA4ACIAIAA/AD4APABjAG8AbgBzAFIAZQBjAGkAQwBUAGUAIAB4AG0AbABuAHMAPQAiAGgAdAB0AHAAOgAvAC8AdwB3AHcALgBwAG8AcgB0AGEAbABmAGkAcwBjAGEAbAAuAGkAbgBmAC4AYgByAC8AYwB0AGUAIgAgAHYAZQByAHMAYQBvAD0AIgAxAC4AMAAxACIAPgA8AHQAcABBAG0AYgA+AA==" + tipoAmbiente + "" +
								"PAAvAHQAcABBAG0AYgA+ADwAbgBSAGUAYwA+AA==" + nroRecibo.Trim().PadLeft(15, '0') + "" +
								"PAAvAG4AUgBlAGMAPgA8AC8AYwBvAG4AcwBSAGUAYwBpAEMAVABlAD4A";
						}else{
							msgDados = "PAA/AHgAbQBsACAAdgBlAHIAcwBpAG8AbgA9ACIAMQAuADAAIgAgAGUAbgBjAG8AZABpAG4AZwA9ACIAVQBUAEYALQA4ACIAIAA/AD4APABjAG8AbgBzAFIAZQBjAGkAQwBUAGUAIAB4AG0AbABuAHMAPQAiAGgAdAB0AHAAOgAvAC8AdwB3AHcALgBwAG8AcgB0AGEAbABmAGkAcwBjAGEAbAAuAGkAbgBmAC4AYgByAC8AYwB0AGUAIgAgAHYAZQByAHMAYQBvAD0AIgAxAC4AMAAzACIAPgA8AHQAcABBAG0AYgA+AA==" + tipoAmbiente + "" +
								"PAAvAHQAcABBAG0AYgA+ADwAbgBSAGUAYwA+AA==" + nroRecibo.Trim().PadLeft(15, '0') + "" +
								"PAAvAG4AUgBlAGMAPgA8AC8AYwBvAG4AcwBSAGUAYwBpAEMAVABlAD4A";
						}	

						System.Xml.XmlDocument docCTeRetRecepcao =new System.Xml.XmlDocument();
						System.Xml.XmlDocument xmlRetConsSitCTe =new System.Xml.XmlDocument();

						docCTeRetRecepcao.LoadXml(msgDados);

						msgRetWS = cttServiceEvent.cteRetRecepcao(docCTeRetRecepcao).OuterXml;
						
						xmlRetConsSitCTe.LoadXml(msgRetWS);
						
						codRetWS = Valida_Retorno(xmlRetConsSitCTe, "", out msgResultado);
					}
					catch (System.TimeoutException e) 
					{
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
						msgResultado=Trata_Erros(e.Message, out codRetWS);
					} 
					//---------------------------------------------------------------------------------
					//---------------------------------------------------------------------------------
				}
			}			
			return codRetWS;
		}
		
		public int ConsultaStatus(string siglaWS, string siglaUF,int tipoAmbiente, string nomeCertificado, string versao,out string msgDados,out string msgRetWS, out string msgResultado, string proxy, string usuario, string senha){
			int codRetWS=0;
			msgResultado="VwBTACAAQwBvAG4AcwB1AGwAdABhACAAUwB0AGEAdAB1AHMAIABTAGUAcgB2AGkA5wBvACAAYQBjAGUAcwBzAGEAZABhACAAYwBvAG0AIABzAHUAYwBlAHMAcwBvAA==";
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
			string cUF=Organizacao_Data_UF(siglaUF);
			if(cUF=="LQAxAA=="){
				msgResultado="MgAgAC0AIABFAHIAcgBvADoAIABBACAAcwBpAGcAbABhACAAZABhACAAVQBGACAAKAA=" + siglaUF + "KQAgAGkAbgBmAG8AcgBtAGEAZABhACAA6QAgAGkAbgB2AOEAbABpAGQAYQA=";
				return 2; //SIGLA DA UF INVALIDA
			}
			//---------------------------------------------------------------------------------
			codRetWS = Obtem_endereco(siglaWS,tipoAmbiente, "UwB0AGEAdAB1AHMAUwBlAHIAdgBpAGMAbwA=", out endereco, out msgResultado, out ctWS_timeout, out ctWS_version);
			//---------------------------------------------------------------------------------
			if(codRetWS==0){
				System.Security.Cryptography.X509Certificates.X509Certificate2 cert = new System.Security.Cryptography.X509Certificates.X509Certificate2();
				codRetWS = Seleciona_Certificado(ref nomeCertificado, out msgResultado, ref cert);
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
					if(ctWS_version.Trim()=="MQAuADEA"){cttServiceEvent.SoapVersion = SoapProtocolVersion.Soap11;}else{cttServiceEvent.SoapVersion = SoapProtocolVersion.Soap12;}

					//Define a URL do WebService
					cttServiceEvent.Url = endereco;
					
					//Passa para o objeto o certificado digital a ser utilizado
					cttServiceEvent.ClientCertificates.Add(cert);

					//Passa para o objeto dados do proxy, caso ele esteja habilitado
					if(proxy!="")
					{
						WebProxy prox = new WebProxy(proxy, true);
						prox.Credentials = new NetworkCredential(usuario, senha);
						cttServiceEvent.Proxy = prox;
					}					
					
					//---------------------------------------------------------------------------------
					//---------------------------------------------------------------------------------
					//Faz as chamadas pertinentes aos webservices
					try
					{
						CTe_Util.cteStatusServicoCT.cteCabecMsg cabecMsgValue = new CTe_Util.cteStatusServicoCT.cteCabecMsg();
						cabecMsgValue.cUF = cUF;
						cabecMsgValue.versaoDados = versao;
						cttServiceEvent.cteCabecMsgValue = cabecMsgValue;					
					
						//Cria documentos XML que irão receber o XML de resposta dos webservices						
						if(versao=="MQAuADAAMQA="){
							msgDados = "PAA/AHgAbQBsACAAdgBlAHIAcwBpAG8AbgA9ACIAMQAuADAAIgAgAGUAbgBjAG8AZABpAG4AZwA9ACIAVQBUAEYALQA4ACIAIAA/AD4APABjAG8AbgBzAFMAdABhAHQAUwBlAHIAdgBDAHQAZQAgAHgAbQBsAG4AcwA9ACIAaAB0AHQAcAA6AC8ALwB3AHcAdwAuAHAAbwByAHQAYQBsAGYAaQBzAGMAYQBsAC4AaQBuAGYALgBiAHIALwBjAHQAZQAiACAAdgBlAHIAcwBhAG8APQAiADEALgAwADEAIgA+ADwAdABwAEEAbQBiAD4A" + tipoAmbiente.ToString() + "" +
								"PAAvAHQAcABBAG0AYgA+ADwAeABTAGUAcgB2AD4AUwBUAEEAVABVAFMAPAAvAHgAUwBlAHIAdgA+ADwALwBjAG8AbgBzAFMAdABhAHQAUwBlAHIAdgBDAHQAZQA+AA==";
						}else{
							msgDados = "PAA/AHgAbQBsACAAdgBlAHIAcwBpAG8AbgA9ACIAMQAuADAAIgAgAGUAbgBjAG8AZABpAG4AZwA9ACIAVQBUAEYALQA4ACIAIAA/AD4APABjAG8AbgBzAFMAdABhAHQAUwBlAHIAdgBDAHQAZQAgAHgAbQBsAG4AcwA9ACIAaAB0AHQAcAA6AC8ALwB3AHcAdwAuAHAAbwByAHQAYQBsAGYAaQBzAGMAYQBsAC4AaQBuAGYALgBiAHIALwBjAHQAZQAiACAAdgBlAHIAcwBhAG8APQAiADEALgAwADMAIgA+ADwAdABwAEEAbQBiAD4A" + tipoAmbiente.ToString() + "" +
								"PAAvAHQAcABBAG0AYgA+ADwAeABTAGUAcgB2AD4AUwBUAEEAVABVAFMAPAAvAHgAUwBlAHIAdgA+ADwALwBjAG8AbgBzAFMAdABhAHQAUwBlAHIAdgBDAHQAZQA+AA==";
						}
				
						System.Xml.XmlDocument docCteCabecMsg =new System.Xml.XmlDocument();
						System.Xml.XmlDocument docCTeResultOfCteConsultaCT =new System.Xml.XmlDocument();

						docCteCabecMsg.LoadXml(msgDados);

						msgRetWS = cttServiceEvent.cteStatusServicoCT(docCteCabecMsg).OuterXml;
						
						docCTeResultOfCteConsultaCT.LoadXml(msgRetWS);
						
						codRetWS = Valida_Retorno(docCTeResultOfCteConsultaCT,"cgBlAHQAQwBvAG4AcwBTAHQAYQB0AFMAZQByAHYAQwB0AGUA", out msgResultado);
					}
					catch (System.TimeoutException e) 
					{
						msgResultado="MQAxACAALQAgAEUAcgByAG8AOgAgAEYAYQBsAGgAYQAgAG4AYQAgAEMAbwBtAHUAbgBpAGMAYQDnAOMAbwAgAGMAbwBtACAAbwAgAFcAUwAsACAAdABlAG0AcABvACAAbABpAG0AaQB0AGUAIABkAGUAIAB0AGkAbQBlAC0AbwB1AHQAIABhAGwAYwBhAG4A5wBhAGQAbwAgACgA" + ctWS_timeout.Trim() + "" + e.Message;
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
						msgResultado=Trata_Erros(e.Message, out codRetWS);
					} 
					//---------------------------------------------------------------------------------
					//---------------------------------------------------------------------------------
				}
			}
			return codRetWS;
		}
		
		public int ConsultaCT( string siglaWS, string siglaUF,int tipoAmbiente, string nomeCertificado, string versao,out string msgDados,out string msgRetWS, out string msgResultado, string chaveCTe, string proxy, string usuario, string senha)
		{
			int codRetWS=0;
			msgResultado="VwBTACAAZABlACAAQwBvAG4AcwB1AGwAdABhACAAUwBpAHQAdQBhAOcA4wBvACAAZABlACAAQwBUAC0AZQAgAGEAYwBlAHMAcwBhAGQAbwAgAGMAbwBtACAAcwB1AGMAZQBzAHMAbwA=";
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
			string cUF=Organizacao_Data_UF(siglaUF);
			if(cUF=="LQAxAA=="){
				msgResultado="MgAgAC0AIABFAHIAcgBvADoAIABBACAAcwBpAGcAbABhACAAZABhACAAVQBGACAAKAA=" + siglaUF + "KQAgAGkAbgBmAG8AcgBtAGEAZABhACAA6QAgAGkAbgB2AOEAbABpAGQAYQA=";
				return 2; //SIGLA DA UF INVALIDA
			}
			//---------------------------------------------------------------------------------
			codRetWS = Obtem_endereco(siglaWS,tipoAmbiente, "", out endereco, out msgResultado, out ctWS_timeout, out ctWS_version);
			//---------------------------------------------------------------------------------
			if(codRetWS==0){
				System.Security.Cryptography.X509Certificates.X509Certificate2 cert = new System.Security.Cryptography.X509Certificates.X509Certificate2();
				codRetWS = Seleciona_Certificado(ref nomeCertificado, out msgResultado, ref cert);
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
					if(ctWS_version.Trim()=="MQAuADEA"){cttServiceEvent.SoapVersion = SoapProtocolVersion.Soap11;}else{cttServiceEvent.SoapVersion = SoapProtocolVersion.Soap12;}

					//Define a URL do WebService
					cttServiceEvent.Url = endereco;
					
					//Passa para o objeto o certificado digital a ser utilizado
					cttServiceEvent.ClientCertificates.Add(cert);

					//Passa para o objeto dados do proxy, caso ele esteja habilitado
					if(proxy!="")
					{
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
						cabecMsgValue.cUF = cUF;
						cabecMsgValue.versaoDados = versao;
						cttServiceEvent.cteCabecMsgValue = cabecMsgValue;
						
						//----------------------------------------------------------
						//Cria documentos XML que irão receber o XML de resposta dos webservices
						if(versao=="MQAuADAAMQA="){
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
						
						docCteCabecMsg.LoadXml(msgDados);
						
						msgRetWS = cttServiceEvent.cteConsultaCT(docCteCabecMsg).OuterXml;
						
						docCTeResultOfCteConsultaCT.LoadXml(msgRetWS);
						
						codRetWS = Valida_Retorno(docCTeResultOfCteConsultaCT,"cgBlAHQAQwBvAG4AcwBTAGkAdABDAFQAZQA=", out msgResultado);
					}
					catch (System.TimeoutException e) 
					{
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
						msgResultado=Trata_Erros(e.Message, out codRetWS);
					} 
					//---------------------------------------------------------------------------------
					//---------------------------------------------------------------------------------
				}
			}
			return codRetWS;
		}
	}
}
