<%@ Application Codebehind="Global.asax.cs" Inherits="SYRALIX.Global" Language="C#" %>
