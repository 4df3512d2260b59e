// Stand-in for the Pkcs11Interop 4 high-level classes that TokenHanlde calls (no registry serves version 4):
// only the members TokenHanlde uses, each handing on to the served Pkcs11Interop 5.3.0.
using System;
using System.Collections.Generic;
using System.Linq;
using Net.Pkcs11Interop.Common;

namespace Net.Pkcs11Interop.HighLevelAPI
{
    public class Pkcs11 : IDisposable
    {
        internal static readonly Pkcs11InteropFactories Factories = new Pkcs11InteropFactories();
        private readonly IPkcs11Library _library;

        public Pkcs11(string libraryPath, AppType appType)
        {
            _library = Factories.Pkcs11LibraryFactory.LoadPkcs11Library(Factories, libraryPath, appType);
        }

        public ILibraryInfo GetInfo()
        {
            return _library.GetInfo();
        }

        public List<Slot> GetSlotList(SlotsType slotsType)
        {
            return _library.GetSlotList(slotsType).Select(slot => new Slot(slot)).ToList();
        }

        public void Dispose()
        {
            _library.Dispose();
        }
    }

    public class Slot
    {
        private readonly ISlot _slot;

        internal Slot(ISlot slot)
        {
            _slot = slot;
        }

        public SlotInfo GetSlotInfo()
        {
            return new SlotInfo { SlotFlags = _slot.GetSlotInfo().SlotFlags };
        }

        public TokenInfo GetTokenInfo()
        {
            // Only the serial number is filled in here. Pkcs11Interop's TokenInfo also carries the
            // label, manufacturer, flags and other token fields.
            return new TokenInfo { SerialNumber = _slot.GetTokenInfo().SerialNumber };
        }

        public Session OpenSession(SessionType sessionType)
        {
            return new Session(_slot.OpenSession(sessionType));
        }
    }

    public class SlotInfo
    {
        public ISlotFlags SlotFlags { get; internal set; }
    }

    public class TokenInfo
    {
        public string SerialNumber { get; internal set; }
    }

    public class ObjectAttribute
    {
        internal readonly IObjectAttribute Attribute;

        internal ObjectAttribute(IObjectAttribute attribute)
        {
            Attribute = attribute;
        }

        public ObjectAttribute(CKA type, CKO value) : this(Pkcs11.Factories.ObjectAttributeFactory.Create(type, value))
        {
        }

        public ObjectAttribute(CKA type, bool value) : this(Pkcs11.Factories.ObjectAttributeFactory.Create(type, value))
        {
        }

        public byte[] GetValueAsByteArray()
        {
            return Attribute.GetValueAsByteArray();
        }
    }

    public class ObjectHandle
    {
        internal readonly IObjectHandle Handle;

        internal ObjectHandle(IObjectHandle handle)
        {
            Handle = handle;
        }
    }

    public class Session : IDisposable
    {
        private readonly ISession _session;

        internal Session(ISession session)
        {
            _session = session;
        }

        public void FindObjectsInit(List<ObjectAttribute> attributes)
        {
            _session.FindObjectsInit(attributes.Select(attribute => attribute.Attribute).ToList());
        }

        /// <summary>
        /// Reads every match of the search that the caller opened with FindObjectsInit and closes with
        /// FindObjectsFinal.
        /// </summary>
        public List<ObjectHandle> FindAllObjects(List<ObjectAttribute> attributes)
        {
            // The attributes argument is ignored here. In Pkcs11Interop, FindAllObjects itself
            // opens the search with those attributes and closes it.
            var found = new List<ObjectHandle>();
            List<IObjectHandle> batch;
            while ((batch = _session.FindObjects(100)).Count > 0)
            {
                found.AddRange(batch.Select(handle => new ObjectHandle(handle)));
            }
            return found;
        }

        public void FindObjectsFinal()
        {
            _session.FindObjectsFinal();
        }

        public List<ObjectAttribute> GetAttributeValue(ObjectHandle handle, List<CKA> attributes)
        {
            return _session.GetAttributeValue(handle.Handle, attributes).Select(attribute => new ObjectAttribute(attribute)).ToList();
        }

        public void Login(CKU userType, byte[] pin)
        {
            _session.Login(userType, pin);
        }

        public void SetPin(byte[] oldPin, byte[] newPin)
        {
            _session.SetPin(oldPin, newPin);
        }

        public void Logout()
        {
            _session.Logout();
        }

        public void CloseSession()
        {
            _session.CloseSession();
        }

        public void Dispose()
        {
            _session.Dispose();
        }
    }
}
