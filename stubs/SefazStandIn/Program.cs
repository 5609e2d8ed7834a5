// Stand-in for the SEFAZ web services, which can't be reached from here.
// Answers SOAP 1.2 on the addresses of the library's settings file (CTe_Util_WS.xml):
// consultaCadastro2 looks the CNPJ, CPF or IE up in contribuintes.xml; any other operation gets a SOAP fault.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace SefazStandIn
{
    public class ServidorSefaz
    {
        const string Soap12 = "http://www.w3.org/2003/05/soap-envelope";
        const string NfeNS = "http://www.portalfiscal.inf.br/nfe";
        const string CadastroNS = "http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro2";

        readonly HttpListener listener = new HttpListener();
        readonly XmlDocument contribuintes = new XmlDocument();

        public ServidorSefaz(string arquivoConfig, string arquivoContribuintes)
        {
            contribuintes.Load(arquivoContribuintes);
            XmlDocument config = new XmlDocument();
            config.Load(arquivoConfig);
            foreach (XmlElement ws in config.GetElementsByTagName("ws"))
            {
                Uri url = new Uri(ws.GetAttribute("url"));
                string prefixo = url.GetLeftPart(UriPartial.Authority) + "/";
                if (!listener.Prefixes.Contains(prefixo))
                {
                    listener.Prefixes.Add(prefixo);
                }
            }
        }

        public ICollection<string> Enderecos { get { return listener.Prefixes; } }

        public void Iniciar()
        {
            listener.Start();
            Thread atende = new Thread(delegate ()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext contexto;
                    try
                    {
                        contexto = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    Atende(contexto);
                }
            });
            atende.IsBackground = true;
            atende.Start();
        }

        public void Parar()
        {
            listener.Close();
        }

        /// <summary>
        /// Takes requests with no client certificate at all, unlike SEFAZ, which accepts these
        /// calls only over HTTPS from a client presenting its certificate.
        /// </summary>
        void Atende(HttpListenerContext contexto)
        {
            int status = 200;
            string resposta;
            try
            {
                XmlDocument envelope = new XmlDocument();
                envelope.Load(contexto.Request.InputStream);
                XmlNamespaceManager ns = new XmlNamespaceManager(envelope.NameTable);
                ns.AddNamespace("soap", Soap12);
                XmlElement dados = (XmlElement)envelope.SelectSingleNode("/soap:Envelope/soap:Body/*", ns);
                if (dados == null || dados.NamespaceURI != CadastroNS)
                {
                    throw new InvalidOperationException("Operação não atendida pelo SEFAZ substituto: " + (dados == null ? "(corpo vazio)" : dados.NamespaceURI + ":" + dados.LocalName));
                }
                XmlElement cUF = (XmlElement)envelope.SelectSingleNode("/soap:Envelope/soap:Header/*/*[local-name()='cUF']", ns);
                resposta = "<consultaCadastro2Result xmlns=\"" + CadastroNS + "\">" + ConsultaCadastro(dados, cUF == null ? "" : cUF.InnerText) + "</consultaCadastro2Result>";
            }
            catch (Exception erro)
            {
                status = 500;
                resposta = "<soap:Fault><soap:Code><soap:Value>soap:Receiver</soap:Value></soap:Code><soap:Reason><soap:Text xml:lang=\"pt-BR\">" + System.Security.SecurityElement.Escape(erro.Message) + "</soap:Text></soap:Reason></soap:Fault>";
            }
            byte[] corpo = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + Soap12 + "\"><soap:Body>" + resposta + "</soap:Body></soap:Envelope>");
            contexto.Response.StatusCode = status;
            contexto.Response.ContentType = "application/soap+xml; charset=utf-8";
            contexto.Response.ContentLength64 = corpo.Length;
            contexto.Response.OutputStream.Write(corpo, 0, corpo.Length);
            contexto.Response.Close();
        }

        string ConsultaCadastro(XmlElement dados, string cUF)
        {
            XmlNamespaceManager ns = new XmlNamespaceManager(dados.OwnerDocument.NameTable);
            ns.AddNamespace("nfe", NfeNS);
            XmlElement infCons = (XmlElement)dados.SelectSingleNode("nfe:ConsCad/nfe:infCons", ns);
            string uf = infCons["UF", NfeNS].InnerText;
            XmlElement argumento = null;
            foreach (string tag in new string[] { "CNPJ", "CPF", "IE" })
            {
                if (infCons[tag, NfeNS] != null)
                {
                    argumento = infCons[tag, NfeNS];
                }
            }
            StringBuilder achados = new StringBuilder();
            foreach (XmlElement infCad in contribuintes.GetElementsByTagName("infCad", NfeNS))
            {
                if (infCad["UF", NfeNS].InnerText == uf && infCad[argumento.LocalName, NfeNS] != null && infCad[argumento.LocalName, NfeNS].InnerText == argumento.InnerText)
                {
                    achados.Append(infCad.OuterXml.Replace(" xmlns=\"" + NfeNS + "\"", ""));
                }
            }
            // Any number of matching records gives 111 here, while the real consultaCadastro2
            // answers 112 when more than one record is found.
            string cStat = achados.Length > 0 ? "111" : "259";
            string xMotivo = achados.Length > 0 ? "Consulta cadastro com ocorrência" : "Rejeição: " + argumento.LocalName + " da consulta não cadastrado como contribuinte na UF";
            return "<retConsCad xmlns=\"" + NfeNS + "\" versao=\"2.00\"><infCons><verAplic>SEFAZ-SUBSTITUTO</verAplic><cStat>" + cStat + "</cStat><xMotivo>" + xMotivo +
                "</xMotivo><UF>" + uf + "</UF>" + argumento.OuterXml.Replace(" xmlns=\"" + NfeNS + "\"", "") + "<dhCons>" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "</dhCons><cUF>" + cUF + "</cUF>" + achados + "</infCons></retConsCad>";
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            string pasta = AppDomain.CurrentDomain.BaseDirectory;
            ServidorSefaz servidor = new ServidorSefaz(args.Length > 0 ? args[0] : Path.Combine(pasta, "CTe_Util_WS.xml"), Path.Combine(pasta, "contribuintes.xml"));
            servidor.Iniciar();
            Console.WriteLine("SEFAZ substituto atendendo em " + string.Join(", ", servidor.Enderecos));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
