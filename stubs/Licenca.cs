// Stand-in for the licence server that Valida_Chave_Consulta asks for a CNPJ's licence.
// The server can't be reached here: both calls always refuse.
namespace CTe_Util
{
    public partial class Util
    {
        internal bool VerificaLicencaCNPJ(string CNPJ, string licenca)
        {
            return false;
        }

        internal bool RegistraCNPJ(string CNPJ, string licenca)
        {
            return false;
        }
    }
}
