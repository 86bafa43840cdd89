<%@ WebService Language="C#" CodeBehind="BuyApp.asmx.cs" Class="BuyAppWebService.BuyApp" %>
