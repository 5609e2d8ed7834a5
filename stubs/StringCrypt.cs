// Stand-in for the string-hiding runtime that the shipped library is processed with.
// It decodes nothing: Uncrypt and Decodifica hand the literal back as it is written.
namespace CTe_Util
{
    internal static class StringCrypt
    {
        public static void Initialize()
        {
        }

        public static string Uncrypt(string s)
        {
            return s;
        }
    }

    internal static class Cifra
    {
        public static string Decodifica(string s)
        {
            return StringCrypt.Uncrypt(s);
        }
    }

    internal static class Startup
    {
        public static void Run()
        {
        }
    }
}
