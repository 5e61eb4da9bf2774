<%@ Application Inherits="Scada.WebEngine.WebApplication.WebApiApplication" Language="C#" %>
