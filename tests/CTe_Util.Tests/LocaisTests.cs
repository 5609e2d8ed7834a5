/*
 * Checks the offline parts of Util through CTe_Util_Interface: certificate lookup in the
 * CurrentUser store, key creation, CNPJ check digits, schema validation of a CTe or an enviCTe
 * lot, and the early exits of Assinar. Dados installs two self-signed test certificates once and
 * builds small CTe and lot documents around a given Id. Each test asserts the integer code a
 * method returns, plus the out values that code implies, such as an empty key or empty certificate
 * fields. The assembly runs the tests one at a time, and all of them share the certificates in the
 * same store.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using CTe_Util.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CTe_Util.Tests
{
    static class Dados
    {
        /// <summary>
        /// Static readonly fields run CertificadoTeste.Instala once, when Dados is first used; a
        /// certificate already in the store with the same subject is reused, so reruns see the same
        /// subject string.
        /// </summary>
        public static readonly string Certificado = CertificadoTeste.Instala("TRANSPORTES SERRA GAUCHA LTDA", "11222333000181");
        public static readonly string OutroCertificado = CertificadoTeste.Instala("LOGISTICA PAMPA SA", "45997418000153");
        /// <summary>
        /// 44 digits that begin with the cUF 43, year 26, month 12 and CNPJ the tests pass to
        /// CriaChaveCTe; prefixed with "CTe" it forms an infCte Id that the schema accepts.
        /// </summary>
        public const string Chave = "43261211222333000181570010000012341123456785";

        public static string CTe(string id)
        {
            return "<CTe xmlns=\"http://www.portalfiscal.inf.br/cte\"><infCte Id=\"" + id + "\" versao=\"1.03\"><ide><cUF>43</cUF><tpAmb>2</tpAmb></ide></infCte></CTe>";
        }

        public static string Lote(string idLote, string conteudo)
        {
            return "<enviCTe xmlns=\"http://www.portalfiscal.inf.br/cte\" versao=\"1.03\"><idLote>" + idLote + "</idLote>" + conteudo + "</enviCTe>";
        }
    }

    public class LocaisTests
    {
        readonly CTe_Util_Interface util = new Util();
        string msg;

        [Fact]
        public void Versao_devolve_o_texto_da_versao()
        {
            Assert.Equal("QwBUAGUAXwBVAHQAaQBsAF8AdgAwAC4AMwAgADAAMQAtADEAMAAtADIAMAAwADkAIAAtACAAqQAgADIAMAAwADkAIAAtACAAdwB3AHcALgBmAGwAZQB4AGQAbwBjAHMALgBjAG8AbQAuAGIAcgAgAC0AIABUAG8AZABvAHMAIABvAHMAIABkAGkAcgBlAGkAdABvAHMAIAByAGUAcwBlAHIAdgBhAGQAbwBzAA==", util.Versao());
        }

        [Fact]
        public void PegaNomeCertificado_acha_o_certificado_pelo_nome_ou_devolve_3()
        {
            string nome = Dados.OutroCertificado;
            Assert.Equal(1, util.PegaNomeCertificado(ref nome, out msg));
            Assert.Equal(Dados.OutroCertificado, nome);
            nome = "CN=NINGUEM:00000000000000";
            Assert.Equal(3, util.PegaNomeCertificado(ref nome, out msg));
            Assert.Equal("", nome);
        }

        [Fact]
        public void PegaDadosCertificado_devolve_os_dados_do_certificado_ou_7()
        {
            string nome = Dados.OutroCertificado, titular, cnpj, serie, emissor, inicio, fim;
            Assert.Equal(1, util.PegaDadosCertificado(ref nome, out msg, out titular, out cnpj, out serie, out emissor, out inicio, out fim));
            // Opens the same store name CertificadoTeste installs into, to read the expected
            // serial number and dates straight from the certificate.
            X509Store store = new X509Store("TQBZAA==", StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2 cert = store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, nome, false)[0];
            store.Close();
            Assert.Equal("LOGISTICA PAMPA SA", titular);
            Assert.Equal("45997418000153", cnpj);
            Assert.Equal(cert.SerialNumber, serie);
            Assert.Equal(Dados.OutroCertificado, emissor);
            // The quoted slashes force '/' whatever the culture's date separator is; emissor above
            // equals the subject because the certificate is self-signed.
            Assert.Equal(cert.NotBefore.ToString("dd'/'MM'/'yyyy"), inicio);
            Assert.Equal(cert.NotAfter.ToString("dd'/'MM'/'yyyy"), fim);

            nome = "CN=NINGUEM:00000000000000";
            Assert.Equal(7, util.PegaDadosCertificado(ref nome, out msg, out titular, out cnpj, out serie, out emissor, out inicio, out fim));
            Assert.Equal("", titular + cnpj + serie + emissor + inicio + fim);
        }

        [Theory]
        [InlineData("43")]
        [InlineData("4")]
        public void CriaChaveCTe_para_no_codigo_da_UF(string cUF)
        {
            string cCT, cDV, chave;
            // Both a two-digit and a one-digit numeric code give 1 and an empty key.
            Assert.Equal(1, util.CriaChaveCTe(cUF, "26", "12", "11222333000181", "57", "1", "1234", "SEGREDO", out msg, out cCT, out cDV, out chave));
            Assert.Equal("", chave);
        }

        [Fact]
        public void CriaChaveCTe_recusa_ano_e_mes_nao_numericos()
        {
            // "MT" passa pela tabela de UF enquanto ela segue oculta
            string cCT, cDV, chave;
            // Codes follow the order of the checks: an empty year gives 2, and with the year fine
            // a month of "1A" gives 3.
            Assert.Equal(2, util.CriaChaveCTe("MT", "", "12", "11222333000181", "57", "1", "1234", "SEGREDO", out msg, out cCT, out cDV, out chave));
            Assert.Equal(3, util.CriaChaveCTe("MT", "26", "1A", "11222333000181", "57", "1", "1234", "SEGREDO", out msg, out cCT, out cDV, out chave));
        }

        [Theory]
        [InlineData("11222333000181", true)]
        [InlineData("45997418000153", true)]
        [InlineData("11222333000191", false)]
        [InlineData("11222333000182", false)]
        [InlineData("1122233300018", false)]
        [InlineData("1122233300018A", false)]
        public void ValidaCNPJ_confere_tamanho_digitos_e_os_dois_DV(string cnpj, bool valido)
        {
            // For 11222333000181, the first twelve digits weighted 5,4,3,2,9,8,7,6,5,4,3,2 sum to
            // 102, remainder 3, check digit 11 − 3 = 8; thirteen digits weighted 6 down to 2, then
            // 9 down to 2, sum to 120, remainder 10, check digit 1. Changing the thirteenth or
            // last digit breaks one of them.
            Assert.Equal(valido, Util.ValidaCNPJ(cnpj));
        }

        [Fact]
        public void ValidaXML_aceita_CTe_e_lote_validos()
        {
            int qtdeErros;
            string erros;
            Assert.Equal(0, util.ValidaXML(Dados.CTe("CTe" + Dados.Chave), 1, out msg, out qtdeErros, out erros));
            Assert.Equal(0, qtdeErros);
            // Replace turns every 5 into 6, giving
            // CTe43261211222333000181670010000012341123466786, so the lot holds two CTe with
            // different Ids.
            string lote = Dados.Lote("123", Dados.CTe("CTe" + Dados.Chave) + Dados.CTe("CTe" + Dados.Chave.Replace('5', '6')));
            Assert.Equal(0, util.ValidaXML(lote, 2, out msg, out qtdeErros, out erros));
            Assert.Equal(0, qtdeErros);
        }

        /// <summary>
        /// Cases: an Id too short for a key, a CTe outside the cte namespace, a lot with no CTe, a
        /// lone CTe checked as a lot, and a 16-digit idLote.
        /// </summary>
        [Theory]
        [InlineData(1, "<CTe xmlns=\"http://www.portalfiscal.inf.br/cte\"><infCte Id=\"CTe123\" versao=\"1.03\"/></CTe>")]
        [InlineData(1, "<CTe><infCte Id=\"CTe43261211222333000181570010000012341123456785\" versao=\"1.03\"/></CTe>")]
        [InlineData(2, "<enviCTe xmlns=\"http://www.portalfiscal.inf.br/cte\" versao=\"1.03\"><idLote>1</idLote></enviCTe>")]
        [InlineData(2, "<CTe xmlns=\"http://www.portalfiscal.inf.br/cte\"><infCte Id=\"CTe43261211222333000181570010000012341123456785\" versao=\"1.03\"/></CTe>")]
        [InlineData(2, "<enviCTe xmlns=\"http://www.portalfiscal.inf.br/cte\" versao=\"1.03\"><idLote>1234567890123456</idLote><CTe><infCte Id=\"CTe43261211222333000181570010000012341123456785\" versao=\"1.03\"/></CTe></enviCTe>")]
        public void ValidaXML_conta_e_descreve_os_erros_de_schema(int tipoXML, string xml)
        {
            int qtdeErros;
            string erros;
            Assert.Equal(3, util.ValidaXML(xml, tipoXML, out msg, out qtdeErros, out erros));
            Assert.True(qtdeErros >= 1);
            // Each schema error takes one line of erros, so the line count after Trim equals
            // qtdeErros.
            Assert.Equal(qtdeErros, erros.Trim().Split('\n').Length);
        }

        [Fact]
        public void ValidaXML_recusa_XML_mal_formado_e_tipo_desconhecido()
        {
            int qtdeErros;
            string erros;
            // Malformed input returns 2, while a tipoXML of 3 returns 1.
            Assert.Equal(2, util.ValidaXML("<CTe>", 1, out msg, out qtdeErros, out erros));
            Assert.Equal(1, util.ValidaXML(Dados.CTe("CTe" + Dados.Chave), 3, out msg, out qtdeErros, out erros));
        }

        [Fact]
        public void Assinar_para_ao_montar_a_referencia_da_assinatura()
        {
            string assinado;
            // With a valid certificate and a single infCte, signing still stops with 7 and an
            // empty output.
            Assert.Equal(7, util.Assinar(Dados.CTe("CTe" + Dados.Chave), "infCte", Dados.Certificado, out assinado, out msg));
            Assert.Equal("", assinado);
        }

        /// <summary>
        /// An attribute argument must be a constant and Dados.Certificado is set at run time, so
        /// null stands for it. Codes: 2 unknown certificate, 3 malformed XML, 4 no infCte, 5 more
        /// than one.
        /// </summary>
        [Theory]
        [InlineData("CN=NINGUEM:00000000000000", "<CTe><infCte/></CTe>", 2)]
        [InlineData(null, "<CTe><infCte></CTe>", 3)]
        [InlineData(null, "<CTe><ide/></CTe>", 4)]
        [InlineData(null, "<CTe><infCte/><infCte/></CTe>", 5)]
        public void Assinar_recusa_certificado_XML_e_tag_invalidos(string nome, string xml, int codigo)
        {
            string assinado;
            Assert.Equal(codigo, util.Assinar(xml, "infCte", nome ?? Dados.Certificado, out assinado, out msg));
        }
    }
}
