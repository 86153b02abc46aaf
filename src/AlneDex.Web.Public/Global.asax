<%@ Application Inherits="AlneDex.Web.Public.MvcApplication" Language="C#" %>
