namespace TL_connect_Edit
{
    public partial class _Default
    {
        protected global::System.Web.UI.WebControls.Label lblUser;

        protected global::System.Web.UI.WebControls.Label lblErr;

        protected global::System.Web.UI.WebControls.Label lblFejl;

        protected global::System.Web.UI.WebControls.Label lblSidstRettet;

        protected global::System.Web.UI.WebControls.Label lblSaveNotPermitted;

        protected global::System.Web.UI.WebControls.TextBox txtUser;

        protected global::System.Web.UI.WebControls.TextBox txtGid;

        protected global::System.Web.UI.WebControls.TextBox txtDokID;

        protected global::System.Web.UI.WebControls.TextBox txtServitutTekst;

        protected global::System.Web.UI.WebControls.TextBox txtAkt;

        protected global::System.Web.UI.WebControls.TextBox TextBoxAkt;

        protected global::System.Web.UI.WebControls.TextBox txtPaataleCVR;

        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfdPaataleCVR;

        protected global::System.Web.UI.WebControls.TextBox txtPaataleTekst;

        protected global::System.Web.UI.WebControls.TextBox txtNoter;

        protected global::System.Web.UI.WebControls.TextBox txtFraSide;

        protected global::System.Web.UI.WebControls.TextBox txtTilSide;

        protected global::System.Web.UI.WebControls.TextBox txtOprettet;

        protected global::System.Web.UI.HtmlControls.HtmlAnchor lblOpenAkt2;

        protected global::System.Web.UI.WebControls.Button btnSave;

        protected global::System.Web.UI.WebControls.Table historik;
    }
}
