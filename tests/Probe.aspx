<%@ Page Language="C#" %>
<%@ Import Namespace="Fenlalio.CommonLibrary.Security" %>
<%@ Import Namespace="AlneDex.Web.Public.Areas.Archive" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        RetrieveFile.IncludeCSS(this, "file.css");
        RetrieveFile.IncludeJS(this, "file.js");
        RetrieveFile.IncludeJSScript(this, "var file = 1;");
        RetrieveStaticFile.IncludeCSS(this, "static.css");
        RetrieveStaticFile.IncludeJS(this, "static.js");
        RetrieveStaticFile.IncludeJSScript(this, "var staticFile = 1;");
    }
</script>
<% UserContext user = (UserContext)Session["UserContext"]; %>
<html>
<head runat="server"><title>Probe</title></head>
<body><pre>
UserCode=<%= user.UserCode %>
CompanyCode=<%= user.CompanyCode %>
LoginSkinCode=<%= user.LoginSkinCode %>
OriginalSkinCode=<%= user.OriginalSkinCode %>
CurrentLanguage=<%= user.CurrentLanguage %>
DefaultLanguage=<%= user.DefaultLanguage %>
CultureCode=<%= user.CultureCode %>
CurrentCompanyName=<%= user.CurrentCompanyName %>
</pre></body>
</html>
