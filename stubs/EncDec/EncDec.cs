// STAND-IN for the EncDec library (clsEncripta / clsEncriptaClass / TipoEnc), which is not
// available here. It decodes nothing: every hidden string stays hidden. Desencripta answers "",
// so a licence envelope yields a licence with no application (the callers refuse it) and the
// RSA signing parameters are empty (signing fails in its callers' own error paths).
namespace EncDec
{
    public enum TipoEnc
    {
        Primavera
    }

    public interface clsEncripta
    {
        string Desencripta(TipoEnc tipo, string key, string data, int n);
    }

    public class clsEncriptaClass : clsEncripta
    {
        public string Desencripta(TipoEnc tipo, string key, string data, int n)
        {
            return "";
        }
    }
}
