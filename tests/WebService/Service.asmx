<%@ WebService Language="C#" Class="TestService" %>
using System.Web.Services;
using dormetro.tds.WS.Extension;

/// <summary>The ASMX service of the SOAP extension tests, served by stubs/WebHost.</summary>
[WebService(Namespace = "http://tempuri.org/")]
public class TestService : WebService
{
    [WebMethod]
    [CompressExtension]
    public string Echo(string text)
    {
        return "回声:" + text;
    }

    [WebMethod]
    [DserpExtension]
    public string Dserp(string text)
    {
        return "DSERP:" + text;
    }
}
