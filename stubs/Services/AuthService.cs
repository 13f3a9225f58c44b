// Stand-in for the remote PKI authentication web service ("WebService", operation AuthenticateUser),
// as reached through the generated client proxies PKIWeb.AuthService (test) and PKIWeb.AuthServiceMFG
// (production); the key host stand-in also answers AuthAPI.ProcessAuth's HTTP post with it.
// It checks the user against the records the run gives it (AddUser) and answers as the callers parse:
// an <ERROR> document, or the 3DES (CryptorEngine) encryption of an <AUTHENTICATION> document.
using System;
using System.Collections.Generic;

namespace StandIns
{
    public class AuthHeader
    {
        public string UserToken, ProductName, SupervisorSecurity, OperatorSecurity;
    }

    public static class AuthServer
    {
        // user -> (supervisor security, operator security)
        static readonly Dictionary<string, string[]> users = new Dictionary<string, string[]>();

        public static void AddUser(string user, string supervisorSecurity, string operatorSecurity)
        {
            lock (users) users[user] = new[] { supervisorSecurity, operatorSecurity };
        }

        static string Error(string message) =>
            "<ERROR><DESCRIPTION>" + message + "</DESCRIPTION><CODE>1</CODE><SOURCE>AuthenticateUser</SOURCE><TIME>" +
            DateTime.UtcNow.ToString("s") + "</TIME></ERROR>";

        // Each field is followed by three describing elements: the callers read every 4th child.
        static string Field(string name, string value) =>
            "<" + name + ">" + value + "</" + name + "><" + name + "_TYPE>string</" + name + "_TYPE><" + name + "_LENGTH>" +
            value.Length + "</" + name + "_LENGTH><" + name + "_STATUS>OK</" + name + "_STATUS>";

        // userToken is CryptorEngine.Encrypt(user, true), as AuthAPI.Login's clear/encrypted pair shows.
        public static string AuthenticateUser(string userToken, string supervisorSecurity, string operatorSecurity)
        {
            string user;
            try { user = PKIWeb.CryptorEngine.Decrypt(userToken, true); }
            catch (Exception) { return Error("Invalid user token"); }
            string[] record;
            lock (users)
                if (!users.TryGetValue(user, out record)) return Error("Unknown user " + user);
            if (record[0] != supervisorSecurity || record[1] != operatorSecurity)
                return Error("Security check failed for user " + user);
            string session = StandInCA.Hex(StandInCA.RandomBytes(16));
            string xml = "<AUTHENTICATION>" + Field("USER", user) + Field("OPERATOR", record[1]) +
                         Field("SERVERSESSIONKEY", session) + Field("SUPERVISOR", record[0]) + "</AUTHENTICATION>";
            return PKIWeb.CryptorEngine.Encrypt(xml, true);
        }
    }
}

namespace PKIWeb.AuthService
{
    public class SecuredWebServiceHeader : StandIns.AuthHeader { }

    public class WebService
    {
        public SecuredWebServiceHeader SecuredWebServiceHeaderValue;
        public string AuthenticateUser() => StandIns.AuthServer.AuthenticateUser(SecuredWebServiceHeaderValue.UserToken,
            SecuredWebServiceHeaderValue.SupervisorSecurity, SecuredWebServiceHeaderValue.OperatorSecurity);
    }
}

namespace PKIWeb.AuthServiceMFG
{
    public class SecuredWebServiceHeader : StandIns.AuthHeader { }

    public class WebService
    {
        public SecuredWebServiceHeader SecuredWebServiceHeaderValue;
        public string AuthenticateUser() => StandIns.AuthServer.AuthenticateUser(SecuredWebServiceHeaderValue.UserToken,
            SecuredWebServiceHeaderValue.SupervisorSecurity, SecuredWebServiceHeaderValue.OperatorSecurity);
    }
}
