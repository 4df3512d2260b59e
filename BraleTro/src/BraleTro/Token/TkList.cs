/*
 * Result container for a token listing: a result string, a message and a list of TkInfo entries.
 * The lowercase property names, including token_info, are the member names Newtonsoft.Json uses by
 * default.
 */
using System.Collections.Generic;

namespace BraleTro.Token
{
    public class TkList
    {
        private string _result;
        private string _message;
        private List<TkInfo> _token_info;
        public string result
        {
            get
            {
                return this._result;
            }
            set
            {
                this._result = value;
            }
        }

        public string message
        {
            get
            {
                return this._message;
            }
            set
            {
                this._message = value;
            }
        }

        /// <summary>
        /// Stays null until a list is assigned.
        /// </summary>
        public List<TkInfo> token_info
        {
            get
            {
                return this._token_info;
            }
            set
            {
                this._token_info = value;
            }
        }
    }
}
