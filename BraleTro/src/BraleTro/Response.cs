/*
 * Reply envelope that Utils.CreateJsonResult serializes. The lowercase property names become the
 * JSON keys, and optional fields left null are dropped from the output. In the shown callers, code
 * 1 means success and -1 means failure.
 */
namespace BraleTro
{
    public class Response
    {
        private int _code;
        private string _data;
        private string _type;
        private string _desc;
        private string _serial;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Response(int code, string desc, string data = null, string type = null, string serial = null)
        {
            // Assignments go through the properties, which simply store into the backing fields.
            this.code = code;
            this.data = data;
            this.type = type;
            this.desc = desc;
            this.serial = serial;
        }

        public int code
        {
            get
            {
                return this._code;
            }

            
            set
            {
                this._code = value;
            }
        }

        public string data
        {
            get
            {
                return this._data;
            }
            set
            {
                this._data = value;
            }
        }

        public string type
        {
            get
            {
                return this._type;
            }
            set
            {
                this._type = value;
            }
        }

        public string desc
        {
            get
            {
                return this._desc;
            }
            set
            {
                this._desc = value;
            }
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
    }
}
