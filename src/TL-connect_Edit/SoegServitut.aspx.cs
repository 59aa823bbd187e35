/*
 * Runs a search page that sends the text in the search box to an external search service and lists
 * the hits, from digital servitut documents or scanned akter, with paging. Page_Load builds the
 * municipality code-to-name map and picks the database connection from configuration. It then
 * takes the API key and document id from the query string or the session, checks the key against
 * the database, and sets up the search URL and the municipality filter. A search click or a paging
 * click calls handlePaging, which POSTs a JSON query with an offset and a size, turns each hit
 * into an AktResult for the result repeater and rebuilds the page links. The current page index
 * and the page total live in ViewState, and the other fields are set again on every request, so
 * Page_Load has to run before any handler.
 */
using Npgsql;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using System.IO;


namespace TL_connect_Edit
{
    public partial class SoegServitut : System.Web.UI.Page
    {
   
        /// <summary>
        /// Connection string, database kind and schema name, all read from configuration in
        /// Page_Load; CheckAPIkeyValidity needs them, so it only works after Page_Load has set
        /// them.
        /// </summary>
        private string cs;
        private string dbType;
        private string dbSchema;

        private string userName;
        /// <summary>
        /// API key from the query string or the session, or the text "Not set yet..." when neither
        /// has one; later checks test for that exact text.
        /// </summary>
        private string loadApiKey;
        /// <summary>
        /// Filled as a side effect of CheckAPIkeyValidity with the gid of the key row it read.
        /// </summary>
        private string loadKundeID;
        /// <summary>
        /// Search service address with the API key filled in, or "about:blank" when the key is
        /// missing or does not match; handlePaging appends the paging parameters to it and also
        /// checks whether it contains "phrase" to choose the query and response format.
        /// </summary>
        private string urlToInvoke;
        private string komKoder;
        /// <summary>
        /// Used only to work out the page count and first-page state under custom paging; the
        /// repeater itself is bound straight to the hit list.
        /// </summary>
        private readonly PagedDataSource _pgsource = new PagedDataSource();
        private int _firstIndex;
        private int _lastIndex;
        /// <summary>
        /// Hits per request and per page, 20 unless PaginationPageSize is configured; it sets both
        /// the size parameter and the fromidx offset of each search.
        /// </summary>
        private int _pageSize = 20;
        /// <summary>
        /// Copied from the checkboxes at the start of the handlers, since each request gets a new
        /// page object and these fields do not carry over.
        /// </summary>
        private bool _exact;
        private bool _allkommuner;

        // Dict to convert from komcode to name run when load_page
        Dictionary<string, string> kommuneDict = new Dictionary<string, string>();
        /// <summary>
        /// Readable names of the configured municipality codes joined with ", ", built in Page_Load
        /// and used in the result heading.
        /// </summary>
        public string kommuneStr = "";

        /// <summary>
        /// Read-only view of one search hit for data binding; each property turns a raw hit value
        /// into display text, an HTML fragment or a link.
        /// </summary>
        class AktResult
        {
            /// <summary>
            /// Code-to-name map handed over from the page, read only by Komkode.
            /// </summary>
            private readonly Dictionary<string, string> _kommuneDict;
            private readonly int _counter;
            private readonly string _id;
            private readonly string _index;
            private readonly string _score;
            private readonly string _content;
            private readonly string _akt;
            /// <summary>
            /// Zero-based page number in the scanned document, held as text; Page and Link add one
            /// to show it, and Link leaves out the page anchor when the number is below zero.
            /// </summary>
            private readonly string _page;
            private readonly string[] _komkode;
            private readonly string _type;
            private readonly int _indexno;
            private readonly string _dokument;
            private readonly string _kategori;
            private readonly string _underkategori;
            /// <summary>
            /// True when the hit had no akt value; it decides the icon, the tooltip, the link
            /// target and whether the title and category rows are shown.
            /// </summary>
            private readonly bool _isServitut;

            public AktResult(Dictionary<string, string> kommuneDict, int counter, string id, string index, string score,
                string content, string akt, string page, string[] komkode, string type, int indexno, string dokument, string kategori, string underkategori, bool IsServitut)
            {
                _kommuneDict = kommuneDict;
                _counter = counter;
                _id = id;
                _index = index;
                _score = score;
                _content = content;
                _akt = akt;
                _page = page;
                _komkode = komkode;
                _type = type;
                _indexno = indexno;
                _dokument = dokument;
                _kategori = kategori;
                _underkategori = underkategori;
                _isServitut = IsServitut;
            }

            public int Counter
            {
                get { return _counter; }
            }

            public string Id
            {
                get { return _id; }
            }

            public string Index
            {
                get { return _index; }
            }

            public string Score
            {
                get
                {
                    // The point is turned into a comma before parsing. A score of 12.4 is above 10
                    // but not above 15, so the text reads "Søgekvalitet: mellem (12)"; Math.Round
                    // rounds halves to even, so 12.5 also shows as 12.
                    var score = Double.Parse(_score.Replace('.', ','));
                    string quality = "Søgekvalitet: ";
                    if (score > 15) quality += "god";
                    else if (score > 10) quality += "mellem";
                    else quality += "dårlig";
                    return quality + " (" + Math.Round(score).ToString() + ")";
                }
            }
            public string Content
            {
                // HTML-encodes the highlighted text and then turns only the encoded em tags back
                // into b tags, so any other markup in the hit text is shown as plain text.
                get { return HttpUtility.HtmlEncode(_content).Replace("&lt;em&gt;", "<b>").Replace("&lt;/em&gt;", "</b>"); }
            }
            public string Akt
            {
                get { return _akt; }
            }
            public string Komkode
            {
                get
                {
                    string kommuneNavn = null;
                    string kommuneNavne = null;
                    if (_komkode != null)
                    {
                      // Codes missing from the map are skipped, and the names already start with a
                      // space. Example: codes 101 and 147 give "Forekomst i  København,
                      // Frederiksberg kommuner.", while a list in which no code is known gives
                      // "Ingen lokation fundet".
                      foreach (string komKode in _komkode)
                      {
                          if (_kommuneDict.TryGetValue(komKode, out kommuneNavn))
                          {
                            kommuneNavne = kommuneNavne == null ? kommuneNavn : kommuneNavne + ", " + kommuneNavn;
                          }
                      }
                    }

                    // The plural follows the number of codes, not the number of names found, so
                    // two codes with only one known name still end in "kommuner.".
                    return kommuneNavne == null ? "Ingen lokation fundet" : "Forekomst i " + (kommuneNavne + (_komkode != null && _komkode.Length > 1 ? " kommuner." : " kommune."));
                }
            }
            public string Type
            {
                get { return _type; }
            }

            public string Indexno
            {
                get { return _indexno.ToString(); }
            }

            public string SearchTypeImageURL
            {
                get
                {
                    // Returns an icon name rather than an address: gavel for servitut hits and
                    // scan for scanned ones.
                    if (_isServitut)
                    {
                        return "gavel";
                    }
                    else
                    {
                        return "scan";
                    }
                }
            }

            public string SearchTypeTooltip
            {
                get
                {
                    if (_isServitut)
                    {
                        return "Resultat findes i digital servitut";
                    }
                    else
                    {
                        return "Resultat findes i skannet akt";
                    }
                }
            }
            public string Dokument
            {
                get 
                {
                    // The returned text closes one table cell and opens the next, so the
                    // template's row gets the label in one cell and the encoded title in the
                    // other; non-servitut hits and empty titles give an empty string, so nothing
                    // is added to the row.
                    if (_isServitut)
                    {
                        if (_dokument != null && _dokument.Length > 0)
                        {
                            return "Titel:</td><td>" + HttpUtility.HtmlEncode(_dokument);
                        }
                        else
                        {
                            return string.Empty;
                        }
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }
            
            public string Kategori
            {
                get 
                {
                    // Kategori and Underkategori follow the same cell-splitting pattern as
                    // Dokument, each with its own label and only for servitut hits with a
                    // non-empty value.
                    if (_isServitut)
                    {
                        if (_kategori != null && _kategori.Length > 0)
                        {
                            return "Kategori:</td><td>" + HttpUtility.HtmlEncode(_kategori);
                        }
                        else
                        {
                            return string.Empty;
                        }
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }

            public string Underkategori
            {
                get 
                {
                    if (_isServitut)
                    {
                        if (_underkategori != null && _underkategori.Length > 0)
                        {
                            return "Underkategori:</td><td>" + HttpUtility.HtmlEncode(_underkategori);
                        }
                        else
                        {
                            return string.Empty;
                        }
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }

            public string IsServitut
            {
                get { return _isServitut.ToString(); }
            }

            public string Page
            {
                // Example: a stored page "0" shows as "Side: 1"; servitut hits have no page and
                // show nothing here.
                get { return _isServitut ? String.Empty : "Side: " + (Convert.ToInt32(_page) + 1).ToString(); }
            }

            public string Link
            {
                get
                {
                    // A hit with an empty akt links to "about:blank". Servitut hits link to the
                    // declaration export by hit id, and scanned hits link to the akt export by akt
                    // number with a one-based "#page=" anchor, so stored page 3 gives "#page=4".
                    if (_akt != "")
                    {
                        string returnLink;
                      if (_isServitut)
                      {
                          returnLink = "https://servitut-api.example/TLAPI/v1/export/deklaration/" + _id;
                      }
                      else
                      {
                          returnLink = "https://servitut-api.example/TLAPI/v1/export/akt/" + _akt;
                          if (Convert.ToInt32(_page) > -1)
                          {
                              returnLink += "#page=" + (Convert.ToInt32(_page) + 1).ToString();
                          }
                      }
                      return returnLink;
                    }
                    else
                    {
                        return "about:blank";
                    }
                }
            }
        }

        /// <summary>
        /// Zero-based page index kept in ViewState so it survives postbacks, and 0 before the first
        /// search; the paging buttons change it and then call handlePaging, which turns it into the
        /// request offset.
        /// </summary>
        private int CurrentPage
        {
            get
            {
                if (ViewState["CurrentPage"] == null)
                    return 0;
                return (int) ViewState["CurrentPage"];
            }
            set { ViewState["CurrentPage"] = value; }
        }

        /// <summary>
        /// Builds the code-to-name map anew on every request, since the page object and its fields
        /// last for one request only; the -99 entry is the default code that handlePaging gives to
        /// hits without any municipality code. It then reads the configuration, the permissions,
        /// the API key and the document id, in that order, before any click handler runs.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            //setup mapping dict fromm kommunekode to kommunenavn
            kommuneDict.Add("-99"," Ingen");
            kommuneDict.Add("101"," København");
            kommuneDict.Add("147"," Frederiksberg");
            kommuneDict.Add("151"," Ballerup");
            kommuneDict.Add("153"," Brøndby");
            kommuneDict.Add("155"," Dragør");
            kommuneDict.Add("157"," Gentofte");
            kommuneDict.Add("159"," Gladsaxe");
            kommuneDict.Add("161"," Glostrup");
            kommuneDict.Add("163"," Herlev");
            kommuneDict.Add("165"," Albertslund");
            kommuneDict.Add("167"," Hvidovre");
            kommuneDict.Add("169"," Høje-Taastrup");
            kommuneDict.Add("173"," Lyngby-Taarbæk");
            kommuneDict.Add("175"," Rødovre");
            kommuneDict.Add("183"," Ishøj");
            kommuneDict.Add("185"," Tårnby");
            kommuneDict.Add("187"," Vallensbæk");
            kommuneDict.Add("190"," Furesø");
            kommuneDict.Add("201"," Allerød");
            kommuneDict.Add("210"," Fredensborg");
            kommuneDict.Add("217"," Helsingør");
            kommuneDict.Add("219"," Hillerød");
            kommuneDict.Add("223"," Hørsholm");
            kommuneDict.Add("230"," Rudersdal");
            kommuneDict.Add("240"," Egedal");
            kommuneDict.Add("250"," Frederikssund");
            kommuneDict.Add("253"," Greve");
            kommuneDict.Add("259"," Køge");
            kommuneDict.Add("260"," Halsnæs");
            kommuneDict.Add("265"," Roskilde");
            kommuneDict.Add("269"," Solrød");
            kommuneDict.Add("270"," Gribskov");
            kommuneDict.Add("306"," Odsherred");
            kommuneDict.Add("316"," Holbæk");
            kommuneDict.Add("320"," Faxe");
            kommuneDict.Add("326"," Kalundborg");
            kommuneDict.Add("329"," Ringsted");
            kommuneDict.Add("330"," Slagelse");
            kommuneDict.Add("336"," Stevns");
            kommuneDict.Add("340"," Sorø");
            kommuneDict.Add("350"," Lejre");
            kommuneDict.Add("360"," Lolland");
            kommuneDict.Add("370"," Næstved");
            kommuneDict.Add("376"," Guldborgsund");
            kommuneDict.Add("390"," Vordingborg");
            kommuneDict.Add("400"," Bornholm");
            kommuneDict.Add("410"," Middelfart");
            kommuneDict.Add("411"," Christiansø");
            kommuneDict.Add("420"," Assens");
            kommuneDict.Add("430"," Faaborg-Midtfyn");
            kommuneDict.Add("440"," Kerteminde");
            kommuneDict.Add("450"," Nyborg");
            kommuneDict.Add("461"," Odense");
            kommuneDict.Add("479"," Svendborg");
            kommuneDict.Add("480"," Nordfyns");
            kommuneDict.Add("482"," Langeland");
            kommuneDict.Add("492"," Ærø");
            kommuneDict.Add("510"," Haderslev");
            kommuneDict.Add("530"," Billund");
            kommuneDict.Add("540"," Sønderborg");
            kommuneDict.Add("550"," Tønder");
            kommuneDict.Add("561"," Esbjerg");
            kommuneDict.Add("563"," Fanø");
            kommuneDict.Add("573"," Varde");
            kommuneDict.Add("575"," Vejen");
            kommuneDict.Add("580"," Aabenraa");
            kommuneDict.Add("607"," Fredericia");
            kommuneDict.Add("615"," Horsens");
            kommuneDict.Add("621"," Kolding");
            kommuneDict.Add("630"," Vejle");
            kommuneDict.Add("657"," Herning");
            kommuneDict.Add("661"," Holstebro");
            kommuneDict.Add("665"," Lemvig");
            kommuneDict.Add("671"," Struer");
            kommuneDict.Add("706"," Syddjurs");
            kommuneDict.Add("707"," Norddjurs");
            kommuneDict.Add("710"," Favrskov");
            kommuneDict.Add("727"," Odder");
            kommuneDict.Add("730"," Randers");
            kommuneDict.Add("740"," Silkeborg");
            kommuneDict.Add("741"," Samsø");
            kommuneDict.Add("746"," Skanderborg");
            kommuneDict.Add("751"," Aarhus");
            kommuneDict.Add("756"," Ikast-Brande");
            kommuneDict.Add("760"," Ringkøbing-Skjern");
            kommuneDict.Add("766"," Hedensted");
            kommuneDict.Add("773"," Morsø");
            kommuneDict.Add("779"," Skive");
            kommuneDict.Add("787"," Thisted");
            kommuneDict.Add("791"," Viborg");
            kommuneDict.Add("810"," Brønderslev");
            kommuneDict.Add("813"," Frederikshavn");
            kommuneDict.Add("820"," Vesthimmerlands");
            kommuneDict.Add("825"," Læsø");
            kommuneDict.Add("840"," Rebild");
            kommuneDict.Add("846"," Mariagerfjord");
            kommuneDict.Add("849"," Jammerbugt");
            kommuneDict.Add("851"," Aalborg");
            kommuneDict.Add("860"," Hjørring");
            // Get connectionstrings and schema
            dbType = ConfigurationManager.AppSettings["dbType"];
            dbSchema = ConfigurationManager.AppSettings["dbSchema"];

            // Any dbType other than postgres or sqlserver stops Page_Load here, so the search URL,
            // the municipality text and the access settings are not set for this request.
            if (dbType == "postgres")
            {
                cs = ConfigurationManager.ConnectionStrings["tlConnectStringPostgres"].ConnectionString;
            }
            else if (dbType == "sqlserver")
            {
                cs = ConfigurationManager.ConnectionStrings["tlConnectStringSQLserver"].ConnectionString;
            }
            else return;

            if (ConfigurationManager.AppSettings["PaginationPageSize"] != null)
            {
                Int32.TryParse(ConfigurationManager.AppSettings["PaginationPageSize"], out _pageSize);
            }

            // searchpermissions is a comma-separated list of user or group names, and without it
            // every user may search; entries are split as written and not trimmed, so they must
            // have no spaces around the commas.
            if (ConfigurationManager.AppSettings["searchpermissions"] != null)
            {
                var res = hasAccess(ConfigurationManager.AppSettings["searchpermissions"].Split(','));
                btnSearchServitut.Visible = res;
                lblSearchNotPermitted.Visible = !res;
                txtSearchServitut.Enabled = res;
                txtSearchServitut.ReadOnly = !res;
            }
            else
            {
                btnSearchServitut.Visible = true;
                lblSearchNotPermitted.Visible = false;
            }

            //get username from Active directory
            userName = "...";

            var username = "";
            GetUsername(out username);

            // Is the key being passed as querystring param?
            string dokID = Request.QueryString["dokID"];
            // The query string wins and is saved in the session; later requests without it reuse
            // the session value, and with neither the text "Not set yet..." is used, which hides
            // the edit tab on the first load.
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
                Session["loadDokID"] = dokID;
            }

            // Has api key been passed via url
            loadApiKey = Request.QueryString["apikey"];
            // Same order as for dokID: query string first, then the session, then the "Not set
            // yet..." text.
            if (loadApiKey == null)
            {
                // is sessions value set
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
            
            // With a missing key or one that differs from the stored key, the search URL is
            // "about:blank" and no municipality filter is set up.
            if (loadApiKey == "Not set yet..." || CheckAPIkeyValidity(loadApiKey) == false){
               urlToInvoke = "about:blank";
               komKoder = "";
            }
            else
            {
              urlToInvoke = ConfigurationManager.AppSettings["searchURL"];
              // The configured searchURL is a format string whose {0} placeholder takes the
              // escaped key.
              urlToInvoke = String.Format(urlToInvoke, Uri.EscapeDataString(loadApiKey));
              
              komKoder = ConfigurationManager.AppSettings["komkode"];
              if (komKoder != null && komKoder.Length > 0)
              {
                  kommuneOption.Enabled = true;
                  string [] kommunekodearray = komKoder.Split(',');
                  // Unknown codes add no name but still get a separator once the text has started.
                  // Example: "101, 999" gives " København, " and "999,101" gives " København"; the
                  // text stays empty only when no code is known, and then the exception stops the
                  // page.
                  foreach (string komkode in kommunekodearray)
                  {
                    string returnValue;
                    kommuneDict.TryGetValue(komkode.Trim(), out returnValue);
                  
                    kommuneStr += (kommuneStr.Length > 0 ? ", " : String.Empty);
                    kommuneStr += returnValue;
                  }
                  if (kommuneStr == string.Empty)
                  {
                    throw new Exception("Parameter: komkode, er angivet med forkerte værdier i web.config. De korrekte værdier er kommunekoder angivet som tal.");
                  }
              }
              else
              {
                  // Without configured codes the only choice is the whole register, so the
                  // all-municipalities box is forced on and locked.
                  kommuneOption.Enabled = false;
                  kommuneOption.Checked = true;
              }
            }
            
            // only run when called first time
            if (!Page.IsPostBack)
            {
                // Only on the first request: a bad key hides the admin and search tabs and hands
                // the request to MissingApiKey.aspx, and Server.Transfer does not come back to
                // this method. This checks the key a second time, with its own database read.
                if (CheckAPIkeyValidity(loadApiKey) == false)
                { 
                    Master.FindControl("tab2Admin").Visible = false;
                    Master.FindControl("tab2Search").Visible = false;
                    Server.Transfer("~/MissingApiKey.aspx");
                }

                if (dokID == "Not set yet...")
                { 
                    Master.FindControl("tab2Edit").Visible = false;
                }
            }
        }

        private bool GetUsername(out string uName)
        {
            //first get the current windows user name
            string userName = HttpContext.Current.User.Identity.Name;
            if (userName != string.Empty)
            {
                uName = userName.Substring(userName.LastIndexOf("\\") + 1);
                return true;
            }
            else
            {
                uName = "";
                return false;
            }
        }
      
        /// <summary>
        /// Grants access when the bare user name, or the bare name of any of the user's Windows
        /// groups, is in the list, ignoring case. The cast needs Windows authentication, since it
        /// throws for any other identity type, and groups whose translation to an account name
        /// fails are skipped.
        /// </summary>
        private bool hasAccess(string[] usersandgroups)
        {
            //first get the current windows user name
            string userName = HttpContext.Current.User.Identity.Name.ToLower();
            string searchname = userName.Substring(userName.LastIndexOf("\\") + 1);
            
            //check the username is what we are looking for
            if (usersandgroups.Contains(searchname, StringComparer.OrdinalIgnoreCase))
            {
                return true;
            }
            else
            {        
                // cast Identity as a WindowsIdentity
                System.Security.Principal.WindowsIdentity identity = (System.Security.Principal.WindowsIdentity)User.Identity;
                //check the IdenityReference Groups of that user
                if ((identity.Groups != null) && (identity.Groups.Count > 0))
                {
                    //loop through the groups the user belongs to
                    foreach (System.Security.Principal.IdentityReference group in identity.Groups)
                    {
                        try
                        {
                            // translate the IdentityReference to  NTAccount (includes <domain>\<group>)
                            string adminAccount = group.Translate(typeof(System.Security.Principal.NTAccount)).ToString();
                            searchname = adminAccount.Substring(adminAccount.LastIndexOf("\\") + 1);
                            if (usersandgroups.Contains(searchname, StringComparer.OrdinalIgnoreCase))
                            {
                                return true;
                            }
                        }
                        catch (Exception)
                        {
                            ; //A translation error occurred and may be ignored
                        }
                    }
                }
                //a match was not found, therefore the user has no access
            }
            return false;
        }

        protected void BtnSearchServitut_Click(object sender, EventArgs e)
        {
            // A new search always starts at page 0; the heading names either the whole register or
            // the configured municipalities, in the plural when kommuneStr contains a comma.
            CurrentPage = 0;
            _exact = exactOption.Checked;
            _allkommuner = kommuneOption.Checked;
            
            string labelText = "Resultat af søgning ";
            if (_allkommuner)
                labelText += "i hele tingbogen.";
            else
            {
              labelText += kommuneStr;
              labelText += kommuneStr.IndexOf(',') > -1 ? " kommuner." : " kommune.";
            }
            kommuneLabel.Text = labelText;

            handlePaging(sender, e);
        }
        
        protected void handlePaging(object sender, EventArgs e)
        {
          // Read again here because paging clicks reach this method without going through the
          // search click.
          _exact = exactOption.Checked;
          _allkommuner = kommuneOption.Checked;
          // An empty search box binds an empty list and shows the no-result panel without calling
          // the service.
          if (txtSearchServitut.Text == "")
          {
            ArrayList emptyList = new ArrayList();
            Repeater1.DataSource = emptyList;
            Repeater1.DataBind();
            if (emptyList.Count > 0)
            {
              divSearchResult.Visible = true;
              divSearchException.Visible = false;
              divSearchFail.Visible = false;
            }
            else
            {
              divSearchResult.Visible = false;
              divSearchException.Visible = false;
              divSearchFail.Visible = true;
            }

            return;
            }

            // The filter comes from configuration, not from the form. Splitting an empty string
            // gives one empty entry, so the empty case is set to null below, which picks the
            // unfiltered query.
            var kom_kode = _allkommuner ? string.Empty : ConfigurationManager.AppSettings["komkode"];
            var kommunekoder = kom_kode.Split(',');
            try
            {
                if (kom_kode == "")
                    kommunekoder = null;

                string data;
                // A phrase URL always sends PhraseQuery, even when a municipality filter is set;
                // otherwise the filter decides between TextQuery and KommuneQuery.
                if (urlToInvoke.Contains("phrase"))
                {
                  //Phrase search
                  var content = new PhraseQuery<string>(txtSearchServitut.Text);
                  data = JsonConvert.SerializeObject(content);
                }
                else if (kommunekoder == null)
                {
                  //All kommuner
                  var content = new TextQuery<string>(txtSearchServitut.Text);
                  data = JsonConvert.SerializeObject(content);
                }
                else
                {
                  // Including kommune search
                  var content = new KommuneQuery<string, string[]>(txtSearchServitut.Text, kommunekoder);
                  data = JsonConvert.SerializeObject(content);
                }
                var encoding = new UTF8Encoding();
                var postdata = encoding.GetBytes(data);

                // The configured URL must already have a query part, since these parameters are
                // joined with &. Example: CurrentPage 2 with page size 20 sends
                // fromidx=40&size=20.
                var searchURL = urlToInvoke + "&exact=" + _exact.ToString().ToLower() + "&fromidx=" + CurrentPage * _pageSize + "&size=" + _pageSize;
                var request = (HttpWebRequest) WebRequest.Create(searchURL);
                
                request.Method = "POST";
                request.ContentType = "application/json";
                request.ContentLength = postdata.Length;
                var newRequestStream = request.GetRequestStream();
                newRequestStream.Write(postdata, 0, postdata.Length);
                
                // Error statuses and network failures throw here and end in the catch below, which
                // shows the message.
                var resp = (HttpWebResponse) request.GetResponse();

                //set/redirect response stream if dumpfile is defined
                //temporaly use to to debug search result
                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["searchResultDumpFile"]))
                {
                  // When searchResultDumpFile is set, the raw answer is written to that file and
                  // the method returns without binding any results or changing the panels.
                  using (var fileStream = File.OpenWrite(ConfigurationManager.AppSettings["searchResultDumpFile"]))
                  {
                      resp.GetResponseStream().CopyTo(fileStream);
                      return;
                  }
                }
                
                var aktResultList = new ArrayList();
                int counter = 0;
                using (var reader = new StreamReader(resp.GetResponseStream()))
                {
                    var result = reader.ReadToEnd();

                  // iterate through response if searchtype = phase
                    if (urlToInvoke.Contains("phrase"))
                    {
                        // Phrase answers hold the hits under hits.hits, while other answers are a
                        // plain array of hits; in both cases each hit's highlight.content
                        // fragments are joined with spaces.
                        dynamic searchResult = JsonConvert.DeserializeObject(result);
                        int hitCounter = 0;
                        foreach (var h in searchResult["hits"]["hits"])
                        {
                            string highlight = string.Empty;
                            foreach (var hg in h["highlight"].content)
                                highlight += hg + " ";
                            // hitCounter and counter both run from 1 for each answer, so the
                            // numbering starts over on every page. A hit counts as servitut when
                            // _source has no akt, and in this branch a missing komkode stays null
                            // and shows as "Ingen lokation fundet".
                            aktResultList.Add(new AktResult(kommuneDict, hitCounter += 1, (string) h["_id"], (string) h["_index"], (string) h["_score"],
                                    highlight, (string) h["_source"]["akt"], (string) h["_source"]["page"],
                                    (string[]) h["_source"]["komkode"]?.ToObject<string[]>(),
                                    (string) h["_type"], counter += 1,
                                    (string) h["_source"]["overskrift"],
                                    (string) h["_source"]["kategori"],
                                    (string) h["_source"]["underkategori"],
                                    h["_source"]["akt"] == null));
                        }
                    }
                    else
                    {
                        dynamic searchResult = JsonConvert.DeserializeObject(result);
                        int hitCounter = 0;
                        foreach (var h in searchResult)
                        {
                            string highlight = string.Empty;
                            foreach (var hg in h["highlight"].content)
                                highlight += hg + " ";
                            // Here a missing komkode becomes -99, which shows as Ingen, and a
                            // missing akt falls back to datolbnr for display and linking, while
                            // the servitut flag still tests the original akt.
                            string[] default_komkode = { "-99" };
                            string akt = (string)h["_source"]["akt"];
                            if (akt == null)
                                akt = (string)h["_source"]["datolbnr"];
                            aktResultList.Add(new AktResult(kommuneDict, hitCounter += 1, (string)h["_id"], (string)h["_index"], (string)h["_score"],
                                    highlight, akt, (string)h["_source"]["page"],
                                    (h["_source"]["komkode"] == null ? default_komkode : (string[])h["_source"]["komkode"].ToObject<string[]>()),
                                    (string)h["_type"], counter += 1,
                                    (string)h["_source"]["overskrift"],
                                    (string)h["_source"]["kategori"],
                                    (string)h["_source"]["underkategori"],
                                    h["_source"]["akt"] == null));
                        }
                    }
                }

                if (aktResultList.Count > 0)
                {
                    divSearchResult.Visible = true;
                    divSearchException.Visible = false;
                    divSearchFail.Visible = false;

                    _pgsource.DataSource = aktResultList;
                    _pgsource.AllowPaging = true;
                    _pgsource.PageSize = _pageSize;
                    // the service answers one page at a time: count the pages up to this one, and the next when this one is full
                    _pgsource.AllowCustomPaging = true;
                    _pgsource.VirtualCount = CurrentPage * _pageSize + aktResultList.Count + (aktResultList.Count == _pageSize ? 1 : 0);
                    _pgsource.CurrentPageIndex = CurrentPage;
                    // Example with size 20: a full first page gives 0 + 20 + 1 = 21, so PageCount
                    // is 2, and 13 hits on page 2 give 40 + 13 = 53, so PageCount is 3. The total
                    // is kept for BindPageNumbers and lbLast_Click, which on a later postback run
                    // before the paged source is filled.
                    ViewState["TotalPages"] = _pgsource.PageCount;
                    lblpage.Text = "Side " + (CurrentPage + 1);

                    lbPrevious.Enabled = !_pgsource.IsFirstPage;
                    lbFirst.Enabled = !_pgsource.IsFirstPage;


                    Repeater1.DataSource = aktResultList;
                    Repeater1.DataBind();
                    BindPageNumbers();
                }
                else
                {
                    divSearchResult.Visible = false;
                    divSearchException.Visible = false;
                    divSearchFail.Visible = true;
                }
            }
            catch (Exception ex)
            {
                // A failure while building, sending or reading the search shows its message in the
                // exception panel and hides the other two panels.
                divSearchResult.Visible = false;
                serverFailMessage.Text = ex.Message;
                divSearchException.Visible = true;
                divSearchFail.Visible = false;
            }
        }

        /// <summary>
        /// Builds a window of up to ten page links around CurrentPage, clipped to TotalPages.
        /// Example: CurrentPage 8 after a full page gives TotalPages 10, and the window 3 to 13
        /// goes past that, so it becomes 0 to 9 and links 1 to 10 are shown.
        /// </summary>
        private void BindPageNumbers()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("PageIndex"); //Start from 0
            dt.Columns.Add("PageText"); //Start from 1

            _firstIndex = CurrentPage - 5;
            if (CurrentPage > 5)
                _lastIndex = CurrentPage + 5;
            else
                _lastIndex = 10;

            if (_lastIndex > Convert.ToInt32(ViewState["TotalPages"]))
            {
                _lastIndex = Convert.ToInt32(ViewState["TotalPages"]);
                _firstIndex = _lastIndex - 10;
            }

            if (_firstIndex < 0)
                _firstIndex = 0;

            for (int i = _firstIndex; i < _lastIndex; i++)
            {
                DataRow dr = dt.NewRow();
                dr[0] = i;
                dr[1] = i + 1;
                dt.Rows.Add(dr);
            }

            rptPaging.DataSource = dt;
            rptPaging.DataBind();
        }

        protected void lbFirst_Click(object sender, EventArgs e)
        {
            CurrentPage = 0;
            handlePaging(sender, e);
        }

        protected void lbLast_Click(object sender, EventArgs e)
        {
            // TotalPages comes from the virtual count, so this goes at most one page past the last
            // page fetched, not to the final page of all hits.
            CurrentPage = (Convert.ToInt32(ViewState["TotalPages"]) - 1);
            handlePaging(sender, e);
        }

        protected void lbPrevious_Click(object sender, EventArgs e)
        {
            // Only reachable from the second page on, since handlePaging disables this button on
            // the first page.
            CurrentPage -= 1;
            handlePaging(sender, e);
        }

        protected void lbNext_Click(object sender, EventArgs e)
        {
            // When the service returns no hits for the new offset, handlePaging shows the
            // no-result panel.
            CurrentPage += 1;
            handlePaging(sender, e);
        }

        protected void rptPaging_ItemCommand(object source, DataListCommandEventArgs e)
        {
            if (e.CommandName.Equals("newPage"))
            {
                // The command argument is read as the zero-based page index of the clicked link.
                CurrentPage = Convert.ToInt32(e.CommandArgument.ToString());
                handlePaging(null, e);
            }
        }

        protected void rptPaging_ItemDataBound(object sender, DataListItemEventArgs e)
        {
            LinkButton lnkPage = (LinkButton) e.Item.FindControl("lbPaging");
            // Compares as text, so only the link whose argument equals the current index is
            // disabled and highlighted, and the others keep their defaults.
            if (lnkPage.CommandArgument != CurrentPage.ToString()) return;
            lnkPage.Enabled = false;
            lnkPage.BackColor =
            System.Drawing.Color.FromName("#00FF00");
        }

        /// <summary>
        /// Reads the first row of the apikey table in the configured schema, keeps its gid in
        /// loadKundeID and compares the stored key with the given one exactly, case included. A new
        /// connection is opened for each call, and the Postgres query casts gid to text so that
        /// GetString can read it.
        /// </summary>
        private bool CheckAPIkeyValidity(string KeyToValidate)
        {
            string loadKey = "";
            loadKundeID = "";
            if (dbType == "postgres")
            {
                 using (var con = new NpgsqlConnection(cs))
                 {
                     con.Open();

                     // querystring
                     string stm = $"SELECT apikey, gid::text FROM {dbSchema}.apikey LIMIT 1";
                     using (var cmd = new NpgsqlCommand(stm, con))
                     {
                       using (NpgsqlDataReader reader = cmd.ExecuteReader())
                       {
                           if (reader.HasRows)
                           {
                               while (reader.Read())
                               {
                                   loadKey = reader.GetString(0);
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
                 }
            }
            else if (dbType == "sqlserver")
            {
                 using (SqlConnection con = new SqlConnection(cs))
                 {
                     con.Open();
                     // querystring
                     string stm = $"SELECT top(1) apikey, gid FROM {dbSchema}.apikey";
  
                     using (SqlCommand cmd = new SqlCommand(stm, con))
                     {
                       using (SqlDataReader reader = cmd.ExecuteReader())
                       {
                           if (reader.HasRows)
                           {
                               while (reader.Read())
                               {
                                   loadKey = reader.GetString(0);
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
                 }
            }
            return loadKey == KeyToValidate;
        }
    }
}
