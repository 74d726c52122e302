// Stand-in for the licensed com.scadaengine.bacnet stack: in-memory devices and objects. Every
// object keeps its properties by standard BACnet property number; outputs are commandable, with a
// 16-level priority array in front of the relinquish default.
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.scadaengine.bacnet
{
    /// <summary>One object and its properties; the typed classes below are views on it.</summary>
    [Serializable]
    public class CBACnetObjectContainer
    {
        internal const int Name = 77, Description = 28, PresentValue = 85, PriorityArray = 87, Reliability = 103, RelinquishDefault = 104, ActiveText = 4, InactiveText = 46;
        internal readonly BACnetObjectType Type;
        internal readonly int Instance;
        internal readonly Dictionary<int, object> Props = new Dictionary<int, object>();
        internal readonly object[] Priority;
        internal OPTIONAL_PROPERTIES Optional;

        internal CBACnetObjectContainer(BACnetObjectType type, int instance)
        {
            Type = type;
            Instance = instance;
            if (type == BACnetObjectType.OBJECT_ANALOG_OUTPUT || type == BACnetObjectType.OBJECT_BINARY_OUTPUT) Priority = new object[16];
        }

        internal bool Binary { get { return Type == BACnetObjectType.OBJECT_BINARY_INPUT || Type == BACnetObjectType.OBJECT_BINARY_OUTPUT; } }

        internal object Get(int id)
        {
            object value;
            if (id == PriorityArray) return Priority;
            if (id == PresentValue && Priority != null) return Priority.FirstOrDefault(v => v != null) ?? Get(RelinquishDefault);
            return Props.TryGetValue(id, out value) ? value : null;
        }

        /// <summary>A present-value write to an output goes to its priority slot (none given: 16).</summary>
        internal void Set(int id, object value, int priority)
        {
            if (id == PresentValue && Priority != null) Priority[(priority < 1 || priority > 16 ? 16 : priority) - 1] = value;
            else Props[id] = value;
        }

        internal T Part<T>(int id, Func<T> create)
        {
            object value;
            if (!Props.TryGetValue(id, out value)) Props[id] = value = create();
            return (T)value;
        }
    }

    /// <summary>The properties every object the gateway builds has: name, description, event reporting.</summary>
    public class CBACnetObject
    {
        protected readonly CBACnetObjectContainer o;
        protected CBACnetObject(CBACnetObjectContainer container) { o = container; }
        public CBACnetCharacterString GetObjectName() { return new CBACnetCharacterString(o.Props, CBACnetObjectContainer.Name); }
        public CBACnetCharacterString GetDescription() { return new CBACnetCharacterString(o.Props, CBACnetObjectContainer.Description); }
        public void SetNotifyType(BACnetNotifyType value) { o.Props[72] = (int)value; }
        public void SetNotificationClass(UInt32 value) { o.Props[17] = (int)value; }
        public void SetTimeDelay(int value) { o.Props[113] = value; }
        /// <summary>Not a standard property: kept under the second proprietary number.</summary>
        public void SetEventReportingDisable(bool value) { o.Props[513] = value; }
        public void SetOptionalPropertiesFlag(OPTIONAL_PROPERTIES flag, bool on) { o.Optional = on ? o.Optional | flag : o.Optional & ~flag; }
        public CBACnetEventTransitionBits GetEventEnable() { return new CBACnetEventTransitionBits(o.Part(35, () => new bool[3])); }
    }

    public class CBACnetObjectAnalog : CBACnetObject
    {
        protected CBACnetObjectAnalog(CBACnetObjectContainer container) : base(container) { }
        public void SetEngineeringUnits(BACnetEngineeringUnits value) { o.Props[117] = (int)value; }
        public void SetMinPresValue(float value) { o.Props[69] = value; }
        public void SetMaxPresValue(float value) { o.Props[65] = value; }
        public void SetResolution(float value) { o.Props[106] = value; }
        public void SetLowLimit(float value) { o.Props[59] = value; }
        public void SetHighLimit(float value) { o.Props[45] = value; }
        public void SetDeadband(float value) { o.Props[25] = value; }
        public CBACnetLimitEnable GetLimitEnable() { return new CBACnetLimitEnable(o.Part(52, () => new bool[2])); }
    }

    /// <summary>The present value of an output: reliability and the relinquish default behind the priority array.</summary>
    public class CBACnetCommandableValue
    {
        private readonly CBACnetObjectContainer o;
        internal CBACnetCommandableValue(CBACnetObjectContainer container) { o = container; }
        public void SetReliability(BACnetReliability value) { o.Props[CBACnetObjectContainer.Reliability] = (int)value; }
        public void SetRelinquishDefault(float value) { o.Props[CBACnetObjectContainer.RelinquishDefault] = value; }
        public void SetRelinquishDefault(BACnetBinaryPV value) { o.Props[CBACnetObjectContainer.RelinquishDefault] = (int)value; }
    }

    public class CBACnetObjectAnalogInput : CBACnetObjectAnalog
    {
        public CBACnetObjectAnalogInput(CBACnetObjectContainer container) : base(container) { }
        public void SetReliability(BACnetReliability value) { o.Props[CBACnetObjectContainer.Reliability] = (int)value; }
        public void SetPresentValue(float value) { o.Props[CBACnetObjectContainer.PresentValue] = value; }
    }

    public class CBACnetObjectAnalogOutput : CBACnetObjectAnalog
    {
        public CBACnetObjectAnalogOutput(CBACnetObjectContainer container) : base(container) { }
        public CBACnetCommandableValue GetPresentValue() { return new CBACnetCommandableValue(o); }
    }

    public class CBACnetObjectBinaryInput : CBACnetObject
    {
        public CBACnetObjectBinaryInput(CBACnetObjectContainer container) : base(container) { }
        public void SetReliability(BACnetReliability value) { o.Props[CBACnetObjectContainer.Reliability] = (int)value; }
        public void SetPresentValue(BACnetBinaryPV value) { o.Props[CBACnetObjectContainer.PresentValue] = (int)value; }
        public void SetAlarmValue(BACnetBinaryPV value) { o.Props[6] = (int)value; }
        public CBACnetCharacterString GetActiveText() { return new CBACnetCharacterString(o.Props, CBACnetObjectContainer.ActiveText); }
        public CBACnetCharacterString GetInactiveText() { return new CBACnetCharacterString(o.Props, CBACnetObjectContainer.InactiveText); }
    }

    public class CBACnetObjectBinaryOutput : CBACnetObject
    {
        public CBACnetObjectBinaryOutput(CBACnetObjectContainer container) : base(container) { }
        public CBACnetCommandableValue GetPresentValue() { return new CBACnetCommandableValue(o); }
        public CBACnetCharacterString GetActiveText() { return new CBACnetCharacterString(o.Props, CBACnetObjectContainer.ActiveText); }
        public CBACnetCharacterString GetInactiveText() { return new CBACnetCharacterString(o.Props, CBACnetObjectContainer.InactiveText); }
    }

    public class CBACnetObjectNotificationClass : CBACnetObject
    {
        public CBACnetObjectNotificationClass(CBACnetObjectContainer container) : base(container) { }
        /// <summary>Index 0 to-offnormal, 1 to-fault, 2 to-normal.</summary>
        public void SetPriority(int value, int index) { o.Part(86, () => new int[3])[index] = value; }
        public CBACnetEventTransitionBits GetAckRequired() { return new CBACnetEventTransitionBits(o.Part(1, () => new bool[3])); }
        public CBACnetRecipientList GetRecipientList() { return new CBACnetRecipientList(o.Part(102, () => new List<int>())); }
    }

    public class CBACnetRecipientList
    {
        private readonly List<int> devices;
        internal CBACnetRecipientList(List<int> devices) { this.devices = devices; }
        public CBACnetRecipient Add() { devices.Add(-1); return new CBACnetRecipient(devices, devices.Count - 1); }
    }

    public class CBACnetRecipient
    {
        private readonly List<int> devices;
        private readonly int index;
        internal CBACnetRecipient(List<int> devices, int index) { this.devices = devices; this.index = index; }
        /// <summary>The recipient is the device with this instance.</summary>
        public void Set(int device) { devices[index] = device; }
    }

    /// <summary>The objects of one device, by type and instance.</summary>
    [Serializable]
    public class CBACnetLocalObjects
    {
        internal readonly List<CBACnetObjectContainer> List = new List<CBACnetObjectContainer>();
        public CBACnetObjectContainer GetObject(BACnetObjectType type, int instance) { return List.FirstOrDefault(x => x.Type == type && x.Instance == instance); }
        public CBACnetObjectContainer Add(BACnetObjectType type, int instance)
        {
            CBACnetObjectContainer found = GetObject(type, instance);
            if (found == null) List.Add(found = new CBACnetObjectContainer(type, instance));
            return found;
        }
    }

    /// <summary>The device object's own properties.</summary>
    [Serializable]
    public class CBACnetObjectDevice
    {
        internal readonly CBACnetObjectContainer Device = new CBACnetObjectContainer((BACnetObjectType)8, 0);
        public CBACnetCharacterString GetObjectName() { return new CBACnetCharacterString(Device.Props, CBACnetObjectContainer.Name); }
        public CBACnetCharacterString GetDescription() { return new CBACnetCharacterString(Device.Props, CBACnetObjectContainer.Description); }
        public CBACnetCharacterString GetLocation() { return new CBACnetCharacterString(Device.Props, 58); }
        public CBACnetCharacterString GetModelName() { return new CBACnetCharacterString(Device.Props, 70); }
        public CBACnetCharacterString GetApplicationSoftwareVersion() { return new CBACnetCharacterString(Device.Props, 12); }
        public CBACnetCharacterString GetVendorName() { return new CBACnetCharacterString(Device.Props, 121); }
        public void SetVendorIdentifier(int value) { Device.Props[120] = value; }
    }

    /// <summary>A device this program serves (the local one or a virtual one) with its objects.</summary>
    [Serializable]
    public class CBACnetLocalDevice : CBACnetObjectDevice
    {
        private int id;
        private readonly CBACnetLocalObjects objects = new CBACnetLocalObjects();
        internal CBACnetLocalDevice(int id) { this.id = id; }
        public int GetDeviceID() { return id; }
        public void SetDeviceID(int value) { id = value; }
        public CBACnetLocalObjects GetObjects() { return objects; }
    }

    /// <summary>The devices on a virtual network. GetDevice gives a device with ID -1 when absent.</summary>
    [Serializable]
    public class CVirtualDevices
    {
        internal readonly List<CBACnetLocalDevice> List = new List<CBACnetLocalDevice>();
        public CBACnetLocalDevice GetDevice(int id) { return List.FirstOrDefault(d => d.GetDeviceID() == id) ?? new CBACnetLocalDevice(-1); }
        public CBACnetLocalDevice Add(int id)
        {
            CBACnetLocalDevice device = GetDevice(id);
            if (device.GetDeviceID() == -1) List.Add(device = new CBACnetLocalDevice(id));
            return device;
        }
        public void Remove(int id) { List.RemoveAll(d => d.GetDeviceID() == id); }
        public int Size() { return List.Count; }
        public CBACnetLocalDevice Item(int index) { return List[index]; }
    }

    [Serializable]
    public class CIPPort
    {
        internal int NetworkNumber, MaxForeignDevices;
        public void SetNetworkNumber(int value) { NetworkNumber = value; }
        /// <summary>Above 0 the port acts as BBMD with that many foreign-device slots.</summary>
        public void SetBBMDMaxForeignDevices(int value) { MaxForeignDevices = value; }
    }

    [Serializable]
    public class CVirtualPort
    {
        internal int NetworkNumber;
        private readonly CVirtualDevices devices = new CVirtualDevices();
        public void SetNetworkNumber(int value) { NetworkNumber = value; }
        public CVirtualDevices GetVirtualDevices() { return devices; }
    }

    /// <summary>A port is the data link chosen by the first of GetIP/GetVirtual called on it.</summary>
    [Serializable]
    public class CPort
    {
        private BACnetDataLinkLayers choice;
        private readonly CIPPort ip = new CIPPort();
        private readonly CVirtualPort virtualPort = new CVirtualPort();
        public CIPPort GetIP() { if (choice == 0) choice = BACnetDataLinkLayers.DL_IP; return ip; }
        public CVirtualPort GetVirtual() { if (choice == 0) choice = BACnetDataLinkLayers.DL_VIRTUAL; return virtualPort; }
        public BACnetDataLinkLayers GetChoice() { return choice; }
        public int GetNetworkNumber() { return choice == BACnetDataLinkLayers.DL_IP ? ip.NetworkNumber : virtualPort.NetworkNumber; }
    }

    [Serializable]
    public class CPorts
    {
        internal readonly List<CPort> List = new List<CPort>();
        public CPort Add() { CPort port = new CPort(); List.Add(port); return port; }
        public int Size() { return List.Count; }
        public CPort Get(int index) { return List[index]; }
    }
}
