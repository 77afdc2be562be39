/*
 * Edits the settings and server list used by a Windows service, and starts or stops that service.
 * The constructor builds the server grid, fills the fields from MainMod.ReadConfig, then starts a
 * one-second timer whose tick reads the service status and keeps the Stop/Start toggle buttons in
 * step with it. Clicking a toggle asks the service to stop or start. The add and edit buttons hand
 * the grid itself to frmConfiguraIns, and delete removes a row. Save validates the fields, writes
 * them and every grid row to an XML file in the settings folder, and restarts the service when the
 * Start toggle is on.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.ServiceProcess;
using System.IO;
using System.Xml;
using AldeRel;

namespace AldeRelConfig
{
    public class frmConfigura : Form
    {
        private System.ComponentModel.IContainer components = null;

        private Button butFechar;
        private Button butGravar;
        private Label lblHost;
        private TextBox txtHostName;
        private Label lblPort;
        private TextBox txtPortNumber;
        private RadioButton optServiceStop;
        private RadioButton optServiceStart;
        private Label lblServerPath;
        private TextBox txtFilePath;
        private Button button1;
        private FolderBrowserDialog digFolders;
        /// <summary>
        /// Its ServiceName is set only in the timer tick, so the Start and Stop calls elsewhere
        /// depend on at least one tick having run.
        /// </summary>
        private ServiceController srvCont;
        private Label lblServerList;
        private ListView lvwEmpresas;
        private Button butEliminar;
        private Button butAlterar;
        private Button butAdicionar;
        private TextBox txtJalridorURL;
        private Label lblJalridorURL;
        /// <summary>
        /// Polling timer; handlers that act on the service stop or disable it while they run, so a
        /// tick cannot flip the toggles mid-operation.
        /// </summary>
        private Timer tmrRefreshService;

        /// <summary>
        /// Folder reported by MainMod.ReadConfig; butGravar_Click writes AndroidImportConfig.xml
        /// into it.
        /// </summary>
        private string m_settingsdir = "";
        /// <summary>
        /// Only "EN" selects the English captions in SetInterfaceLanguage; any other value gives
        /// the Portuguese ones.
        /// </summary>
        private string lang = "EN";

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmConfigura));
            this.lblHost = new System.Windows.Forms.Label();
            this.txtHostName = new System.Windows.Forms.TextBox();
            this.lblPort = new System.Windows.Forms.Label();
            this.txtPortNumber = new System.Windows.Forms.TextBox();
            this.optServiceStop = new System.Windows.Forms.RadioButton();
            this.lblServerPath = new System.Windows.Forms.Label();
            this.txtFilePath = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.digFolders = new System.Windows.Forms.FolderBrowserDialog();
            this.srvCont = new System.ServiceProcess.ServiceController();
            this.optServiceStart = new System.Windows.Forms.RadioButton();
            this.butGravar = new System.Windows.Forms.Button();
            this.butFechar = new System.Windows.Forms.Button();
            this.lblServerList = new System.Windows.Forms.Label();
            this.lvwEmpresas = new System.Windows.Forms.ListView();
            this.butEliminar = new System.Windows.Forms.Button();
            this.butAlterar = new System.Windows.Forms.Button();
            this.butAdicionar = new System.Windows.Forms.Button();
            this.txtJalridorURL = new System.Windows.Forms.TextBox();
            this.lblJalridorURL = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblHost
            // 
            this.lblHost.AutoSize = true;
            this.lblHost.Location = new System.Drawing.Point(10, 9);
            this.lblHost.Name = "lblHost";
            this.lblHost.Size = new System.Drawing.Size(51, 13);
            this.lblHost.TabIndex = 0;
            this.lblHost.Text = "Anfitrião :";
            // 
            // txtHostName
            // 
            this.txtHostName.Location = new System.Drawing.Point(13, 25);
            this.txtHostName.MaxLength = 40;
            this.txtHostName.Name = "txtHostName";
            this.txtHostName.Size = new System.Drawing.Size(390, 20);
            this.txtHostName.TabIndex = 1;
            this.txtHostName.Enter += new System.EventHandler(this.txt_Enter);
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new System.Drawing.Point(10, 48);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(38, 13);
            this.lblPort.TabIndex = 2;
            this.lblPort.Text = "Porto :";
            // 
            // txtPortNumber
            // 
            this.txtPortNumber.Location = new System.Drawing.Point(13, 64);
            this.txtPortNumber.MaxLength = 5;
            this.txtPortNumber.Name = "txtPortNumber";
            this.txtPortNumber.Size = new System.Drawing.Size(61, 20);
            this.txtPortNumber.TabIndex = 3;
            this.txtPortNumber.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtPortNumber.Enter += new System.EventHandler(this.txt_Enter);
            // 
            // optServiceStop
            // 
            this.optServiceStop.Appearance = System.Windows.Forms.Appearance.Button;
            this.optServiceStop.Checked = true;
            this.optServiceStop.Image = global::AldeRelConfig.Properties.Resources.bullet_square_glass_red;
            this.optServiceStop.Location = new System.Drawing.Point(13, 356);
            this.optServiceStop.Name = "optServiceStop";
            this.optServiceStop.Size = new System.Drawing.Size(63, 50);
            this.optServiceStop.TabIndex = 10;
            this.optServiceStop.TabStop = true;
            this.optServiceStop.Text = "Stop";
            this.optServiceStop.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.optServiceStop.UseVisualStyleBackColor = true;
            this.optServiceStop.CheckedChanged += new System.EventHandler(this.optServiceStop_CheckedChanged);
            // 
            // lblServerPath
            // 
            this.lblServerPath.AutoSize = true;
            this.lblServerPath.Location = new System.Drawing.Point(10, 96);
            this.lblServerPath.Name = "lblServerPath";
            this.lblServerPath.Size = new System.Drawing.Size(169, 13);
            this.lblServerPath.TabIndex = 4;
            this.lblServerPath.Text = "Caminho para Recepção / Envio :";
            // 
            // txtFilePath
            // 
            this.txtFilePath.Location = new System.Drawing.Point(13, 112);
            this.txtFilePath.MaxLength = 40;
            this.txtFilePath.Name = "txtFilePath";
            this.txtFilePath.Size = new System.Drawing.Size(353, 20);
            this.txtFilePath.TabIndex = 5;
            this.txtFilePath.Enter += new System.EventHandler(this.txt_Enter);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(372, 112);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(31, 20);
            this.button1.TabIndex = 15;
            this.button1.TabStop = false;
            this.button1.Text = "...";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // digFolders
            // 
            this.digFolders.RootFolder = System.Environment.SpecialFolder.MyComputer;
            // 
            // optServiceStart
            // 
            this.optServiceStart.Appearance = System.Windows.Forms.Appearance.Button;
            this.optServiceStart.Image = ((System.Drawing.Image)(resources.GetObject("optServiceStart.Image")));
            this.optServiceStart.Location = new System.Drawing.Point(85, 356);
            this.optServiceStart.Name = "optServiceStart";
            this.optServiceStart.Size = new System.Drawing.Size(63, 50);
            this.optServiceStart.TabIndex = 11;
            this.optServiceStart.Text = "Start";
            this.optServiceStart.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.optServiceStart.UseVisualStyleBackColor = true;
            this.optServiceStart.CheckedChanged += new System.EventHandler(this.optServiceStart_CheckedChanged);
            // 
            // butGravar
            // 
            this.butGravar.Image = global::AldeRelConfig.Properties.Resources.Gravar;
            this.butGravar.Location = new System.Drawing.Point(235, 356);
            this.butGravar.Name = "butGravar";
            this.butGravar.Size = new System.Drawing.Size(81, 50);
            this.butGravar.TabIndex = 8;
            this.butGravar.Text = "&Gravar";
            this.butGravar.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.butGravar.UseVisualStyleBackColor = true;
            this.butGravar.Click += new System.EventHandler(this.butGravar_Click);
            // 
            // butFechar
            // 
            this.butFechar.Image = global::AldeRelConfig.Properties.Resources.Close;
            this.butFechar.Location = new System.Drawing.Point(322, 356);
            this.butFechar.Name = "butFechar";
            this.butFechar.Size = new System.Drawing.Size(81, 50);
            this.butFechar.TabIndex = 9;
            this.butFechar.Text = "&Fechar";
            this.butFechar.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.butFechar.UseVisualStyleBackColor = true;
            this.butFechar.Click += new System.EventHandler(this.butFechar_Click);
            // 
            // lblServerList
            // 
            this.lblServerList.AutoSize = true;
            this.lblServerList.Location = new System.Drawing.Point(10, 187);
            this.lblServerList.Name = "lblServerList";
            this.lblServerList.Size = new System.Drawing.Size(393, 13);
            this.lblServerList.TabIndex = 6;
            this.lblServerList.Text = "Lista de Servidores / Bases de Dados / Vendedores para encomendas da Verb@";
            // 
            // lvwEmpresas
            // 
            this.lvwEmpresas.Location = new System.Drawing.Point(13, 203);
            this.lvwEmpresas.Name = "lvwEmpresas";
            this.lvwEmpresas.Size = new System.Drawing.Size(390, 103);
            this.lvwEmpresas.TabIndex = 7;
            this.lvwEmpresas.UseCompatibleStateImageBehavior = false;
            // 
            // butEliminar
            // 
            this.butEliminar.Location = new System.Drawing.Point(322, 312);
            this.butEliminar.Name = "butEliminar";
            this.butEliminar.Size = new System.Drawing.Size(81, 27);
            this.butEliminar.TabIndex = 14;
            this.butEliminar.Text = "&Eliminar";
            this.butEliminar.UseVisualStyleBackColor = true;
            this.butEliminar.Click += new System.EventHandler(this.butEliminar_Click);
            // 
            // butAlterar
            // 
            this.butAlterar.Location = new System.Drawing.Point(235, 312);
            this.butAlterar.Name = "butAlterar";
            this.butAlterar.Size = new System.Drawing.Size(78, 27);
            this.butAlterar.TabIndex = 13;
            this.butAlterar.Text = "&Alterar";
            this.butAlterar.UseVisualStyleBackColor = true;
            this.butAlterar.Click += new System.EventHandler(this.butAlterar_Click);
            // 
            // butAdicionar
            // 
            this.butAdicionar.Location = new System.Drawing.Point(151, 312);
            this.butAdicionar.Name = "butAdicionar";
            this.butAdicionar.Size = new System.Drawing.Size(78, 27);
            this.butAdicionar.TabIndex = 12;
            this.butAdicionar.Text = "&Adicionar";
            this.butAdicionar.UseVisualStyleBackColor = true;
            this.butAdicionar.Click += new System.EventHandler(this.butAdicionar_Click);
            // 
            // txtJalridorURL
            // 
            this.txtJalridorURL.Location = new System.Drawing.Point(13, 151);
            this.txtJalridorURL.MaxLength = 0;
            this.txtJalridorURL.Name = "txtJalridorURL";
            this.txtJalridorURL.Size = new System.Drawing.Size(390, 20);
            this.txtJalridorURL.TabIndex = 17;
            this.txtJalridorURL.Text = "http://downloads.example/pda/android/";
            // 
            // lblJalridorURL
            // 
            this.lblJalridorURL.AutoSize = true;
            this.lblJalridorURL.Location = new System.Drawing.Point(10, 135);
            this.lblJalridorURL.Name = "lblJalridorURL";
            this.lblJalridorURL.Size = new System.Drawing.Size(253, 13);
            this.lblJalridorURL.TabIndex = 16;
            this.lblJalridorURL.Text = "Endereço para download dos pacotes de instalação";
            // 
            // frmConfigura
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(415, 414);
            this.Controls.Add(this.txtJalridorURL);
            this.Controls.Add(this.lblJalridorURL);
            this.Controls.Add(this.butAdicionar);
            this.Controls.Add(this.butAlterar);
            this.Controls.Add(this.butEliminar);
            this.Controls.Add(this.lvwEmpresas);
            this.Controls.Add(this.lblServerList);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.txtFilePath);
            this.Controls.Add(this.lblServerPath);
            this.Controls.Add(this.optServiceStart);
            this.Controls.Add(this.optServiceStop);
            this.Controls.Add(this.txtPortNumber);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.txtHostName);
            this.Controls.Add(this.lblHost);
            this.Controls.Add(this.butGravar);
            this.Controls.Add(this.butFechar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "frmConfigura";
            this.Text = "Android Import Service Config";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public frmConfigura()
        {
            InitializeComponent();

            // Details view with single full-row selection; HideSelection false keeps the chosen
            // row highlighted while a button has focus, and butEliminar_Click relies on at most
            // one item being selected.
            lvwEmpresas.View = View.Details;
            lvwEmpresas.MultiSelect = false;
            lvwEmpresas.FullRowSelect = true;
            lvwEmpresas.HideSelection = false;            

            // Column order fixes the subitem indices used in the constructor and in the save loop:
            // 0 ID (item text), 1 server, 2 login, 3 password, 4 company code, 5 seller code. ID
            // and Pwd get width 0, so they are kept but not shown.
            ColumnHeader cl = new ColumnHeader();
            cl.Text = "ID"; cl.Width = 0; lvwEmpresas.Columns.Add(cl);
            cl = new ColumnHeader();
            cl.Text = "SQL Server"; cl.Width = 112; lvwEmpresas.Columns.Add(cl);
            cl = new ColumnHeader();
            cl.Text = "Login"; cl.Width = 80; lvwEmpresas.Columns.Add(cl);
            cl = new ColumnHeader();
            cl.Text = "Pwd"; cl.Width = 0; lvwEmpresas.Columns.Add(cl);
            cl = new ColumnHeader();
            cl.Text = "Cód. Empresa"; cl.Width = 86; lvwEmpresas.Columns.Add(cl);
            cl = new ColumnHeader();
            cl.Text = "Cód. Vendedor"; cl.Width = 86; lvwEmpresas.Columns.Add(cl);

            // Defaults that remain when ReadConfig returns false: the local computer name and port
            // 8000.
            txtHostName.Text = System.Windows.Forms.SystemInformation.ComputerName;
            txtPortNumber.Text = "8000";
            m_settingsdir = "";

            String host = "";
            int port = 0;
            String filepath = "";
            String elsifurl = "";
            Dictionary<String,WAlreRoServer> servers;
            // read config
            if (MainMod.ReadConfig(out m_settingsdir,out host, out port, out filepath, out elsifurl, out servers) == true)
            {
                txtHostName.Text = host;
                txtPortNumber.Text = port.ToString();
                txtFilePath.Text = filepath;
                txtJalridorURL.Text = elsifurl;
                // Each stored server becomes one row whose subitems follow the column order set
                // above.
                foreach (WAlreRoServer wGestRow in servers.Values)
                {
                    ListViewItem itm = lvwEmpresas.Items.Add(new ListViewItem());
                    itm.Text = wGestRow.ID; 
                    itm.SubItems.Add(new ListViewItem.ListViewSubItem(itm, wGestRow.Server));
                    itm.SubItems.Add(new ListViewItem.ListViewSubItem(itm, wGestRow.Login));
                    itm.SubItems.Add(new ListViewItem.ListViewSubItem(itm, wGestRow.Pwd));
                    itm.SubItems.Add(new ListViewItem.ListViewSubItem(itm, wGestRow.CodEmpresa));
                    itm.SubItems.Add(new ListViewItem.ListViewSubItem(itm, wGestRow.Vendedor));
                }
            }

            // Preselects the first row so Edit and Delete have a target without a click.
            if (lvwEmpresas.Items.Count > 0)
                lvwEmpresas.Items[0].Selected = true;

            // Started after loading, so the first tick, one second later, sets the service name
            // and syncs the toggles.
            tmrRefreshService = new Timer();
            tmrRefreshService.Interval = 1000;
            tmrRefreshService.Tick += new EventHandler(tmrRefreshService_Tick);
            tmrRefreshService.Start();

            // Must run after the columns are added, since it writes Columns[0] to Columns[5] by
            // index.
            SetInterfaceLanguage();

        }

        private void SetInterfaceLanguage()
        {
            if (lang.Equals("EN") == true)
            {
                lblHost.Text = "Host :";
                lblPort.Text = "Port Number :";
                lblServerPath.Text = "Send / Receive Temporary Folder :";
                lblJalridorURL.Text = "Android Download Package Link";
                lblServerList.Text = "Server / Database List for Verb@ Orders :";

                lvwEmpresas.Columns[0].Text = "ID";
                lvwEmpresas.Columns[1].Text = "SQL Server";
                lvwEmpresas.Columns[2].Text = "Login";
                lvwEmpresas.Columns[3].Text = "Pwd";
                lvwEmpresas.Columns[4].Text = "Database Code"; 
                lvwEmpresas.Columns[5].Text = "Seller Code";
                
                butAdicionar.Text = "&Add";
                butAlterar.Text = "&Edit";
                butEliminar.Text = "&Delete";
                butFechar.Text = "C&lose";
                butGravar.Text = "&Save";
                optServiceStart.Text = "Start";
                optServiceStop.Text = "Stop";
            }
            else
            {
                lblHost.Text = "Anfitrião :";
                lblPort.Text = "Porto :";
                lblServerPath.Text = "Caminho para Recepção / Envio :";
                lblJalridorURL.Text = "Endereço para download dos pacotes de instalação";
                lblServerList.Text = "Lista de Servidores / Bases de Dados / Vendedores para encomendas da Verb@";

                lvwEmpresas.Columns[0].Text = "ID";
                lvwEmpresas.Columns[1].Text = "SQL Server";
                lvwEmpresas.Columns[2].Text = "Login";
                lvwEmpresas.Columns[3].Text = "Pwd";
                lvwEmpresas.Columns[4].Text = "Cód. Empresa";
                lvwEmpresas.Columns[5].Text = "Cód. Vendedor";
                
                butAdicionar.Text = "&Adicionar";
                butAlterar.Text = "A&lterar";
                butEliminar.Text = "&Eliminar";
                butFechar.Text = "&Fechar";
                butGravar.Text = "&Gravar";
                optServiceStart.Text = "Arrancar";
                optServiceStop.Text = "Parar";
            }
        }

        private void tmrRefreshService_Tick(object sender, EventArgs e)
        {
            // Stopped for the duration of the tick and restarted at the end, so a slow status
            // query cannot overlap the next tick.
            tmrRefreshService.Stop();
            try
            {
            // Refresh discards the controller's cached state so Status reports the service's
            // current state.
            srvCont.ServiceName = "EN_EAndroidTransfer";
            srvCont.Refresh();
            bool podeIniciar = false;
            bool podeParar = false;
            // Setting Checked here fires the matching CheckedChanged handler, which then asks for
            // a Start or Stop the service is already in; that handler's catch absorbs any
            // resulting exception. Radio grouping unchecks the other toggle.
            if (srvCont.Status == ServiceControllerStatus.Stopped)
            {
                if (optServiceStop.Checked == false)
                    optServiceStop.Checked = true;
                podeIniciar = true;
            }
            else
            {
                if (srvCont.Status == ServiceControllerStatus.Running)
                {
                    if (optServiceStart.Checked == false)
                        optServiceStart.Checked = true;
                    podeParar = true;
                }
            }

            // Only the toggle that changes state is enabled: Stopped enables Start only, Running
            // enables Stop only, and any pending or paused state disables both. Assigning only on
            // change avoids needless property sets.
            if (optServiceStart.Enabled != podeIniciar)
                optServiceStart.Enabled = podeIniciar;

            if (optServiceStop.Enabled != podeParar)
                optServiceStop.Enabled = podeParar;
            }
            catch (InvalidOperationException) { }
            
            // An InvalidOperationException from the controller, such as when no service has that
            // name, leaves the toggles as they were; the timer restarts either way.
            tmrRefreshService.Start();
        }

        private void butFechar_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Checks host, port and folder in that order, stopping at the first failure with a warning
        /// and focus on that field; only then is the XML written and, if the Start toggle is on,
        /// the service restarted.
        /// </summary>
        private void butGravar_Click(object sender, EventArgs e)
        {
            int iPortNumber = 0;

            String pHostName = txtHostName.Text;
            String pFilePath = txtFilePath.Text;
            String pJalridorURL = txtJalridorURL.Text;


            if (pHostName.Trim() == "")
            {
                MessageBox.Show("O nome do anfitrião não pode ser vazio!", "Atenção:", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtHostName.Focus();
                return;
            }

            // Any text int.TryParse accepts is taken as the port, e.g. "8000" gives 8000, while
            // "80a" fails.
            if (int.TryParse(txtPortNumber.Text, out iPortNumber) == false)
            {
                MessageBox.Show("Porto inválido!", "Atenção:", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtPortNumber.Focus();
                return;
            }

            if (pFilePath.Trim() == "")
            {
                MessageBox.Show("Directório de Envio / Recepção Inválido!", "Atenção:", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtFilePath.Focus();
                return;
            }
            // The folder must already exist; an unusable path throws from DirectoryInfo, a missing
            // folder throws here on purpose, and both end in the same warning.
            try
            {
                DirectoryInfo di = new DirectoryInfo(txtFilePath.Text);
                if (di.Exists == false)
                    throw (new DirectoryNotFoundException());
            }
            catch
            {
                MessageBox.Show("Directório de Envio / Recepção Inválido!", "Atenção:", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtFilePath.Focus();
                return;
            }

            // Layout written: a Config root with HostName, portnumber, FilePath and JalridorURL,
            // then an optional WAlreRoServers element holding one Server element per grid row.
            // Element names are case sensitive as written.
            XmlDocument doc = new XmlDocument();
            XmlNode docNode = doc.CreateXmlDeclaration("1.0", "utf-8", string.Empty);
            doc.AppendChild(docNode);
            XmlElement rootNode = (XmlElement)doc.AppendChild(doc.CreateElement("Config"));

            XmlNode childNode = rootNode.AppendChild(doc.CreateElement("HostName"));
            childNode.InnerText = pHostName;
            rootNode.AppendChild(childNode);

            childNode = (XmlElement)rootNode.AppendChild(doc.CreateElement("portnumber"));
            childNode.InnerText = iPortNumber.ToString();
            rootNode.AppendChild(childNode);

            childNode = (XmlElement)rootNode.AppendChild(doc.CreateElement("FilePath"));
            childNode.InnerText = pFilePath;
            rootNode.AppendChild(childNode);

            childNode = (XmlElement)rootNode.AppendChild(doc.CreateElement("JalridorURL"));
            childNode.InnerText = pJalridorURL;
            rootNode.AppendChild(childNode);

            // With an empty grid the WAlreRoServers element is left out entirely.
            if (lvwEmpresas.Items.Count > 0)
            {
                childNode = (XmlElement)rootNode.AppendChild(doc.CreateElement("WAlreRoServers"));
                rootNode.AppendChild(childNode);
                for (int i = 0; i < lvwEmpresas.Items.Count; i++)
                {
                    XmlElement svrNode = (XmlElement)childNode.AppendChild(doc.CreateElement("Server"));
                    // encode pwd
                    byte[] encData_byte = System.Text.Encoding.UTF8.GetBytes(lvwEmpresas.Items[i].SubItems[3].Text);
                    // The password from hidden subitem 3 is stored as Base64 of its UTF-8 bytes,
                    // e.g. "abc" becomes "YWJj"; reading it back needs Base64 decoding followed by
                    // UTF-8 decoding.
                    string encodedData = Convert.ToBase64String(encData_byte);

                    XmlNode svrEleNode = svrNode.AppendChild(doc.CreateElement("ID"));
                    svrEleNode.InnerText = lvwEmpresas.Items[i].Text;
                    svrEleNode = svrNode.AppendChild(doc.CreateElement("SQLServer"));
                    svrEleNode.InnerText = lvwEmpresas.Items[i].SubItems[1].Text;
                    svrEleNode = svrNode.AppendChild(doc.CreateElement("SQLLogin"));
                    svrEleNode.InnerText = lvwEmpresas.Items[i].SubItems[2].Text;
                    svrEleNode = svrNode.AppendChild(doc.CreateElement("SQLPwd"));
                    svrEleNode.InnerText = encodedData;
                    svrEleNode = svrNode.AppendChild(doc.CreateElement("CodEmpresa"));
                    svrEleNode.InnerText = lvwEmpresas.Items[i].SubItems[4].Text;
                    svrEleNode = svrNode.AppendChild(doc.CreateElement("Vendedor"));
                    svrEleNode.InnerText = lvwEmpresas.Items[i].SubItems[5].Text; 
                }
            }

            // Reached only after every check passed; replaces any existing file of that name.
            doc.Save(string.Format("{0}\\AndroidImportConfig.xml", m_settingsdir));

            if (optServiceStart.Checked == true)
            {
                // Timer off during the restart so a tick cannot switch the toggles, and fire their
                // handlers, in between; finally turns it back on even when the restart fails.
                tmrRefreshService.Enabled = false;
                try
                {
                    srvCont.Stop();
                    // Each wait is capped at 15 seconds: a timeout while stopping skips Start and
                    // shows the message, while a timeout while starting is ignored.
                    srvCont.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 15));
                    srvCont.Start();
                    try { srvCont.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 15)); }
                    catch { }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Atenção:", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                finally
                {
                    tmrRefreshService.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Shared Enter handler for the text boxes; selecting all lets typing replace the old
        /// value.
        /// </summary>
        private void txt_Enter(object sender, EventArgs e)
        {
            TextBox txt = (TextBox)sender;
            txt.SelectAll();
        }

        /// <summary>
        /// Opens the folder browser at the current path when that path is accepted. The dialog
        /// result is not checked, so after Cancel the box receives the preset path again.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            try
            { digFolders.SelectedPath = txtFilePath.Text; }
            catch { }

            digFolders.ShowNewFolderButton = true;
            digFolders.ShowDialog(this);
            
            txtFilePath.Text = digFolders.SelectedPath;
            txtFilePath.Focus();
        }

        /// <summary>
        /// CheckedChanged fires for both the newly checked and the newly unchecked button, so only
        /// the checked one acts. It disables itself until a tick re-enables whichever toggle suits
        /// the new status; Start errors are swallowed and show only through the polled status.
        /// </summary>
        private void optServiceStart_CheckedChanged(object sender, EventArgs e)
        {

            if (optServiceStart.Checked == false) return;

            tmrRefreshService.Stop();

            optServiceStart.Enabled = false;
            try
            {
                srvCont.Start();
            }
            catch { }

            tmrRefreshService.Start();
        }

        /// <summary>
        /// Mirror of the Start handler: acts only when checked, disables itself and lets the next
        /// tick restore the toggles.
        /// </summary>
        private void optServiceStop_CheckedChanged(object sender, EventArgs e)
        {
            if (optServiceStop.Checked == false) return;

            tmrRefreshService.Stop();
            optServiceStop.Enabled = false;
            try
            {
                srvCont.Stop();
            }
            catch { }

            tmrRefreshService.Start();
        }

        /// <summary>
        /// Passes the grid itself, mode "N" and the language to the modal frmConfiguraIns, then
        /// returns focus to the grid.
        /// </summary>
        private void butAdicionar_Click(object sender, EventArgs e)
        {
            frmConfiguraIns frm = new frmConfiguraIns(lvwEmpresas, "N", lang);
            frm.ShowDialog();

            lvwEmpresas.Select();
        }

        /// <summary>
        /// Edit opens the same dialog in mode "A"; with an empty grid it only refocuses the list.
        /// </summary>
        private void butAlterar_Click(object sender, EventArgs e)
        {
            if (lvwEmpresas.Items.Count == 0)
            {
                lvwEmpresas.Focus();
            }
            else
            {
                frmConfiguraIns frm = new frmConfiguraIns(lvwEmpresas, "A", lang);
                frm.ShowDialog();
                
                lvwEmpresas.Focus();
            }
        }

        /// <summary>
        /// Needs a selected row; with MultiSelect off, SelectedItems[0] is the single selection,
        /// and it is removed only when the user answers OK.
        /// </summary>
        private void butEliminar_Click(object sender, EventArgs e)
        {
            if (lvwEmpresas.Items.Count == 0)
            {
                lvwEmpresas.Focus();
                return;
            }

            if (lvwEmpresas.SelectedItems.Count == 0)
            {
                lvwEmpresas.Focus();
                return;
            }

            System.Windows.Forms.DialogResult answer = System.Windows.Forms.DialogResult.OK;
            answer = MessageBox.Show("Confirme a eliminação", "O registo selecionado será eliminado", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (answer == DialogResult.OK)
            {
                lvwEmpresas.Items.Remove(lvwEmpresas.SelectedItems[0]);
            }

            lvwEmpresas.Focus();
        }

        /// <summary>
        /// Reapplies every caption according to the current lang value.
        /// </summary>
        private void cmbLang_SelectedIndexChanged(object sender, EventArgs e)
        {

            SetInterfaceLanguage();

        }    
    }
}
