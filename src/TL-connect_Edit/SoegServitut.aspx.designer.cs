namespace TL_connect_Edit
{
    public partial class SoegServitut
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel3;

        protected global::System.Web.UI.WebControls.TextBox txtSearchServitut;

        protected global::System.Web.UI.WebControls.Button btnSearchServitut;

        protected global::System.Web.UI.WebControls.Label lblSearchNotPermitted;

        protected global::System.Web.UI.WebControls.CheckBox exactOption;

        protected global::System.Web.UI.WebControls.CheckBox kommuneOption;

        protected global::System.Web.UI.WebControls.Panel divSearchResult;

        protected global::System.Web.UI.WebControls.Label kommuneLabel;

        protected global::System.Web.UI.UpdatePanel pnlServitutter;

        protected global::System.Web.UI.WebControls.LinkButton lbFirst;

        protected global::System.Web.UI.WebControls.LinkButton lbPrevious;

        protected global::System.Web.UI.WebControls.DataList rptPaging;

        protected global::System.Web.UI.WebControls.Label lblpage;

        protected global::System.Web.UI.WebControls.LinkButton lbNext;

        protected global::System.Web.UI.WebControls.LinkButton lbLast;

        protected global::System.Web.UI.WebControls.Repeater Repeater1;

        protected global::System.Web.UI.WebControls.Panel divSearchFail;

        protected global::System.Web.UI.WebControls.Panel divSearchException;

        protected global::System.Web.UI.WebControls.Label serverFailMessage;
    }
}
