<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="RetrieveStaticFile.aspx.cs" Inherits="AlneDex.Web.Public.Areas.Archive.RetrieveStaticFile" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>AlneDex</title>
    <script type="text/javascript" src="Scripts/DisplayAlert.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
    </form>
</body>
</html>
