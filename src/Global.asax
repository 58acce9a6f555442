<%@ Application Codebehind="Global.asax.cs" Inherits="Indicadores.MvcApplication" Language="C#" %>
