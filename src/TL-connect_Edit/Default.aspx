<%@ Page Title="Rediger servitut" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="TL_connect_Edit._Default" %>
<asp:Content ID="BodyContent" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Rediger servitut</h2>
    <asp:Label ID="lblErr" runat="server" Visible="false" ForeColor="Red" Text="Servitutten findes ikke i tingbogen." />
    <p><a id="lblOpenAkt2" runat="server" target="_blank"></a></p>
    <table>
        <tr><td>Gid</td><td><asp:TextBox ID="txtGid" runat="server" /></td></tr>
        <tr><td>DokID</td><td><asp:TextBox ID="txtDokID" runat="server" Width="300" /></td></tr>
        <tr><td>Servitut</td><td><asp:TextBox ID="txtServitutTekst" runat="server" TextMode="MultiLine" Rows="3" Width="500" /></td></tr>
        <tr><td>Akt</td><td><asp:TextBox ID="txtAkt" runat="server" Width="500" /><asp:TextBox ID="TextBoxAkt" runat="server" Visible="false" /></td></tr>
        <tr><td>Påtaleberettiget CVR</td><td><asp:TextBox ID="txtPaataleCVR" runat="server" />
            <asp:RequiredFieldValidator ID="rfdPaataleCVR" runat="server" ControlToValidate="txtPaataleCVR" ForeColor="Red" ErrorMessage="Udfyld påtaleberettigets CVR-nummer" /></td></tr>
        <tr><td>Påtaleberettiget</td><td><asp:TextBox ID="txtPaataleTekst" runat="server" Width="500" /></td></tr>
        <tr><td>Noter</td><td><asp:TextBox ID="txtNoter" runat="server" TextMode="MultiLine" Rows="6" Width="500" /></td></tr>
        <tr><td>Fra side</td><td><asp:TextBox ID="txtFraSide" runat="server" /></td></tr>
        <tr><td>Til side</td><td><asp:TextBox ID="txtTilSide" runat="server" /></td></tr>
        <tr><td><asp:Label ID="lblUser" runat="server" Text="Bruger" Visible="false" /></td><td><asp:TextBox ID="txtUser" runat="server" Visible="false" /></td></tr>
        <tr><td>Oprettet</td><td><asp:TextBox ID="txtOprettet" runat="server" /></td></tr>
    </table>
    <asp:Label ID="lblFejl" runat="server" Visible="false" />
    <asp:Button ID="btnSave" runat="server" Text="Gem" OnClick="BtnSave_Click" />
    <asp:Label ID="lblSaveNotPermitted" runat="server" Visible="false" Text="Du har ikke rettigheder til at gemme." />
    <p><asp:Label ID="lblSidstRettet" runat="server" /></p>
    <h3>Historik</h3>
    <asp:Table ID="historik" runat="server" Width="100%" />
</asp:Content>
