<%@ Page Title="Administration" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="Admin.aspx.cs" Inherits="TL_connect_Edit.Admin" %>
<asp:Content ID="BodyContent" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Administration</h2>
    <asp:UpdatePanel ID="UpdatePanel1" runat="server">
        <ContentTemplate>
            <table>
                <tr><th>Kategori</th><th>Underkategori</th><th>Søgeord</th></tr>
                <tr>
                    <td><asp:ListBox ID="lstKategori" runat="server" Rows="10" Width="200" AutoPostBack="true" OnSelectedIndexChanged="LstKategori_SelectedIndexChanged" /></td>
                    <td><asp:ListBox ID="lstSubKategori" runat="server" Rows="10" Width="200" AutoPostBack="true" OnSelectedIndexChanged="LstSubKategori_SelectedIndexChanged" /></td>
                    <td><asp:ListBox ID="lstSoegeOrd" runat="server" Rows="10" Width="200" AutoPostBack="true" OnSelectedIndexChanged="LstSoegeOrd_SelectedIndexChanged" /></td>
                </tr>
                <tr>
                    <td><asp:TextBox ID="txtKat" runat="server" Width="200" /></td>
                    <td><asp:TextBox ID="txtSubKat" runat="server" Width="200" /></td>
                    <td><asp:TextBox ID="txtSoegeOrd" runat="server" Width="200" /></td>
                </tr>
                <tr>
                    <td><asp:Button ID="btnKatNy" runat="server" Text="Ny" OnClick="BtnKatNy_Click" /> <asp:Button ID="btnKatSlet" runat="server" Text="Slet" OnClick="BtnKatSlet_Click" /></td>
                    <td><asp:Button ID="btnSubKatNy" runat="server" Text="Ny" OnClick="BtnSubKatNy_Click" /> <asp:Button ID="btnSubKatSlet" runat="server" Text="Slet" OnClick="BtnSubKatSlet_Click" /></td>
                    <td><asp:Button ID="btnSoegeOrdNy" runat="server" Text="Ny" OnClick="BtnSoegeOrdNy_Click" /> <asp:Button ID="btnSoegeOrdSlet" runat="server" Text="Slet" OnClick="BtnSoegeOrdSlet_Click" /></td>
                </tr>
            </table>
        </ContentTemplate>
    </asp:UpdatePanel>
    <h3>TLAPI</h3>
    <asp:UpdatePanel ID="UpdatePanel2" runat="server">
        <ContentTemplate>
            <p>Endpoint: <input type="text" id="txtEndpoint" runat="server" readonly="readonly" size="60" /></p>
            <p>API-nøgle: <asp:TextBox ID="txtAPIkey" runat="server" ReadOnly="true" Width="300" />
                <asp:Button ID="btnAPIkey" runat="server" Text="Ny API-nøgle" OnClick="BtnAPIkey_Click" /></p>
        </ContentTemplate>
    </asp:UpdatePanel>
</asp:Content>
