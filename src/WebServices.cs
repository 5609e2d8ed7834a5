// Clientes dos webservices do SEFAZ, na forma gerada por uma referência web (wsdl.exe).
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;

namespace CTe_Util.cteRecepcaoLote
{
    [WebServiceBinding(Name = "CteRecepcaoSoap12", Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CteRecepcao")]
    public partial class CteRecepcao : SoapHttpClientProtocol
    {
        /// <summary>
        /// Header sent with each call: the SoapHeader attribute on cteRecepcaoLote names this
        /// field, so Invoke writes its cUF and versaoDados into the SOAP header, and because the
        /// direction is InOut it then assigns the field from the header the service returns. Set it
        /// before calling.
        /// </summary>
        public cteCabecMsg cteCabecMsgValue;

        /// <summary>
        /// Literal and Bare mean no wrapper element: the body carries a cteDadosMsg element in the
        /// service namespace holding the given node, and the answer is read from
        /// cteRecepcaoLoteResult; the first string is the action URI sent with the request.
        /// </summary>
        [SoapHeader("cteCabecMsgValue", Direction = SoapHeaderDirection.InOut)]
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/cte/wsdl/CteRecepcao/cteRecepcaoLote", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("cteRecepcaoLoteResult", Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CteRecepcao")]
        public XmlNode cteRecepcaoLote([XmlElement(Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CteRecepcao")] XmlNode cteDadosMsg)
        {
            // Invoke finds this method's metadata by the name passed here, so the string must stay
            // equal to the method name; results[0] is the return value, as the method has no out
            // parameters.
            object[] results = this.Invoke("cteRecepcaoLote", new object[] { cteDadosMsg });
            return (XmlNode)results[0];
        }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CteRecepcao")]
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CteRecepcao", IsNullable = false)]
    public partial class cteCabecMsg : SoapHeader
    {
        /// <summary>
        /// Written as child elements of the header element named by XmlRoot; each namespace here
        /// declares its own cteCabecMsg because the header element has to be in that service's own
        /// namespace.
        /// </summary>
        public string cUF;
        public string versaoDados;
    }
}

namespace CTe_Util.cteRetRecepcaoLote
{
    [WebServiceBinding(Name = "CteRetRecepcaoSoap12", Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CteRetRecepcao")]
    public partial class CteRetRecepcao : SoapHttpClientProtocol
    {
        public cteCabecMsg cteCabecMsgValue;

        /// <summary>
        /// The binding names say Soap12, but the envelope version follows the client's SoapVersion
        /// property; ServidorSefaz only finds a body inside a SOAP 1.2 envelope and answers
        /// anything else with a fault.
        /// </summary>
        [SoapHeader("cteCabecMsgValue", Direction = SoapHeaderDirection.InOut)]
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/cte/wsdl/CteRetRecepcao/cteRetRecepcao", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("cteRetRecepcaoResult", Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CteRetRecepcao")]
        public XmlNode cteRetRecepcao([XmlElement(Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CteRetRecepcao")] XmlNode cteDadosMsg)
        {
            // A SOAP fault from the server comes out of Invoke as a thrown SoapException, not as a
            // returned node.
            object[] results = this.Invoke("cteRetRecepcao", new object[] { cteDadosMsg });
            return (XmlNode)results[0];
        }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CteRetRecepcao")]
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CteRetRecepcao", IsNullable = false)]
    public partial class cteCabecMsg : SoapHeader
    {
        public string cUF;
        public string versaoDados;
    }
}

namespace CTe_Util.cteStatusServicoCT
{
    [WebServiceBinding(Name = "CteStatusServicoSoap12", Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CteStatusServico")]
    public partial class CteStatusServico : SoapHttpClientProtocol
    {
        public cteCabecMsg cteCabecMsgValue;

        [SoapHeader("cteCabecMsgValue", Direction = SoapHeaderDirection.InOut)]
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/cte/wsdl/CteStatusServico/cteStatusServicoCT", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("cteStatusServicoCTResult", Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CteStatusServico")]
        public XmlNode cteStatusServicoCT([XmlElement(Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CteStatusServico")] XmlNode cteDadosMsg)
        {
            object[] results = this.Invoke("cteStatusServicoCT", new object[] { cteDadosMsg });
            return (XmlNode)results[0];
        }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CteStatusServico")]
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CteStatusServico", IsNullable = false)]
    public partial class cteCabecMsg : SoapHeader
    {
        /// <summary>
        /// Plain strings with no format check, so whatever they hold is sent as given; a null field
        /// is left out of the header by the serializer.
        /// </summary>
        public string cUF;
        public string versaoDados;
    }
}

namespace CTe_Util.cteConsultaCT
{
    [WebServiceBinding(Name = "CteConsultaSoap12", Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CteConsulta")]
    public partial class CteConsulta : SoapHttpClientProtocol
    {
        /// <summary>
        /// Same shape as the other clients: one header field, one XmlNode sent and one XmlNode
        /// returned.
        /// </summary>
        public cteCabecMsg cteCabecMsgValue;

        [SoapHeader("cteCabecMsgValue", Direction = SoapHeaderDirection.InOut)]
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/cte/wsdl/CteConsulta/cteConsultaCT", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("cteConsultaCTResult", Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CteConsulta")]
        public XmlNode cteConsultaCT([XmlElement(Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CteConsulta")] XmlNode cteDadosMsg)
        {
            // The operation name is repeated in the SOAP action and the result element, so a
            // change here must be made in all three places together.
            object[] results = this.Invoke("cteConsultaCT", new object[] { cteDadosMsg });
            return (XmlNode)results[0];
        }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CteConsulta")]
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CteConsulta", IsNullable = false)]
    public partial class cteCabecMsg : SoapHeader
    {
        public string cUF;
        public string versaoDados;
    }
}

namespace CTe_Util.cteCancelamentoCT
{
    [WebServiceBinding(Name = "CteCancelamentoSoap12", Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CteCancelamento")]
    public partial class CteCancelamento : SoapHttpClientProtocol
    {
        public cteCabecMsg cteCabecMsgValue;

        [SoapHeader("cteCabecMsgValue", Direction = SoapHeaderDirection.InOut)]
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/cte/wsdl/CteCancelamento/cteCancelamentoCT", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("cteCancelamentoCTResult", Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CteCancelamento")]
        public XmlNode cteCancelamentoCT([XmlElement(Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CteCancelamento")] XmlNode cteDadosMsg)
        {
            object[] results = this.Invoke("cteCancelamentoCT", new object[] { cteDadosMsg });
            return (XmlNode)results[0];
        }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CteCancelamento")]
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CteCancelamento", IsNullable = false)]
    public partial class cteCabecMsg : SoapHeader
    {
        public string cUF;
        public string versaoDados;
    }
}

namespace CTe_Util.cteInutilizacaoCT
{
    [WebServiceBinding(Name = "CteInutilizacaoSoap12", Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CteInutilizacao")]
    public partial class CteInutilizacao : SoapHttpClientProtocol
    {
        public cteCabecMsg cteCabecMsgValue;

        [SoapHeader("cteCabecMsgValue", Direction = SoapHeaderDirection.InOut)]
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/cte/wsdl/CteInutilizacao/cteInutilizacaoCT", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("cteInutilizacaoCTResult", Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CteInutilizacao")]
        public XmlNode cteInutilizacaoCT([XmlElement(Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CteInutilizacao")] XmlNode cteDadosMsg)
        {
            object[] results = this.Invoke("cteInutilizacaoCT", new object[] { cteDadosMsg });
            return (XmlNode)results[0];
        }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CteInutilizacao")]
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CteInutilizacao", IsNullable = false)]
    public partial class cteCabecMsg : SoapHeader
    {
        public string cUF;
        public string versaoDados;
    }
}

namespace CTe_Util.CadConsultaCadastro2
{
    [WebServiceBinding(Name = "CadConsultaCadastro2Soap12", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro2")]
    public partial class CadConsultaCadastro2 : SoapHttpClientProtocol
    {
        /// <summary>
        /// The cadastro query is the NF-e service, so its header is nfeCabecMsg and every name lies
        /// in the nfe wsdl namespace rather than a cte one.
        /// </summary>
        public nfeCabecMsg nfeCabecMsgValue;

        /// <summary>
        /// ServidorSefaz picks this operation by the body element's namespace alone, then takes cUF
        /// from any header child with that local name.
        /// </summary>
        [SoapHeader("nfeCabecMsgValue", Direction = SoapHeaderDirection.InOut)]
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro2/consultaCadastro2", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("consultaCadastro2Result", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro2")]
        public XmlNode consultaCadastro2([XmlElement(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro2")] XmlNode nfeDadosMsg)
        {
            // nfeDadosMsg must hold a ConsCad element in the nfe namespace with infCons inside,
            // which is where ServidorSefaz reads UF and the CNPJ, CPF or IE searched for.
            object[] results = this.Invoke("consultaCadastro2", new object[] { nfeDadosMsg });
            return (XmlNode)results[0];
        }
    }

    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro2")]
    [XmlRoot(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro2", IsNullable = false)]
    public partial class nfeCabecMsg : SoapHeader
    {
        /// <summary>
        /// ServidorSefaz copies this cUF, or an empty string when it is missing, into the cUF of
        /// its retConsCad answer.
        /// </summary>
        public string cUF;
        public string versaoDados;
    }
}
