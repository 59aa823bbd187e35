/*
 * Runs one ASP.NET Web Forms editor page that shows and saves the open tl_customdata record for
 * one document ID, against PostgreSQL or SQL Server as chosen by the dbType app setting. Page_Load
 * picks the connection string, applies Windows user and group permissions from web.config, and
 * resolves dokID and apikey from the query string or session. On first load it fills the form from
 * the open row, or else from the vw_tingbog_servitut_udbredelse view. Saving stamps enddate on the
 * open row and inserts a new one, so each document keeps one open row plus a dated history. Every
 * database method opens its own connection from cs and dbSchema, which Page_Load must set first.
 */
using Npgsql;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Principal;

namespace TL_connect_Edit
{
    public partial class _Default : Page
    {
        /// <summary>
        /// Connection string chosen in Page_Load from dbType. Every database method opens a fresh
        /// connection with it, so all of them depend on Page_Load having reached the assignment.
        /// </summary>
        private string cs;
        /// <summary>
        /// Either "postgres" or "sqlserver". Every data method branches on it. Any other value
        /// leaves cs unset, and no database branch runs.
        /// </summary>
        private string dbType;
        /// <summary>
        /// Prefixed to every table and view name in the SQL text. For example, a value S makes the
        /// queries read S.tl_customdata and S.apikey.
        /// </summary>
        private string dbSchema;
        /// <summary>
        /// Starts true and is replaced only when the savepermissions setting exists, so leaving the
        /// setting out lets every user save. The load methods copy it onto btnSave and
        /// lblSaveNotPermitted.
        /// </summary>
        private bool hasSavePermissions = true;
        /// <summary>
        /// Both start true like hasSavePermissions. Page_Load applies the search and admin settings
        /// directly to the master page tabs rather than to these fields.
        /// </summary>
        private bool hasSearchPermissions = true;
        private bool hasAdminPermissions = true;
        /// <summary>
        /// userName receives the domain-stripped Windows name through GetUsername(ref). loadKundeID
        /// is filled as a side effect of CheckAPIkeyValidity. urlToInvoke and kommuner are set from
        /// configuration in Page_Load.
        /// </summary>
        private string userName, loadApiKey, loadKundeID, urlToInvoke, kommuner;
        /// <summary>
        /// Read from the CVRrequired setting on every request and copied onto
        /// rfdPaataleCVR.Enabled.
        /// </summary>
        private bool CVRrequired;

        /// <summary>
        /// Runs on every request, postbacks included, so the configuration, permission and API key
        /// lookups repeat each time, while form data is loaded only on the first request. cs and
        /// dbType must be set before CheckAPIkeyValidity or any load method runs, which is why they
        /// come first.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            //Check if DB Type is postrgres or Sql Server
            dbType = ConfigurationManager.AppSettings["dbType"];
            dbSchema = ConfigurationManager.AppSettings["dbSchema"];
            // The early return below leaves cs null and skips everything after it, including the
            // API key check and both transfers.
            if (dbType == "postgres")
            {
                cs = ConfigurationManager.ConnectionStrings["tlConnectStringPostgres"].ConnectionString;
            }
            else if (dbType == "sqlserver")
            {
                cs = ConfigurationManager.ConnectionStrings["tlConnectStringSQLserver"].ConnectionString;
            }
            else return;

            //Only allow users into editor, if they have the permissions provided in web.config
            if (ConfigurationManager.AppSettings["savepermissions"] != null)
            {
                // The list is split on commas without trimming. A setting such as "a, b" yields "
                // b" with a leading space, which hasAccess compares as written.
                hasSavePermissions = hasAccess(ConfigurationManager.AppSettings["savepermissions"].Split(','));
            }
            if (ConfigurationManager.AppSettings["searchpermissions"] != null)
            {
                // Only the visibility of the master page's search tab changes here.
                // hasSearchPermissions keeps its initial value.
                var tab2Search = Page.Master.FindControl("tab2Search");
                tab2Search.Visible = hasAccess(ConfigurationManager.AppSettings["searchpermissions"].Split(','));
            }
            if (ConfigurationManager.AppSettings["adminpermissions"] != null)
            {
                // As with search, the admin setting only shows or hides the master page's admin
                // tab.
                Page.Master.FindControl("tab2Admin").Visible = hasAccess(ConfigurationManager.AppSettings["adminpermissions"].Split(','));
            }


            //Check if username can be found through windows authentication
            userName = "...";
            // uName is only used to decide whether Windows authentication supplied a name at all.
            string uName = "";
            GetUsername(ref uName);
            // With no authenticated name, the user types a name into txtUser, and the master
            // page's login name box is hidden.
            if (uName == "")
            {
                lblUser.Visible = true;
                txtUser.Visible = true;
                Master.FindControl("txtLoginName").Visible = false;
            }

            //Read "dokID" from query string parameter. If dokID is NOT provided in the query string, see if one is stored in session state.
            string dokID = Request.QueryString["dokID"];
            // A dokID in the query string wins and is stored in session, so a later request
            // without the parameter reuses it. With neither source, the text "Not set yet..." is
            // used, and the first-load code treats it as missing.
            if (dokID == null)
            {
                if (Session["loadDokID"] != null)
                {
                    dokID = Session["loadDokID"].ToString();
                }
                else
                {
                    dokID = "Not set yet...";
                }
            }
            else
            {
                //Save dokID to session
                Session["loadDokID"] = dokID;
            }

            //Read "apikey" from query string parameter. If apikey is NOT provided in the query string, see if one is stored in session state.
            loadApiKey = Request.QueryString["apikey"];
            // Same query-string-then-session rule as dokID. The "Not set yet..." text is compared
            // literally further down, so every spelling of it must stay identical.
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
                //Save apikey to session
                Session["loadApiKey"] = loadApiKey;
            }
            //Check if the apikey provided in the query string (or session state) is a valid key. If not, redirect to MissingApiKey.aspx
            if (loadApiKey != "Not set yet..." || CheckAPIkeyValidity(loadApiKey))
            {
                // searchURL is a format string whose {0} receives the API key. For example,
                // "...?apikey={0}" with key K becomes "...?apikey=K". A setting without {0} passes
                // through String.Format unchanged.
                urlToInvoke = System.Configuration.ConfigurationManager.AppSettings["searchURL"];
                urlToInvoke = String.Format(urlToInvoke, loadApiKey);
                kommuner = System.Configuration.ConfigurationManager.AppSettings["komkode"];
            }
            else
            {
                // Otherwise the URL is about:blank and kommuner is cleared.
                urlToInvoke = "about:blank";
                kommuner = "";
            }
            // Convert.ToBoolean returns false for a missing (null) setting. It accepts "true" or
            // "false" in any case with surrounding spaces, and throws FormatException for any
            // other text.
            CVRrequired = Convert.ToBoolean(ConfigurationManager.AppSettings["CVRrequired"]);
            rfdPaataleCVR.Enabled = CVRrequired;            

            // Form data is loaded only on the first request. On postbacks the controls keep their
            // posted values, and BtnSave_Click reloads the data itself after a save.
            if (!Page.IsPostBack)
            {
                //Load data
                if (dokID.Length > 0 && dokID != "Not set yet...")
                {
                    // The database is skipped when dokID is empty or still "Not set yet...". Each
                    // branch tries the open row first and falls back to the view.
                    if (dbType == "postgres")
                    {
                        // The load returns false only when there is no open row, because its
                        // history step always returns true. The view then supplies a template for
                        // a first entry.
                        if (!LoadServitutFromDBpostGRES(dokID))
                        {
                            //Get blank data from dk (in case user is creator of entirely new servitutnote)
                            SetBlankServitutPostGRES(dokID);
                            // SetBlankServitutPostGRES leaves txtDokID empty only when the view
                            // has no row for this dokID either. That is the signal to show lblErr
                            // instead of the link.
                            if (txtDokID.Text == "")
                            {
                                //Blank data is not found either. Give user alert.
                                lblOpenAkt2.Visible = false;
                                lblErr.Visible = true;
                            }

                            //Get user and set in form
                            if (GetUsername(ref userName))
                            {
                                // A Windows name replaces whatever the template put in txtUser and
                                // locks the box. Without one, the user may type a name. This runs
                                // only on the fallback path, because the open-row load sets
                                // ReadOnly itself.
                                txtUser.Text = userName;
                                txtUser.ReadOnly = true;
                            }
                            else
                                txtUser.ReadOnly = false;
                        }                        
                    }
                    else if (dbType == "sqlserver")
                    {
                        // SQL Server counterpart of the branch above, with the same fallback and
                        // the same error signal.
                        if (!LoadServitutFromDBsqlServer(dokID))
                        {
                            //Get blank data from dk (in case user is creator of entirely new servitutnote)
                            SetBlankServitutSQLserver(dokID);
                            // An empty txtDokID after SetBlankServitutSQLserver means the view had
                            // no row either.
                            if (txtDokID.Text == "")
                            {
                                //Blank data is not found either. Give user alert.
                                lblOpenAkt2.Visible = false;
                                lblErr.Visible = true;
                            }

                            //Get user and set in form
                            if (GetUsername(ref userName))
                            {
                                // Same user handling as the PostgreSQL branch.
                                txtUser.Text = userName;
                                txtUser.ReadOnly = true;
                            }
                            else
                                txtUser.ReadOnly = false;

                        }                       
                    }
                }

                //Redirect to MissingApiKey.aspx, if no API-KEY found
                if (!CheckAPIkeyValidity(loadApiKey))
                {
                    // The key check runs after loading, so the form may already be filled when the
                    // transfer happens. Server.Transfer ends this page's execution, so the dokID
                    // check below is reached only with a valid key.
                    Page.Master.FindControl("tab2Admin").Visible = false;
                    Page.Master.FindControl("tab2Search").Visible = false;
                    Server.Transfer("~/MissingApiKey.aspx");
                }
                //Redirect to MissingApiKey.aspx, if no dokID found
                if (dokID == "Not set yet...")
                {
                    // A missing dokID hides the edit tab and sends the request to the same page as
                    // a missing key.
                    Page.Master.FindControl("tab2Edit").Visible = false;
                    Server.Transfer("~/MissingApiKey.aspx");
                }
            }
        }

        /// <summary>
        /// Page.IsValid reflects the page's validators. Nothing is saved or reloaded when it is
        /// false.
        /// </summary>
        protected void BtnSave_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                // Captured before saving because the reload after a successful save needs it. The
                // save methods read txtDokID but never change it.
                string dokID = txtDokID.Text;
                //Save
                try
                {
                    // Any exception from either save is caught below and shown to the user instead
                    // of ending the request.
                    if (dbType == "postgres")
                    {
                        SaveServitutToDBpostGRES();
                    }
                    else if (dbType == "sqlserver")
                    {
                        SaveServitutToDBsqlServer();
                    }
                }
                catch (Exception ex)
                {
                    // message box issued when that occurs
                    Response.Write("<script>alert('Ændringer er muligvis ikke gemt. Se besked i tekstboks over gem knappen.')</script>");
                    // The message is the fixed text followed by ex.Message. The method returns
                    // without reloading, so the form keeps the user's typed values for another
                    // attempt.
                    lblFejl.Text = "NB: ændringer er muligvis ikke gemt. Se fejlbeskeden herunder:\n\n" + ex.Message;
                    lblFejl.Visible = true;
                    lblFejl.BackColor = System.Drawing.Color.LightGray;
                    lblSidstRettet.Visible = false;
                    return;
                }

                // The reload reads the newly inserted row as the open row and rebuilds the
                // history, which now also contains the row this save closed.
                if (dbType == "postgres")
                {
                    LoadServitutFromDBpostGRES(dokID);
                }
                else if (dbType == "sqlserver")
                {
                    LoadServitutFromDBsqlServer(dokID);
                }
            }
        }
        /// <summary>
        /// Returns the login name with everything up to the last backslash removed. For "DOM\abc",
        /// LastIndexOf gives 3 and Substring(4) gives "abc". A name with no backslash gives -1 + 1
        /// = 0 and is returned whole. An empty name sets uName to empty and returns false, so a
        /// field passed by ref is overwritten either way.
        /// </summary>
        private bool GetUsername(ref string uName)
        {
            // HttpContext.Current.User.Identity.Name is empty for an anonymous request, which is
            // the only case that returns false.
            string windowsLoginName = System.Web.HttpContext.Current.User.Identity.Name;
            if (windowsLoginName != String.Empty)
            {
                uName = windowsLoginName.Substring(windowsLoginName.LastIndexOf("\\") + 1);
                return true;
            }
            else
            {
                uName = "";
                return false;
            }
        }

        /// <summary>
        /// Returns true when the list contains, ignoring case, either the user's domain-stripped
        /// login name or the domain-stripped name of any of the user's Windows groups. For example,
        /// the list ["Editors"] matches a group "DOM\editors" through its part "editors". Returns
        /// false otherwise.
        /// </summary>
        private bool hasAccess(string[] usersandgroups)
        {
            string username = System.Web.HttpContext.Current.User.Identity.Name.ToLower();
            // The user's own name is checked first. Groups are resolved only when it does not
            // match.
            if(usersandgroups.Contains(username.Substring(username.LastIndexOf("\\") + 1), StringComparer.OrdinalIgnoreCase))
            {
                return true;
            }
            else
            {
                // The cast requires the request's identity to be a WindowsIdentity. Groups holds
                // the group security identifiers of that identity.
                WindowsIdentity identity = (WindowsIdentity)User.Identity;
                if (identity.Groups != null)
                {
                    // Groups are tried one by one, and the method returns on the first match.
                    foreach (var group in identity.Groups)
                    {
                        try
                        {
                            // Translate turns the group's identifier into a DOMAIN\Group account
                            // name. A group that cannot be translated throws and is skipped, so
                            // one unresolvable group does not stop the search.
                            var groupname = group.Translate(typeof(NTAccount)).ToString();
                            if (usersandgroups.Contains(groupname.Substring(groupname.LastIndexOf("\\") + 1),StringComparer.OrdinalIgnoreCase))
                            {
                                return true;
                            }
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    }
                }
            }
            // Reached when neither the name nor any group matched, or when the identity has no
            // groups.
            return false;
        }

        #region database functions PostgreSQL
        /// <summary>
        /// Fills the form from the view as a template for a document that has no row in
        /// tl_customdata yet. Fields taken from the view are disabled. The editable fields start
        /// empty or at zero. txtGid is cleared so the next save inserts without closing an earlier
        /// row.
        /// </summary>
        private void SetBlankServitutPostGRES(string dokID)
        {
            using NpgsqlConnection conn = new NpgsqlConnection(cs);
            conn.Open();
            // dokid is cast to text so GetString can read it. paatalecvr is selected as an empty
            // literal, so column 3 is never null and txtPaataleCVR always starts empty. The ::uuid
            // cast makes PostgreSQL raise an error when dokID is not a UUID.
            string SQL = "SELECT dokid::text, servituttekst, doklink, '' as paatalecvr, paataleberettiget FROM " + dbSchema + ".vw_tingbog_servitut_udbredelse where dokid=@dokid::uuid";
            NpgsqlCommand cmd = new NpgsqlCommand(SQL, conn);
            cmd.Parameters.AddWithValue("dokid", dokID);
            NpgsqlDataReader odr = cmd.ExecuteReader(CommandBehavior.Default);
            if (odr.Read())
            {
                // Only the first row read is used, and dokID is locked because it identifies the
                // view row.
                txtDokID.Text = odr.GetString(0);
                txtDokID.Enabled = false;
                if (!odr.IsDBNull(1))
                {
                    txtServitutTekst.Text = odr.GetString(1);
                    // The servitut text also becomes the visible text of the lblOpenAkt2 link.
                    lblOpenAkt2.InnerText = txtServitutTekst.Text;
                }
                txtServitutTekst.Enabled = false;
                if (!odr.IsDBNull(2))
                {
                    txtAkt.Text = odr.GetString(2);
                    // doklink goes into both txtAkt and TextBoxAkt, because the PostgreSQL save
                    // takes its akt value from TextBoxAkt.
                    TextBoxAkt.Text = odr.GetString(2);
                    // No page is known yet, so the link points at the document without a #page=
                    // fragment.
                    lblOpenAkt2.HRef = txtAkt.Text;
                }
                txtAkt.Enabled = false;

                //Fra blank data from database
                if (!odr.IsDBNull(3))
                {
                    // Always the empty literal from the query, given how column 3 is selected.
                    txtPaataleCVR.Text = odr.GetString(3);
                }
                else
                {
                    txtPaataleCVR.Text = "";
                }
                txtPaataleCVR.Enabled = true;
                if (!odr.IsDBNull(4))
                {
                    txtPaataleTekst.Text = odr.GetString(4);
                }
                else
                {
                    txtPaataleTekst.Text = "";
                }
                txtPaataleTekst.Enabled = true;
                // A new entry starts with empty notes and a page range of 0 to 0.
                txtNoter.Text = "";
                txtNoter.Enabled = true;
                txtFraSide.Text = "0";
                txtFraSide.Enabled = true;
                txtTilSide.Text = "0";
                txtTilSide.Enabled = true;


                //Get user and set in form
                string uName = "";
                // Only when there is no Windows name is the user box cleared and enabled.
                // Otherwise txtUser is left for Page_Load to fill.
                GetUsername(ref uName);
                if (uName == "")
                {
                    txtUser.Text = "";
                    txtUser.Enabled = true;
                }

                // An empty gid tells SaveServitutToDBpostGRES that there is no open row to close
                // before inserting.
                txtGid.Text = "";
                txtGid.Enabled = false;

                // The save button is shown and enabled only with save rights. lblSaveNotPermitted
                // is shown in its place otherwise.
                btnSave.Enabled = hasSavePermissions;
                btnSave.Visible = hasSavePermissions;
                lblSaveNotPermitted.Visible = !hasSavePermissions;
                lblSidstRettet.Text = "";
            }
            else
            {
                //Set  blank data fra DK...
                txtGid.Text = "";
                // With no view row, every field is cleared and made read-only. The empty txtDokID
                // left here is what Page_Load checks before showing lblErr.
                txtGid.Enabled = false;
                txtDokID.Text = "";
                txtDokID.Enabled = false;
                txtNoter.Text = "";
                txtNoter.Enabled = true;
                txtNoter.ReadOnly = true;
                txtPaataleCVR.Text = "";
                txtPaataleCVR.Enabled = true;
                txtPaataleCVR.ReadOnly = true;
                txtPaataleTekst.Text = "";
                txtPaataleTekst.Enabled = true;
                txtPaataleTekst.ReadOnly = true;
                txtAkt.Text = "";
                txtAkt.Enabled = false;
                txtAkt.ReadOnly = true;
                txtFraSide.Text = "0";
                txtFraSide.Enabled = true;
                txtFraSide.ReadOnly = true;
                txtTilSide.Text = "0";
                txtTilSide.Enabled = true;
                txtTilSide.ReadOnly = true;
                txtUser.Text = "";
                txtUser.ReadOnly = true;
                txtOprettet.Text = "";
                txtOprettet.ReadOnly = true;
                txtServitutTekst.Text = "";
                txtServitutTekst.Enabled = false;
                txtServitutTekst.ReadOnly = true;

                btnSave.Enabled = hasSavePermissions;
                btnSave.Visible = hasSavePermissions;
                lblSaveNotPermitted.Visible = !hasSavePermissions;
                // txtUser and txtOprettet were cleared just above, so both inserted parts of this
                // label are empty.
                lblSidstRettet.Text = "Sidst rettet af brugeren: " + txtUser.Text + " den " + txtOprettet.Text;
            }
        }
        /// <summary>
        /// Reads the open row (enddate is null) for dokID into the form, then builds the history
        /// table and returns its result. Returns false only when there is no open row, after
        /// clearing and disabling every field. Editable fields turn read-only when
        /// hasSavePermissions is false.
        /// </summary>
        private bool LoadServitutFromDBpostGRES(string dokID)
        {
            using NpgsqlConnection conn = new NpgsqlConnection(cs);
            conn.Open();
            // Saving closes every open row for a dokid before inserting one, so at most one open
            // row is expected. Only the first row read is used either way.
            string SQL = "SELECT gid, dokid, noter, paatalecvr, paataleberettiget, akt, fra_side, til_side, \"user\", oprettet, servituttekst FROM " + dbSchema + ".tl_customdata where dokid=@dokid::uuid and enddate is null";
            NpgsqlCommand cmd = new NpgsqlCommand(SQL, conn);
            cmd.Parameters.AddWithValue("dokid", dokID);
            NpgsqlDataReader odr = cmd.ExecuteReader(CommandBehavior.Default);
            if (odr.Read())
            {
                //Load servitut data from database
                txtGid.Text = odr.GetInt32(0).ToString();
                // A non-empty gid makes the next save close this row before inserting the new one.
                txtGid.Enabled = true;
                // dokid is read as a Guid and shown in its standard hyphenated text form.
                txtDokID.Text = odr.GetGuid(1).ToString();
                txtDokID.Enabled = true;
                // Each editable field follows the same pattern: null becomes empty or "0", Enabled
                // is true, and ReadOnly follows the save right.
                txtDokID.ReadOnly = !hasSavePermissions;
                if (!odr.IsDBNull(2))
                {
                    txtNoter.Text = odr.GetString(2);
                }
                else
                {
                    txtNoter.Text = "";
                }
                txtNoter.Enabled = true;
                txtNoter.ReadOnly = !hasSavePermissions;
                if (!odr.IsDBNull(3))
                {
                    txtPaataleCVR.Text = odr.GetString(3);
                }
                else
                {
                    txtPaataleCVR.Text = "";
                }
                txtPaataleCVR.Enabled = true;
                txtPaataleCVR.ReadOnly = !hasSavePermissions;
                if (!odr.IsDBNull(4))
                {
                    txtPaataleTekst.Text = odr.GetString(4);
                }
                else
                {
                    txtPaataleTekst.Text = "";
                }
                txtPaataleTekst.Enabled = true;
                txtPaataleTekst.ReadOnly = !hasSavePermissions;
                if (!odr.IsDBNull(5))
                {
                    txtAkt.Text = odr.GetString(5);
                    TextBoxAkt.Text = txtAkt.Text;
                    // The link gets a page fragment only when both akt and fra_side are present
                    // and fra_side > 0. Akt A with fra_side 3 gives A#page=3, fra_side 0 gives
                    // plain A, and a null fra_side leaves HRef unchanged.
                    if (!odr.IsDBNull(6))
                    {
                        int fraSide = odr.GetInt32(6);
                        if (fraSide > 0)
                        {
                            lblOpenAkt2.HRef = txtAkt.Text + "#page=" + fraSide.ToString();
                        }
                        else
                        {
                            lblOpenAkt2.HRef = txtAkt.Text;
                        }
                    }
                }
                else
                {
                    txtAkt.Text = "";
                }
                txtAkt.Enabled = true;
                txtAkt.ReadOnly = !hasSavePermissions;
                if (!odr.IsDBNull(6))
                {
                    txtFraSide.Text = odr.GetInt32(6).ToString();
                }
                else
                {
                    txtFraSide.Text = "0";
                }
                txtFraSide.Enabled = true;
                txtFraSide.ReadOnly = !hasSavePermissions;
                if (!odr.IsDBNull(7))
                {
                    txtTilSide.Text = odr.GetInt32(7).ToString();
                }
                else
                {
                    txtTilSide.Text = "0";
                }
                txtTilSide.Enabled = true;
                txtTilSide.ReadOnly = !hasSavePermissions;
                if (!odr.IsDBNull(8))
                {
                    txtUser.Text = odr.GetString(8);
                }
                else
                {
                    txtUser.Text = "";
                }
                // txtUser shows who last saved the row. It is read-only when a Windows name
                // exists, because the save overwrites it with that name anyway.
                string uName = "";
                if (GetUsername(ref uName))
                {
                    txtUser.ReadOnly = true;
                }
                else
                    txtUser.ReadOnly = false;

                if (!odr.IsDBNull(9))
                {
                    // DateTime.ToString formats the timestamp with the server's current culture.
                    txtOprettet.Text = odr.GetDateTime(9).ToString();
                }
                else
                {
                    txtOprettet.Text = "";
                }
                txtOprettet.ReadOnly = true;
                if (!odr.IsDBNull(10))
                {
                    txtServitutTekst.Text = odr.GetString(10);
                    lblOpenAkt2.InnerText = txtServitutTekst.Text;
                }
                else
                {
                    txtServitutTekst.Text = "";
                }
                txtServitutTekst.Enabled = true;
                txtServitutTekst.ReadOnly = !hasSavePermissions;

                // Built after txtUser and txtOprettet are filled, so it names the last saver and
                // the save time of the open row.
                lblSidstRettet.Text = "Sidst rettet af: " + txtUser.Text + " den " + txtOprettet.Text;

                btnSave.Enabled = hasSavePermissions;
                btnSave.Visible = hasSavePermissions;
                // After the fields are filled, the method returns whatever
                // LoadHistorikFromDBpostGRES returns, which is true whenever its query succeeds.
                lblSaveNotPermitted.Visible = !hasSavePermissions;

                //Get historik data from database
                return LoadHistorikFromDBpostGRES(dokID);
            }
            else
            {
                // No open row: fields are cleared and disabled, and the method returns false so
                // the caller falls back to the view.
                txtGid.Text = "";
                txtGid.Enabled = false;
                txtDokID.Text = "";
                txtDokID.Enabled = false;
                txtDokID.ReadOnly = !hasSavePermissions;
                txtNoter.Text = "";
                txtNoter.Enabled = false;
                txtNoter.ReadOnly = !hasSavePermissions;
                txtPaataleCVR.Text = "";
                txtPaataleCVR.Enabled = false;
                txtPaataleCVR.ReadOnly = !hasSavePermissions;
                txtPaataleTekst.Text = "";
                txtPaataleTekst.Enabled = false;
                txtPaataleTekst.ReadOnly = !hasSavePermissions;
                txtAkt.Text = "";
                txtAkt.Enabled = false;
                txtAkt.ReadOnly = !hasSavePermissions;
                txtFraSide.Text = "0";
                txtFraSide.Enabled = false;
                txtFraSide.ReadOnly = !hasSavePermissions;
                txtTilSide.Text = "0";
                txtTilSide.Enabled = false;
                txtTilSide.ReadOnly = !hasSavePermissions;
                txtUser.Text = "";
                txtUser.ReadOnly = true;




                // btnSave.Enabled is set to false here and to hasSavePermissions further down. The
                // later assignment is the one that takes effect.
                btnSave.Enabled = false;
                btnSave.Visible = hasSavePermissions;
                lblSaveNotPermitted.Visible = !hasSavePermissions;
                txtOprettet.Text = "";
                txtOprettet.ReadOnly = true;

                txtServitutTekst.Text = "";
                txtServitutTekst.Enabled = false;
                txtServitutTekst.ReadOnly = !hasSavePermissions;

                lblSidstRettet.Text = "";


                btnSave.Enabled = hasSavePermissions;
                btnSave.Visible = hasSavePermissions;
                lblSaveNotPermitted.Visible = !hasSavePermissions;

                return false;
            }
        }
        /// <summary>
        /// Lists every closed row (enddate set) for dokID in the historik table, oldest first, with
        /// user, date and note. Returns true whenever the query succeeds, including when there are
        /// no rows.
        /// </summary>
        private bool LoadHistorikFromDBpostGRES(string dokID)
        {
            using NpgsqlConnection conn = new NpgsqlConnection(cs);
            conn.Open();
            // The CASE uses oprettet as the date for rows whose startdate is null. The rows are
            // sorted ascending by startdate.
            string SQL = "SELECT noter, \"user\", case when startdate is null then oprettet else startdate end as startdate FROM " + dbSchema + ".tl_customdata where dokid=@dokid::uuid and enddate is not null order by startdate asc";
            NpgsqlCommand cmd = new NpgsqlCommand(SQL, conn);
            cmd.Parameters.AddWithValue("dokid", dokID);
            NpgsqlDataReader odr = cmd.ExecuteReader(CommandBehavior.Default);
            // Rows are buffered into three parallel lists, so the reader is closed before the
            // table is built. Index i in each list belongs to the same row.
            List<string> noter = new List<string>();
            List<string> brugere = new List<string>();
            List<string> datoer = new List<string>();
            int rekordAntal = 0;
            while (odr.Read())
            {
                noter.Add(odr.GetString(0));
                brugere.Add(odr.GetString(1));
                datoer.Add(odr.GetDateTime(2).ToString());
                rekordAntal++;
            }

            odr.Close();

            //Add historical data in table
            for (int i = 0; i < rekordAntal; i++)
            {
                // The header row is added only before the first data row, so a document with no
                // history gets no header at all.
                if (i == 0)
                {
                    TableHeaderRow header = new TableHeaderRow();
                    TableHeaderCell headerRow1 = new TableHeaderCell();
                    headerRow1.Text = "Bruger";
                    header.Cells.Add(headerRow1);
                    TableHeaderCell headerRow2 = new TableHeaderCell();
                    headerRow2.Text = "Dato/tid";
                    header.Cells.Add(headerRow2);
                    TableHeaderCell headerRow3 = new TableHeaderCell();
                    headerRow3.Text = "Note";
                    header.Cells.Add(headerRow3);
                    historik.Rows.Add(header);
                }

                TableRow row = new TableRow();            
                // Rows at even indexes 0, 2, 4… get a light gray background, so the shading starts
                // with the first row and alternates.
                if (i % 2 == 0)
                    row.Style.Add("background-color", "lightgray;");
                historik.Rows.Add(row);

                TableCell cellBruger = new TableCell();
                // The column widths of 15%, 20% and 65% add up to the full table width.
                cellBruger.Width = new Unit("15%");
                // User and note are HTML-encoded because both are typed into the form before being
                // saved. The date string is produced by the server from a DateTime.
                cellBruger.Text = HttpUtility.HtmlEncode(brugere[i]);
                row.Cells.Add(cellBruger);

                TableCell cellDatotid = new TableCell();
                cellDatotid.Width = new Unit("20%");
                cellDatotid.Text = datoer[i];
                row.Cells.Add(cellDatotid);

                TableCell cellNote = new TableCell();
                cellNote.Width = new Unit("65%");
                cellNote.Text = HttpUtility.HtmlEncode(noter[i]);
                row.Cells.Add(cellNote);
            }

            return true;
        }
        /// <summary>
        /// Saves by versioning. When the form came from an open row (txtGid not empty), every open
        /// row for dokID first gets enddate = now(). A new open row is then inserted with startdate
        /// now() and a null enddate. Exceptions are not caught here. They propagate to
        /// BtnSave_Click, which shows them.
        /// </summary>
        private void SaveServitutToDBpostGRES()
        {
            string SQL;
            using NpgsqlConnection conn = new NpgsqlConnection(cs);
            conn.Open();

            //Rediger til og læg standard data i database
            if (txtGid.Text != "")
            {
                // Closing all open rows for the dokid, not just the displayed gid, keeps at most
                // one open row after the insert.
                SQL = "UPDATE " + dbSchema + ".tl_customdata SET enddate=now() WHERE enddate is null AND dokid=@dokid::uuid";
                NpgsqlCommand cmd1 = new NpgsqlCommand(SQL, conn);
                cmd1.Parameters.AddWithValue("dokid", txtDokID.Text);
                cmd1.ExecuteNonQuery();
            }
            // The user column is double-quoted because user is a reserved word in PostgreSQL.
            SQL = @"INSERT INTO " + dbSchema + ".tl_customdata (dokid, noter, paatalecvr, paataleberettiget, akt, fra_side, til_side, \"user\", oprettet, servituttekst, startdate, enddate) " +
                "VALUES (@dokid::uuid, @note, @paatalecvr, @paataleberettiget, @akt, @fra_side, @til_side, @user, @oprettet, @servituttekst, now(), null)";
            NpgsqlCommand cmd = new NpgsqlCommand(SQL, conn);

            //Get username, and if available, set in textbox
            if (GetUsername(ref userName))
            {
                // A Windows name overrides anything typed. Without one, userName becomes empty and
                // the typed txtUser value is saved instead.
                txtUser.Text = userName;
            }

            //Ensure valid page data before save
            try
            {
                // int.Parse accepts surrounding spaces and a sign, so " 12 " is kept. "abc" and an
                // overflowing "99999999999" both throw and are replaced by "0" before the parse in
                // the parameter list below.
                int.Parse(txtFraSide.Text);
            }
            catch
            {
                txtFraSide.Text = "0";
            }
            try
            {
                int.Parse(txtTilSide.Text);
            }
            catch
            {
                txtTilSide.Text = "0";
            }

            //Set sql paramenters
            cmd.Parameters.AddWithValue("@dokid", txtDokID.Text);
            // Each parameter is bound to the form field of the same meaning. Npgsql matches names
            // written with or without the leading @.
            cmd.Parameters.AddWithValue("@note", txtNoter.Text);
            cmd.Parameters.AddWithValue("@paatalecvr", txtPaataleCVR.Text);
            cmd.Parameters.AddWithValue("@paataleberettiget", txtPaataleTekst.Text);
            // akt is taken from TextBoxAkt, not txtAkt. The SQL Server save reads txtAkt.
            cmd.Parameters.AddWithValue("@akt", TextBoxAkt.Text);
            cmd.Parameters.AddWithValue("@fra_side", int.Parse(txtFraSide.Text));
            cmd.Parameters.AddWithValue("@til_side", int.Parse(txtTilSide.Text));
            cmd.Parameters.AddWithValue("@user", txtUser.Text);
            // oprettet is the web server's local time, while startdate and enddate come from the
            // database clock through now().
            cmd.Parameters.AddWithValue("@oprettet", System.DateTime.Now);
            cmd.Parameters.AddWithValue("@servituttekst", txtServitutTekst.Text);

            cmd.Prepare();
            int result = cmd.ExecuteNonQuery();
            // The affected-row count is written to the process console, not to the page.
            System.Console.Write(result);

        }
        #endregion
        #region database functions SQL Server
        /// <summary>
        /// SQL Server version of SetBlankServitutPostGRES with the same template rules. dokid is
        /// not cast, so GetString(0) needs the view to return it as a character column. TextBoxAkt
        /// is not filled here.
        /// </summary>
        private void SetBlankServitutSQLserver(string dokID)
        {
            using SqlConnection conn = new SqlConnection(cs);
            conn.Open();
            // paatalecvr is again an empty literal, so column 3 is never null.
            string SQL = "SELECT dokid, servituttekst,doklink, '' as paatalecvr, paataleberettiget FROM " + dbSchema + ".vw_tingbog_servitut_udbredelse where dokid=@dokid";
            SqlCommand cmd = new SqlCommand(SQL, conn);
            cmd.Parameters.AddWithValue("dokid", dokID);
            SqlDataReader odr = cmd.ExecuteReader();
            if (odr.Read())
            {
                txtDokID.Text = odr.GetString(0);
                txtDokID.Enabled = false;
                if (!odr.IsDBNull(1))
                {
                    txtServitutTekst.Text = odr.GetString(1);
                    lblOpenAkt2.InnerText = txtServitutTekst.Text;
                }
                txtServitutTekst.Enabled = false;
                if (!odr.IsDBNull(2))
                {
                    txtAkt.Text = odr.GetString(2);
                    // Unlike the PostgreSQL version, only txtAkt and the link receive doklink.
                    lblOpenAkt2.HRef = txtAkt.Text;
                }
                txtAkt.Enabled = false;

                //Fra blank data from database
                if (!odr.IsDBNull(3))
                {
                    txtPaataleCVR.Text = odr.GetString(3);
                }
                else
                {
                    txtPaataleCVR.Text = "";
                }
                txtPaataleCVR.Enabled = true;
                if (!odr.IsDBNull(4))
                {
                    txtPaataleTekst.Text = odr.GetString(4);
                }
                else
                {
                    txtPaataleTekst.Text = "";
                }
                txtPaataleTekst.Enabled = true;
                txtNoter.Text = "";
                txtNoter.Enabled = true;
                txtFraSide.Text = "0";
                txtFraSide.Enabled = true;
                txtTilSide.Text = "0";
                txtTilSide.Enabled = true;


                //Get user and set in form
                string uName = "";
                GetUsername(ref uName);
                if (uName == "")
                {
                    txtUser.Text = "";
                    txtUser.Enabled = true;
                }

                txtGid.Text = "";
                txtGid.Enabled = false;

                btnSave.Enabled = hasSavePermissions;
                btnSave.Visible = hasSavePermissions;
                lblSaveNotPermitted.Visible = !hasSavePermissions;
                lblSidstRettet.Text = "";
            }
            else
            {
                //Set  blank data fra DK...
                txtGid.Text = "";
                txtGid.Enabled = false;
                txtDokID.Text = "";
                txtDokID.Enabled = false;
                txtNoter.Text = "";
                txtNoter.Enabled = true;
                txtNoter.ReadOnly = true;
                txtPaataleCVR.Text = "";
                txtPaataleCVR.Enabled = true;
                txtPaataleCVR.ReadOnly = true;
                txtPaataleTekst.Text = "";
                txtPaataleTekst.Enabled = true;
                txtPaataleTekst.ReadOnly = true;
                txtAkt.Text = "";
                txtAkt.Enabled = false;
                txtAkt.ReadOnly = true;
                txtFraSide.Text = "0";
                txtFraSide.Enabled = true;
                txtFraSide.ReadOnly = true;
                txtTilSide.Text = "0";
                txtTilSide.Enabled = true;
                txtTilSide.ReadOnly = true;
                txtUser.Text = "";
                txtUser.ReadOnly = true;
                txtOprettet.Text = "";
                txtOprettet.ReadOnly = true;
                txtServitutTekst.Text = "";
                txtServitutTekst.Enabled = false;
                txtServitutTekst.ReadOnly = true;

                btnSave.Enabled = hasSavePermissions;
                btnSave.Visible = hasSavePermissions;
                lblSaveNotPermitted.Visible = !hasSavePermissions;
                // The same cleared-field label as the PostgreSQL version, with both inserted parts
                // empty.
                lblSidstRettet.Text = "Sidst rettet af: " + txtUser.Text + " den " + txtOprettet.Text;
            }
        }
        /// <summary>
        /// SQL Server version of LoadServitutFromDBpostGRES, and it returns false under the same
        /// condition. Differences: dokid is read with GetString, and txtGid, txtDokID, txtAkt and
        /// txtServitutTekst stay disabled even with save rights. TextBoxAkt is not set.
        /// </summary>
        private bool LoadServitutFromDBsqlServer(string dokID)
        {
            using SqlConnection conn = new SqlConnection(cs);
            conn.Open();
            // The same open-row rule applies: only the row with a null enddate is read.
            string SQL = "SELECT gid, dokid, noter, paatalecvr, paataleberettiget, akt, fra_side, til_side, \"user\", oprettet, servituttekst FROM " + dbSchema + ".tl_customdata where dokid=@dokid and enddate is null";
            SqlCommand cmd = new SqlCommand(SQL, conn);
            cmd.Parameters.AddWithValue("dokid", dokID);
            SqlDataReader odr = cmd.ExecuteReader();
            if (odr.Read())
            {
                //Load servitut data from database
                txtGid.Text = odr.GetInt32(0).ToString();
                // gid is shown but disabled. Its non-empty value still makes
                // SaveServitutToDBsqlServer close the open row.
                txtGid.Enabled = false;
                txtDokID.Text = odr.GetString(1);
                txtDokID.Enabled = false;
                txtDokID.ReadOnly = !hasSavePermissions;
                if (!odr.IsDBNull(2))
                {
                    txtNoter.Text = odr.GetString(2);
                }
                else
                {
                    txtNoter.Text = "";
                }
                txtNoter.Enabled = true;
                txtNoter.ReadOnly = !hasSavePermissions;
                if (!odr.IsDBNull(3))
                {
                    txtPaataleCVR.Text = odr.GetString(3);
                }
                else
                {
                    txtPaataleCVR.Text = "";
                }
                txtPaataleCVR.Enabled = true;
                txtPaataleCVR.ReadOnly = !hasSavePermissions;
                if (!odr.IsDBNull(4))
                {
                    txtPaataleTekst.Text = odr.GetString(4);
                }
                else
                {
                    txtPaataleTekst.Text = "";
                }
                txtPaataleTekst.Enabled = true;
                txtPaataleTekst.ReadOnly = !hasSavePermissions;
                if (!odr.IsDBNull(5))
                {
                    txtAkt.Text = odr.GetString(5);
                    // Same link rule: a #page=N fragment only when akt and fra_side are both
                    // present and fra_side > 0.
                    if (!odr.IsDBNull(6))
                    {
                        int fraSide = odr.GetInt32(6);
                        if (fraSide > 0)
                        {
                            lblOpenAkt2.HRef = txtAkt.Text + "#page=" + fraSide.ToString();
                        }
                        else
                        {
                            lblOpenAkt2.HRef = txtAkt.Text;
                        }
                    }
                }
                else
                {
                    txtAkt.Text = "";
                }
                // Disabled regardless of hasSavePermissions, unlike the PostgreSQL version, which
                // enables it.
                txtAkt.Enabled = false;
                txtAkt.ReadOnly = !hasSavePermissions;
                if (!odr.IsDBNull(6))
                {
                    txtFraSide.Text = odr.GetInt32(6).ToString();
                }
                else
                {
                    txtFraSide.Text = "0";
                }
                txtFraSide.Enabled = true;
                txtFraSide.ReadOnly = !hasSavePermissions;
                if (!odr.IsDBNull(7))
                {
                    txtTilSide.Text = odr.GetInt32(7).ToString();
                }
                else
                {
                    txtTilSide.Text = "0";
                }
                txtTilSide.Enabled = true;
                txtTilSide.ReadOnly = !hasSavePermissions;
                if (!odr.IsDBNull(8))
                {
                    txtUser.Text = odr.GetString(8);
                }
                else
                {
                    txtUser.Text = "";
                }
                string uName = "";
                if (GetUsername(ref uName))
                {
                    txtUser.ReadOnly = true;
                }
                else
                    txtUser.ReadOnly = false;

                if (!odr.IsDBNull(9))
                {
                    txtOprettet.Text = odr.GetDateTime(9).ToString();
                }
                else
                {
                    txtOprettet.Text = "";
                }
                txtOprettet.ReadOnly = true;
                if (!odr.IsDBNull(10))
                {
                    txtServitutTekst.Text = odr.GetString(10);
                    lblOpenAkt2.InnerText = txtServitutTekst.Text;
                }
                else
                {
                    txtServitutTekst.Text = "";
                }
                // The servitut text is disabled here and has no ReadOnly assignment, unlike the
                // PostgreSQL version.
                txtServitutTekst.Enabled = false;

                lblSidstRettet.Text = "Sidst rettet af brugeren: " + txtUser.Text + " den " + txtOprettet.Text;

                btnSave.Enabled = hasSavePermissions;
                btnSave.Visible = hasSavePermissions;
                lblSaveNotPermitted.Visible = !hasSavePermissions;

                //Get historik data from database
                return LoadHistorikFromDBsqlServer(dokID);
            }
            else
            {
                txtGid.Text = "";
                txtGid.Enabled = false;
                // This branch also sets txtGid.ReadOnly, which the PostgreSQL version does not.
                txtGid.ReadOnly = !hasSavePermissions;
                txtDokID.Text = "";
                txtDokID.Enabled = false;
                txtDokID.ReadOnly = !hasSavePermissions;
                txtNoter.Text = "";
                txtNoter.Enabled = false;
                txtNoter.ReadOnly = !hasSavePermissions;
                txtPaataleCVR.Text = "";
                txtPaataleCVR.Enabled = false;
                txtPaataleCVR.ReadOnly = !hasSavePermissions;
                txtPaataleTekst.Text = "";
                txtPaataleTekst.Enabled = false;
                txtPaataleTekst.ReadOnly = !hasSavePermissions;
                txtAkt.Text = "";
                txtAkt.Enabled = false;
                txtAkt.ReadOnly = !hasSavePermissions;
                txtFraSide.Text = "0";
                txtFraSide.Enabled = false;
                txtFraSide.ReadOnly = !hasSavePermissions;
                txtTilSide.Text = "0";
                txtTilSide.Enabled = false;
                txtTilSide.ReadOnly = !hasSavePermissions;
                txtUser.Text = "";
                txtUser.ReadOnly = true;

                // As in the PostgreSQL version, the later btnSave.Enabled = hasSavePermissions is
                // the assignment that takes effect.
                btnSave.Enabled = false;
                btnSave.Visible = hasSavePermissions;
                lblSaveNotPermitted.Visible = !hasSavePermissions;
                txtOprettet.Text = "";
                txtOprettet.ReadOnly = true;

                txtServitutTekst.Text = "";
                txtServitutTekst.Enabled = false;
                txtServitutTekst.ReadOnly = !hasSavePermissions;

                lblSidstRettet.Text = "";

                btnSave.Enabled = hasSavePermissions;
                btnSave.Visible = hasSavePermissions;
                lblSaveNotPermitted.Visible = !hasSavePermissions;

                return false;
            }
        }
        private bool LoadHistorikFromDBsqlServer(string dokID)
        {
            using SqlConnection conn = new SqlConnection(cs);
            conn.Open();
            // Same history query and CASE as the PostgreSQL version, without the uuid cast.
            string SQL = "SELECT noter, \"user\", case when startdate is null then oprettet else startdate end as startdate FROM " + dbSchema + ".tl_customdata where dokid=@dokid and enddate is not null order by startdate asc";
            SqlCommand cmd = new SqlCommand(SQL, conn);
            cmd.Parameters.AddWithValue("dokid", dokID);
            SqlDataReader odr = cmd.ExecuteReader();
            // Buffered into parallel lists so the reader is closed before the table is built.
            List<string> noter = new List<string>();
            List<string> brugere = new List<string>();
            List<string> datoer = new List<string>();
            int rekordAntal = 0;
            while (odr.Read())
            {
                noter.Add(odr.GetString(0));
                brugere.Add(odr.GetString(1));
                datoer.Add(odr.GetDateTime(2).ToString());
                rekordAntal++;
            }

            odr.Close();

            //Add historical data in table
            for (int i = 0; i < rekordAntal; i++)
            {
                // Header only before the first data row, so there is no header when there is no
                // history.
                if (i == 0)
                {
                    TableHeaderRow header = new TableHeaderRow();
                    TableHeaderCell headerRow1 = new TableHeaderCell();
                    headerRow1.Text = "Bruger";
                    header.Cells.Add(headerRow1);
                    TableHeaderCell headerRow2 = new TableHeaderCell();
                    headerRow2.Text = "Dato/tid";
                    header.Cells.Add(headerRow2);
                    TableHeaderCell headerRow3 = new TableHeaderCell();
                    headerRow3.Text = "Note";
                    header.Cells.Add(headerRow3);
                    historik.Rows.Add(header);
                }

                TableRow row = new TableRow();
                // Even-index rows get the gray background, starting with the first.
                if (i % 2 == 0)
                    row.Style.Add("background-color", "lightgray;");
                historik.Rows.Add(row);

                TableCell cellBruger = new TableCell();
                cellBruger.Width = new Unit("15%");
                // User and note are encoded because they are typed text saved earlier.
                cellBruger.Text = HttpUtility.HtmlEncode(brugere[i]);
                row.Cells.Add(cellBruger);

                TableCell cellDatotid = new TableCell();
                cellDatotid.Width = new Unit("20%");
                cellDatotid.Text = datoer[i];
                row.Cells.Add(cellDatotid);

                TableCell cellNote = new TableCell();
                cellNote.Width = new Unit("65%");
                cellNote.Text = HttpUtility.HtmlEncode(noter[i]);
                row.Cells.Add(cellNote);
            }

            return true;
        }
        /// <summary>
        /// SQL Server version of SaveServitutToDBpostGRES with the same close-then-insert
        /// versioning. It uses getdate(), takes akt from txtAkt, and does not call Prepare.
        /// Exceptions propagate to BtnSave_Click.
        /// </summary>
        private void SaveServitutToDBsqlServer()
        {
            string SQL;
            using SqlConnection conn = new SqlConnection(cs);
            conn.Open();

            //Rediger til og læg standard data i database
            if (txtGid.Text != "")
            {
                // Closes every open row for the dokid, using the SQL Server clock through
                // getdate().
                SQL = "UPDATE " + dbSchema + ".tl_customdata SET enddate=getdate() WHERE enddate is null AND dokid=@dokid";
                SqlCommand cmd1 = new SqlCommand(SQL, conn);
                cmd1.Parameters.AddWithValue("dokid", txtDokID.Text);
                cmd1.ExecuteNonQuery();
            }
            SQL = @"INSERT INTO " + dbSchema + ".tl_customdata (dokid, noter, paatalecvr, paataleberettiget, akt, fra_side, til_side, \"user\", oprettet, servituttekst, startdate, enddate) " +
                "VALUES (@dokid, @note, @paatalecvr, @paataleberettiget, @akt, @fra_side, @til_side, @user, @oprettet, @servituttekst, getdate(), null)";
            SqlCommand cmd = new SqlCommand(SQL, conn);

            //Get username, and if available, set in textbox
            if (GetUsername(ref userName))
            {
                // A Windows name overrides a typed name. Otherwise userName becomes empty and the
                // typed value is kept.
                txtUser.Text = userName;
            }

            //Ensure valid page data before save
            try
            {
                // Same page-number rule as the PostgreSQL save: text that int.Parse rejects,
                // including overflow, becomes "0".
                int.Parse(txtFraSide.Text);
            }
            catch
            {
                txtFraSide.Text = "0";
            }
            try
            {
                int.Parse(txtTilSide.Text);
            }
            catch
            {
                txtTilSide.Text = "0";
            }

            //Set sql paramenters
            cmd.Parameters.AddWithValue("dokid", txtDokID.Text);
            cmd.Parameters.AddWithValue("note", txtNoter.Text);
            cmd.Parameters.AddWithValue("paatalecvr", txtPaataleCVR.Text);
            cmd.Parameters.AddWithValue("paataleberettiget", txtPaataleTekst.Text);
            // The source of akt differs from the PostgreSQL save, which reads TextBoxAkt.
            cmd.Parameters.AddWithValue("akt", txtAkt.Text);
            cmd.Parameters.AddWithValue("fra_side", int.Parse(txtFraSide.Text));
            cmd.Parameters.AddWithValue("til_side", int.Parse(txtTilSide.Text));
            cmd.Parameters.AddWithValue("user", txtUser.Text);
            // oprettet uses the web server's local time, while startdate uses getdate() on the
            // database.
            cmd.Parameters.AddWithValue("oprettet", System.DateTime.Now);
            cmd.Parameters.AddWithValue("servituttekst", txtServitutTekst.Text);
            cmd.ExecuteNonQuery();
        }

        #endregion
        /// <summary>
        /// Compares the argument with the apikey column of a single row of the apikey table using
        /// ordinal string equality. That row's gid is stored in loadKundeID as a side effect. With
        /// several rows, neither query orders them, so the database chooses which row is read. When
        /// the table is empty or dbType matches neither branch, key keeps its initial value.
        /// </summary>
        private bool CheckAPIkeyValidity(string KeyToValidate)
        {
            string key = "";
            loadKundeID = "";

            if (dbType == "postgres")
            {
                using (NpgsqlConnection conn = new NpgsqlConnection(cs))
                {
                    conn.Open();
                    // gid is cast to text so GetString can read it. LIMIT 1 caps the result at one
                    // row.
                    string SQL = "SELECT apikey, gid::text FROM " + dbSchema + ".apikey LIMIT 1";
                    NpgsqlCommand cmd = new NpgsqlCommand(SQL, conn);

                    NpgsqlDataReader odr = cmd.ExecuteReader(CommandBehavior.Default);
                    // HasRows separates an empty table from one with data. Given LIMIT 1, the loop
                    // reads at most one row.
                    if (odr.HasRows)
                    {
                        //Get first row only
                        while (odr.Read())
                        {
                            key = odr.GetString(0);
                            loadKundeID = odr.GetString(1);
                        }
                    }
                    else
                    {
                        // Console output goes to the process console and is not shown on the page.
                        Console.WriteLine("No rows found.");
                    }
                    odr.Close();

                }
            }
            else if (dbType == "sqlserver")
            {
                using (SqlConnection conn = new SqlConnection(cs))
                {
                    conn.Open();
                    // top(1) caps the result at one row, matching LIMIT 1 in the PostgreSQL
                    // branch.
                    string SQL = "SELECT top(1) apikey, gid FROM " + dbSchema + ".apikey";
                    SqlCommand cmd = new SqlCommand(SQL, conn);

                    SqlDataReader odr = cmd.ExecuteReader();
                    if (odr.HasRows)
                    {
                        //Get first row only
                        while (odr.Read())
                        {
                            // gid is read with GetString, so this works only when the column comes
                            // back as a character type.
                            key = odr.GetString(0);
                            loadKundeID = odr.GetString(1);
                        }
                    }
                    else
                    {
                        Console.WriteLine("No rows found.");
                    }
                    odr.Close();
                }
            }

            // C# string == compares ordinally and case-sensitively. A key differing only in letter
            // case does not match.
            return (key == KeyToValidate);
        }
    }
}
