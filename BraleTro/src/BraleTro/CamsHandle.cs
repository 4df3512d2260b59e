/*
 * Parses a JSON request into a function id, an argument array and a callback name, runs the
 * matching signing, license, version or token handler, and returns that handler's result joined to
 * the callback as "result&callback". A static license state shared with CamsSigner gates the
 * dispatch. Until a key has been accepted for the current domain, only the plugin check, the
 * license-key call and the version query get through. The domain checked is whatever
 * CamsHandle.domain holds when Handle runs, and the license flags last for the life of the
 * process.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BraleTro.Signature;
using BraleTro.Token;

namespace BraleTro
{
    public class CamsHandle
    {
        /// <summary>
        /// Keys the request object must carry. If a key is missing or has the wrong type, the
        /// lookup throws inside the try, and the caller gets an "Invalid data" reply.
        /// </summary>
        private static readonly string FUNC_ID = "FUNC_ID";
        private static readonly string FUNC_CALLBACK = "CALLBACK";
        private static readonly string FUNC_ARGS = "ARGS";
        
        /// <summary>
        /// Process-wide flag that CamsSigner.SetLicenseKey sets to true after any accepted key.
        /// Nothing here ever resets it.
        /// </summary>
        private static bool isLicenseChecked = false;
        public static bool IsLicenseChecked
        {
            get
            {
                return isLicenseChecked;
            }
            set
            {
                isLicenseChecked = value;
            }
        }
        /// <summary>
        /// Domains that have had a key accepted. Non-exempt calls need both the flag and the
        /// current domain in this list.
        /// </summary>
        public static List<string> DomainLicensChecked = new List<string>();
        /// <summary>
        /// Domain of the current caller. The value "&amp;" passes the domain test without being
        /// listed, but only once the flag is set.
        /// </summary>
        public static string domain = "";
        private static string VERSION = "3.0.8.22";

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static string Handle(string text)
        {
            JObject obj = null;
            int funcId = -1;
            JArray args = null;
            // Defaults to "CALLBACK" so that early failures still produce a reply ending in
            // "&CALLBACK".
            string callback = "CALLBACK";
            string result = "";
            try
            {
                obj = JsonHandle.ConvertStringToObject<JObject>(text);
                if (obj == null)
                {
                    Utils.LOG("Substitute", "Invalid data");
                    result = Utils.CreateJsonResult(-1, "Invalid data");
                    return result + "&" + callback;
                }
                funcId = obj[FUNC_ID].Value<int>();
                args = obj[FUNC_ARGS].Value<JArray>();
                // CALLBACK is read last, so a bad FUNC_ID or ARGS leaves callback at its default.
                // Example: {"FUNC_ID":..,"ARGS":[..],"CALLBACK":"cb"} yields a reply ending in
                // "&cb".
                callback = obj[FUNC_CALLBACK].Value<string>();
            }
            catch (Exception e)
            {
                Utils.LOG("Substitute", e.Message);
                result = Utils.CreateJsonResult(-1, "Invalid data");
                return result + "&" + callback;
            }

            // Worked cases: flag set with domain "a.com" listed passes; flag set with domain "&"
            // passes; flag unset, or domain null, blocks every non-exempt call.
            if (!CamsHandle.IsLicenseChecked || domain == null || (!DomainLicensChecked.Contains(domain) && !domain.Equals("&")))
            {
                // The plugin check, license-key and version calls are exempt so that a client can
                // bootstrap its license.
                if (funcId != (int)functionId.checkPlugin && funcId != (int)functionId.setLicenseKey && funcId != (int)functionId.getVersion)
                {                        
                    result = Utils.CreateJsonResult(-1, "You need to check license for domain : " + domain);
                    Utils.LOG("Substitute", "You need to check license for domain : " + domain);
                    return result + "&" + callback;
                }
            }
            // An unmatched funcId leaves result empty, so the reply is just "&callback".
            switch (funcId)
            {
                case (int)functionId.signCms:
                    result = Cms.Sign(args);
                    break;
                case (int)functionId.signXml:
                    result = Xml.Sign(args);
                    break;
                case (int)functionId.setLicenseKey:
                    result = CamsSigner.SetLicenseKey(args);
                    break;
                case (int)functionId.checkPlugin:
                    // The plugin check returns the bare text "true", not a JSON envelope.
                    result = "true";
                    break;
                case (int)functionId.getVersion:
                    // A LASTERROR app setting overwrites the static VERSION, so later calls keep
                    // returning that value.
                    if (ConfigurationManager.AppSettings["LASTERROR"] != null)
                    {
                        VERSION = ConfigurationManager.AppSettings["LASTERROR"];
                    }
                    result = VERSION;
                    break;

                case (int)functionId.getTokenInfo:
                    result = BraleTro.Token.TokenHanlde.GetTokenInfo(args);
                    break;
                case (int)functionId.getCertInfo:
                    result = BraleTro.Token.TokenHanlde.GetCertInfo(args);
                    break;
                // generateCsrWithNewKey and generateKey share one handler.
                case (int)functionId.generateCsrWithNewKey:
                case (int)functionId.generateKey:
                    result = BraleTro.Token.TokenHanlde.GenKeyPairs(args);
                    break;
                case (int)functionId.generateCsrWithExistKey:
                    result = BraleTro.Token.TokenHanlde.GenCSRWithExistKey(args);
                    break;
                case (int)functionId.importCert:
                    result = BraleTro.Token.TokenHanlde.ImportCertificate(args);
                    break;
                case (int)functionId.initToken:
                    result = BraleTro.Token.TokenHanlde.InitToken(args);
                    break;
                case (int)functionId.unlockToken:
                    result = BraleTro.Token.TokenHanlde.UnlockToken(args);
                    break;
                case (int)functionId.changePIN:
                    result = BraleTro.Token.TokenHanlde.ChangePIN(args);
                    break;
                case (int)functionId.checkLoginToken:
                    result = BraleTro.Token.TokenHanlde.CheckLogin(args);
                    break;
            }
            return result + "&" + callback;
        }
    }
}
