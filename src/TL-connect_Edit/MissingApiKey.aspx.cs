/*
 * Page with an empty load handler, so it shows only its markup and runs no server-side logic.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Npgsql;

namespace TL_connect_Edit
{
    public class MissingApiKey : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
