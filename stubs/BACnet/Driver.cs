// Stand-in for the licensed com.scadaengine.bacnet stack: the driver, its registration, the
// message stack and the factories it calls, and property-value batches. A BACnet client is played
// with text lines over UDP on 127.0.0.1 (port: appSettings "BACnet UDP Port", default 47808):
//   read <device> <object> <instance> <property>                      -> the value
//   write <device> <object> <instance> <property> <priority> <value>  -> "ok" once Run applied it
// <object> is ai, ao, bi, bo, nc, device or a number; <property> a name such as present-value or a
// number; priority 0 means none. The stack is never registered: Register always refuses, and in
// evaluation mode it stops serving 30 minutes after it was first started.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;

namespace com.scadaengine.bacnet
{
    public class CBACnetDriver
    {
        internal static CBACnetDriver Current;
        internal static readonly object Gate = new object();
        private static readonly TimeSpan Evaluation = TimeSpan.FromMinutes(30);
        private static DateTime firstStart = DateTime.MinValue;
        private static readonly Dictionary<string, int> Names = new Dictionary<string, int>
        {
            { "ai", 0 }, { "ao", 1 }, { "bi", 3 }, { "bo", 4 }, { "nc", 15 }, { "device", 8 },
            { "present-value", 85 }, { "priority-array", 87 }, { "relinquish-default", 104 }, { "reliability", 103 },
            { "object-name", 77 }, { "description", 28 }, { "units", 117 }, { "active-text", 4 }, { "inactive-text", 46 },
            { "model-name", 70 }, { "location", 58 }, { "vendor-identifier", 120 }, { "manual-setpoint-flag", 512 }
        };

        private CBACnetLocalDevice local = new CBACnetLocalDevice(BACnetObjectID.BACNET_MAX_INSTANCE);
        private CPorts ports = new CPorts();
        private readonly CRegistration registration = new CRegistration();
        private readonly CBACnetMessageStack stack;
        private string lastError = "";
        private UdpClient udp;
        private Thread receiver;

        public CBACnetDriver()
        {
            stack = new CBACnetMessageStack(this);
            Current = this;
        }

        public CRegistration GetRegistration() { return registration; }
        public CBACnetLocalDevice GetLocalDevice() { return local; }
        public CPorts GetPorts() { return ports; }
        public CBACnetMessageStack GetMessageStack() { return stack; }
        public string GetLastError() { return lastError; }

        /// <summary>Opens the UDP port and serves requests until Stop. Non-zero when the port can't be
        /// had or the evaluation time is over.</summary>
        public int Start(BACnetDeviceStatus status)
        {
            int port = int.Parse(ConfigurationManager.AppSettings["BACnet UDP Port"] ?? "47808");
            if (firstStart != DateTime.MinValue && DateTime.Now - firstStart > Evaluation)
            {
                lastError = "the evaluation period of 30 minutes is over";
                return -1;
            }
            try
            {
                // This stub binds only the loopback address and reads UTF-8 text lines. A
                // BACnet/IP client sends binary-encoded BACnet messages over UDP, so such a client
                // gets only the usage error back from this stub.
                udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            }
            catch (SocketException e)
            {
                lastError = "UDP port " + port + ": " + e.Message;
                return -1;
            }
            if (firstStart == DateTime.MinValue) firstStart = DateTime.Now;
            if (!registration.IsRegistered() && !registration.Quiet) stack.Log(LOG_LEVEL.LL_WARN, "Not registered: evaluation mode, serving stops 30 minutes after the first start");
            receiver = new Thread(Receive) { IsBackground = true, Name = "BACnet UDP" };
            receiver.Start();
            stack.Log(LOG_LEVEL.LL_INFO, "BACnet driver started (" + status + "), device " + local.GetDeviceID() + ", " + ports.Size() + " ports, UDP 127.0.0.1:" + port);
            return 0;
        }

        public void Stop()
        {
            UdpClient open = udp;
            udp = null;
            if (open == null) return;
            open.Close();
            receiver.Join();
            stack.Log(LOG_LEVEL.LL_INFO, "BACnet driver stopped");
        }

        /// <summary>Writes the local device and all ports with their devices and objects to the file.</summary>
        public int Serialize(string fileName, bool replace)
        {
            if (!replace && File.Exists(fileName)) { lastError = fileName + " exists"; return -1; }
            lock (Gate)
                using (FileStream file = File.Create(fileName))
                    new BinaryFormatter().Serialize(file, new object[] { local, ports });
            return 0;
        }

        /// <summary>Restores what Serialize wrote; non-zero when the file is missing or unreadable.</summary>
        public int Deserialize(string fileName)
        {
            try
            {
                object[] saved;
                using (FileStream file = File.OpenRead(fileName))
                    saved = (object[])new BinaryFormatter().Deserialize(file);
                lock (Gate) { local = (CBACnetLocalDevice)saved[0]; ports = (CPorts)saved[1]; }
                return 0;
            }
            catch (Exception e)
            {
                lastError = e.Message;
                return -1;
            }
        }

        /// <summary>The device with this ID: the local one, else the newest virtual port's (call under Gate).</summary>
        internal CBACnetObjectContainer Find(int device, int type, int instance)
        {
            CBACnetLocalDevice found = local.GetDeviceID() == device ? local : ports.List.Where(p => p.GetChoice() == BACnetDataLinkLayers.DL_VIRTUAL)
                .Select(p => p.GetVirtual().GetVirtualDevices().GetDevice(device)).LastOrDefault(d => d.GetDeviceID() == device);
            if (found == null) return null;
            return type == 8 && instance == device ? found.Device : found.GetObjects().GetObject((BACnetObjectType)type, instance);
        }

        /// <summary>Checks the evaluation time; past it the port is closed for good.</summary>
        internal void CheckEvaluation()
        {
            if (udp != null && !registration.IsRegistered() && DateTime.Now - firstStart > Evaluation)
            {
                stack.Log(LOG_LEVEL.LL_ERROR, "Evaluation period of 30 minutes is over: the BACnet server stopped serving. Serial Number = " + registration.GetSerialNumber());
                Stop();
            }
        }

        private void Receive()
        {
            while (true)
            {
                IPEndPoint from = null;
                string line;
                try { line = Encoding.UTF8.GetString(udp.Receive(ref from)).Trim(); }
                catch (Exception) { return; }
                stack.Log(LOG_LEVEL.LL_VERBOSE, "rx " + from + ": " + line);
                string[] t = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                int device, type, instance, property, priority;
                if (t.Length >= 5 && (t[0] == "read" || t[0] == "write") && int.TryParse(t[1], out device) && Number(t[2], typeof(BACnetObjectType), out type)
                    && int.TryParse(t[3], out instance) && Number(t[4], typeof(BACnetPropertyIdentifier), out property))
                {
                    if (t[0] == "read" && t.Length == 5)
                    {
                        CBACnetObjectContainer o;
                        lock (Gate) { o = Find(device, type, instance); line = o == null ? "error unknown-object" : CBACnetValue.Text(o.Get(property)); }
                        Reply(line, from);
                        continue;
                    }
                    if (t[0] == "write" && t.Length >= 7 && int.TryParse(t[5], out priority) && priority >= 0 && priority <= 16)
                    {
                        stack.Writes.Enqueue(new CBACnetCOV(new CBACnetObjectPropertyReference(device, type, instance, property), priority, string.Join(" ", t.Skip(6)), from));
                        continue;
                    }
                }
                stack.Log(LOG_LEVEL.LL_WARN, "Rejected request from " + from + ": " + line);
                Reply("error usage: read <device> <object> <instance> <property> | write <device> <object> <instance> <property> <priority> <value>", from);
            }
        }

        private static bool Number(string text, Type names, out int value)
        {
            object named;
            if (int.TryParse(text, out value) || Names.TryGetValue(text.ToLowerInvariant(), out value)) return true;
            try { named = Enum.Parse(names, text, true); } catch (ArgumentException) { return false; }
            value = (int)named;
            return true;
        }

        internal void Reply(string text, IPEndPoint to)
        {
            UdpClient open = udp;
            byte[] data = Encoding.UTF8.GetBytes(text + "\n");
            try { if (open != null) open.Send(data, data.Length, to); } catch (Exception) { }
        }

        /// <summary>Applies a client's write (call under Gate): "ok" or why not.</summary>
        internal string Apply(CBACnetCOV cov)
        {
            CBACnetObjectPropertyReference r = cov.GetObjectPropertyReference();
            CBACnetObjectContainer o = Find(r.Device, r.Type, r.Instance);
            if (o == null) return "error unknown-object";
            string text = cov.Text, low = text.ToLowerInvariant();
            object value = text;
            float real;
            if (low == "null") value = null;
            else if (o.Binary && (r.Property == 85 || r.Property == 104))
            {
                if (low == "1" || low == "active" || low == CBACnetValue.Text(o.Get(4)).ToLowerInvariant()) value = 1;
                else if (low == "0" || low == "inactive" || low == CBACnetValue.Text(o.Get(46)).ToLowerInvariant()) value = 0;
                else return "error bad-value";
            }
            else if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out real)) value = real;
            else if (low == "true" || low == "false") value = low == "true";
            o.Set(r.Property, value, cov.GetWritePriority());
            cov.Value.Value = value;
            return "ok";
        }
    }

    /// <summary>Registration of the licensed stack: this stand-in is never registered.</summary>
    public class CRegistration
    {
        internal bool Quiet;

        /// <summary>A serial number of this machine, from its host name.</summary>
        public string GetSerialNumber()
        {
            uint hash = 2166136261;
            foreach (char c in Environment.MachineName) hash = (hash ^ c) * 16777619;
            return "SN" + hash.ToString("X8");
        }

        public void SetQuietMode(bool quiet) { Quiet = quiet; }
        public bool IsRegistered() { return false; }

        /// <summary>Refuses every code (non-zero).</summary>
        public int Register(string code)
        {
            if (!Quiet) CBACnetDriver.Current.GetMessageStack().Log(LOG_LEVEL.LL_WARN, "Registration code refused for serial number " + GetSerialNumber());
            return -1;
        }
    }

    /// <summary>Queues client writes and log messages; Run hands them to the factories.</summary>
    public class CBACnetMessageStack
    {
        internal static readonly List<object> Factories = new List<object>();
        internal readonly ConcurrentQueue<CBACnetCOV> Writes = new ConcurrentQueue<CBACnetCOV>();
        private readonly ConcurrentQueue<CLogMessage> logs = new ConcurrentQueue<CLogMessage>();
        private readonly HashSet<string> registered = new HashSet<string>();
        private readonly CBACnetDriver driver;

        internal CBACnetMessageStack(CBACnetDriver driver) { this.driver = driver; }

        public void RegisterUnconfirmedServiceMessage(BACnetUnConfirmedServiceChoice service, bool on) { Register("service " + service, on); }
        public void RegisterInternalObjectMessage(BACnetInternalObjectMessageType type, bool on) { Register("internal " + type, on); }
        public void RegisterLogMessage(LOG_LEVEL level, bool on) { Register("log " + (int)level, on); }

        private void Register(string what, bool on)
        {
            lock (registered) { if (on) registered.Add(what); else registered.Remove(what); }
        }

        internal void Log(LOG_LEVEL level, string text)
        {
            lock (registered) if (!registered.Contains("log " + (int)level)) return;
            logs.Enqueue(new CLogMessage(level, text));
        }

        /// <summary>Applies the queued client writes (each reaches OnWrite, then the client gets
        /// the answer) and delivers the queued log messages.</summary>
        public void Run()
        {
            driver.CheckEvaluation();
            CBACnetCOV cov;
            while (Writes.TryDequeue(out cov))
            {
                string answer;
                lock (CBACnetDriver.Gate) answer = driver.Apply(cov);
                if (answer == "ok") foreach (CInternalObjectMessageFactory f in Factories.OfType<CInternalObjectMessageFactory>().ToList()) f.OnWrite(cov);
                else Log(LOG_LEVEL.LL_WARN, "Write refused (" + answer + "): " + cov.GetObjectPropertyReference() + " " + cov.Text);
                driver.Reply(answer, cov.From);
            }
            CLogMessage message;
            while (logs.TryDequeue(out message))
                foreach (CLogMessageFactory f in Factories.OfType<CLogMessageFactory>().ToList()) f.OnLogMessage(message);
        }
    }

    /// <summary>Factories register themselves with the message stack when constructed.</summary>
    public abstract class CUnconfirmedMessageIndicationFactory
    {
        protected CUnconfirmedMessageIndicationFactory() { lock (CBACnetMessageStack.Factories) CBACnetMessageStack.Factories.Add(this); }
        public virtual int OnIam(CBACnetAddress sourceAddress, CBACnetAddress originalSourceAddress, CBACnetServiceIam service) { return 0; }
    }

    public abstract class CLogMessageFactory
    {
        protected CLogMessageFactory() { lock (CBACnetMessageStack.Factories) CBACnetMessageStack.Factories.Add(this); }
        public virtual void OnLogMessage(CLogMessage message) { }
    }

    public abstract class CInternalObjectMessageFactory
    {
        protected CInternalObjectMessageFactory() { lock (CBACnetMessageStack.Factories) CBACnetMessageStack.Factories.Add(this); }
        public virtual void OnCreate(CBACnetObjectContainer ob) { }
        public virtual void OnDelete(CBACnetObjectContainer ob) { }
        public virtual void OnWrite(CBACnetCOV cov) { }
    }

    public class CBACnetAddress { }
    public class CBACnetServiceIam { }

    public class CLogMessage
    {
        private readonly LOG_LEVEL level;
        private readonly CBACnetCharacterString text;
        internal CLogMessage(LOG_LEVEL level, string text) { this.level = level; this.text = new CBACnetCharacterString(text); }
        public LOG_LEVEL GetPriority() { return level; }
        public CBACnetCharacterString GetMessage() { return text; }
    }

    /// <summary>A client's write: what, at which priority (0: none given) and the value written.</summary>
    public class CBACnetCOV
    {
        private readonly CBACnetObjectPropertyReference reference;
        private readonly int priority;
        internal readonly string Text;
        internal readonly IPEndPoint From;
        internal readonly CBACnetValue Value = new CBACnetValue();
        internal CBACnetCOV(CBACnetObjectPropertyReference reference, int priority, string text, IPEndPoint from)
        {
            this.reference = reference; this.priority = priority; Text = text; From = from;
        }
        public CBACnetObjectPropertyReference GetObjectPropertyReference() { return reference; }
        public int GetWritePriority() { return priority; }
        public CBACnetValue GetValue() { return Value; }
    }

    public class CBACnetObjectPropertyReference
    {
        internal readonly int Device, Type, Instance, Property;
        internal CBACnetObjectPropertyReference(int device, int type, int instance, int property) { Device = device; Type = type; Instance = instance; Property = property; }
        public int GetDeviceIdentifierObjectInstance() { return Device; }
        public BACnetObjectType GetObjectIdentifierObjectType() { return (BACnetObjectType)Type; }
        public int GetObjectIdentifierObjectInstance() { return Instance; }
        public BACnetPropertyIdentifier GetPropertyIdentifier() { return (BACnetPropertyIdentifier)Property; }
        public override string ToString() { return "device " + Device + " object " + Type + " " + Instance + " property " + Property; }
    }

    /// <summary>A batch of property writes the program makes to its own objects.</summary>
    public class CBACnetObjectPropertyValues
    {
        private readonly CBACnetObjectPropertyValueList list = new CBACnetObjectPropertyValueList();
        public CBACnetObjectPropertyValueList GetObjectPropertyValues() { return list; }

        /// <summary>Writes the batch in order; 0 when every object was found, else -1 (logged).</summary>
        public int Write()
        {
            int missing = 0;
            lock (CBACnetDriver.Gate)
                foreach (CBACnetObjectPropertyValue v in list.Items)
                {
                    CBACnetObjectContainer o = CBACnetDriver.Current.Find(v.Device, (int)v.Type, v.Instance);
                    if (o != null) o.Set((int)v.Property, v.GetWriteValue().Value, v.Priority);
                    else if (missing++ == 0) CBACnetDriver.Current.GetMessageStack().Log(LOG_LEVEL.LL_ERROR, "Write failed, no object " + v.Type + " " + v.Instance + " in device " + v.Device);
                }
            return missing == 0 ? 0 : -1;
        }
    }

    public class CBACnetObjectPropertyValueList
    {
        internal readonly List<CBACnetObjectPropertyValue> Items = new List<CBACnetObjectPropertyValue>();
        public CBACnetObjectPropertyValue Add(int device, BACnetObjectType type, int instance, BACnetPropertyIdentifier property)
        {
            CBACnetObjectPropertyValue value = new CBACnetObjectPropertyValue { Device = device, Type = type, Instance = instance, Property = property };
            Items.Add(value);
            return value;
        }
    }

    public class CBACnetObjectPropertyValue
    {
        internal int Device, Instance, Priority;
        internal BACnetObjectType Type;
        internal BACnetPropertyIdentifier Property;
        private readonly CBACnetValue value = new CBACnetValue();
        public CBACnetValue GetWriteValue() { return value; }
        public void SetPriority(int priority) { Priority = priority; }
    }
}
