/*
 * Collects a server, login, password, company code and seller code in a modal dialog and writes
 * them into the caller's ListView. The constructor copies the selected row into the text boxes in
 * mode "A", and it sets English captions for "EN" or Portuguese ones for anything else.
 * butOK_Click then either creates a row (mode "N") or overwrites the remembered row, and it closes
 * the dialog with OK. Cancel closes the dialog without touching the list.
 */
using System;
using System.Windows.Forms;

namespace AldeRelConfig
{
    // Adds ("N") or edits ("A", the selected row) one row of frmConfigura's server list:
    // item text = ID (hidden), sub-items 1-5 = SQL Server, Login, Pwd, Cód. Empresa, Cód. Vendedor.
    public class frmConfiguraIns : Form
    {
        private Label lblServer;
        private TextBox txtServer;
        private Label lblLogin;
        private TextBox txtLogin;
        private Label lblPwd;
        private TextBox txtPwd;
        private Label lblEmpresa;
        private TextBox txtEmpresa;
        private Label lblVendedor;
        private TextBox txtVendedor;
        private Button butOK;
        private Button butCancelar;

        private ListView m_lvw;
        /// <summary>
        /// "N" adds a row; any other value edits m_item.
        /// </summary>
        private string m_modo;
        private ListViewItem m_item;

        public frmConfiguraIns(ListView lvw, string modo, string lang)
        {
            InitializeComponent();

            m_lvw = lvw;
            m_modo = modo;
            // In mode "A" with nothing selected, m_item stays null and the boxes stay empty, so OK
            // then changes no row.
            if (modo.Equals("A") && lvw.SelectedItems.Count > 0)
            {
                m_item = lvw.SelectedItems[0];
                txtServer.Text = m_item.SubItems[1].Text;
                txtLogin.Text = m_item.SubItems[2].Text;
                txtPwd.Text = m_item.SubItems[3].Text;
                txtEmpresa.Text = m_item.SubItems[4].Text;
                txtVendedor.Text = m_item.SubItems[5].Text;
            }

            // Any lang other than "EN" gives the Portuguese captions.
            if (lang.Equals("EN") == true)
            {
                Text = modo.Equals("N") ? "Add Server" : "Edit Server";
                lblServer.Text = "SQL Server :";
                lblLogin.Text = "Login :";
                lblPwd.Text = "Password :";
                lblEmpresa.Text = "Database Code :";
                lblVendedor.Text = "Seller Code :";
                butCancelar.Text = "&Cancel";
            }
            else
            {
                Text = modo.Equals("N") ? "Adicionar Servidor" : "Alterar Servidor";
                lblServer.Text = "SQL Server :";
                lblLogin.Text = "Login :";
                lblPwd.Text = "Password :";
                lblEmpresa.Text = "Cód. Empresa :";
                lblVendedor.Text = "Cód. Vendedor :";
                butCancelar.Text = "&Cancelar";
            }
        }

        private void InitializeComponent()
        {
            lblServer = new Label();
            txtServer = new TextBox();
            lblLogin = new Label();
            txtLogin = new TextBox();
            lblPwd = new Label();
            txtPwd = new TextBox();
            lblEmpresa = new Label();
            txtEmpresa = new TextBox();
            lblVendedor = new Label();
            txtVendedor = new TextBox();
            butOK = new Button();
            butCancelar = new Button();
            SuspendLayout();

            Label[] lbls = { lblServer, lblLogin, lblPwd, lblEmpresa, lblVendedor };
            TextBox[] txts = { txtServer, txtLogin, txtPwd, txtEmpresa, txtVendedor };
            string[] nomes = { "Server", "Login", "Pwd", "Empresa", "Vendedor" };
            for (int i = 0; i < txts.Length; i++)
            {
                lbls[i].AutoSize = true;
                lbls[i].Location = new System.Drawing.Point(10, 15 + i * 27);
                lbls[i].Name = "lbl" + nomes[i];
                txts[i].Location = new System.Drawing.Point(110, 12 + i * 27);
                txts[i].Name = "txt" + nomes[i];
                txts[i].Size = new System.Drawing.Size(200, 20);
                txts[i].TabIndex = i;
                Controls.Add(lbls[i]);
                Controls.Add(txts[i]);
            }
            txtPwd.PasswordChar = '*';

            butOK.Location = new System.Drawing.Point(154, 150);
            butOK.Name = "butOK";
            butOK.Size = new System.Drawing.Size(75, 27);
            butOK.TabIndex = 5;
            butOK.Text = "&OK";
            butOK.Click += new EventHandler(butOK_Click);

            butCancelar.DialogResult = DialogResult.Cancel;
            butCancelar.Location = new System.Drawing.Point(235, 150);
            butCancelar.Name = "butCancelar";
            butCancelar.Size = new System.Drawing.Size(75, 27);
            butCancelar.TabIndex = 6;
            butCancelar.Text = "&Cancelar";

            Controls.Add(butOK);
            Controls.Add(butCancelar);
            AcceptButton = butOK;
            CancelButton = butCancelar;
            ClientSize = new System.Drawing.Size(322, 189);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Name = "frmConfiguraIns";
            ResumeLayout(false);
            PerformLayout();
        }

        private void butOK_Click(object sender, EventArgs e)
        {
            ListViewItem itm = m_item;
            if (m_modo.Equals("N"))
            {
                // A new ID, kept for good: it is the SupplierID that Verb@ sends.
                int maxId = 0;
                // IDs that don't parse as integers are skipped: with rows "1", "3" and "x" the new
                // row gets 4, and an empty list gives 1.
                foreach (ListViewItem i in m_lvw.Items)
                {
                    int id;
                    if (int.TryParse(i.Text, out id) && id > maxId) maxId = id;
                }
                itm = m_lvw.Items.Add(new ListViewItem((maxId + 1).ToString()));
                // Five empty sub-items make indexes 1 to 5 exist before the assignments below
                // write them.
                for (int i = 1; i <= 5; i++) itm.SubItems.Add("");
                itm.Selected = true;
            }
            // itm is null only when editing with no row selected, and the dialog still closes with
            // OK.
            if (itm != null)
            {
                itm.SubItems[1].Text = txtServer.Text;
                itm.SubItems[2].Text = txtLogin.Text;
                itm.SubItems[3].Text = txtPwd.Text;
                itm.SubItems[4].Text = txtEmpresa.Text;
                itm.SubItems[5].Text = txtVendedor.Text;
            }
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
