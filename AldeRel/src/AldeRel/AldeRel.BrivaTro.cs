namespace AldeRel
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.SQLite;
    using System.ServiceModel;
    using System.Web;
    using System.Web.Services;
    using System.Web.Services.Configuration;

    public partial class AldeRel : EN_IAndroidImport
    {
        public string BrivaTro_UpdateGPSPolo(string pp, string s, string db, string u, string p, string Polo, string Lat, string Lon)
        {
            SqlConnection cnn;
            cnn = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            try
            {
                cnn.Open();
            }
            catch (Exception ex)
            {
                return "exp_" + ex.Message;
            }

            SqlCommand cmd;
            //Leitura do parametrizado POLO que identifica o campo de chave para gravação da localização
            cmd = new SqlCommand();
            cmd.Connection = cnn;
            cmd.CommandText = "Update TabPolos Set Latitude= @Lat, Longitude = @Long Where Codigo=@Polo";
            cmd.Parameters.Add("@Polo", SqlDbType.VarChar, 5).Value = Polo;
            cmd.Parameters.Add("@Lat", SqlDbType.VarChar, 50).Value = (object)Lat ?? DBNull.Value;
            cmd.Parameters.Add("@Long", SqlDbType.VarChar, 50).Value = (object)Lon ?? DBNull.Value;
            try { cmd.ExecuteNonQuery(); }
            catch (Exception ex)
            {
                cnn.Close();
                cnn.Dispose();
                return "exp_" + ex.Message;
            }
            cnn.Close();
            cnn.Dispose();
            return "OK";
        }

        public string BrivaTro_CheckPedidoEliminado(string pp, string s, string db, string u, string p, string NumRegistoPedido, string Tecnico)
        {
            SqlConnection cnn2;
            cnn2 = new SqlConnection(MainMod.ConnStrManual(s, db, u, p));
            try
            {
                cnn2.Open();
            }
            catch (Exception ex)
            {
                return "exp_" + ex.Message;
            }

            int count=0;
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = cnn2;
            cmd.CommandText = "Select Count(NumRegisto) as Contagem from MovOcorrencias Where NumRegisto=@NumRegisto and Tecnico=@Tecnico";
            cmd.Parameters.Add("@NumRegisto", SqlDbType.Int).Value = NumRegistoPedido;
            cmd.Parameters.Add("@Tecnico", SqlDbType.VarChar, 5).Value = Tecnico;
            try 
            {
                count = MainMod.drint(cmd.ExecuteScalar());
                if (count == 0) {
                    //Apaga a referencia ao equipamento no pedido para que o equipamento nao tente processar um pedido inexistente
                    cmd.CommandText = "Update MovOcorrencias Set LastEquipamento='' Where NumRegisto=@NumRegisto";
                    cmd.ExecuteNonQuery();
                }
             }
            catch (Exception ex)
            {
                cnn2.Close();
                cnn2.Dispose();
                return "exp_" + ex.Message;
            }

            cnn2.Close();
            cnn2.Dispose();
            return count.ToString();
        }

        private int cmdTimeout = 600; // 600 segundos = 10min máximo para os comandos

        private class bgwArgs_AUTIL_CriaDB
        {
            public string db_filename;
            public string i_pp = "";
            public string i_ser = "";
            public string i_db = "";
            public string i_l = "";
            public string i_p = "";
            public int UC = 0;
            public int UT = 0;
            public int UI = 0;
            public int UFF = 0;
            public int UFC = 0;
            public int UOB = 0;
            public int IMG = 0;
            public string listaarmazens = "";
            public string connstrLite = "";
        }

        private class bgwArgs_AVVendedor_CriaDB
        {
            public string db_filename;
            public string i_pp = "";
            public string i_ser = "";
            public string i_db = "";
            public string i_l = "";
            public string i_p = "";
            public string listacodigospostais = "";
            public string vendedor = "";
            public string deviceid = "";
            public string connstrLite = "";
        }

        private class bgwArgs_MobVet_CriaDB
        {
            public string s;
            public string db;
            public string u;
            public string p;
            public string db_filename;
            public string vendedor = "";
            public string connstrLite = "";
        }
    }
    /// <summary>Parameters for BrivaTro_PrepareDB</summary>
    public class BackParameters
    {
        /// <summary>Property SQLServer</summary>
        public string SQLServer
        {
            get { return mSqlServer; }
            set { mSqlServer = value; }
        }
        /// <summary>Property DBName</summary>
        public string DBName
        {
            get { return mDBName; }
            set { mDBName = value; }
        }
        /// <summary>Property Login</summary>
        public string Login
        {
            get { return mLogin; }
            set { mLogin = value; }
        }
        /// <summary>Property Pwd</summary>
        public string Pwd
        {
            get { return mPwd; }
            set { mPwd = value; }
        }
        /// <summary>Property Tec</summary>
        public string Tec
        {
            get { return mTec; }
            set { mTec = value; }
        }
        /// <summary>Property SqLiteDB</summary>
        public string SqLiteDB
        {
            get { return mSqLiteDB; }
            set { mSqLiteDB = value; }
        }
        private string mSqlServer = "";
        private string mDBName = "";
        private string mLogin = "";
        private string mPwd = "";
        private string mTec = "";
        private string mSqLiteDB = "";
        /// <summary>constructor</summary>
        public BackParameters() { }
        /// <summary>Construtor com parâmetros</summary>
        public BackParameters(string iSqlServer, string iDbName, string iLogin, string iPwd, string iTec, string iSqLiteDB)
        {
            mSqlServer = iSqlServer;
            mDBName = iDbName;
            mLogin = iLogin;
            mPwd = iPwd;
            mTec = iTec;
            mSqLiteDB = iSqLiteDB;
        }
    }
    /// <summary>
    /// Simple storage class for the configuration values
    /// </summary>
    public class ConfigValues
    {
        private string mkey = "";
        private object mvalue = null;
        private string mtype = "";

        /// <summary>
        /// Property Key
        /// </summary>
        public string Key
        {
            get { return mkey; }
            set { mkey = value; }
        }
        /// <summary>
        /// Property Value
        /// </summary>
        public object Value
        {
            get { return mvalue; }
            set { mvalue = value; }
        }
        /// <summary>
        /// Property Type
        /// </summary>
        public string Type
        {
            get { return mtype; }
            set { mtype = value; }
        }

        /// <summary>
        /// Constructor with given params
        /// </summary>
        public ConfigValues(string iKey, string iValue, string iDataType)
        {
            mkey = iKey.ToLower();
            mtype = iDataType;
            iDataType = iDataType.ToLower();
            if (iDataType.Equals("string"))
            {
                mvalue = iValue;
            }
            else if (iDataType.Equals("currency"))
            {
                mvalue = MainMod.drdecimal(iValue);
            }
            else if (iDataType.Equals("single"))
            {
                mvalue = MainMod.drdecimal(iValue);
            }
            else if (iDataType.Equals("decimal"))
            {
                mvalue = MainMod.drdecimal(iValue);
            }
            else if (iDataType.Equals("long"))
            {
                mvalue = MainMod.drint(iValue);
            }
            else if (iDataType.Equals("integer"))
            {
                mvalue = MainMod.drint(iValue);
            }
            else if (iDataType.Equals("boolean"))
            {
                if (iValue.ToLower().Equals("true")) { mvalue = true; } else { mvalue = false; }
            }
            else
            {
                mvalue = iValue;
                // Nao reconhecido assume-se 'string'
            }
        }
    }}
namespace AldeRel
{
    using System;
    using System.Xml.Serialization;
    
    #pragma warning disable 1591

    namespace pt.jalridor.wsactualizacoes {
        using System.ServiceModel;
        
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
        public delegate void ListaAplicacoesCompletedEventHandler(object sender, ListaAplicacoesCompletedEventArgs e);

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
        public delegate void GetDVersionsCompletedEventHandler(object sender, GetDVersionsCompletedEventArgs e);
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.34209")]
        public delegate void VerAplicCompletedEventHandler(object sender, VerAplicCompletedEventArgs e);
    }

    #pragma warning restore 1591
}
