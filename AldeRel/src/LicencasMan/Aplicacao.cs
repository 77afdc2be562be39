/*
 * Holds one licensed application parsed by Licenca from an aplicacoes node, plus its live usage.
 * PostosOnline and machines are cleared and refilled by Licenca.ActualizaContagem. The other
 * values are strings and numbers copied from XML attributes without further checks.
 */
using System.Collections.Generic;

namespace LicencasMan
{
    public class Aplicacao
    {
        private string strid;
        private string strdescricao;
        private int intpostos;
        private string strversao;
        private string strexpiracao;
        private string strcontrato;
        private string strdatainicontrato;
        private string strdatafimcontrato;
        /// <summary>
        /// Starts at 0 and stays there until ActualizaContagem counts matching sessions.
        /// </summary>
        private int intpostosonline = 0;
        /// <summary>
        /// 0 when the maxempresas attribute is absent or not an integer.
        /// </summary>
        private int maxempresas = 0;
        /// <summary>
        /// Authorized device identifiers separated by "§"; Licenca.ExisteImeiApp splits this and
        /// looks for an exact match.
        /// </summary>
        private string strImeis = "";

        /// <summary>
        /// Public and mutable. ActualizaContagem clears it and adds one MachineLogin per counted
        /// session, so after a complete refresh its count equals PostosOnline.
        /// </summary>
        public List<MachineLogin> machines = new List<MachineLogin>();

        /// <summary>
        /// APPID
        /// </summary>
        public string Id
        {
            // Compared case-sensitively by Licenca.GetAplicacao but case-insensitively by
            // ActualizaContagem.
            get { return strid; }
            set { strid = value; }
        }
        /// <summary>
        /// Descrição
        /// </summary>
        public string Descricao
        {
            get { return strdescricao; }
            set { strdescricao = value; }
        }
        /// <summary>
        /// Número de Postos Licenciados
        /// </summary>
        public int Postos
        {
            get { return intpostos; }
            set { intpostos = value; }
        }
        /// <summary>
        /// Versão
        /// </summary>
        public string Versao
        {
            get { return strversao; }
            set { strversao = value; }
        }
        /// <summary>
        /// Data Expiração
        /// </summary>
        public string Expiracao
        {
            get { return strexpiracao; }
            set { strexpiracao = value; }
        }

        /// <summary>
        /// Número do Contrato
        /// </summary>
        public string Contrato
        {
            get { return strcontrato; }
            set { strcontrato = value; }
        }
        /// <summary>
        /// Número de Postos em Utilização
        /// </summary>
        public int PostosOnline
        {
            get { return intpostosonline; }
            set { intpostosonline = value; }
        }

        public string DataIniContrato
        {
            get { return strdatainicontrato; }
            set { strdatainicontrato = value; }
        }

        public string DataFimContrato
        {
            get { return strdatafimcontrato; }
            set { strdatafimcontrato = value; }
        }

        public int MaxEmpresas {
            get { return maxempresas; } 
            set { maxempresas = value; }
        }

        public string Imeis
        {
            get { return strImeis; }
            set { strImeis = value; }
        }
    }
}
