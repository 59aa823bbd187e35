namespace TL_connect_Edit
{
    public partial class Admin
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;

        protected global::System.Web.UI.WebControls.ListBox lstKategori;

        protected global::System.Web.UI.WebControls.TextBox txtKat;

        protected global::System.Web.UI.WebControls.Button btnKatNy;

        protected global::System.Web.UI.WebControls.Button btnKatSlet;

        protected global::System.Web.UI.WebControls.ListBox lstSubKategori;

        protected global::System.Web.UI.WebControls.TextBox txtSubKat;

        protected global::System.Web.UI.WebControls.Button btnSubKatNy;

        protected global::System.Web.UI.WebControls.Button btnSubKatSlet;

        protected global::System.Web.UI.WebControls.ListBox lstSoegeOrd;

        protected global::System.Web.UI.WebControls.TextBox txtSoegeOrd;

        protected global::System.Web.UI.WebControls.Button btnSoegeOrdNy;

        protected global::System.Web.UI.WebControls.Button btnSoegeOrdSlet;

        protected global::System.Web.UI.UpdatePanel UpdatePanel2;

        protected global::System.Web.UI.HtmlControls.HtmlInputText txtEndpoint;

        protected global::System.Web.UI.WebControls.TextBox txtAPIkey;

        protected global::System.Web.UI.WebControls.Button btnAPIkey;
    }
}
