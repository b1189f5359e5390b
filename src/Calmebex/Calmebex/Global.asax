<%@ Application Inherits="Calmebex.MvcApplication" Language="C#" %>
