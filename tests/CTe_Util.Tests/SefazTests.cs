/*
 * These xUnit tests call the SEFAZ methods of Util through CTe_Util_Interface. Each test checks
 * the integer code that comes back and the out strings the call fills. SefazTests runs without a
 * server, so each case ends at a validation, signing or lookup step, and the test pins the code
 * and how much request text was built by then. ConsultaCadTests starts a ServidorSefaz from
 * SefazStandIn before each test, fed by CTe_Util_WS.xml and contribuintes.xml beside the test
 * assembly, and stops it afterwards. Both classes need CTe_Util_WS.xml in that folder, and one
 * test moves it away and puts it back.
 */
using System;
using System.IO;
using SefazStandIn;
using Xunit;

namespace CTe_Util.Tests
{
    public class SefazTests
    {
        // A version that the SEFAZ methods accept, as they write it
        const string Versao = "MQAuADAAMwA=";
        /// <summary>
        /// xUnit builds a new class instance for every test, so each test gets its own Util and
        /// fresh out fields.
        /// </summary>
        readonly CTe_Util_Interface util = new Util();
        /// <summary>
        /// These are shared out targets, and a test reads them only after the call that fills them.
        /// </summary>
        string dados, retWS, msg, proc;

        [Fact]
        public void ConsultaStatus_monta_o_pedido_e_para_no_XML_oculto()
        {
            // Code 13 comes with a non-empty dados, so the request text was already built when the
            // call stopped.
            Assert.Equal(13, util.ConsultaStatus("RS", "RS", 2, Dados.Certificado, Versao, out dados, out retWS, out msg, "", "", ""));
            Assert.NotEqual("", dados);
        }

        [Fact]
        public void BuscaLote_monta_o_pedido_e_para_no_XML_oculto()
        {
            Assert.Equal(13, util.BuscaLote("RS", "RS", 2, Dados.Certificado, Versao, out dados, out retWS, out msg, "123", "", "", ""));
            Assert.NotEqual("", dados);
        }

        [Fact]
        public void ConsultaCT_para_no_servico_sem_endereco()
        {
            // These are the status-test arguments plus Dados.Chave as the key, and the result is
            // 32, the same code a status call for SP returns below.
            Assert.Equal(32, util.ConsultaCT("RS", "RS", 2, Dados.Certificado, Versao, out dados, out retWS, out msg, Dados.Chave, "", "", ""));
        }

        [Theory]
        [InlineData("MQAuADAAMQA=", "<CTe/>", 30)]
        [InlineData(Versao, "<enviCTe>", 10)]
        [InlineData(Versao, "<enviCTe><idLote>1</idLote></enviCTe>", 19)]
        [InlineData(Versao, "<enviCTe><CTe><infCte Id=\"CTe43261211222333000181570010000012341123456785\"/></CTe></enviCTe>", 20)]
        public void EnviaLote_confere_versao_e_documento(string versao, string lote, int codigo)
        {
            // Only the return code is checked, and whatever the ref call leaves in lote is
            // ignored.
            Assert.Equal(codigo, util.EnviaLote("RS", "RS", 2, Dados.Certificado, versao, ref lote, out retWS, out msg, "", "", "", ""));
        }

        [Fact]
        public void Metodos_SEFAZ_recusam_versao_UF_endereco_e_certificado()
        {
            // Each call changes one argument of the status test. A plain "1.03" version still
            // gives 13, "XX" as the second UF gives 2, "SP" in both gives 32, and an unknown
            // certificate subject gives 7.
            Assert.Equal(13, util.ConsultaStatus("RS", "RS", 2, Dados.Certificado, "1.03", out dados, out retWS, out msg, "", "", ""));
            Assert.Equal(2, util.ConsultaStatus("RS", "XX", 2, Dados.Certificado, Versao, out dados, out retWS, out msg, "", "", ""));
            Assert.Equal(32, util.ConsultaStatus("SP", "SP", 2, Dados.Certificado, Versao, out dados, out retWS, out msg, "", "", ""));
            Assert.Equal(7, util.ConsultaStatus("RS", "RS", 2, "CN=NINGUEM:00000000000000", Versao, out dados, out retWS, out msg, "", "", ""));
            // dados reflects only the last call, the unknown certificate, which leaves it empty.
            Assert.Equal("", dados);
        }

        [Fact]
        public void Obtem_endereco_sem_o_arquivo_de_configuracao_devolve_31()
        {
            // This is the endpoint file beside the Util assembly, which the other tests rely on.
            string arquivo = Path.Combine(Path.GetDirectoryName(typeof(Util).Assembly.Location), "CTe_Util_WS.xml");
            File.Move(arquivo, arquivo + ".bak");
            try
            {
                // With the file renamed, the call returns 31.
                Assert.Equal(31, util.ConsultaStatus("RS", "RS", 2, Dados.Certificado, Versao, out dados, out retWS, out msg, "", "", ""));
            }
            finally
            {
                // Restoring in finally keeps the file in place for later tests even when the
                // assertion fails.
                File.Move(arquivo + ".bak", arquivo);
            }
        }

        [Fact]
        public void CancelaCT_monta_o_pedido_e_para_na_assinatura()
        {
            // Code 7 comes with a filled dados but empty retWS and proc, so the cancel request was
            // built and no reply was stored.
            Assert.Equal(7, util.CancelaCT("RS", "RS", 2, Dados.Certificado, Versao, out dados, out retWS, out msg, out proc, Dados.Chave, "143260000000001", "Erro na emissao do CT-e", "", "", "", ""));
            // The expected prefix is the Id "ID" plus the key, then tpAmb echoing environment 2,
            // the fixed CANCELAR service, the key and the given protocol number.
            Assert.Contains("<infCanc Id=\"ID" + Dados.Chave + "\"><tpAmb>2</tpAmb><xServ>CANCELAR</xServ><chCTe>" + Dados.Chave + "</chCTe><nProt>143260000000001</nProt>", dados);
            Assert.Equal("", retWS + proc);
        }

        [Fact]
        public void CancelaCT_em_producao_pede_a_licenca_do_CNPJ_da_chave()
        {
            // Environment 1 with a 128-character licence returns 16, and msg must name the CNPJ
            // 11222333000181.
            Assert.Equal(16, util.CancelaCT("RS", "RS", 1, Dados.Certificado, Versao, out dados, out retWS, out msg, out proc, Dados.Chave, "1", "Erro na emissao do CT-e", "", "", "", new string('A', 128)));
            Assert.Contains("11222333000181", msg);
        }

        [Fact]
        public void InutilizaNroCT_monta_o_pedido_e_para_na_assinatura()
        {
            Assert.Equal(7, util.InutilizaNroCT("RS", "RS", 2, Dados.Certificado, Versao, out dados, out retWS, out msg, out proc, "43", "26", "11222333000181", "57", "1", "10", "20", "Numeracao pulada", "", "", "", ""));
            // The Id is traced from the arguments: ID, cUF 43, CNPJ 11222333000181, model 57,
            // series 1 padded to 001, and numbers 10 and 20 padded to nine digits as 000000010 and
            // 000000020. The year 26 appears only in its ano element.
            Assert.Contains("<infInut Id=\"ID431122233300018157001000000010000000020\"><tpAmb>2</tpAmb><xServ>INUTILIZAR</xServ><cUF>43</cUF><ano>26</ano>", dados);
        }

        [Theory]
        [InlineData(1, "", "", 12)]
        [InlineData(1, "1122233300018", "", 13)]
        [InlineData(1, "11222333000181", "", 14)]
        [InlineData(1, "11222333000181", "ABC", 15)]
        [InlineData(1, "11222333000181", null, 16)]
        [InlineData(3, "11222333000181", "", 7)]
        public void InutilizaNroCT_confere_ambiente_CNPJ_e_licenca(int tipoAmbiente, string cnpj, string licenca, int codigo)
        {
            // A null licence in the row becomes 128 'A' characters, which yields code 16.
            Assert.Equal(codigo, util.InutilizaNroCT("RS", "RS", tipoAmbiente, Dados.Certificado, Versao, out dados, out retWS, out msg, out proc, "43", "26", cnpj, "57", "1", "10", "20", "Numeracao pulada", "", "", "", licenca ?? new string('A', 128)));
            // Every row leaves dados empty.
            Assert.Equal("", dados);
        }

        [Fact]
        public void EnviaCTe_para_na_assinatura_do_CTe()
        {
            // Dados.CTe gets the Id "CTe" plus the key, and the version string passed differs from
            // Versao.
            string cte = Dados.CTe("CTe" + Dados.Chave), recibo, assinado;
            Assert.Equal(7, util.EnviaCTe("RS", ref cte, out recibo, Dados.Certificado, "MQAuADAAMgA=", out dados, out retWS, out msg, out assinado, "", "", "", ""));
            // When the call stops at code 7, recibo, the signed text and dados all stay empty.
            Assert.Equal("", recibo + assinado + dados);
        }

        [Fact]
        public void BuscaCTe_para_na_leitura_da_chave_do_CTe()
        {
            string cte = Dados.CTe("CTe" + Dados.Chave), recibo = "123", protocolo, autorizacao;
            // recibo starts as "123", and a well-formed CTe returns 20.
            Assert.Equal(20, util.BuscaCTe("RS", 2, "RS", ref cte, ref recibo, out proc, out protocolo, out autorizacao, Dados.Certificado, Versao, out dados, out retWS, out msg, "", "", "", ""));
            // An unclosed element gives 10, the same code EnviaLote returns for an unclosed lote.
            cte = "<CTe>";
            Assert.Equal(10, util.BuscaCTe("RS", 2, "RS", ref cte, ref recibo, out proc, out protocolo, out autorizacao, Dados.Certificado, Versao, out dados, out retWS, out msg, "", "", "", ""));
        }
    }

    public class ConsultaCadTests : IDisposable
    {
        readonly CTe_Util_Interface util = new Util();
        readonly ServidorSefaz sefaz;
        string cabec, dados, retWS, msg;

        public ConsultaCadTests()
        {
            string pasta = Path.GetDirectoryName(typeof(ConsultaCadTests).Assembly.Location);
            // The server starts per instance in the constructor, so every test has one running,
            // and Dispose stops it.
            sefaz = new ServidorSefaz(Path.Combine(pasta, "CTe_Util_WS.xml"), Path.Combine(pasta, "contribuintes.xml"));
            sefaz.Iniciar();
        }

        public void Dispose()
        {
            // This runs after each test, including the one that already stopped the server itself.
            sefaz.Parar();
        }

        [Fact]
        public void ConsultaCad_por_CNPJ_devolve_o_contribuinte_e_para_no_cStat_oculto()
        {
            // The call returns 14 even though the server answers, and retWS holds the reply with
            // cStat 111 and the taxpayer name.
            Assert.Equal(14, util.ConsultaCad("RS", 2, Dados.Certificado, out cabec, out dados, out retWS, out msg, "CNPJ", "11222333000181", "", "", ""));
            // RS is sent in the header as cUF 43 with versaoDados 2.00.
            Assert.Contains("<cUF>43</cUF><versaoDados>2.00</versaoDados>", cabec);
            Assert.Contains("<infCons><xServ>CONS-CAD</xServ><UF>RS</UF><CNPJ>11222333000181</CNPJ></infCons>", dados);
            Assert.Contains("<cStat>111</cStat>", retWS);
            Assert.Contains("<xNome>TRANSPORTES SERRA GAUCHA LTDA</xNome>", retWS);
        }

        [Fact]
        public void ConsultaCad_por_IE_e_sem_contribuinte()
        {
            // Return codes are not checked here, and the IE lookup must return only the other
            // taxpayer.
            util.ConsultaCad("RS", 2, Dados.Certificado, out cabec, out dados, out retWS, out msg, "IE", "0290054321", "", "", "");
            Assert.Contains("<xNome>LOGISTICA PAMPA SA</xNome>", retWS);
            Assert.DoesNotContain("TRANSPORTES", retWS);
            util.ConsultaCad("RS", 2, Dados.Certificado, out cabec, out dados, out retWS, out msg, "CNPJ", "99888777000100", "", "", "");
            // The reply for an unknown CNPJ carries cStat 259.
            Assert.Contains("<cStat>259</cStat>", retWS);
        }

        [Fact]
        public void ConsultaCad_recusa_tipo_de_argumento_e_trata_falha_de_comunicacao()
        {
            // With the server still running, the argument type "XYZ" returns 33.
            Assert.Equal(33, util.ConsultaCad("RS", 2, Dados.Certificado, out cabec, out dados, out retWS, out msg, "XYZ", "1", "", "", ""));
            sefaz.Parar();
            // Once the server is stopped, the call returns 99.
            Assert.Equal(99, util.ConsultaCad("RS", 2, Dados.Certificado, out cabec, out dados, out retWS, out msg, "CNPJ", "11222333000181", "", "", ""));
            // msg must be longer than this prefix, so some failure detail follows it.
            Assert.True(msg.Length > "99 - Erro: Falha na comunicação com o WS: ".Length);
        }
    }
}
