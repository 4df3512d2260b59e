/*
 * Handles the license-key request. It takes the first argument as the key and has LicenseManager
 * check it against CamsHandle.domain. On success it records the license in CamsHandle's shared
 * state, so later gated calls pass.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using BraleTro.License;

namespace BraleTro
{
    public class CamsSigner
    {
        public static string SetLicenseKey(JArray jArray)
        {
            var args = Utils.JArrayToArray(jArray);
            // An empty argument list gets a -1 "invalid data" reply without any license call.
            if (args == null || args.Count < 1)
            {
                return Utils.CreateJsonResult(-1, "invalid data");
            }
            var licenseKey = args[0];
            var desc = "";
            var domain = CamsHandle.domain;
            Utils.LOG("SetLicenseKey. Domain:", domain);
            if (LicenseManager.SetLicenseKey(licenseKey, out desc, domain))
            {
                CamsHandle.IsLicenseChecked = true; 
                // A null domain still sets the flag but is not listed. CamsHandle also rejects a
                // null domain, so gated calls stay blocked.
                if (domain != null && !CamsHandle.DomainLicensChecked.Contains(domain))
                {
                    CamsHandle.DomainLicensChecked.Add(domain);
                }
            }
            else
            {
                return Utils.CreateJsonResult(-1, desc);
            }
            
            
            
            // Code 1 marks success, and desc carries LicenseManager's message either way.
            return Utils.CreateJsonResult(1, desc);
        }
    }
}
