/*
 * The Util class is exposed to COM. It signs XML with a certificate from the current user's store,
 * finds a signing certificate by subject or lets the user pick one, builds the 44-character access
 * key with a mod-11 check digit, and validates XML against a schema file stored beside the
 * assembly. The static constructor prepares Startup and StringCrypt before any member runs, and
 * messages, store names and format patterns come from StringCrypt.Uncrypt. Outcomes are reported
 * through integer return codes and out message strings. CriaChaveCTe validates each field,
 * concatenates the padded fields, appends the code from GeraCodigoNumerico and lets
 * MontaChaveComDV add the check digit.
 */
using System;
using System.Windows.Forms;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using System.Globalization;
using System.Runtime.InteropServices;

namespace CTe_Util
{
    /// <summary>
    /// Classe de apoio aos processos do CT-e para sistemas externos via COM:
    /// assinatura digital de XML, seleção de certificado digital e geração da chave de acesso.
    /// </summary>
    [Guid("25567da7-17e9-46d5-bfa8-8ae4cc7da6e1")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(CTe_Util_Events))]
    public partial class Util : CTe_Util_Interface
    {
        #region Variáveis por permissão do usuário
        private int _CodigoCNPJ;
        private string _Senha;
        #endregion

        /// <summary>
        /// Runs once before the first Util is created or any static member is used, so Startup.Run
        /// and StringCrypt setup happen before any Uncrypt call made by the methods below.
        /// </summary>
        static Util()
        {
            Startup.Run();
            StringCrypt.Initialize();
        }

        /// <summary>
        /// Construtor padrão da classe Util.
        /// </summary>
        public Util()
        {
            // Each new instance initializes StringCrypt again as well, so every string decryption
            // done by the instance methods follows this call.
            StringCrypt.Initialize();
        }
        #region ASSINATURA, CERTIFICADO E CHAVE DE ACESSO
        /// <summary>
        /// Retorna a versão da DLL.
        /// </summary>
        /// <returns>String com a versão</returns>
        public string Versao()
        {
            // Returns the version text by decrypting a constant; nothing else is read.
            return StringCrypt.Uncrypt("QwBUAGUAXwBVAHQAaQBsAF8AdgAwAC4AMwAgADAAMQAtADEAMAAtADIAMAAwADkAIAAtACAAqQAgADIAMAAwADkAIAAtACAAdwB3AHcALgBmAGwAZQB4AGQAbwBjAHMALgBjAG8AbQAuAGIAcgAgAC0AIABUAG8AZABvAHMAIABvAHMAIABkAGkAcgBlAGkAdABvAHMAIAByAGUAcwBlAHIAdgBhAGQAbwBzAA==");
        }
        /// <summary>
        /// Assina o documento XML com a Assinatura Digital ICP-Brasil.
        /// </summary>
        /// <param name="XMLString">Documento desejado em formato de String</param>
        /// <param name="RefUri">Tag a ser assinada</param>
        /// <param name="Nome">Subject name do Certificado Digital</param> 
        /// <param name="XMLAssinado">Conteúdo do XML assinado</param>
        /// <param name="msgResultado">Mensagem de resultado do processamento</param>
        /// <returns>Código de retorno: 0 = sucesso</returns>
        public int Assinar(string XMLString, string RefUri, string Nome, out string XMLAssinado, out string msgResultado)
        {
            // Return codes: 0 success, 1 store failure or other outer exception, 2 no certificate
            // with the given subject, 3 XML that fails to load or any other exception before
            // signing starts, 4 tag absent, 5 tag repeated, 6 rejected by the marker check below,
            // 7 signing failure. XMLAssinado stays empty on every code but 0.
            int RetornoWS = 0;
            XMLAssinado = "";
            // The success message is set first and is overwritten by each failure branch, so it
            // survives only when all checks pass.
            msgResultado = StringCrypt.Uncrypt("QQBzAHMAaQBuAGEAdAB1AHIAYQAgAHIAZQBhAGwAaQB6AGEAZABhACAAYwBvAG0AIABzAHUAYwBlAHMAcwBvAA==");
            try
            {
                X509Certificate2 cert = new X509Certificate2();
                // Opens a current-user store whose name comes from StringCrypt; OpenExistingOnly
                // makes the open fail rather than create the store, which lands in the outer catch
                // with code 1.
                X509Store store = new X509Store(StringCrypt.Uncrypt("TQBZAA=="), StoreLocation.CurrentUser);
                store.Open(OpenFlags.OpenExistingOnly);
                X509Certificate2Collection collection = store.Certificates;
                // Exact match on the full subject distinguished name with validOnly false; unlike
                // the lookup methods below there is no filter on validity dates or key usage here,
                // so any certificate with that subject is used.
                X509Certificate2Collection selectedCollection = collection.Find(X509FindType.FindBySubjectDistinguishedName,  Nome, false);
                // Closing the store here does not affect the certificates already held in the
                // found collection.
                store.Close();
                if (selectedCollection.Count == 0)
                {
                    RetornoWS = 2;
                    msgResultado = StringCrypt.Uncrypt("") + Nome.Trim();
                }
                else
                {
                    // When several certificates share the subject, the first one returned by the
                    // store is taken.
                    cert = selectedCollection[0];
                    XmlDocument xmldoc = new XmlDocument();
                    // Whitespace is dropped on load, so the signed output is re-serialized without
                    // the caller's formatting.
                    xmldoc.PreserveWhitespace = false;
                    // With no resolver, DTDs or external entities referenced by the input are not
                    // fetched during LoadXml.
                    xmldoc.XmlResolver = null;
                    try
                    {
                        xmldoc.LoadXml(XMLString);
                        
                        // RefUri is an element name, not a URI; the count must be exactly one for
                        // signing to go ahead, because the reference and the signature are tied to
                        // a single element.
                        int quant = xmldoc.GetElementsByTagName(RefUri).Count;
                        if (quant == 0)
                        {
                            RetornoWS = 4;
                            msgResultado = StringCrypt.Uncrypt("RQByAHIAbwA6ACAAQQAgAHQAYQBnACAAZABlACAAYQBzAHMAaQBuAGEAdAB1AHIAYQAgAA==") + RefUri.Trim() + StringCrypt.Uncrypt("IABpAG4AZQB4AGkAcwB0AGUA");
                        }
                        else
                        if (quant > 1)
                        {
                            RetornoWS = 5;
                            msgResultado = StringCrypt.Uncrypt("RQByAHIAbwA6ACAAQQAgAHQAYQBnACAAZABlACAAYQBzAHMAaQBuAGEAdAB1AHIAYQAgAA==") + RefUri.Trim() + StringCrypt.Uncrypt("IABuAOMAbwAgAOkAIAB1AG4AaQBjAGEALAAgAGEAIABhAHMAcwBpAG4AYQB0AHUAcgBhACAAZABlAHYAZQAgAHMAZQByACAAcgBlAGEAbABpAHoAYQBkAGEAIABlAG0AIAB1AG0AIABDAFQALQBlACwAIABvACAAQwBUAC0AZQAgAGQAZQB2AGUAIABzAGUAcgAgAGkAbgBzAGUAcgBpAGQAYQAgAG4AbwAgAGwAbwB0AGUAIABzAG8AbQBlAG4AdABlACAAYQBwAPMAcwAgAG8AIABwAHIAbwBjAGUAcwBzAG8AIABkAGUAIABhAHMAcwBpAG4AYQB0AHUAcgBhAC4A");
                        }
                        else
                        if (RefUri.Trim() != "" && XMLString.IndexOf(StringCrypt.Uncrypt("PABlAG4AdgBpAEMAVABlAD4A")) > 0)
                        {
                            RetornoWS = 6;
                            msgResultado = StringCrypt.Uncrypt("RQByAHIAbwA6ACAAVABlAG4AdABhAHQAaQB2AGEAIABkAGUAIABhAHMAcwBpAG4AYQByACAAdQBtACAAQwBUAC0AZQAgAGMAbwBuAHQAaQBkAG8AIABlAG0AIAB1AG0AIABsAG8AdABlACwAIABhACAAYQBzAHMAaQBuAGEAdAB1AHIAYQAgAGQAZQB2AGUAIABzAGUAcgAgAHIAZQBhAGwAaQB6AGEAZABhACAAZQBtACAAdQBtACAAQwBUAC0AZQAgAGYAbwByAGEAIABkAG8AIABsAG8AdABlACwAIABkAGUAdgBlAG4AZABvACAAcwBlAHIAIABpAG4AcwBlAHIAaQBkAGEAIABuAG8AIABsAG8AdABlACAAcwBvAG0AZQBuAHQAZQAgAGEAcADzAHMAIABvACAAcAByAG8AYwBlAHMAcwBvACAAZABlACAAYQBzAHMAaQBuAGEAdAB1AHIAYQAuAA==");
                        }
                        else
                        {
                            try
                            {
                                SignedXml sig = new SignedXml(xmldoc);
                                // The certificate's private key must be present and usable by
                                // SignedXml; otherwise the exception is caught below as code 7.
                                sig.SigningKey = cert.PrivateKey;
                                Reference reference = new Reference();
                                // Looks on the single matching element for an attribute named by a
                                // decrypted constant and builds the reference URI as a decrypted
                                // prefix plus that attribute's value; if no attribute matches, the
                                // Reference keeps its default Uri.
                                XmlAttributeCollection attrs = xmldoc.GetElementsByTagName(RefUri).Item(0).Attributes;
                                foreach (XmlAttribute attr in attrs)
                                {
                                    if (attr.Name == StringCrypt.Uncrypt("SQBkAA=="))
                                    {
                                        reference.Uri = StringCrypt.Uncrypt("IwA=") + attr.InnerText;
                                    }
                                }
                                // The enveloped-signature transform excludes the Signature element
                                // from the digest, which lets the signature be appended inside the
                                // same document afterwards without changing what was hashed;
                                // canonicalization then fixes the exact form that is digested.
                                XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
                                reference.AddTransform(env);
                                XmlDsigC14NTransform canMethod = new XmlDsigC14NTransform();
                                reference.AddTransform(canMethod);
                                sig.AddReference(reference);

                                KeyInfo keyInfo = new KeyInfo();
                                // Embeds the signer's X.509 certificate in KeyInfo so a verifier
                                // can check the signature without a separate copy of the
                                // certificate.
                                keyInfo.AddClause(new KeyInfoX509Data(cert));
                                sig.KeyInfo = keyInfo;
                                sig.ComputeSignature();

                                XmlElement signature = sig.GetXml();
                                // The signature goes in as the last child of the root element, not
                                // inside the signed element; ImportNode is needed because GetXml
                                // builds the element in a different owner document.
                                xmldoc.DocumentElement.AppendChild(xmldoc.ImportNode(signature, true));
                                XMLAssinado = xmldoc.OuterXml;
                            }
                            catch (Exception ex)
                            {
                                RetornoWS = 7;
                                msgResultado = StringCrypt.Uncrypt("RQByAHIAbwA6ACAAQQBvACAAYQBzAHMAaQBuAGEAcgAgAG8AIABkAG8AYwB1AG0AZQBuAHQAbwAgAC0AIAA=") + ex.Message + StringCrypt.Uncrypt("LAAgAGMAYQBzAG8AIABlAHMAdABlAGoAYQAgAHUAdABpAGwAaQB6AGEAbgBkAG8AIAB1AG0AIABjAGUAcgB0AGkAZgBpAGMAYQBkAG8AIABkAGkAZwBpAHQAYQBsACAAZABvACAAdABpAHAAbwAgAEEAMwAsACAAZQB4AGkAcwB0AGUAIAB1AG0AYQAgAGcAcgBhAG4AZABlACAAcABvAHMAcwBpAGIAaQBsAGkAZABhAGQAZQAgAGQAZQAgAG8AIABzAG8AZgB0AHcAYQByAGUAIABkAG8AIABnAGUAcgBlAG4AYwBpAGEAZABvACAAZABlACAAZABpAHMAcABvAHMAaQB0AGkAdgBvACAAZQBzAHQAYQByACAAZABlAHMAYQB0AHUAYQBsAGkAegBhAGQAbwAsACAAcAByAG8AYwB1AHIAZQAgAG8AYgB0AGUAcgAgAHUAbQBhACAAdgBlAHIAcwDjAG8AIABtAGEAaQBzACAAYQB0AHUAYQBsAGkAegBhAGQAYQAuAC4A");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Also catches exceptions from the count and marker checks, since they run
                        // inside this try.
                        RetornoWS = 3;
                        msgResultado = StringCrypt.Uncrypt("RQByAHIAbwA6ACAAWABNAEwAIABtAGEAbAAgAGYAbwByAG0AYQBkAG8AIAAtACAA") + ex.Message;
                    }
                }
            }
            catch (Exception ex)
            {
                RetornoWS = 1;
                msgResultado = StringCrypt.Uncrypt("") + ex.Message;
            }
            return RetornoWS;
        }
        /// <summary>
        /// Pesquisa um certificado digital válido para assinatura no repositório do usuário.
        /// </summary>
        /// <param name="Nome">Subject name do certificado; vazio abre uma janela para o usuário escolher o certificado</param>
        /// <param name="MsgResultado">Mensagem de resultado</param>
        /// <returns>Código de retorno da pesquisa</returns>
        public int PegaNomeCertificado(ref string Nome, out string MsgResultado)
        {
            X509Certificate2 cert = new X509Certificate2();
            MsgResultado = "";
            // Code 4 is the default, so the catch path returns it. The other codes are 0 for a
            // certificate chosen in the dialog, 1 for one found by name, 2 for a dialog closed
            // without a choice and 3 for no valid signing certificate with that name.
            int RetornoCertificado = 4;                   //Não identificado
            try
            {
                X509Store store = new X509Store(StringCrypt.Uncrypt("TQBZAA=="), StoreLocation.CurrentUser);
                store.Open(OpenFlags.OpenExistingOnly);
                X509Certificate2Collection collection = store.Certificates;
                // Keeps only certificates valid at the current local time that declare the
                // DigitalSignature key usage, so both the dialog and the name search work on the
                // same filtered set.
                X509Certificate2Collection validCollection = collection.Find(X509FindType.FindByTimeValid, System.DateTime.Now, false);
                X509Certificate2Collection signingCollection = validCollection.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, false);
                // A null or empty Nome means interactive choice: a Windows Forms dialog opens and
                // blocks until the user answers, so this path needs a desktop session.
                if (Nome == "" || Nome == null)
                {
                        X509Certificate2Collection selectedCollection = X509Certificate2UI.SelectFromCollection(signingCollection, StringCrypt.Uncrypt(""), StringCrypt.Uncrypt("UwBlAGwAZQBjAGkAbwBuAGUAIABvACAAQwBlAHIAdABpAGYAaQBjAGEAZABvACAARABpAGcAaQB0AGEAbAAgAHAAYQByAGEAIAB1AHMAbwAgAG4AbwAgAGEAcABsAGkAYwBhAHQAaQB2AG8A"), X509SelectionFlag.SingleSelection);
                    if (selectedCollection.Count == 0)
                    {
                        cert.Reset();
                        MsgResultado = StringCrypt.Uncrypt("RQByAHIAbwA6ACAATgBlAG4AaAB1AG0AIABDAGUAcgB0AGkAZgBpAGMAYQBkAG8AIABTAGUAbABlAGMAaQBvAG4AYQBkAG8A");
                        RetornoCertificado = 2;                                    //Nenhum certificado
                    }
                    else
                    {
                        cert = selectedCollection[0];
                        MsgResultado = StringCrypt.Uncrypt("");
                        // Nome is a ref parameter; on success it is overwritten with the full
                        // subject, which is the form Assinar needs for its exact subject match.
                        Nome = cert.Subject;
                        RetornoCertificado = 0;                                   //Certificado selecionado
                    }
                }
                else
                {
                    // Searches by exact subject distinguished name within the filtered set, so a
                    // certificate that exists but is outside its validity period or lacks
                    // DigitalSignature yields code 3.
                    X509Certificate2Collection selectedCollection = signingCollection.Find(X509FindType.FindBySubjectDistinguishedName, Nome, false);
                    if (selectedCollection.Count == 0)
                    {
                        cert.Reset();
                        MsgResultado = StringCrypt.Uncrypt("RQByAHIAbwA6ACAATgBlAG4AaAB1AG0AIABjAGUAcgB0AGkAZgBpAGMAYQBkAG8AIAB2AOEAbABpAGQAbwAgAGYAbwBpACAAZQBuAGMAbwBuAHQAcgBhAGQAbwAgAGMAbwBtACAAbwAgAG4AbwBtAGUAIABpAG4AZgBvAHIAbQBhAGQAbwA=");
                        // Clears Nome so the caller does not go on with a name that was not found.
                        Nome = "";
                        RetornoCertificado = 3;                                   //Nenhum certificado valido
                    }
                    else
                    {
                        cert = selectedCollection[0];
                        MsgResultado = StringCrypt.Uncrypt("RgBvAGkAIABzAGUAbABlAGMAaQBvAG4AYQBkAG8AIAB1AG0AIABDAGUAcgB0AGkAZgBpAGMAYQBkAG8AIABjAG8AbQAgAG8AIABuAG8AbQBlACAAaQBuAGYAbwByAG0AYQBkAG8A");
                        Nome = cert.Subject;
                        RetornoCertificado = 1;                                   //Certificado encontrado
                    }
                }
                store.Close();
                return RetornoCertificado;
            }
            catch (Exception ex)
            {
                // Returns code 4 with the exception text appended; Nome keeps whatever value it
                // had when the exception occurred.
                MsgResultado = StringCrypt.Uncrypt("RQByAHIAbwA6ACAAQwBlAHIAdABpAGYAaQBjAGEAZABvACAARABpAGcAaQB0AGEAbAAgAC0AIABFAHIAcgBvACAASQBuAGUAcwBwAGUAcgBhAGQAbwA6ACAA") + ex.Message;
                return RetornoCertificado;
            }
        }
        /// <summary>
        /// Pesquisa um certificado digital válido para assinatura e retorna os seus dados.
        /// </summary>
        /// <param name="Nome">Subject name do certificado; vazio abre uma janela para o usuário escolher o certificado</param>
        /// <param name="MsgResultado">Mensagem de resultado</param>
        /// <param name="Titular">Nome do titular do certificado</param>
        /// <param name="CNPJ">CNPJ do titular do certificado</param>
        /// <param name="NroSerie">Número de série do certificado</param>
        /// <param name="Emissor">Emissor do certificado</param>
        /// <param name="InicioValidade">Início da validade (dd/MM/yyyy)</param>
        /// <param name="FimValidade">Fim da validade (dd/MM/yyyy)</param>
        /// <returns>Código de retorno da pesquisa: 0 = selecionado; 1 = encontrado</returns>
        public int PegaDadosCertificado(ref string Nome, out string MsgResultado, out string Titular, out string CNPJ, out string NroSerie, out string Emissor, out string InicioValidade, out string FimValidade)
        {
            // A fresh certificate object is passed by ref and is replaced by Seleciona_Certificado
            // on codes 0 and 1.
            X509Certificate2 cert = new X509Certificate2();
            Titular = "";
            CNPJ = "";
            NroSerie = "";
            Emissor = "";
            InicioValidade = "";
            FimValidade = "";
            int RetornoCertificado = Seleciona_Certificado(ref Nome, out MsgResultado, ref cert);
            // Codes 0 (chosen in the dialog) and 1 (found by name) mean cert holds the selected
            // certificate; on 6, 7 or 8 all data outputs stay empty.
            if (RetornoCertificado <= 1)
            {
                // The simple name is split at the first colon only. For "EMPRESA
                // X:11222333000181", Titular becomes "EMPRESA X" and CNPJ becomes
                // "11222333000181". Without a colon the whole name goes to Titular and CNPJ stays
                // empty. The CNPJ part is not checked with ValidaCNPJ.
                string[] nomeCNPJ = cert.GetNameInfo(X509NameType.SimpleName, false).Split(new char[] { ':' }, 2);
                Titular = nomeCNPJ[0];
                if (nomeCNPJ.Length > 1)
                {
                    CNPJ = nomeCNPJ[1];
                }
                NroSerie = cert.SerialNumber;
                Emissor = cert.Issuer;
                // The invariant culture keeps the slash separator regardless of the machine's
                // regional settings; NotBefore and NotAfter are expressed in local time.
                InicioValidade = cert.NotBefore.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                FimValidade = cert.NotAfter.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            }
            return RetornoCertificado;
        }
        /// <summary>
        /// Uses the same filtering and matching as PegaNomeCertificado with its own code set: 0
        /// chosen in the dialog, 1 found by name, 6 dialog closed, 7 name not found among valid
        /// signing certificates, 8 exception. It also hands the certificate back through cert,
        /// which PegaDadosCertificado relies on.
        /// </summary>
        internal int Seleciona_Certificado(ref string Nome, out string MsgRetorno, ref X509Certificate2 cert)
        {
            MsgRetorno = "";
            try
            {
                int RetornoCertificado;
                X509Store store = new X509Store(StringCrypt.Uncrypt("TQBZAA=="), StoreLocation.CurrentUser);
                store.Open(OpenFlags.OpenExistingOnly);
                X509Certificate2Collection collection = store.Certificates;
                X509Certificate2Collection validCollection = collection.Find(X509FindType.FindByTimeValid, System.DateTime.Now, false);
                X509Certificate2Collection signingCollection = validCollection.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, false);
                if (Nome == "" || Nome == null)
                {
                    X509Certificate2Collection selectedCollection = X509Certificate2UI.SelectFromCollection(signingCollection, StringCrypt.Uncrypt(""), StringCrypt.Uncrypt("UwBlAGwAZQBjAGkAbwBuAGUAIABvACAAQwBlAHIAdABpAGYAaQBjAGEAZABvACAARABpAGcAaQB0AGEAbAAgAHAAYQByAGEAIAB1AHMAbwAgAG4AbwAgAGEAcABsAGkAYwBhAHQAaQB2AG8A"), X509SelectionFlag.SingleSelection);
                    if (selectedCollection.Count == 0)
                    {
                        cert.Reset();
                        MsgRetorno = StringCrypt.Uncrypt("");
                        RetornoCertificado = 6;                                   // Sem Certificado
                    }
                    else
                    {
                        cert = selectedCollection[0];
                        MsgRetorno = StringCrypt.Uncrypt("");
                        Nome = cert.Subject;
                        RetornoCertificado = 0;                                   // Certificado Selecionado
                    }
                }
                else
                {
                    X509Certificate2Collection selectedCollection = signingCollection.Find(X509FindType.FindBySubjectDistinguishedName, Nome, false);
                    if (selectedCollection.Count == 0)
                    {
                        cert.Reset();
                        // The message embeds the requested name before Nome is cleared on the next
                        // line, so the order of these two lines matters.
                        MsgRetorno = StringCrypt.Uncrypt("NwAgAC0AIABFAHIAcgBvADoAIABOAGUAbgBoAHUAbQAgAGMAZQByAHQAaQBmAGkAYwBhAGQAbwAgAGQAaQBnAGkAdABhAGwAIAB2AOEAbABpAGQAbwAgAGYAbwBpACAAZQBuAGMAbwBuAHQAcgBhAGQAbwAgAGMAbwBtACAAbwAgAHMAdQBiAGoAZQBjAHQAIABuAGEAbQBlACAAKAA=") + Nome + StringCrypt.Uncrypt("KQAgAGkAbgBmAG8AcgBtAGEAZABvAA==");
                        Nome = "";
                        RetornoCertificado = 7;                                   // Certificado Invalido
                    }
                    else
                    {
                        cert = selectedCollection[0];
                        MsgRetorno = StringCrypt.Uncrypt("MQAgAC0AIABFAHgAaQBzAHQAZQAgAHUAbQAgAGMAZQByAHQAaQBmAGkAYwBhAGQAbwAgAGQAaQBnAGkAdABhAGwAIABjAG8AbQAgAG8AIABuAG8AbQBlACAAaQBuAGYAbwByAG0AYQBkAG8A");
                        Nome = cert.Subject;
                        RetornoCertificado = 1;                                   // Certificado Localizado
                    }
                }
                store.Close();
                return RetornoCertificado;
            }
            catch (Exception ex)
            {
                MsgRetorno = StringCrypt.Uncrypt("OAAgAC0AIABFAHIAcgBvADoAIABGAGEAbABoAGEAIABhAG8AIABhAGMAZQBzAHMAYQByACAAbwAgAEMAUwBQACAAZABvACAAVwBpAG4AZABvAHcAcwAgAHAAYQByAGEAIABzAGUAbABlAGMAaQBvAG4AYQByACAAbwAgAGMAZQByAHQAaQBmAGkAYwBhAGQAbwAgAGQAaQBnAGkAdABhAGwAIABjAG8AbQAgAHMAdQBiAGoAZQBjAHQAIABuAGEAbQBlACAAKAA=") + Nome + StringCrypt.Uncrypt("KQA6ACAA") + ex.Message;
                // Code 8 is returned directly, leaving cert and Nome as they were when the
                // exception occurred.
                return 8;                                           // Erro interno
            }
        }
        /// <summary>
        /// Monta a chave de acesso do CT-e.
        /// </summary>
        /// <param name="cUF">Código da UF (2 dígitos)</param>
        /// <param name="Ano">Dois últimos dígitos do ano</param>
        /// <param name="Mes">Mês (01 a 12)</param>
        /// <param name="CNPJ">CNPJ do emitente</param>
        /// <param name="modelo">Modelo do documento</param>
        /// <param name="serie">Série (0 a 999)</param>
        /// <param name="numero">Número (1 a 999999999)</param>
        /// <param name="codigoSeguranca">Código de segurança usado na geração do código numérico</param>
        /// <param name="msgResultado">Mensagem de resultado</param>
        /// <param name="cCT">Código numérico gerado</param>
        /// <param name="cDV">Dígito verificador da chave</param>
        /// <param name="chaveCTe">Chave de acesso completa</param>
        /// <returns>Código de retorno: 0 = sucesso; 1 a 8 indicam o campo inválido.</returns>
        public int CriaChaveCTe(string cUF, string Ano, string Mes, string CNPJ, string modelo, string serie, string numero,
            string codigoSeguranca, out string msgResultado, out string cCT, out string cDV, out string chaveCTe)
        {
            // All outputs start empty, so every early return leaves cCT, cDV and chaveCTe blank;
            // return codes 1 to 8 follow the order of the checks below.
            msgResultado = "";
            cCT = "";
            cDV = "";
            chaveCTe = "";
            if (cUF.Length == 2)
            {
                string strUF = StringCrypt.Uncrypt("MTEyMTMxMzIxMzMxMzUxMzYxMzcxMzgxMzkxNTE1MjE1MzE1NDE1NTE1NjIxMTIxMjEyMjEzMzE1MDE1MA==");
                // This is a substring search over a decrypted list of accepted codes; only the
                // two-character length was checked before it.
                int Pos = strUF.IndexOf(cUF);
                if (Pos == -1)
                {
                    msgResultado = StringCrypt.Uncrypt("RQByAHIAbwA6ACAAYwBVAEYAIAA=") + cUF +
                        StringCrypt.Uncrypt("IABuAPMAIABuAO4AIABFAHMAdABhAGQAbwAgACgARQB4AHQAZQBuAHMAYQBvACAAVABlAHIAcgBpAHQAbwByAGkAYQBsACkA");
                    return 1;
                }
                // TryParse with the default style accepts surrounding whitespace and a leading
                // sign, so " 9" passes. The value is later reformatted with a fixed pattern, so
                // the raw text never enters the key.
                if (!long.TryParse(Ano, out long nAno) || nAno < 0 || nAno > 99)
                {
                    msgResultado = StringCrypt.Uncrypt("RQByAHIAbwA6ACAAQQBuAG8AIAA=") +
                        Ano + StringCrypt.Uncrypt("IAAuACAARABlAHYAZQAgAGMAbwBuAHQAZQByACAAbwAgAHUAbAB0AGkAbQBvAHMAIABkAO0AZwBpAHQAbwBzACAAZABvACAAQQBuAG8A");
                    return 2;
                }
                if (!long.TryParse(Mes, out long nMes) || nMes < 1 || nMes > 12)
                {
                    msgResultado = StringCrypt.Uncrypt("RQByAHIAbwA6ACAATQDqAHMAIAA=") + Mes +
                        StringCrypt.Uncrypt("IAAuACAARABlAHYAZQAgAGMAbwBuAHQAZQByACAAbwAgAEQA7QBnAGkAdABvACAARABvACAATQDqAHMAIABlACAAdgBhAGwAbwByAGUAcwAgAGQAZQAgACIAMQAyACIAIABhACAAIgAwADEAIgA=");
                    return 3;
                }
                // ValidaCNPJ requires exactly 14 digits with correct check digits, so input masked
                // with dots, slashes or dashes returns 4.
                if (ValidaCNPJ(CNPJ) == false)
                {
                    msgResultado = StringCrypt.Uncrypt("RQByAHIAbwA6ACAAIABDAE4AUABKACAA") + CNPJ +
                        StringCrypt.Uncrypt("IAA6ACAAQwBOAFAASgAgAGkAbgB2AOEAbABpAGQAbwAsACAAbgDjAG8AIABlAHgAaQBzAHQAZQAuACAARgBvAHIAbQBhAHQAbwAgAGYAbwBpACAAYwBoAGEAdgBlACAAcwBlAHIAIABjAG8AbgB0AHIAbwBsAGEAZABhIGUAIABwAGUAbABhACAAUgBlAGYAZQByAOoAbgBjAGkAYQAuACAAcwBlAG4AZABvACAARQBzAHQAYQAgAGYAbwByAG0AYQBkAGEAIABjAE4ALQA=");     //CNPJ invalido
                    return 4;
                }
                // Plain string comparison with a decrypted constant and no numeric parsing, so
                // leading zeros or spaces that differ from the constant make it fail.
                if (modelo != StringCrypt.Uncrypt("NQA3AA=="))
                {
                    msgResultado = StringCrypt.Uncrypt("RQByAHIAbwA6ACAATQBvAGQAZQBsAG8AIAA=") + modelo +
                        StringCrypt.Uncrypt("IAAuACAARABlAHYAZQAgAGMAbwBuAHQAZQByACAAbwAgAGMA8wBkAGkAZwBvACAAcAByAG8AdABvAGMAbwBsAG8AIABkAG8AIABDAFQALQBlACAAKABWAGUAcgBzAOMAbwAgADEALgAwAC4AMAAmAHEAdQBvAHQAOwA7AGEAbABmAGEAbgB1AG0A6QByAGkAYwBvAA==");
                    return 5;
                }
                if (!long.TryParse(serie, out long nSerie) || nSerie < 0 || nSerie > 999)
                {
                    msgResultado = StringCrypt.Uncrypt("RQByAHIAbwA6ACAAUwDpAHIAaQBlACAA") + serie +
                        StringCrypt.Uncrypt("IAAuACAARABlAHYAZQAgAGMAbwBuAHQAZQByACAAbwAgAEQA7QBnAGkAdABvACAARABhACAAUwDpAHIAaQBlACAAKAAwADAAMwApACAAbwB1ACAAdQBuAGkAdgBlAHIAcwBhACAAcAByAPMAcAByAGkAbwAoADkAOQA5KQA=");
                    return 6;
                }
                // The range is 1 to 999999999; zero is rejected here, while the series above
                // accepts 0.
                if (!long.TryParse(numero, out long nNumero) || nNumero < 1 || nNumero > 999999999)
                {
                    msgResultado = StringCrypt.Uncrypt("RQByAHIAbwA6ACAATgD6AG0AZQByAG8AIAA=") + numero + 
                        StringCrypt.Uncrypt("IAAuACAARABlAHYAZQAgAGMAbwBuAHQAZQByACAAbwAgAEQA7QBnAGkAdABvACAARABvACAATgD6AG0AZQByAG8AIAAoADAAMAAwADAAMAAwADAAMAAxACAAYQAgADkAOQA5AHAAcgDzAHAAcgBpAG8AIAAoADkAOQA5ACkA");
                    return 7;
                }
                // Only emptiness is checked; the text goes into the hash unchanged, so callers
                // must pass the same value to reproduce a key.
                if (codigoSeguranca == "" || codigoSeguranca == null)
                {
                    msgResultado = StringCrypt.Uncrypt("RQByAHIAbwA6ACAAYwBvAGQAaQBnAG8AIABkAGUAIABTAGUAZwB1AHIAYQBuAGMAYQAgAG4A4wBvACAAaQBuAGYAbwByAG0AYQBkAG8A");
                    return 8;
                }
                // Each field is re-parsed and padded with a fixed-width pattern, so numero "42"
                // and " 42" produce the same part. MontaChaveComDV only accepts exactly 43
                // characters and cCT is nine characters, so these parts must come to 34 digits.
                string cTemp = long.Parse(cUF).ToString(StringCrypt.Uncrypt("MAAwAA==")) +
                    long.Parse(Ano).ToString(StringCrypt.Uncrypt("MAAwAA==")) +
                    long.Parse(Mes).ToString(StringCrypt.Uncrypt("MAAwAA==")) +
                    long.Parse(CNPJ).ToString(StringCrypt.Uncrypt("MAAwADAAMAAwADAAMAAwADAAMAAwADAAMAAwAA==")) +
                    long.Parse(modelo).ToString(StringCrypt.Uncrypt("MAAwAA==")) +
                    long.Parse(serie).ToString(StringCrypt.Uncrypt("MAAwADAA")) +
                    long.Parse(numero).ToString(StringCrypt.Uncrypt("MAAwADAAMAAwADAAMAAwADAA"));
                // The numeric code depends on all the key fields and the security code, so the
                // same inputs always give the same cCT.
                cCT = GeraCodigoNumerico(cTemp, codigoSeguranca);
                chaveCTe = MontaChaveComDV(cTemp + cCT);
                // The check digit is the character at index 43, the one MontaChaveComDV adds after
                // the 43 given digits.
                cDV = chaveCTe.Substring(43, 1);
                msgResultado = StringCrypt.Uncrypt("TwBLACAALQAgAEMAaABhAHYAZQAgAGQAZQAgAEEAYwBlAHMAcwBvACAAZABvACAAQwBUAC0AZQAgAGMAcgBpAGEAZABhAA==");
                return 0;
            }
            else
            {
                msgResultado = StringCrypt.Uncrypt("RQByAHIAbwA6ACAAYwBVAEYAIAA=") + cUF +
                    StringCrypt.Uncrypt("IABuAPMAIABuAO4AIABFAHMAdABhAGQAbwAgACgARQB4AHQAZQBuAHMAYQBvACAAVABlAHIAcgBpAHQAbwByAGkAYQBsACkA");
                return 1;
            }
        }
        /// <summary>
        /// Valida o XML no schema do tipo de documento informado.
        /// </summary>
        /// <param name="XML">Conteúdo do XML</param>
        /// <param name="tipoXML">Tipo do documento: 1 = CT-e; 2 = lote de CT-e (enviCTe)</param>
        /// <param name="msgResultado">Mensagem de resultado</param>
        /// <param name="qtdeErros">Quantidade de erros encontrados na validação</param>
        /// <param name="erroXML">Mensagens dos erros encontrados, uma por linha</param>
        /// <returns>Código de retorno: 0 = XML válido</returns>
        public int ValidaXML(string XML, int tipoXML, out string msgResultado, out int qtdeErros, out string erroXML)
        {
            // Return codes: 1 unknown tipoXML, 2 not well formed, 3 schema errors or warnings, 0
            // valid; qtdeErros and erroXML are filled only when schema validation runs.
            qtdeErros = 0;
            erroXML = "";
            string arquivoSchema;
            if (tipoXML == 1)
            {
                // Schema file names are resolved against the folder of the loaded assembly, so the
                // .xsd files must be deployed next to the DLL.
                arquivoSchema = "cte.xsd";
            }
            else if (tipoXML == 2)
            {
                arquivoSchema = "enviCTe.xsd";
            }
            else
            {
                msgResultado = "1 - Erro: Tipo de XML (" + tipoXML.ToString() + ") inválido, informe 1 (CT-e) ou 2 (lote de CT-e)";
                return 1;
            }
            XmlDocument xmldoc = new XmlDocument();
            try
            {
                // This first load only proves well-formedness so that code 2 can be returned; the
                // loaded document is not used for the schema check.
                xmldoc.LoadXml(XML);
            }
            catch (Exception ex)
            {
                msgResultado = "2 - Erro: XML mal formado - " + ex.Message;
                return 2;
            }
            int erros = 0;
            string mensagens = "";
            XmlReaderSettings validacao = new XmlReaderSettings();
            validacao.ValidationType = ValidationType.Schema;
            // With warnings reported, warnings raise the same event as errors, so they also count
            // toward qtdeErros and code 3.
            validacao.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            // Registers the schema under the CT-e target namespace; elements in other namespaces
            // are not validated against it.
            validacao.Schemas.Add("http://www.portalfiscal.inf.br/cte", Path.Combine(Path.GetDirectoryName(typeof(Util).Assembly.Location), arquivoSchema));
            // Because a handler is attached, validation problems are collected instead of thrown,
            // so the reader continues and reports every problem in one pass.
            validacao.ValidationEventHandler += delegate(object sender, ValidationEventArgs e)
            {
                erros++;
                mensagens += e.Message + "\r\n";
            };
            using (XmlReader leitor = XmlReader.Create(new StringReader(XML), validacao))
            {
                // The loop body is empty on purpose: reading every node is what drives the
                // validation events.
                while (leitor.Read())
                {
                }
            }
            qtdeErros = erros;
            erroXML = mensagens;
            if (erros > 0)
            {
                msgResultado = "3 - Erro: XML não confere com o schema " + arquivoSchema + " - " + erros.ToString() + " erro(s)";
                return 3;
            }
            msgResultado = "OK - XML válido";
            return 0;
        }
        /// <summary>
        /// Accepts a key with or without a decrypted three-character prefix, requires 44
        /// characters, recomputes the check digit from the first 43 and compares the whole string;
        /// any non-digit makes MontaChaveComDV return null, so the comparison gives false.
        /// </summary>
        private static bool ValidaChave(string chaveInformada)
        {
            string chaveCalculada;
            string chave;
            if (chaveInformada.StartsWith(StringCrypt.Uncrypt("QwBUAGUA")))
            {
                chave = chaveInformada.Substring(3);
            }
            else
            {
                chave = chaveInformada;
            }
            if (chave.Length != 44)
            {
                return false;
            }
            chaveCalculada = MontaChaveComDV(chave.Substring(0, 43));
            return chave.Equals(chaveCalculada);
        }
        internal static bool ValidaCNPJ(string CNPJ)
        {
            // Only 14 plain digits are accepted; masks, spaces and null all return false before
            // any arithmetic.
            if (CNPJ == null || CNPJ.Length != 14)
            {
                return false;
            }
            foreach (char c in CNPJ)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }
            // These are the weights for the second check digit; the first digit uses the same
            // array shifted by one place (starting at 5) through the index i + 13 - posDV.
            int[] pesos = { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            for (int posDV = 12; posDV <= 13; posDV++)
            {
                int soma = 0;
                for (int i = 0; i < posDV; i++)
                {
                    // Example with 11222333000181: for position 12 the sum is 102, 102 mod 11 = 3,
                    // so the digit is 11 - 3 = 8. For position 13 the sum including that 8 is 120,
                    // 120 mod 11 = 10, so the digit is 1 and the number is valid.
                    soma += (CNPJ[i] - '0') * pesos[i + 13 - posDV];
                }
                int resto = soma % 11;
                // Remainders 0 and 1 map to digit 0, so the result always fits in one digit.
                int digito = resto < 2 ? 0 : 11 - resto;
                if (CNPJ[posDV] - '0' != digito)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Hashes with MD5 the ASCII bytes of the key fields, a decrypted constant, the security
        /// code and the key fields again. Under ASCII encoding, non-ASCII characters in
        /// codigoSeguranca become '?', so different accented codes can give the same result.
        /// </summary>
        private static string GeraCodigoNumerico(string cTemp, string codigoSeguranca)
        {
            string MD5Temp, MD5Final;
            MD5Temp = "" + cTemp + StringCrypt.Uncrypt("QwBUAC0AZQBsAGUAdAByAG8AbgBpAGMAYQAuAGMAbwBtAA==") + codigoSeguranca + "" + cTemp + "";
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] data = System.Text.Encoding.ASCII.GetBytes(MD5Temp);
            byte[] hash = md5.ComputeHash(data);
            // Only hash bytes 3, 7, 11, 13 and 15 are kept, each formatted with a decrypted
            // pattern and concatenated in that order.
            MD5Temp = hash[3].ToString(StringCrypt.Uncrypt("WAAyAA==")) + hash[7].ToString(StringCrypt.Uncrypt("WAAyAA==")) + hash[11].ToString(StringCrypt.Uncrypt("WAAyAA==")) + hash[13].ToString(StringCrypt.Uncrypt("WAAyAA==")) + hash[15].ToString(StringCrypt.Uncrypt("WAAyAA=="));
            // The concatenation is read as a hexadecimal number, reformatted with a decrypted
            // pattern, and characters 2 to 10 are kept, giving nine characters; the formatted text
            // must be at least ten characters long for Substring to succeed.
            MD5Final = long.Parse(MD5Temp, System.Globalization.NumberStyles.HexNumber).ToString(StringCrypt.Uncrypt("MAAwADAAMAAwADAAMAAwADAAMAAwAA==")).Substring(1, 9);
            return MD5Final;
        }
        /// <summary>
        /// Returns null instead of throwing for null input, the wrong length or any non-digit, so
        /// callers must check for null.
        /// </summary>
        private static string MontaChaveComDV(string chave)
        {
            try
            {
                if (string.IsNullOrEmpty(chave) || chave.Length != 43)
                {
                    return null;
                }

                int soma = 0;
                int resto = 0;

                // The weights run 4, 3, 2 and then repeat 9 down to 2 from left to right, which is
                // the same as weights 2 to 9 cycling from the rightmost digit; the 43 lines are an
                // unrolled loop.
                soma += int.Parse(chave.Substring(0, 1)) * 4;
                soma += int.Parse(chave.Substring(1, 1)) * 3;
                soma += int.Parse(chave.Substring(2, 1)) * 2;
                soma += int.Parse(chave.Substring(3, 1)) * 9;
                soma += int.Parse(chave.Substring(4, 1)) * 8;
                soma += int.Parse(chave.Substring(5, 1)) * 7;
                soma += int.Parse(chave.Substring(6, 1)) * 6;
                soma += int.Parse(chave.Substring(7, 1)) * 5;
                soma += int.Parse(chave.Substring(8, 1)) * 4;
                soma += int.Parse(chave.Substring(9, 1)) * 3;
                soma += int.Parse(chave.Substring(10, 1)) * 2;
                soma += int.Parse(chave.Substring(11, 1)) * 9;
                soma += int.Parse(chave.Substring(12, 1)) * 8;
                soma += int.Parse(chave.Substring(13, 1)) * 7;
                soma += int.Parse(chave.Substring(14, 1)) * 6;
                soma += int.Parse(chave.Substring(15, 1)) * 5;
                soma += int.Parse(chave.Substring(16, 1)) * 4;
                soma += int.Parse(chave.Substring(17, 1)) * 3;
                soma += int.Parse(chave.Substring(18, 1)) * 2;
                soma += int.Parse(chave.Substring(19, 1)) * 9;
                soma += int.Parse(chave.Substring(20, 1)) * 8;
                soma += int.Parse(chave.Substring(21, 1)) * 7;
                soma += int.Parse(chave.Substring(22, 1)) * 6;
                soma += int.Parse(chave.Substring(23, 1)) * 5;
                soma += int.Parse(chave.Substring(24, 1)) * 4;
                soma += int.Parse(chave.Substring(25, 1)) * 3;
                soma += int.Parse(chave.Substring(26, 1)) * 2;
                soma += int.Parse(chave.Substring(27, 1)) * 9;
                soma += int.Parse(chave.Substring(28, 1)) * 8;
                soma += int.Parse(chave.Substring(29, 1)) * 7;
                soma += int.Parse(chave.Substring(30, 1)) * 6;
                soma += int.Parse(chave.Substring(31, 1)) * 5;
                soma += int.Parse(chave.Substring(32, 1)) * 4;
                soma += int.Parse(chave.Substring(33, 1)) * 3;
                soma += int.Parse(chave.Substring(34, 1)) * 2;
                soma += int.Parse(chave.Substring(35, 1)) * 9;
                soma += int.Parse(chave.Substring(36, 1)) * 8;
                soma += int.Parse(chave.Substring(37, 1)) * 7;
                soma += int.Parse(chave.Substring(38, 1)) * 6;
                soma += int.Parse(chave.Substring(39, 1)) * 5;
                soma += int.Parse(chave.Substring(40, 1)) * 4;
                soma += int.Parse(chave.Substring(41, 1)) * 3;
                soma += int.Parse(chave.Substring(42, 1)) * 2;

                resto = soma % 11;

                // Example: a sum of 100 gives remainder 1, so the digit is 0; a sum of 105 gives
                // remainder 6, so the digit is 11 - 6 = 5.
                if (resto < 2)
                {
                    resto = 0;
                }
                else
                {
                    resto = 11 - resto;
                }
                // Joins the 43 digits and the computed digit with a decrypted format string;
                // CriaChaveCTe reads the digit back from index 43.
                return string.Format(StringCrypt.Uncrypt("ewAwAH0AewAxAH0A"), chave, resto);
            }
            catch
            {
                return null;
            }
        }

        #endregion
    }
}
