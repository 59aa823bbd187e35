<%@ Page Title="Om" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="About.aspx.cs" Inherits="TL_connect_Edit.About" %>
<asp:Content ID="BodyContent" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Om TL-connect Edit</h2>
    <p>TL-connect Edit gemmer kommunens noter til servitutter fra tingbogen og søger i servitutterne gennem TLAPI.</p>
</asp:Content>
