<%@ Application Inherits="MelmeTro.Global" Language="C#" %>
