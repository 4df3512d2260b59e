namespace BraleTro.Token
{
    /// <summary>
    /// Description of one hardware token; property names become the JSON keys.
    /// </summary>
    public class TkInfo
    {
        private string _ds;
        private string _label;
        private string _manu;
        private string _serial;
        /// <summary>
        /// Backed by the field named _ds.
        /// </summary>
        public string Driver
        {
            get
            {
                return this._ds;
            }
            set
            {
                this._ds = value;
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
                return this._manu;
            }
            set
            {
                this._manu = value;
            }
        }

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
