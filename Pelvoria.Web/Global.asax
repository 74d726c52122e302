<%@ Application ClassName="PelvoriaApplication" Inherits="ASP.global_asax" %>
