/*
 * Sets up a page from configuration, session values and a stored API key. The database type and
 * schema come from appSettings and pick a PostgreSQL or SQL Server connection string; any other
 * type stops the load. The document ID and API key are read from the query string or, failing
 * that, from the session. CheckAPIkeyValidity compares the key with the first row of the schema's
 * apikey table. A match fills the search URL and the komkode value. On the first request only, the
 * master page's tabs are hidden when the key doesn't match or no document ID is known.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Npgsql;

namespace TL_connect_Edit
{
    public class About : System.Web.UI.Page
    {
        private string cs;
        private string dbType;
        private string dbSchema;
        private string userName;
        private string loadApiKey;
        private string loadKundeID;
        private string urlToInvoke;
        private string kommuner;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Get web.config values
            dbType = ConfigurationManager.AppSettings["dbType"];
            dbSchema = ConfigurationManager.AppSettings["dbSchema"];
            // Only "postgres" and "sqlserver" are recognised; any other value returns here, so
            // urlToInvoke, kommuner and the tab visibility are never set.
            if (dbType == "postgres") { cs = ConfigurationManager.ConnectionStrings["tlConnectStringPostgres"].ConnectionString; }
            else if (dbType == "sqlserver") { cs = ConfigurationManager.ConnectionStrings["tlConnectStringSQLserver"].ConnectionString; }
            else { return; }

            // Get username from domain account
            userName = "...";
            string uName = "";
            // uName receives the account name without its domain prefix, e.g. "DOM\abc" gives
            // "abc".
            GetUsername(ref uName);
            
            // Check for QueryString on the URL otherwise if set in Session
            string loadDokID = Request.QueryString["dokID"];
            // A query-string value wins and is stored in the session, so a later request without
            // ?dokID=5 still resolves to 5.
            if (loadDokID == null)
            {
                if (Session["loadDokID"] != null) { loadDokID = Session["loadDokID"].ToString(); }
                else { loadDokID = "Not set yet..."; }
            }
            else { Session["loadDokID"] = loadDokID; }

            loadApiKey = Request.QueryString["apikey"];
            if (loadApiKey == null)
            {
                if (Session["loadApiKey"] != null) { loadApiKey = Session["loadApiKey"].ToString(); }
                else { loadApiKey = "Not set yet..."; }
            }
            else { Session["loadApiKey"] = loadApiKey; }

            // Check validity of the api key
            if (loadApiKey != "Not set yet..." && CheckAPIkeyValidity(loadApiKey))
            {
                // searchURL is a format string whose {0} placeholder receives the API key.
                urlToInvoke = ConfigurationManager.AppSettings["searchURL"];
                urlToInvoke = string.Format(urlToInvoke, loadApiKey);
                kommuner = ConfigurationManager.AppSettings["komkode"];
            }
            else
            {    // if it fails empty the url and kommuner
                // Pointing the URL at about:blank gives the page nothing to load when the key is
                // missing or doesn't match.
                urlToInvoke = "about:blank";
                kommuner = "";
            }

            // Show/Hide tab on the Master Page
            if (!IsPostBack)
            { 
                // When the key is "Not set yet...", this check compares that text with the stored
                // key, so both tabs are normally hidden.
                if (!CheckAPIkeyValidity(loadApiKey)) 
                { 
                    Master.FindControl("tab2Admin").Visible = false;
                    Master.FindControl("tab2Search").Visible = false;
                }

                if (loadDokID == "Not set yet...")  // ie. loadDokID is null, dont serve tab2Edit
                { Master.FindControl("tab2Edit").Visible = false; }
            }
        }

        /// <summary>
        /// With no backslash, LastIndexOf returns -1 and the whole name is kept. An empty identity
        /// name gives "" and false.
        /// </summary>
        private bool GetUsername(ref string uName)
        {
            string userName = HttpContext.Current.User.Identity.Name;
            if (userName != string.Empty)
            {
                uName = userName.Substring(userName.LastIndexOf("\\") + 1);
                return true;
            }

            uName = "";
            return false;
        }

        /// <summary>
        /// Opens a connection for the configured type and reads the first row of
        /// &lt;dbSchema&gt;.apikey. It stores gid in loadKundeID as a side effect and returns
        /// whether the stored key equals the argument, using ordinal, case-sensitive string
        /// equality.
        /// </summary>
        private bool CheckAPIkeyValidity(string KeyToValidate)
        {
            string sqlStmt = "";
            string dbKey = "";
            loadKundeID = "";

            if(dbType == "postgres")
            { 
                using (NpgsqlConnection conn = new NpgsqlConnection(cs))
                {
                    conn.Open();
                    // gid is cast to text so that GetString(1) can read it.
                    sqlStmt = "SELECT apikey, gid::text FROM " + dbSchema + ".apikey LIMIT 1";
                    NpgsqlCommand cmd = new NpgsqlCommand(sqlStmt, conn);
                    NpgsqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.Default);
                    if (rdr.HasRows)
                    {
                        while (rdr.Read())      // should read only one
                        {
                            dbKey = rdr.GetString(0);
                            loadKundeID = rdr.GetString(1);
                        }
                    }
                    else { Console.WriteLine("No rows found."); }
                    rdr.Close();
                }
            }
            else if (dbType == "sqlserver")
            {
                using (SqlConnection conn = new SqlConnection(cs))
                {
                    conn.Open();
                    sqlStmt = "SELECT top(1) apikey, gid FROM " + dbSchema + ".apikey";
                    SqlCommand cmd = new SqlCommand(sqlStmt, conn);
                    SqlDataReader rdr = cmd.ExecuteReader();
                    if (rdr.HasRows)
                    {
                        while (rdr.Read())      // should read only one
                        {
                            dbKey = rdr.GetString(0);
                            // Unlike the Postgres query, gid is not cast here, so GetString works
                            // only if the column already has a character type.
                            loadKundeID = rdr.GetString(1);
                        }
                    }
                    else { Console.WriteLine("No rows found."); }
                    rdr.Close();
                }
            }
            return dbKey == KeyToValidate;
        }
    }
}
