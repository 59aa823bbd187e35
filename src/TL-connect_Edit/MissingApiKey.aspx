<%@ Page Title="Mangler API-nøgle" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="MissingApiKey.aspx.cs" Inherits="TL_connect_Edit.MissingApiKey" %>
<asp:Content ID="BodyContent" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Mangler API-nøgle eller dokID</h2>
    <p>Siden skal åbnes med en gyldig API-nøgle og et dokID, fx Default.aspx?dokID=...&amp;apikey=...</p>
</asp:Content>
