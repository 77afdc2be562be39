/*
 * Holds one clicontrib entry's id and data attributes as strings.
 */
namespace LicencasMan
{
    public class Contribuinte
    {
        public string Contrib;
        public string Data;
    }
}
