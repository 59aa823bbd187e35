using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Npgsql;
using Newtonsoft.Json;

namespace TL_connect_Edit
{
    public partial class Admin : System.Web.UI.Page
    {
        #region variable

        string cs;
        string dbType;
        string dbSchema;
        string userName;
        string loadApiKey;
        string loadKundeID;
        string urlToInvoke;
        string kommuner;
        string exportURL;

        #endregion

        protected void Page_Load(object sender, EventArgs e)
        {
            // Sæt connectionstring (findes i webconfig fil)
            dbType = ConfigurationManager.AppSettings["dbType"];
            dbSchema = System.Configuration.ConfigurationManager.AppSettings["dbSchema"];

            // Any other dbType leaves cs unset and returns early. The list handlers branch on
            // dbType and then do nothing.
            if (dbType == "postgres")
            {
                cs = ConfigurationManager.ConnectionStrings["tlConnectStringPostgres"].ConnectionString;
            }
            else if (dbType == "sqlserver")
            {
                cs = ConfigurationManager.ConnectionStrings["tlConnectStringSQLserver"].ConnectionString;
            }
            else
            {
                // Hvis database type ikke er angivet...
                return;
            }

            // Variabler
            userName = "...";
            string emptyName = "";

            // Hent brugernavn
            GetUsername(ref emptyName);

            // Validate DokID
            string _loadDokID = Request.QueryString["dokID"];
            // A dokID in the query string wins and is stored in Session, so later requests without
            // it reuse it. The text "Not set yet..." is a marker compared further down to hide the
            // Edit tab.
            if (_loadDokID == null)
            {
                if (Session["loadDokID"] != null)
                {
                    _loadDokID = Session["loadDokID"].ToString();
                }
                else
                {
                    _loadDokID = "Not set yet...";
                }
            }
            else
            {
                Session["loadDokID"] = _loadDokID;
            }   // Partnr henter værdier fra en querystring (session fryser når applikation åbnes i iframe stil sagens dok)

            // Same precedence for apikey. The marker text stays in loadApiKey when neither source
            // has a key.
            loadApiKey = Request.QueryString["apikey"];
            if (loadApiKey == null)
            {
                if (Session["loadApiKey"] != null)
                {
                    loadApiKey = Session["loadApiKey"].ToString();
                }
                else
                {
                    loadApiKey = "Not set yet...";
                }
            }
            else
            {
                Session["loadApiKey"] = loadApiKey;
            }
            if (loadApiKey != "Not set yet..." || CheckAPIkeyValidity(loadApiKey))
            {
                urlToInvoke = ConfigurationManager.AppSettings["searchURL"];
                // searchURL is a format string whose {0} receives the API key.
                urlToInvoke = string.Format(urlToInvoke, loadApiKey);
                kommuner = ConfigurationManager.AppSettings["komkode"];
            }
            else
            {
                urlToInvoke = "about:blank";
                kommuner = "";
            }
            exportURL = ConfigurationManager.AppSettings["exportURL"];

            // Er siden den første gang den loades?
            if (!IsPostBack)
            {
                // Runs only on the first load. It validates the key, which also sets loadKundeID,
                // and fills the category list.
                if (CheckAPIkeyValidity(loadApiKey)) 
                {
                    // Load oprettede kategorier
                    lstKategori.Items.Clear();
                    this.txtKat.Text = "";

                    lstSubKategori.Items.Clear();
                    this.txtSubKat.Text = "";

                    lstSoegeOrd.Items.Clear();
                    this.txtSoegeOrd.Text = "";

                    if (dbType == "postgres")
                    {
                        LoadKategorier();
                    }
                    else if (dbType == "sqlserver")
                    {
                        LoadKategorierSQL();
                    }

                    txtAPIkey.Text = loadApiKey;
                    txtEndpoint.Value = exportURL;
                }
                else
                {
                    this.Master.FindControl("tab2Admin").Visible = false;
                    this.Master.FindControl("tab2Search").Visible = false;

                    // Server.Transfer ends processing of this page, so nothing below runs for an
                    // invalid key.
                    Server.Transfer("~/MissingApiKey.aspx");
                }
                if (_loadDokID == "Not set yet...")
                {
                    this.Master.FindControl("tab2Edit").Visible = false;
                }
            }
        }
        protected void LstKategori_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (dbType == "postgres")
            {
                LoadSubKategorier(lstKategori.SelectedItem.Text);    // Load SubKategorier ud fra hvad der er klikket på i Kategorier list box
            }
            else if (dbType == "sqlserver")
            {
                LoadSubKategorierSQL(lstKategori.SelectedItem.Text);    // Load SubKategorier ud fra hvad der er klikket på i Kategorier list box
            }

            // txtKat keeps the selected category across postbacks. Later saves, deletes and
            // subcategory loads read txtKat, not the selection.
            this.txtKat.Text = lstKategori.SelectedItem.Text;
        }
        protected void LstSubKategori_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (dbType == "postgres")
            {
                LoadSoegeOrd(lstKategori.SelectedItem.Text, lstSubKategori.SelectedItem.Text); // Load Søgeord ud fra hvad der er klikket på i Kategorier og SubKategorier list box
            }
            else if (dbType == "sqlserver")
            {
                LoadSoegeOrdSQL(lstKategori.SelectedItem.Text, lstSubKategori.SelectedItem.Text); // Load Søgeord ud fra hvad der er klikket på i Kategorier og SubKategorier list box
            }

            // txtSubKat keeps the selected subcategory. Word loads, saves and deletes use it
            // together with txtKat.
            this.txtSubKat.Text = lstSubKategori.SelectedItem.Text;
        }
        protected void LstSoegeOrd_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.txtSoegeOrd.Text = lstSoegeOrd.SelectedItem.Text;
        }
        /// <summary>
        /// Postgres layout: overkategori, kategori, and soegeord as a text array per pair. The
        /// dependent lists are cleared because they belong to the previous selection.
        /// </summary>
        private void LoadKategorier()
        {
            lstKategori.Items.Clear();  // Clear i alle list boxe
            this.txtKat.Text = "";
            lstSubKategori.Items.Clear();
            this.txtSubKat.Text = "";
            lstSoegeOrd.Items.Clear();
            this.txtSubKat.Text = "";

            // Postgre
            using (NpgsqlConnection conn = new NpgsqlConnection(cs))
            {
                conn.Open();

                string qry = "SELECT distinct overkategori FROM " + dbSchema + ".kategori order by overkategori";
                NpgsqlCommand cmd = new NpgsqlCommand(qry, conn);
                NpgsqlDataReader reader = cmd.ExecuteReader(CommandBehavior.Default);

                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        lstKategori.Items.Add(reader.GetString(0));
                    }
                }
                else
                {
                    Console.WriteLine("No rows found.");
                }
                reader.Close();

                // With no selection SelectedIndex is -1, which BtnKatNy_Click reads as typed text
                // being a new category.
                lstKategori.ClearSelection();    // Ryd selection
            }
        }
        /// <summary>
        /// SQL Server layout: kategori, underkategori, and one soegeord per row. Rows with an empty
        /// underkategori or soegeord are placeholders.
        /// </summary>
        private void LoadKategorierSQL()
        {
            lstKategori.Items.Clear();  // Clear i alle list boxe
            this.txtKat.Text = "";
            lstSubKategori.Items.Clear();
            this.txtSubKat.Text = "";
            lstSoegeOrd.Items.Clear();
            this.txtSubKat.Text = "";

            // SQL server
            using (SqlConnection conn = new SqlConnection(cs))
            {
                conn.Open();

                string qry = "SELECT distinct kategori FROM " + dbSchema + ".kategori order by kategori";
                SqlCommand cmd = new SqlCommand(qry, conn);
                SqlDataReader reader = cmd.ExecuteReader();

                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        lstKategori.Items.Add(reader.GetString(0));
                    }
                }
                else
                {
                    Console.WriteLine("No rows found.");
                }
                reader.Close();

                lstKategori.ClearSelection();    // Ryd selection
            }
        }
        private void SaveKategori()
        {
            // Gem data i tabellen "kategori" --> KATEGORI
            if (!lstSubKategori.Items.Contains(new ListItem(txtSubKat.Text)))
            {
                // Postgre
                using NpgsqlConnection conn = new NpgsqlConnection(cs);
                conn.Open();

                // In Postgres the top level is overkategori and the subcategory is kategori. A new
                // category gets the subcategory 'Andet', so it owns a row and shows that
                // subcategory at once.
                string qry = "INSERT INTO " + dbSchema + ".kategori (overkategori, kategori) VALUES (@kat, 'Andet')";
                NpgsqlCommand cmd = new NpgsqlCommand(qry, conn);
                cmd.Parameters.AddWithValue("kat", this.txtKat.Text);
                cmd.ExecuteNonQuery();
            }
        }
        private void SaveKategoriSQL()
        {
            // Gem data i tabellen "kategori" --> KATEGORI
            if (!lstSubKategori.Items.Contains(new ListItem(txtSubKat.Text)))
            {
                // SQL server
                using SqlConnection conn = new SqlConnection(cs);
                conn.Open();

                // In SQL Server the top level is kategori and the subcategory is underkategori.
                // This row has no underkategori and serves as a placeholder. LoadSubKategorierSQL
                // skips it and SaveSubKategoriSQL removes it.
                string qry = "INSERT INTO " + dbSchema + ".kategori (kategori) VALUES (@kat)";
                SqlCommand cmd = new SqlCommand(qry, conn);
                cmd.Parameters.AddWithValue("kat", this.txtKat.Text);
                cmd.ExecuteNonQuery();
            }
        }
        private void DeleteKategori()
        {
            // Slet data i tabellen "kategori"
            // Postgre
            using NpgsqlConnection conn = new NpgsqlConnection(cs);
            conn.Open();

            // Deletes every row of the category, so its subcategories and search words go with it.
            string qry = "DELETE FROM " + dbSchema + ".kategori WHERE overkategori=@kat";
            NpgsqlCommand cmd = new NpgsqlCommand(qry, conn);
            cmd.Parameters.AddWithValue("kat", this.txtKat.Text);
            cmd.ExecuteNonQuery();
        }
        private void DeleteKategoriSQL()
        {
            // Slet data i tabellen "kategori"
            // SQL server
            using SqlConnection conn = new SqlConnection(cs);
            conn.Open();

            string qry = "DELETE FROM " + dbSchema + ".kategori WHERE kategori=@kat";
            SqlCommand cmd = new SqlCommand(qry, conn);
            cmd.Parameters.AddWithValue("kat", this.txtKat.Text);
            cmd.ExecuteNonQuery();
        }
        private void LoadSubKategorier(string kat)
        {
            lstSubKategori.Items.Clear();   // Clear i listbox
            this.txtSubKat.Text = "";
            lstSoegeOrd.Items.Clear();
            this.txtSoegeOrd.Text = "";

            // Postgre
            using (NpgsqlConnection conn = new NpgsqlConnection(cs))
            {
                conn.Open();

                string qry = "SELECT distinct kategori FROM " + dbSchema + ".kategori where overkategori=@kat order by kategori";
                NpgsqlCommand cmd = new NpgsqlCommand(qry, conn);

                cmd.Parameters.AddWithValue("kat", kat);

                NpgsqlDataReader reader = cmd.ExecuteReader(CommandBehavior.Default);

                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        if (!reader.IsDBNull(0))
                        {
                            lstSubKategori.Items.Add(reader.GetString(0));
                        }
                    }
                }
                else
                {
                    Console.WriteLine("No rows found.");
                }
                reader.Close();

                lstSubKategori.ClearSelection();    // Ryd selection
            }
        }
        private void LoadSubKategorierSQL(string kat)
        {
            lstSubKategori.Items.Clear();   // Clear i listbox
            this.txtSubKat.Text = "";
            lstSoegeOrd.Items.Clear();
            this.txtSoegeOrd.Text = "";

            // SQL server
            using (SqlConnection conn = new SqlConnection(cs))
            {
                conn.Open();

                string qry = "SELECT distinct underkategori FROM " + dbSchema + ".kategori where kategori=@kat order by underkategori";
                SqlCommand cmd = new SqlCommand(qry, conn);

                cmd.Parameters.AddWithValue("kat", kat);

                SqlDataReader reader = cmd.ExecuteReader();

                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // Skips null and empty underkategori, i.e. the placeholder row from
                        // SaveKategoriSQL.
                        if (!reader.IsDBNull(0) && reader.GetString(0) != string.Empty)
                        {
                            lstSubKategori.Items.Add(reader.GetString(0));
                        }
                    }
                }
                else
                {
                    Console.WriteLine("No rows found.");
                }
                reader.Close();

                lstSubKategori.ClearSelection();    // Ryd selection
            }
        }
        private void SaveSubKategori()
        {
            // Gem data i tabellen "kategori" --> UnderKATEGORI
            // Postgre
            using NpgsqlConnection conn = new NpgsqlConnection(cs);
            conn.Open();

            string qry = "INSERT INTO " + dbSchema + ".kategori (overkategori, kategori) VALUES (@kat, @subKat)";
            NpgsqlCommand cmd = new NpgsqlCommand(qry, conn);
            cmd.Parameters.AddWithValue("kat", this.txtKat.Text);
            cmd.Parameters.AddWithValue("subKat", this.txtSubKat.Text);
            cmd.ExecuteNonQuery();
        }
        private void SaveSubKategoriSQL()
        {
            // Gem data i tabellen "kategori" --> UnderKATEGORI
            // SQL server
            using SqlConnection conn = new SqlConnection(cs);
            conn.Open();

            // SQL Server keeps one row per category, subcategory and word. The insert runs before
            // the delete of the placeholder row with empty underkategori that SaveKategoriSQL
            // created. That way the category always has at least one row. In the reverse order, a
            // failing insert would leave the category with no rows, and it would vanish.
            string qry = "INSERT INTO " + dbSchema + ".kategori (kategori, underkategori) VALUES (@kat, @subKat)";
            SqlCommand cmd = new SqlCommand(qry, conn);
            cmd.Parameters.AddWithValue("kat", this.txtKat.Text);
            cmd.Parameters.AddWithValue("subKat", this.txtSubKat.Text);
            cmd.ExecuteNonQuery();

            // T-SQL allows DELETE without FROM.
            string qry2 = "DELETE " + dbSchema + ".kategori WHERE kategori = @kat and (underkategori is null or underkategori = '')";
            SqlCommand cmd2 = new SqlCommand(qry2, conn);
            cmd2.Parameters.AddWithValue("kat", this.txtKat.Text);
            cmd2.ExecuteNonQuery();
        }
        private void DeleteSubKategori()
        {
            // Slet data i tabellen "kategori"
            // Postgre
            using NpgsqlConnection conn = new NpgsqlConnection(cs);
            conn.Open();

            // If this was the only subcategory, no row with this overkategori remains. The
            // category then disappears from lstKategori on the next load.
            string qry = "DELETE FROM " + dbSchema + ".kategori WHERE overkategori=@kat AND kategori=@subK";
            NpgsqlCommand cmd = new NpgsqlCommand(qry, conn);
            cmd.Parameters.AddWithValue("kat", this.txtKat.Text);
            cmd.Parameters.AddWithValue("subK", this.txtSubKat.Text);
            cmd.ExecuteNonQuery();
        }
        private void DeleteSubKategoriSQL()
        {
            // Slet data i tabellen "kategori"
            // SQL server
            using SqlConnection conn = new SqlConnection(cs);
            conn.Open();

            // Removes the subcategory's word rows too. If it was the category's last subcategory,
            // the category disappears from the top list.
            string qry = "DELETE FROM " + dbSchema + ".kategori WHERE kategori=@kat AND underkategori=@subK";
            SqlCommand cmd = new SqlCommand(qry, conn);
            cmd.Parameters.AddWithValue("kat", this.txtKat.Text);
            cmd.Parameters.AddWithValue("subK", this.txtSubKat.Text);
            cmd.ExecuteNonQuery();
        }

        private void SaveSoegeOrd()
        {
            // Gem data i tabellen "kategori" --> searchWords
            // Opret liste med værdier der skal indsættes (hele søgeord listen)
            List<String> gemListe = new List<String>();
            for (int i = 0; i < lstSoegeOrd.Items.Count; i++)
            {
                gemListe.Add(lstSoegeOrd.Items[i].Text);
            }
            // Postgre
            using NpgsqlConnection conn = new NpgsqlConnection(cs);
            conn.Open();

            // Overwrites the whole soegeord array with the list box contents in their displayed
            // order, so callers must change lstSoegeOrd first. Example: a list of a, b plus a new
            // word c stores {a,b,c}; removing b afterwards stores {a,c}.
            string qry = "UPDATE " + dbSchema + ".kategori SET soegeord=@sord WHERE overkategori=@kat AND kategori=@subK";
            NpgsqlCommand cmd = new NpgsqlCommand(qry, conn);
            // Npgsql sends the List<string> as a text array.
            cmd.Parameters.AddWithValue("sord", gemListe);
            cmd.Parameters.AddWithValue("kat", this.txtKat.Text);
            cmd.Parameters.AddWithValue("subK", this.txtSubKat.Text);
            cmd.ExecuteNonQuery();
        }

        private void SaveSoegeOrdSQL()
        {
            // Gem data i tabellen "kategori" --> SOEGEORD
            // SQL server
            using SqlConnection conn = new SqlConnection(cs);
            conn.Open();

            // Same order as in SaveSubKategoriSQL. The new word row is inserted first. Only then
            // is the placeholder row with an empty soegeord removed, so the subcategory never has
            // zero rows.
            string qry = "INSERT INTO " + dbSchema + ".kategori (kategori, underkategori, soegeord) VALUES (@kat, @subKat, @sord)";
            SqlCommand cmd = new SqlCommand(qry, conn);
            cmd.Parameters.AddWithValue("kat", this.txtKat.Text);
            cmd.Parameters.AddWithValue("subKat", this.txtSubKat.Text);
            cmd.Parameters.AddWithValue("sord", this.txtSoegeOrd.Text);
            cmd.ExecuteNonQuery();

            string qry2 = "DELETE " + dbSchema + ".kategori WHERE kategori = @kat and underkategori = @subKat and (soegeord is null or soegeord = '')";
            SqlCommand cmd2 = new SqlCommand(qry2, conn);
            cmd2.Parameters.AddWithValue("kat", this.txtKat.Text);
            cmd2.Parameters.AddWithValue("subKat", this.txtSubKat.Text);
            cmd2.ExecuteNonQuery();
        }
        private void LoadSoegeOrd(string kat, string subKat)
        {
            lstSoegeOrd.Items.Clear();   // Clear i listbox
            this.txtSoegeOrd.Text = "";

            // Postgre
            using (NpgsqlConnection conn = new NpgsqlConnection(cs))
            {
                conn.Open();

                string qry = "SELECT soegeord FROM " + dbSchema + ".kategori WHERE overkategori=@kat AND kategori=@subKat";
                NpgsqlCommand cmd = new NpgsqlCommand(qry, conn);

                cmd.Parameters.AddWithValue("kat", kat);
                cmd.Parameters.AddWithValue("subKat", subKat);

                NpgsqlDataReader reader = cmd.ExecuteReader(CommandBehavior.Default);

                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        if (!reader.IsDBNull(0))
                        {
                            // soegeord is a text array and is read as string[]. If several rows
                            // match the pair, their words are appended in row order.
                            string[] cArr = (string[])reader.GetValue(0);

                            if (cArr.Length > 0)
                            {
                                for (int i = 0; i < cArr.Length; i++)
                                {
                                    lstSoegeOrd.Items.Add(cArr[i]);
                                }
                            }
                        }
                    }
                }
                else
                {
                    Console.WriteLine("No rows found.");
                }
                reader.Close();

                lstSoegeOrd.ClearSelection();    // Ryd selection
            }
        }
        private void LoadSoegeOrdSQL(string kat, string subKat)
        {
            lstSoegeOrd.Items.Clear();   // Clear i listbox
            this.txtSoegeOrd.Text = "";

            // SQL server
            using (SqlConnection conn = new SqlConnection(cs))
            {
                conn.Open();

                string qry = "SELECT soegeord FROM " + dbSchema + ".kategori WHERE kategori=@kat AND underkategori=@subKat";
                SqlCommand cmd = new SqlCommand(qry, conn);

                cmd.Parameters.AddWithValue("kat", kat);
                cmd.Parameters.AddWithValue("subKat", subKat);

                SqlDataReader reader = cmd.ExecuteReader();

                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // Skips rows with an empty soegeord, i.e. the placeholder from
                        // SaveSubKategoriSQL. There is no ORDER BY, so the server decides the
                        // order.
                        if (!reader.IsDBNull(0) && reader.GetValue(0).ToString() != string.Empty)
                        {
                            lstSoegeOrd.Items.Add(reader.GetValue(0).ToString());
                        }
                    }
                }
                else
                {
                    Console.WriteLine("No rows found.");
                }
                reader.Close();

                lstSoegeOrd.ClearSelection();    // Ryd selection
            }
        }
        private void DeleteSoegeOrdSQL()
        {
            // Slet data i tabellen "kategori"
            // SQL server
            using SqlConnection conn = new SqlConnection(cs);
            conn.Open();

            // Removes only the row for this word. If it was the last word, no row is left for the
            // subcategory, so the subcategory also disappears from its list.
            string qry = "DELETE FROM " + dbSchema + ".kategori WHERE kategori=@kat AND underkategori=@subKat and soegeord=@sord";
            SqlCommand cmd = new SqlCommand(qry, conn);
            cmd.Parameters.AddWithValue("kat", this.txtKat.Text);
            cmd.Parameters.AddWithValue("subKat", this.txtSubKat.Text);
            cmd.Parameters.AddWithValue("sord", this.txtSoegeOrd.Text);

            cmd.ExecuteNonQuery();
        }
        protected void BtnKatNy_Click(object sender, EventArgs e)
        {
            bool saveRecord = false;  // Flag til brug hvis der klikkes på Gem knappen!

            // Nothing selected and nothing typed: the list is only reloaded.
            if (lstKategori.SelectedIndex < 0 & txtKat.Text == "")
            {
                // Der klikkes gem knappen UDEN at der er valgt noget (Index er ikke sat) og ingen tekst i textbox
                if (dbType == "postgres")
                {
                    LoadKategorier();     // Hent liste 
                }
                else if (dbType == "sqlserver")
                {
                    LoadKategorierSQL();     // Hent liste 
                }
            }
            else
            {
                // Der skal kun gemmes data hvis FØRSTE RECORD (index = 0) er valgt og der er reelt ændringer i tekstboksen 
                if (txtKat.Text != "" & lstKategori.SelectedIndex < 0)
                {
                    saveRecord = true;   // Der indtastes/rettes i tekst (går ud fra index er <0 betyder et nyt record) 
                }
                else
                {
                    // Hvis texten i boksen er forskellig fra det valgte record i listen
                    if (txtKat.Text != lstKategori.SelectedItem.Text)
                    {
                        saveRecord = true;   // Der indtastes/rettes i tekst
                    }
                }

                // GEM BUTTON
                if (saveRecord)
                {
                    if (dbType == "postgres")
                    {
                        SaveKategori();
                        // Opdater listbox
                        LoadKategorier();    // Update listbox
                    }
                    else if (dbType == "sqlserver")
                    {
                        SaveKategoriSQL();
                        // Opdater listbox
                        LoadKategorierSQL();    // Update listbox
                    }
                }
            }
        }
        protected void BtnKatSlet_Click(object sender, EventArgs e)
        {
            // & binds tighter than &&, so SelectedItem is read only when an item is selected and
            // the box is not empty. Deletion happens only while the box still matches the selected
            // item, so editing the text first deletes nothing.
            if (lstKategori.SelectedIndex > -1 & txtKat.Text != "" && lstKategori.SelectedItem.Text == txtKat.Text)
            {
                // Slet i dataset 
                // Der skal være valgt et record i listen som har et Index > -1
                // Der skal være skrevet tekst i tekstbox "txtKat"
                // Der skal være reelle ændringer (slet, ret, flyt) i tekstbox
                if (lstKategori.SelectedItem.Text == txtKat.Text)
                {
                    // Der er fundet samme record i listbox så slet i DB (skal ikke slette ved f.eks. ændringer i tekstbox)
                    if (dbType == "postgres")
                    {
                        DeleteKategori();
                    }
                    else if (dbType == "sqlserver")
                    {
                        DeleteKategoriSQL();
                    }
                }
            }

            if (dbType == "postgres")
            {
                LoadKategorier();     // Hent liste 
            }
            else if (dbType == "sqlserver")
            {
                LoadKategorierSQL();     // Hent liste 
            }
        }
        protected void BtnSubKatNy_Click(object sender, EventArgs e)
        {
            bool saveRecord = false;  // Flag til brug hvis der klikkes på Opdater knappen!

            if (lstSubKategori.SelectedIndex < 0 & txtSubKat.Text == "")
            {
                // Der klikkes gem knappen UDEN at der er valgt noget (Index er ikke sat) og ingen tekst i textbox
                if (dbType == "postgres")
                {
                    LoadSubKategorier(txtKat.Text);     // Hent liste
                }
                else if (dbType == "sqlserver")
                {
                    LoadSubKategorierSQL(txtKat.Text);     // Hent liste
                }
            }
            else
            {
                // Tillad kun at producenter med underkategorien Andet sorteres til
                if (txtSubKat.Text == "Andet" && lstSubKategori.Items.Contains(new ListItem("Andet")))
                {
                    if (dbType == "postgres")
                    {
                        LoadSubKategorier(txtKat.Text);     // Hent liste
                    }
                    else if (dbType == "sqlserver")
                    {
                        LoadSubKategorierSQL(txtKat.Text);     // Hent liste
                    }
                    return;
                }

                // Der findes allerede en kategori der har det samme som skal oprettes
                if (txtSubKat.Text != "" && lstSubKategori.Items.Contains(new ListItem(txtSubKat.Text)))
                {
                    if (dbType == "postgres")
                    {
                        LoadSubKategorier(txtKat.Text);     // Hent liste
                    }
                    else if (dbType == "sqlserver")
                    {
                        LoadSubKategorierSQL(txtKat.Text);     // Hent liste
                    }
                    return;
                }

                // Der skal kun gemmes data hvis FØRSTE RECORD (index = 0) er valgt og der er reelt ændringer i tekstboksen 
                if (txtSubKat.Text != "" & lstSubKategori.SelectedIndex < 0)
                {
                    saveRecord = true;   // Der indtastes/rettes i tekst (går ud fra index er <0 betyder et nyt record) 
                }
                else
                {
                    // Hvis texten i boksen er forskellig fra det valgte record i listen
                    if (txtSubKat.Text != lstSubKategori.SelectedItem.Text)
                    {
                        saveRecord = true;   // Der indtastes/rettes i tekst
                    }
                }

                // GEM BUTTON
                if (saveRecord)
                {
                    if (dbType == "postgres")
                    {
                        SaveSubKategori();
                        // Opdater listbox
                        LoadSubKategorier(txtKat.Text);    // Update listbox
                    }
                    else if (dbType == "sqlserver")
                    {
                        SaveSubKategoriSQL();
                        // Opdater listbox
                        LoadSubKategorierSQL(txtKat.Text);    // Update listbox
                    }
                }
            }
        }
        protected void BtnSubKatSlet_Click(object sender, EventArgs e)
        {
            if (lstSubKategori.SelectedIndex > -1 & txtSubKat.Text != "" && lstSubKategori.SelectedItem.Text == txtSubKat.Text)
            {
                // Slet i dataset 
                // Der skal være valgt et record i listen som har et Index > -1
                // Der skal være skrevet tekst i tekstbox "txtSubKat"
                // Der skal være reelle ændringer (slet, ret, flyt) i tekstbox
                if (lstSubKategori.SelectedItem.Text == txtSubKat.Text)
                {
                    // Der er fundet samme record i listbox så slet i DB (skal ikke slette ved f.eks. ændringer i tekstbox)
                    if (dbType == "postgres")
                    {
                        DeleteSubKategori();
                    }
                    else if (dbType == "sqlserver")
                    {
                        DeleteSubKategoriSQL();
                    }
                }
            }

            if (dbType == "postgres")
            {
                LoadSubKategorier(txtKat.Text);     // Opdater listbox
            }
            else if (dbType == "sqlserver")
            {
                LoadSubKategorierSQL(txtKat.Text);     // Opdater listbox
            }
        }
        protected void BtnSoegeOrdNy_Click(object sender, EventArgs e)
        {
            // Der skal kun gemmes data hvis der er reelt ændringer i tekstboksen 
            if (!lstSoegeOrd.Items.Contains(new ListItem(txtSoegeOrd.Text)) & txtSoegeOrd.Text != "")
            {
                // Opdater listbox og gem i databasen så sortering også gemmes.
                // Postgres understøtter array datatype så alle søgeord gemmes i hele søgeord listen og sorteres ikke alfa-numerisk.

                if (dbType == "postgres")
                {
                    // The word enters the list box before SaveSoegeOrd, which stores the list box
                    // rather than the text box. Clearing the text before saving therefore changes
                    // nothing stored.
                    lstSoegeOrd.Items.Add(txtSoegeOrd.Text);
                    txtSoegeOrd.Text = "";   // Ryd tekst feltet
                    SaveSoegeOrd();
                }
                else if (dbType == "sqlserver")
                {
                    // Kan ikke have en array i en kolonne til søgeord og går derfor den anden vej med 1 søgeord pr record.
                    SaveSoegeOrdSQL();
                    // SaveSoegeOrdSQL reads txtSoegeOrd, so this branch does not clear the box
                    // before saving. LoadSoegeOrdSQL clears it afterwards.
                    LoadSoegeOrdSQL(txtKat.Text, txtSubKat.Text);
                }
            }

            if (dbType == "postgres")
            {
                LoadSoegeOrd(txtKat.Text, txtSubKat.Text);      // Opdater listbox
            }
            else if (dbType == "sqlserver")
            {
                LoadSoegeOrdSQL(txtKat.Text, txtSubKat.Text);      // Opdater listbox
            }
        }
        protected void BtnSoegeOrdSlet_Click(object sender, EventArgs e)
        {
            // Der skal kun slettes et søgeord hvis der findes et søgeord (tomt felt = nul)
            if (lstSoegeOrd.Items.Contains(new ListItem(txtSoegeOrd.Text)) & txtSoegeOrd.Text != "")
            {
                // Removal from the list box must come before SaveSoegeOrd, which writes the list
                // as it stands. The SQL Server branch leaves txtSoegeOrd filled because
                // DeleteSoegeOrdSQL reads it.
                lstSoegeOrd.Items.Remove(txtSoegeOrd.Text);

                // Der skal kun gemmes data hvis ny tekst inputtes eller hvis sletning 
                if (dbType == "postgres")
                {
                    // Opdater listbox og gem i databasen så sortering også gemmes
                    // Postgres understøtter array datatype så alle søgeord gemmes i hele søgeord listen og sorteres ikke alfa-numerisk.
                    txtSoegeOrd.Text = "";   // Ryd tekst feltet
                    SaveSoegeOrd();
                }
                else if (dbType == "sqlserver")
                {
                    // Kan ikke have en array i en kolonne til søgeord og går derfor den anden vej med 1 søgeord pr record.
                    DeleteSoegeOrdSQL();
                }
            }

            if (dbType == "postgres")
            {
                LoadSoegeOrd(txtKat.Text, txtSubKat.Text);      // Opdater listbox
            }
            else if (dbType == "sqlserver")
            {
                LoadSoegeOrdSQL(txtKat.Text, txtSubKat.Text);      // Opdater listbox
            }
        }

        private bool GetUsername(ref string uName)
        {
            // Holder styr på brugernavn
            string sUname = HttpContext.Current.User.Identity.Name;

            if (sUname != string.Empty)
            {
                uName = sUname.Substring(sUname.LastIndexOf("\\") + 1);
                return true;
            }
            else
            {
                uName = "";
                return false;
            }
        }

        protected void BtnAPIkey_Click(object sender, EventArgs e)
        {
            string KeyChangedto = "";
            if (CheckAPIkeyValidity(loadApiKey))
            {
                
                if (dbType == "postgres")
                {
                    KeyChangedto = ChangeAPIkeypostGRES();
                }
                else if (dbType == "sqlserver")
                {
                    KeyChangedto = ChangeAPIkeysqlServer();
                }
            }

            // ChangeApiKey runs in the background and is not awaited, so the page neither waits
            // for nor sees its result.
            Task.Run(() => ChangeApiKey(KeyChangedto, loadApiKey));

            if (KeyChangedto != "")
            {
                string _loadApiKey = Request.QueryString["apikey"];
                if (_loadApiKey != KeyChangedto)
                {
                    // The new key is put into the query string and the page is requested again.
                    // Page_Load then stores it in Session; otherwise Session would keep the old
                    // key and later checks would fail. Other query parameters such as dokID are
                    // kept.
                    txtAPIkey.Text = KeyChangedto;
                    string baseUrl = System.Web.HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Path);
                    var queryString = System.Web.HttpUtility.ParseQueryString(Request.Url.Query);
                    queryString.Set("apikey", KeyChangedto);
                    string getBack = queryString.ToString();
                    string newString = baseUrl + "?" + getBack;
                    Response.Redirect(newString);
                }
            }
        }

        private async Task ChangeApiKey(string newkey, string oldkey)
        {
            string json = JsonConvert.SerializeObject(new
            {
                apikey = newkey
            });
            var client = new HttpClient();
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            // Example: loadKundeID 7 and old key K give adminURL + "7?token=K". PostAsync("")
            // posts to that address with the body {"apikey":"<new key>"}.
            client.BaseAddress = new Uri(ConfigurationManager.AppSettings["adminURL"] + loadKundeID + "?token=" + oldkey);
            var response = await client.PostAsync("", content);
            var responseString = await response.Content.ReadAsStringAsync();
            Console.WriteLine(responseString);
        }

        private string ChangeAPIkeypostGRES()
        {
            int sqlExec = 0;

            // Generer ny Key streng
            string secureKey = Guid.NewGuid().ToString().Replace("-", "");

            // Postgre
            using (NpgsqlConnection conn = new NpgsqlConnection(cs))
            {
                conn.Open();

                // gid is compared as text because loadKundeID is a string.
                string qry = "UPDATE " + dbSchema + ".apikey SET apikey=@key WHERE gid::text=@kunde";
                NpgsqlCommand cmd = new NpgsqlCommand(qry, conn);
                // secureKey is a GUID with its four hyphens removed: 36 characters become 32 hex
                // digits.
                cmd.Parameters.AddWithValue("key", secureKey);
                cmd.Parameters.AddWithValue("kunde", loadKundeID);
                sqlExec = cmd.ExecuteNonQuery();
            }

            // Zero updated rows, as with an empty or unknown loadKundeID, give "". BtnAPIkey_Click
            // treats that as no change.
            if (sqlExec > 0)
            {
                return secureKey;
            }
            else
            {
                return "";
            }
        }

        private string ChangeAPIkeysqlServer()
        {
            int sqlExec = 0;

            // Generer ny Key streng
            string secureKey = Guid.NewGuid().ToString().Replace("-", "");

            // SQL server
            using (SqlConnection conn = new SqlConnection(cs))
            {
                conn.Open();

                string qry = "UPDATE " + dbSchema + ".apikey SET apikey=@key WHERE gid=@kunde";
                SqlCommand cmd = new SqlCommand(qry, conn);
                cmd.Parameters.AddWithValue("key", secureKey);
                cmd.Parameters.AddWithValue("kunde", loadKundeID);
                sqlExec = cmd.ExecuteNonQuery();
            }

            if (sqlExec > 0)
            {
                return secureKey;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Reads one row of the apikey table and returns true only when its key equals
        /// KeyToValidate exactly (ordinal, case-sensitive). It also sets loadKundeID, which the
        /// key-change methods use. Fields start empty on every request, so this must run earlier in
        /// the same request. With no row, loadKundeID stays empty.
        /// </summary>
        private bool CheckAPIkeyValidity(string KeyToValidate)
        {
            string _userApiKey = "";
            loadKundeID = "";
            // Postgre
            if (dbType == "postgres")
            {
                using (NpgsqlConnection conn = new NpgsqlConnection(cs))
                {
                    conn.Open();

                    // Only one row is read, so the page works with a single key and customer id.
                    // The loop below runs at most once.
                    string qry = "SELECT apikey, gid::text FROM " + dbSchema + ".apikey LIMIT 1";
                    NpgsqlCommand cmd = new NpgsqlCommand(qry, conn);
                    NpgsqlDataReader reader = cmd.ExecuteReader(CommandBehavior.Default);

                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            _userApiKey = reader.GetString(0);
                            loadKundeID = reader.GetString(1);
                        }
                    }
                    else
                    {
                        Console.WriteLine("No rows found.");
                    }
                    reader.Close();
                }
            }
            // SQL Server
            else if (dbType == "sqlserver")
            {
                using (SqlConnection conn = new SqlConnection(cs))
                {
                    conn.Open();

                    // Same single-row read as in the Postgres branch.
                    string qry = "SELECT top(1) apikey, gid FROM " + dbSchema + ".apikey";
                    SqlCommand cmd = new SqlCommand(qry, conn);
                    SqlDataReader reader = cmd.ExecuteReader();

                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            _userApiKey = reader.GetString(0);
                            loadKundeID = reader.GetString(1);
                        }
                    }
                    else
                    {
                        Console.WriteLine("No rows found.");
                    }
                    reader.Close();
                }
            }

            // Exact ordinal comparison; no trimming or case folding.
            return (_userApiKey == KeyToValidate);
        }
    }
}
