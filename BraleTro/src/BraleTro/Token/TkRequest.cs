/*
 * Carries a token request's fields as settable string properties; no attributes rename them, so
 * Newtonsoft.Json serialization uses keys spelled exactly as these property names.
 */
using Newtonsoft.Json;


namespace BraleTro.Token
{
    public class TkRequest
    {
        public string type { get; set; }
        public string dll_list { get; set; }
        public string serial { get; set; }
        public string dllName { get; set; }
        public string serialNumber { get; set; }
        /// <summary>
        /// Key length and the certificate flag below are kept as text, so callers format and parse
        /// them.
        /// </summary>
        public string keyLength { get; set; }
        public string hash { get; set; }
        public string cert { get; set; }
        public string destroyOldCert { get; set; }
        public string soPIN { get; set; }
        public string userPIN { get; set; }
    }
}
