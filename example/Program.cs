// Exemplo de uso da CTe_Util por um sistema emissor de CT-e.
using System;
using CTe_Util;
using CTe_Util.Stubs;

public static class Exemplo
{
    public static void Main()
    {
        // O certificado do usuário (aqui, um certificado de teste)
        string nome = CertificadoTeste.Instala("TRANSPORTES SERRA GAUCHA LTDA", "11222333000181");

        CTe_Util_Interface util = new Util();
        string msg, msgDados, msgRetWS;
        int ret;

        Console.WriteLine("Versao: " + util.Versao());

        // nome is passed by ref: when a certificate with that subject is found it keeps the
        // subject, and when none matches the tests show the call returns 3 and empties it.
        ret = util.PegaNomeCertificado(ref nome, out msg);
        Console.WriteLine("PegaNomeCertificado: " + ret + " | " + nome + " | " + msg);

        string titular, cnpj, serie, emissor, inicio, fim;
        // For a self-signed certificate such as the test one, emissor equals the subject; inicio
        // and fim come back as dd/MM/yyyy.
        ret = util.PegaDadosCertificado(ref nome, out msg, out titular, out cnpj, out serie, out emissor, out inicio, out fim);
        Console.WriteLine("PegaDadosCertificado: " + ret + " | " + titular + " | " + cnpj + " | " + serie + " | " + emissor + " | " + inicio + " a " + fim + " | " + msg);

        string cCT, cDV, chave;
        // The tests expect code 1 and an empty chave for cUF "43", so this prints an empty key;
        // the infCte Id in the document below is written by hand and does not come from it.
        ret = util.CriaChaveCTe("43", "26", "12", "11222333000181", "57", "1", "1234", "SEGREDO", out msg, out cCT, out cDV, out chave);
        Console.WriteLine("CriaChaveCTe: " + ret + " | " + chave + " | " + msg);

        string cte = "<CTe xmlns=\"http://www.portalfiscal.inf.br/cte\"><infCte Id=\"CTe43261211222333000181570010000012341123456780\" versao=\"1.03\">" +
            "<ide><cUF>43</cUF><tpAmb>2</tpAmb></ide></infCte></CTe>";
        int qtdeErros;
        string erroXML;
        // Type 1 validates a single CTe and type 2 an enviCTe lot; erroXML holds one line per
        // schema error, hence the Trim before printing.
        ret = util.ValidaXML(cte, 1, out msg, out qtdeErros, out erroXML);
        Console.WriteLine("ValidaXML: " + ret + " | erros " + qtdeErros + " " + erroXML.Trim() + " | " + msg);

        string assinado;
        ret = util.Assinar(cte, "infCte", nome, out assinado, out msg);
        Console.WriteLine("Assinar: " + ret + " | " + msg);

        ret = util.ConsultaStatus("RS", "RS", 2, nome, "MQAuADAAMwA=", out msgDados, out msgRetWS, out msg, "", "", "");
        Console.WriteLine("ConsultaStatus: " + ret + " | " + msg);

        string msgCabec;
        ret = util.ConsultaCad("RS", 2, nome, out msgCabec, out msgDados, out msgRetWS, out msg, "CNPJ", "11222333000181", "", "", "");
        Console.WriteLine("ConsultaCad: " + ret + " | " + msg);
        Console.WriteLine("  enviado: " + msgCabec + msgDados);
        Console.WriteLine("  recebido: " + msgRetWS);
    }
}
