/*
 * Holds six text values for one certificate behind plain get/set properties that do no checks or
 * conversion. The two dates stay as text in whatever form the caller passes.
 */
namespace BraleTro.Certificate
{
    /// <summary>
    /// One certificate found on a token; property names become the JSON keys of getCertInfo's data.
    /// </summary>
    public class CertificateInfo
    {
        /// <summary>
        /// Backing fields, read and written only through the lowercase properties below.
        /// </summary>
        private string _serial;
        private string _issuer;
        private string _subject;
        private string _expireDate;
        private string _startDate;
        private string _rawCert;

        /// <summary>
        /// Each argument goes through its property setter, so null or empty values are stored as
        /// given.
        /// </summary>
        public CertificateInfo(string serial, string issuer, string subject, string expireDate, string startDate, string rawCert)
        {
            this.serial = serial;
            this.issuer = issuer;
            this.subject = subject;
            this.expireDate = expireDate;
            this.startDate = startDate;
            this.rawCert = rawCert;
        }

        public string serial
        {
            get
            {
                return this._serial;
            }
            set
            {
                this._serial = value;
            }
        }

        public string issuer
        {
            get
            {
                return this._issuer;
            }
            set
            {
                this._issuer = value;
            }
        }

        public string subject
        {
            get
            {
                return this._subject;
            }
            set
            {
                this._subject = value;
            }
        }

        public string expireDate
        {
            get
            {
                return this._expireDate;
            }
            set
            {
                this._expireDate = value;
            }
        }

        public string startDate
        {
            get
            {
                return this._startDate;
            }
            set
            {
                this._startDate = value;
            }
        }

        public string rawCert
        {
            get
            {
                return this._rawCert;
            }
            set
            {
                this._rawCert = value;
            }
        }
    }
}
