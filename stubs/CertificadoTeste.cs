// Stand-in for the user's own signing certificate (the A1 certificate a caller has installed):
// makes a self-signed test certificate, CN "NAME:CNPJ", key usage digitalSignature, valid from now,
// and installs it with its private key into the CurrentUser store that Util opens, unless one with
// that subject is there. Used by the tests and the example; the library never calls it.
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace CTe_Util.Stubs
{
    public static class CertificadoTeste
    {
        // The store name exactly as Util passes it to X509Store
        const string NomeRepositorio = "TQBZAA==";
        static readonly object trava = new object();

        public static string Instala(string nome, string CNPJ)
        {
            lock (trava)
            {
                string subject = "CN=" + nome + ":" + CNPJ;
                X509Store store = new X509Store(NomeRepositorio, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                try
                {
                    foreach (X509Certificate2 existente in store.Certificates)
                    {
                        if (existente.Subject == subject)
                        {
                            return subject;
                        }
                    }
                    string pasta = Path.Combine(Path.GetTempPath(), "cte-cert-" + Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(pasta);
                    try
                    {
                        string chave = Path.Combine(pasta, "chave.pem");
                        string certPem = Path.Combine(pasta, "cert.pem");
                        string pfx = Path.Combine(pasta, "cert.pfx");
                        OpenSsl("req -x509 -newkey rsa:2048 -nodes -days 365 -keyout \"" + chave + "\" -out \"" + certPem + "\" -subj \"/CN=" + nome + ":" + CNPJ + "\" -addext keyUsage=critical,digitalSignature");
                        OpenSsl("pkcs12 -export -in \"" + certPem + "\" -inkey \"" + chave + "\" -out \"" + pfx + "\" -passout pass:teste -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
                        X509Certificate2 cert = new X509Certificate2(pfx, "teste", X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                        store.Add(cert);
                        // Mono finds a stored certificate's private key in the key container named by the certificate's hash
                        CspParameters parametros = new CspParameters();
                        parametros.KeyContainerName = cert.Thumbprint;
                        RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(parametros);
                        rsa.PersistKeyInCsp = true;
                        rsa.ImportParameters(((RSA)cert.PrivateKey).ExportParameters(true));
                        rsa.Clear();
                        return cert.Subject;
                    }
                    finally
                    {
                        Directory.Delete(pasta, true);
                    }
                }
                finally
                {
                    store.Close();
                }
            }
        }

        static void OpenSsl(string argumentos)
        {
            ProcessStartInfo info = new ProcessStartInfo("openssl", argumentos);
            info.UseShellExecute = false;
            info.RedirectStandardError = true;
            using (Process processo = Process.Start(info))
            {
                string erro = processo.StandardError.ReadToEnd();
                processo.WaitForExit();
                if (processo.ExitCode != 0)
                {
                    throw new InvalidOperationException("openssl " + argumentos + ": " + erro);
                }
            }
        }
    }
}
