<%@ Page Title="Søg i servitutter" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="SoegServitut.aspx.cs" Inherits="TL_connect_Edit.SoegServitut" %>
<asp:Content ID="BodyContent" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Søg i servitutter</h2>
    <asp:UpdatePanel ID="UpdatePanel3" runat="server">
        <ContentTemplate>
            <asp:TextBox ID="txtSearchServitut" runat="server" Width="400" />
            <asp:Button ID="btnSearchServitut" runat="server" Text="Søg" OnClick="BtnSearchServitut_Click" />
            <asp:Label ID="lblSearchNotPermitted" runat="server" Visible="false" Text="Du har ikke rettigheder til at søge." />
            <br />
            <asp:CheckBox ID="exactOption" runat="server" Text="Kun hele ord (eksakt søgning)" />
            <asp:CheckBox ID="kommuneOption" runat="server" Text="Søg i hele tingbogen" />
            <asp:Panel ID="divSearchResult" runat="server" Visible="false">
                <h3><asp:Label ID="kommuneLabel" runat="server" /></h3>
                <asp:UpdatePanel ID="pnlServitutter" runat="server">
                    <ContentTemplate>
                        <asp:LinkButton ID="lbFirst" runat="server" Text="Første" OnClick="lbFirst_Click" />
                        <asp:LinkButton ID="lbPrevious" runat="server" Text="Forrige" OnClick="lbPrevious_Click" />
                        <asp:DataList ID="rptPaging" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow"
                            OnItemCommand="rptPaging_ItemCommand" OnItemDataBound="rptPaging_ItemDataBound">
                            <ItemTemplate>
                                <asp:LinkButton ID="lbPaging" runat="server" CommandName="newPage"
                                    CommandArgument='<%# Eval("PageIndex") %>' Text='<%# Eval("PageText") %>' />
                            </ItemTemplate>
                        </asp:DataList>
                        <asp:Label ID="lblpage" runat="server" />
                        <asp:LinkButton ID="lbNext" runat="server" Text="Næste" OnClick="lbNext_Click" />
                        <asp:LinkButton ID="lbLast" runat="server" Text="Sidste" OnClick="lbLast_Click" />
                        <asp:Repeater ID="Repeater1" runat="server">
                            <ItemTemplate>
                                <table class="hit">
                                    <tr><td><%# Eval("Counter") %>.</td><td><span title='<%# Eval("SearchTypeTooltip") %>'><%# Eval("SearchTypeImageURL") %></span> <%# Eval("Score") %></td></tr>
                                    <tr><td></td><td><%# Eval("Content") %></td></tr>
                                    <tr><td></td><td><%# Eval("Komkode") %></td></tr>
                                    <tr><td><%# Eval("Dokument") %></td></tr>
                                    <tr><td><%# Eval("Kategori") %></td></tr>
                                    <tr><td><%# Eval("Underkategori") %></td></tr>
                                    <tr><td></td><td><%# Eval("Page") %> <a href='<%# Eval("Link") %>' target="_blank">Åbn dokument</a></td></tr>
                                </table>
                            </ItemTemplate>
                        </asp:Repeater>
                    </ContentTemplate>
                </asp:UpdatePanel>
            </asp:Panel>
            <asp:Panel ID="divSearchFail" runat="server" Visible="false">Søgningen gav intet resultat.</asp:Panel>
            <asp:Panel ID="divSearchException" runat="server" Visible="false">
                Søgetjenesten svarede med en fejl: <asp:Label ID="serverFailMessage" runat="server" />
            </asp:Panel>
        </ContentTemplate>
    </asp:UpdatePanel>
</asp:Content>
