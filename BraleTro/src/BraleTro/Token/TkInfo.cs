/*
 * Data holder for one token's driver, label, manufacturer and serial number, each a plain property
 * over a private field. Instances are collected in TkList.token_info.
 */
namespace BraleTro.Token
{
    public class TkInfo
    {
        private string _driver;
        private string _label;
        private string _manufacturer;
        private string _serial;
        public string Driver
        {
            get
            {
                return this._driver;
            }
            set
            {
                this._driver = value;
            }
        }
        public string Label
        {
            get
            {
                return this._label;
            }
            set
            {
                this._label = value;
            }
        }

        public string Manufacturer
        {
            get
            {
                return this._manufacturer;
            }
            set
            {
                this._manufacturer = value;
            }
        }

        /// <summary>
        /// Backed by _serial. With default Newtonsoft naming it is serialized under the key
        /// "SerialNumber".
        /// </summary>
        public string SerialNumber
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
    }
}
