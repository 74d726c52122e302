// Stand-in for the licensed com.scadaengine.bacnet stack: the enumerations the PELVORIA gateway
// names (standard BACnet numbers where the standard has them; two spellings of one thing share
// one value), and the value, string and bit-string handles its objects hand out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace com.scadaengine.bacnet
{
    public enum BACnetObjectType { OBJECT_ANALOG_INPUT = 0, OBJECT_ANALOG_OUTPUT = 1, BACNET_OBJECT_TYPE_ANALOG_OUTPUT = 1, OBJECT_BINARY_INPUT = 3, OBJECT_BINARY_OUTPUT = 4, BACNET_OBJECT_TYPE_BINARY_OUTPUT = 4, OBJECT_NOTIFICATION_CLASS = 15 }
    /// <summary>Manual-setpoint-flag is not a standard property: it takes the first proprietary number.</summary>
    public enum BACnetPropertyIdentifier { PROP_PRESENT_VALUE = 85, BACNET_PROPERTY_IDENTIFIER_PRESENT_VALUE = 85, PROP_RELIABILITY = 103, PROP_RELINQUISH_DEFAULT = 104, PROP_MANUAL_SETPOINT_FLAG = 512 }
    public enum BACnetEngineeringUnits { UNITS_MILLIAMPERES = 2, UNITS_KILOWATTS = 48, UNITS_POUNDS_FORCE_PER_SQUARE_INCH = 56, UNITS_DEGREES_FAHRENHEIT = 64, UNITS_NO_UNITS = 95, UNITS_PERCENT = 98 }
    public enum BACnetNotifyType { ALARM = 0 }
    public enum BACnetReliability { NO_FAULT_DETECTED = 0, NO_SENSOR = 1 }
    public enum BACnetBinaryPV { BINARY_INACTIVE = 0, BINARY_ACTIVE = 1 }
    public enum BACnetDeviceStatus { STATUS_OPERATIONAL = 0 }
    public enum BACnetUnConfirmedServiceChoice { SERVICE_UNCONFIRMED_I_AM = 0 }
    public enum BACnetInternalObjectMessageType { INTERNAL_OBJECT_MESSAGE_DEVICE_COMMUNICATION_CONTROL = 17 }
    public enum BACnetDataLinkLayers { DL_IP = 1, DL_VIRTUAL = 2 }
    public enum OPTIONAL_PROPERTIES { OPTIONAL_EVENT_PROPERTIES = 1 }
    /// <summary>Network traffic is the verbose stream.</summary>
    public enum LOG_LEVEL { LL_ERROR = 1, LOG_LEVEL_ERROR = 1, LL_WARN = 2, LOG_LEVEL_WARNING = 2, LL_INFO = 3, LOG_LEVEL_INFO = 3, LL_DEBUG = 4, LOG_LEVEL_DEBUG = 4, LL_VERBOSE = 5, LOG_LEVEL_NETWORK = 5 }

    public static class BACnetObjectID
    {
        public const int BACNET_MAX_INSTANCE = 4194303;
    }

    /// <summary>A value to write or a written value: real, enumerated, signed, boolean or null.</summary>
    public class CBACnetValue
    {
        internal object Value;
        public void SetReal(float value) { Value = value; }
        public void SetEnumerated(int value) { Value = value; }
        public void SetSignedInteger(int value) { Value = value; }
        public void SetBoolean(bool value) { Value = value; }
        public void SetNull() { Value = null; }
        public string GetText() { return Text(Value); }

        internal static string Text(object value)
        {
            if (value == null) return "null";
            if (value is string) return (string)value;
            if (value is IEnumerable) return string.Join(",", ((IEnumerable)value).Cast<object>().Select(v => v is bool ? ((bool)v ? "1" : "0") : Text(v)));
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A character-string property of an object, or the text of a log message.</summary>
    public class CBACnetCharacterString
    {
        private readonly IDictionary<int, object> props;
        private readonly int id;
        private string text;
        internal CBACnetCharacterString(IDictionary<int, object> props, int id) { this.props = props; this.id = id; }
        internal CBACnetCharacterString(string text) { this.text = text; }
        public void SetString(string value) { if (props != null) props[id] = value; else text = value; }
        public string GetString() { object v; return props == null ? text : props.TryGetValue(id, out v) ? (string)v : ""; }
    }

    /// <summary>Limit-enable bits: low limit, high limit.</summary>
    public class CBACnetLimitEnable
    {
        private readonly bool[] bits;
        internal CBACnetLimitEnable(bool[] bits) { this.bits = bits; }
        public void SetLowLimit(bool value) { bits[0] = value; }
        public void SetHighLimit(bool value) { bits[1] = value; }
    }

    /// <summary>Event-transition bits (event-enable, ack-required): to-offnormal, to-fault, to-normal.</summary>
    public class CBACnetEventTransitionBits
    {
        private readonly bool[] bits;
        internal CBACnetEventTransitionBits(bool[] bits) { this.bits = bits; }
        public void SetToOffNormal(bool value) { bits[0] = value; }
        public void SetToFault(bool value) { bits[1] = value; }
        public void SetToNormal(bool value) { bits[2] = value; }
    }
}
