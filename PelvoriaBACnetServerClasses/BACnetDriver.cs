/*
 * Builds and runs a BACnet gateway whose virtual devices mirror rows of a SQL database. It reads
 * object settings from an Xml profile and creates one virtual device per PELVORIA_Nodes row, plus
 * one per Adura_Lighting row when that table exists. Start-up is a state machine: the caller
 * passes each returned state back into Start, which checks the network numbers, prepares the
 * objects file and ports, loads devices, removes stale ones, seeds present values and starts the
 * stack. Afterwards PollDatabase queues property writes for pending rows, sends them in one batch
 * and marks those rows handled. The ID lists from the update step and the ID offset from
 * configuration are shared state that every later poll depends on.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using com.scadaengine.bacnet;
using AMS.Profile;
using log4net;
using System.Reflection;
using System.IO;

namespace PelvoriaBACnetServerClasses
{
    /// <summary>
    /// Process-wide singleton that builds the gateway's device objects from the configuration file
    /// and the SQL database, runs the start-up state machine, and pushes new readings to the stack.
    /// Reach it through Instance; the protected constructor stops other code from creating a second
    /// copy.
    /// </summary>
    class BACnetDriver
    {
        /// <summary>
        /// Nested holder for the one shared driver. Its static field is private to this class, so
        /// BACnetDriver.Instance, reading through CreatorInstance, is how code in this file obtains
        /// the driver. The protected constructor is called from here and nowhere else in this file.
        /// </summary>
        private sealed class BACnetDriverCreator
        {
            /// <summary>
            /// Stays null until CreatorInstance is first read. From then on every caller gets the
            /// same driver.
            /// </summary>
            private static BACnetDriver _instance = null;

            /// <summary>
            /// Read by BACnetDriver.Instance. The first read runs the BACnetDriver constructor,
            /// which creates the stack wrapper and fixes the objects file path. Any cost or
            /// exception from that constructor therefore appears at the first use of Instance, not
            /// when the process starts.
            /// </summary>
            public static BACnetDriver CreatorInstance
            {
                get
                {
                    // Creation is lazy and takes no lock. The first reader constructs the driver,
                    // and later reads return that same object.
                    if (_instance == null)
                    {
                        _instance = new BACnetDriver();
                    }
                    // Every read after the first returns the object created by that first read.
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Start-up steps in the order Start walks through them: IDLE, LOAD, LOAD_FROM_DATABASE,
        /// VALIDATE_PELVORIA_DEVICES, UPDATE_PELVORIA_DEVICES, START_DRIVER, DONE. UPDATE_PELVORIA_DEVICES is
        /// declared before VALIDATE_PELVORIA_DEVICES, but the handlers move from validate to update, so
        /// the declared numeric order is not the run order.
        /// </summary>
        public enum START_STATE
        {
            /// <summary>
            /// Value the caller passes on its first Start call. ExecuteIdle moves on only when both
            /// configured network numbers lie in 0..65535. Otherwise Start returns -1 and the state
            /// stays IDLE, so a bad profile holds start-up at this step until the file is corrected
            /// and the profile is read again.
            /// </summary>
            IDLE = 0,
            /// <summary>
            /// Handled by ExecuteLoad, which deletes and reopens the objects file, checks
            /// registration and creates or adjusts the IP and virtual ports. It moves to
            /// LOAD_FROM_DATABASE whatever the registration result.
            /// </summary>
            LOAD,
            /// <summary>
            /// Handled by ExecuteLoadFromDatabase. That step adds one virtual device per database
            /// row and repeats, with a sleep between attempts, until the load succeeds on a virtual
            /// port whose network number matches the profile.
            /// </summary>
            LOAD_FROM_DATABASE,
            /// <summary>
            /// Handled by ExecuteUpdatePelvoriaDevices. Besides seeding present values, this step
            /// rebuilds virtualDeviceList and virtualAduraDeviceList, which PollDatabase reads.
            /// Polling has no device to query until this step has run.
            /// </summary>
            UPDATE_PELVORIA_DEVICES,
            /// <summary>
            /// Handled by ExecuteValidatePelvoriaDevices, which removes devices that no longer have
            /// a matching database row before the update step seeds values into them.
            /// </summary>
            VALIDATE_PELVORIA_DEVICES,
            /// <summary>
            /// Handled by ExecuteStartDriver. It registers stack messages and log levels, then
            /// starts the stack and its event handler. A failed start sleeps and the same state
            /// runs again.
            /// </summary>
            START_DRIVER,
            /// <summary>
            /// Final state. ExecuteStartDriver sets it only after both the stack and the event
            /// handler have been started. Start does nothing further for it.
            /// </summary>
            DONE
        }

        /// <summary>
        /// Besides the driver's own logging, the enabled levels of this logger decide in
        /// ExecuteStartDriver which stack log levels are registered. So the log4net configuration
        /// also controls what the stack reports.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(BACnetDriver));

        /// <summary>
        /// The one stack wrapper for this driver, created in the constructor. Ports, the local
        /// device, registration, serialization, the message stack, Start and Stop are all reached
        /// through it, and every member of this class uses it without a null check.
        /// </summary>
        private CBACnetDriver _BACnetModule;

        /// <summary>
        /// Full path of bacnet_objects.dat beside the executing assembly, set once in the
        /// constructor. ExecuteLoad deletes and then deserializes this path at start-up, so the two
        /// steps and Save share one file.
        /// </summary>
        private String m_objectsFileName;

        /// <summary>
        /// Each group of fields below holds one object's configurable properties, read by
        /// SetConfigFile. The occupied setpoint group (no suffix) feeds analog output 1, _UN feeds
        /// output 2, _CA and _HB feed outputs 3 and 4, and _CA_UN and _HB_UN feed outputs 5 and 6.
        /// </summary>
        private string setpointObjectName;
        /// <summary>
        /// Alarms defaults to false for all six setpoint groups, so setpoint outputs raise no
        /// events unless the profile turns them on. The analog input groups default to true.
        /// </summary>
        private bool setpointAlarms;
        /// <summary>
        /// Stored in the profile as an int and cast back to the enum. The default is ALARM for
        /// every group in this class.
        /// </summary>
        private BACnetNotifyType setpointNotifyType;
        private BACnetEngineeringUnits setpointUnits;
        /// <summary>
        /// Whole numbers in the profile, default 0 and 100, passed to SetMinPresValue and
        /// SetMaxPresValue of the output.
        /// </summary>
        private int setpointMinPresValue;
        private int setpointMaxPresValue;
        private float setpointResolution;
        /// <summary>
        /// Limits and deadband are float fields, but their defaults (100, 0 and 1) are int
        /// literals. The int overload of GetValue therefore reads them and the result is widened to
        /// float. The write-back then stores the float value.
        /// </summary>
        private float setpointHiLimit;
        private float setpointLoLimit;
        private float setpointDeadband;
        /// <summary>
        /// Passed straight to SetTimeDelay on the object. The default is 30.
        /// </summary>
        private int setpointTimeDelay;
        /// <summary>
        /// Limit enables default to true. Once Alarms is on, both limits are checked unless the
        /// profile turns one of them off.
        /// </summary>
        private bool setpointHiLimitEnable;
        private bool setpointLoLimitEnable;

        /// <summary>
        /// Unoccupied setpoint group for analog output 2 of a standard device. It is read from the
        /// Unoccupied_Setpoint Object section, with the same keys and defaults as the occupied
        /// group and Unoccupied_Setpoint as its name suffix.
        /// </summary>
        private string setpointObjectName_UN;
        private bool setpointAlarms_UN;
        private BACnetNotifyType setpointNotifyType_UN;
        private BACnetEngineeringUnits setpointUnits_UN;
        private int setpointMinPresValue_UN;
        private int setpointMaxPresValue_UN;
        private float setpointResolution_UN;
        private float setpointHiLimit_UN;
        private float setpointLoLimit_UN;
        private float setpointDeadband_UN;
        private int setpointTimeDelay_UN;
        private bool setpointHiLimitEnable_UN;
        private bool setpointLoLimitEnable_UN;

        /// <summary>
        /// Cool-above group for analog output 3 of a deadband device, read from the
        /// Setpoint_CoolAbove Object section. Its values reach the stack only for devices whose
        /// IsDeadband column was set when they were loaded.
        /// </summary>
        private string setpointObjectName_CA;
        private bool setpointAlarms_CA;
        private BACnetNotifyType setpointNotifyType_CA;
        private BACnetEngineeringUnits setpointUnits_CA;
        private int setpointMinPresValue_CA;
        private int setpointMaxPresValue_CA;
        /// <summary>
        /// The cool-above and heat-below resolutions are ints, read with an integer default of 1.
        /// The plain and unoccupied setpoint resolutions are floats with a default of 0.1.
        /// </summary>
        private int setpointResolution_CA;
        private float setpointHiLimit_CA;
        private float setpointLoLimit_CA;
        private float setpointDeadband_CA;
        private int setpointTimeDelay_CA;
        private bool setpointHiLimitEnable_CA;
        private bool setpointLoLimitEnable_CA;

        /// <summary>
        /// Heat-below group for analog output 4 of a deadband device, read from Setpoint_HeatBelow
        /// Object. Its resolution is an int like the cool-above group's.
        /// </summary>
        private string setpointObjectName_HB;
        private bool setpointAlarms_HB;
        private BACnetNotifyType setpointNotifyType_HB;
        private BACnetEngineeringUnits setpointUnits_HB;
        private int setpointMinPresValue_HB;
        private int setpointMaxPresValue_HB;
        private int setpointResolution_HB;
        private float setpointHiLimit_HB;
        private float setpointLoLimit_HB;
        private float setpointDeadband_HB;
        private int setpointTimeDelay_HB;
        private bool setpointHiLimitEnable_HB;
        private bool setpointLoLimitEnable_HB;

        /// <summary>
        /// Unoccupied cool-above group for analog output 5, read from Unoccupied_Setpoint_CoolAbove
        /// Object. UpdatePresentvalues and UpdateObjectProperty write this output only when
        /// occState is 2.
        /// </summary>
        private string setpointObjectName_CA_UN;
        private bool setpointAlarms_CA_UN;
        private BACnetNotifyType setpointNotifyType_CA_UN;
        private BACnetEngineeringUnits setpointUnits_CA_UN;
        private int setpointMinPresValue_CA_UN;
        private int setpointMaxPresValue_CA_UN;
        private int setpointResolution_CA_UN;
        private float setpointHiLimit_CA_UN;
        private float setpointLoLimit_CA_UN;
        private float setpointDeadband_CA_UN;
        private int setpointTimeDelay_CA_UN;
        private bool setpointHiLimitEnable_CA_UN;
        private bool setpointLoLimitEnable_CA_UN;

        /// <summary>
        /// Unoccupied heat-below group for analog output 6. It is the partner of output 5 and is
        /// written under the same occState 2 condition.
        /// </summary>
        private string setpointObjectName_HB_UN;
        private bool setpointAlarms_HB_UN;
        private BACnetNotifyType setpointNotifyType_HB_UN;
        private BACnetEngineeringUnits setpointUnits_HB_UN;
        private int setpointMinPresValue_HB_UN;
        private int setpointMaxPresValue_HB_UN;
        private int setpointResolution_HB_UN;
        private float setpointHiLimit_HB_UN;
        private float setpointLoLimit_HB_UN;
        private float setpointDeadband_HB_UN;
        private int setpointTimeDelay_HB_UN;
        private bool setpointHiLimitEnable_HB_UN;
        private bool setpointLoLimitEnable_HB_UN;

        /// <summary>
        /// Temperature group for analog input 1, which every node device has whatever its kind. Its
        /// Alarms default is true, unlike the setpoint groups, so a fresh profile enables
        /// temperature events.
        /// </summary>
        private string temperatureObjectName;
        private bool tempAlarms;
        private BACnetNotifyType tempNotifyType;
        private BACnetEngineeringUnits tempUnits;
        private int tempMinPresValue;
        private int tempMaxPresValue;
        private float tempResolution;
        private float temperatureHiLimit;
        private float temperatureLoLimit;
        private float temperatureDeadband;
        private int temperatureTimeDelay;
        private bool temperatureHiLimitEnable;
        private bool temperatureLoLimitEnable;

        /// <summary>
        /// Branch pressure group for analog input 2. Units default to pounds-force per square inch
        /// and resolution to 0.1. Polls write the Pressure column into this input when status bit 2
        /// is set.
        /// </summary>
        private string branchPressureObjectName;
        private bool branchPressureAlarms;
        private BACnetNotifyType branchPressureNotifyType;
        private BACnetEngineeringUnits branchPressureUnits;
        private int branchPressureMinPresValue;
        private int branchPressureMaxPresValue;
        private float branchPressureResolution;
        private float branchPressureHiLimit;
        private float branchPressureLoLimit;
        private float branchPressureDeadband;
        private int branchPressureTimeDelay;
        private bool branchPressureHiLimitEnable;
        private bool branchPressureLoLimitEnable;

        /// <summary>
        /// Battery group for analog input 3. Units default to percent and, unlike temperature and
        /// pressure, the resolution is an int with a default of 1. Polls write it when status bit 3
        /// is set.
        /// </summary>
        private string batteryLevelObjectName;
        private bool batteryLevelAlarms;
        private BACnetNotifyType batteryLevelNotifyType;
        private BACnetEngineeringUnits batteryLevelUnits;
        private int batteryLevelMinPresValue;
        private int batteryLevelMaxPresValue;
        private int batteryLevelResolution;
        private float batteryLevelHiLimit;
        private float batteryLevelLoLimit;
        private float batteryLevelDeadband;
        private int batteryLevelTimeDelay;
        private bool batteryLevelHiLimitEnable;
        private bool batteryLevelLoLimitEnable;

        /// <summary>
        /// Override group for binary input 1. Binary objects carry active and inactive texts and
        /// one alarm value instead of units, limits and deadband, so this group is smaller than the
        /// analog ones.
        /// </summary>
        private string occupancyOverrideObjectName;
        private bool occupancyOverrideAlarms;
        private BACnetNotifyType occupancyOverrideNotifyType;
        /// <summary>
        /// true makes BINARY_ACTIVE the alarm value of binary input 1, and false makes it
        /// BINARY_INACTIVE. The default is true.
        /// </summary>
        private bool occupancyOverrideAlarmValue;
        private int occupancyOverrideTimeDelay;
        private string occupancyOverrideActiveText;
        private string occupancyOverrideInactiveText;

        /// <summary>
        /// Occupancy state group for binary output 1. Its texts default to Occupied and Unoccupied.
        /// These line up with occState 1 (active) and 2 (inactive), as written by
        /// UpdatePresentvalues and AddOccupancyState.
        /// </summary>
        private string occupancyStateObjectName;
        private bool occupancyStateAlarms;
        private BACnetNotifyType occupancyStateNotifyType;
        private bool occupancyStateAlarmValue;
        private int occupancyStateTimeDelay;
        private string occupancyStateActiveText;
        private string occupancyStateInactiveText;

        /// <summary>
        /// Name suffix for notification class 1 on each node device, default Alarms. For a node
        /// Room1 this gives Room1_Alarms.
        /// </summary>
        private string notificationClassObjectName;
        /// <summary>
        /// A value of -1 means no recipient: LoadPelvoriaDevice adds a recipient only when this is
        /// greater than -1.
        /// </summary>
        private int notificationClassRecipientDevice;
        /// <summary>
        /// One priority, default 192, written to all three transition slots of the notification
        /// class.
        /// </summary>
        private int notificationClassPriority;

        /// <summary>
        /// Read from BBMDServer, default 0. A non-zero value gives the IP port 20 foreign-device
        /// slots, both when the port is created and on the network-number pass in ExecuteLoad.
        /// </summary>
        private int bbmdServer;
        /// <summary>
        /// Holds the result of _BACnetModule.Deserialize. Zero makes ExecuteLoad delete the objects
        /// file and deserialize again; non-zero makes it create fresh IP and virtual ports.
        /// </summary>
        private int reload;
        /// <summary>
        /// Read from logNetworkTraffic, default false. Together with the log4net debug level, it
        /// gates the network and debug stack log levels.
        /// </summary>
        private bool logNetworkTraffic;

        /// <summary>
        /// Network number of the IP port, default 1. ExecuteIdle rejects values outside 0..65535
        /// before any port is touched.
        /// </summary>
        private int localNetworkNumber;
        /// <summary>
        /// Network number of the virtual port that hosts the virtual devices, default 10.
        /// ExecuteLoadFromDatabase loads devices only into a virtual port carrying this number.
        /// </summary>
        private int virtualNetworkNumber;
        /// <summary>
        /// Local device strings from the PELVORIA Gateway section. They are set on the local device
        /// only in the branch of ExecuteLoad that creates new ports.
        /// </summary>
        private string localDeviceObjectName;
        private string localDeviceDescription;
        private string localDeviceLocation;
        private string localDeviceModelName;
        /// <summary>
        /// Read and written back to the profile. ExecuteLoad fills the local device's application
        /// software version from the assembly version instead of this value.
        /// </summary>
        private string localDeviceApplicationSoftwareVersion;

        /// <summary>
        /// Taken from the stack's registration object in SetConfigFile. It is used for the profile
        /// write-back and for the registration failure log line.
        /// </summary>
        private String serialNumber;
        /// <summary>
        /// Read from the profile key RegistationCode. ExecuteLoad passes it to Register only when
        /// the stack is unregistered and the string is not empty.
        /// </summary>
        private String registrationCode;

        /// <summary>
        /// Set when the object set changes and cleared by Save. It is volatile because
        /// SetSaveRequired, Save and the loaders may run on different threads.
        /// </summary>
        private volatile bool saveFlag;
        /// <summary>
        /// Makes SetConfigFile run only once, even though Start calls it on every state step.
        /// </summary>
        private volatile bool configFlag;

        /// <summary>
        /// Device IDs that UpdatePelvoriaDevices matched to a virtual device. PollDatabase builds its IN
        /// list from these, so PELVORIA devices added after the update step are not polled.
        /// </summary>
        private List<int> virtualDeviceList;   // keeps track of listings from PELVORIA_Nodes which are virtual devices
        /// <summary>
        /// Offset added to the Adura_Lighting ID to form a device ID, and subtracted again to turn
        /// a device ID back into a table ID. It stays 0 unless IsAduraPresent sets it. Example:
        /// with 2200000, row ID 5 becomes device 2200005.
        /// </summary>
        private int m_MAX_WPTBACnetObjectIDGap;

        //Adura Specific Objects
        private List<int> virtualAduraDeviceList;           // keeps track of listings from Adura_Lighting which are virtual devices        
        /// <summary>
        /// Set once in SetConfigFile from IsAduraPresent. It decides whether the lighting objects
        /// are configured, loaded, validated, updated and polled.
        /// </summary>
        private bool m_IsAduraPresent;

        /// <summary>
        /// Lighting groups follow the same pattern as the node groups. They are read, written back
        /// and applied only when m_IsAduraPresent is true. Wattage feeds analog input 1 of a
        /// lighting device; its units default to kilowatts and its resolution is an int.
        /// </summary>
        private string lightWattageObjectName;
        private bool lightWattageAlarms;
        private BACnetNotifyType lightWattageNotifyType;
        private BACnetEngineeringUnits lightWattageUnits;
        private int lightWattageMinPresValue;
        private int lightWattageMaxPresValue;
        private int lightWattageResolution;
        private float lightWattageHiLimit;
        private float lightWattageLoLimit;
        private float lightWattageDeadband;
        private int lightWattageTimeDelay;
        private bool lightWattageHiLimitEnable;
        private bool lightWattageLoLimitEnable;

        /// <summary>
        /// Current group for analog input 2 of a lighting device. Its units default to milliamperes
        /// and its resolution is an int with default 1.
        /// </summary>
        private string lightCurrentObjectName;
        private bool lightCurrentAlarms;
        private BACnetNotifyType lightCurrentNotifyType;
        private BACnetEngineeringUnits lightCurrentUnits;
        private int lightCurrentMinPresValue;
        private int lightCurrentMaxPresValue;
        private int lightCurrentResolution;
        private float lightCurrentHiLimit;
        private float lightCurrentLoLimit;
        private float lightCurrentDeadband;
        private int lightCurrentTimeDelay;
        private bool lightCurrentHiLimitEnable;
        private bool lightCurrentLoLimitEnable;

        /// <summary>
        /// Relay state group for analog input 3. It is an analog input with no units by default,
        /// and polls write the RelayState column into it as a real.
        /// </summary>
        private string lightRelayStateObjectName;
        private bool lightRelayStateAlarms;
        private BACnetNotifyType lightRelayStateNotifyType;
        private BACnetEngineeringUnits lightRelayStateUnits;
        private int lightRelayStateMinPresValue;
        private int lightRelayStateMaxPresValue;
        private int lightRelayStateResolution;
        private float lightRelayStateHiLimit;
        private float lightRelayStateLoLimit;
        private float lightRelayStateDeadband;
        private int lightRelayStateTimeDelay;
        private bool lightRelayStateHiLimitEnable;
        private bool lightRelayStateLoLimitEnable;

        /// <summary>
        /// Status group for analog input 4. The Status value that fills this input also sets
        /// reliability: 2 marks all four inputs of the device NO_SENSOR.
        /// </summary>
        private string lightStatusObjectName;
        private bool lightStatusAlarms;
        private BACnetNotifyType lightStatusNotifyType;
        private BACnetEngineeringUnits lightStatusUnits;
        private int lightStatusMinPresValue;
        private int lightStatusMaxPresValue;
        private int lightStatusResolution;
        private float lightStatusHiLimit;
        private float lightStatusLoLimit;
        private float lightStatusDeadband;
        private int lightStatusTimeDelay;
        private bool lightStatusHiLimitEnable;
        private bool lightStatusLoLimitEnable;

        /**
        * Constructor
        */
        protected BACnetDriver()
        { // exists only to defeat instantiation.
            // The stack wrapper is created here so SetConfigFile can read the serial number from
            // it before any state step runs.
            _BACnetModule = new CBACnetDriver();

            // The objects file lives beside the executing assembly, not in the working directory.
            // Save writes to this same path.
            m_objectsFileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\bacnet_objects.dat";

            // Cleared so the first Start call runs the body of SetConfigFile. Only a read and
            // write-back that finishes without an exception sets it.
            configFlag = false;
        }

        /// <summary>
        /// Public way to reach the driver. The first read constructs it, which creates the stack
        /// wrapper. The profile is not read until Start is first called.
        /// </summary>
        public static BACnetDriver Instance
        {
            get
            {
                return BACnetDriverCreator.CreatorInstance;
            }
        }

        /// <summary>
        /// Reads every object setting from the Xml profile, falling back to the default for each
        /// missing key, and then writes the values back. After the first run the file lists every
        /// key explicitly. Any exception is logged and leaves configFlag clear, so the next start
        /// step reads the file again.
        /// </summary>
        private void SetConfigFile()
        {
            // Once a pass succeeds, every later Start call skips the whole body. Profile edits
            // made after that are not applied to the fields held here.
            if (!configFlag)
            {
                logger.Info("Read and set the config file");

                //Attempt to modify the Application's configuration values
                try
                {
                    //Open the application's configuration file into an Xml object
                    Xml propertyList = new Xml();

                    //Collect the all the configuration values into the class varaibles
                    localNetworkNumber = propertyList.GetValue("PELVORIA Gateway", "LocalNetworkNumber", 1);
                    // With no profile entries, a new installation comes up with IP network 1,
                    // virtual network 10 and a local device named PELVORIA Gateway.
                    virtualNetworkNumber = propertyList.GetValue("PELVORIA Gateway", "VirtualNetworkNumber", 10);
                    localDeviceObjectName = propertyList.GetValue("PELVORIA Gateway", "ObjectName", "PELVORIA Gateway");
                    localDeviceDescription = propertyList.GetValue("PELVORIA Gateway", "Description", "");
                    localDeviceLocation = propertyList.GetValue("PELVORIA Gateway", "Location", "");
                    localDeviceModelName = propertyList.GetValue("PELVORIA Gateway", "ModelName", "");
                    localDeviceApplicationSoftwareVersion = propertyList.GetValue("PELVORIA Gateway", "ApplicationSoftwareVersion", "");
                    // Always zero here, so ExecuteLoad always deletes bacnet_objects.dat and
                    // rebuilds the objects from the database at start-up.
                    reload = 0; // force objects to be loaded from database
                    // Read as an int flag. ExecuteLoad treats any non-zero value as on.
                    bbmdServer = propertyList.GetValue("PELVORIA Gateway", "BBMDServer", 0);

                    // The serial number comes from the stack, not from the file. It is written to
                    // the file only so the registration failure message can show it.
                    serialNumber = _BACnetModule.GetRegistration().GetSerialNumber();
                    // The key is spelt "RegistationCode", and the write-back uses the same
                    // spelling. Both places must change together, or the code saved in existing
                    // files will no longer be read.
                    registrationCode = propertyList.GetValue("PELVORIA Gateway", "RegistationCode", "");

                    // Read with a bool default. It takes effect only together with the log4net
                    // debug level in ExecuteStartDriver.
                    logNetworkTraffic = propertyList.GetValue("PELVORIA Gateway", "logNetworkTraffic", false);

                    //Load the setpoint values from the "Setpoint Object" section:
                    setpointObjectName = propertyList.GetValue("Setpoint Object", "ObjectName", "Setpoint");
                    // Enum settings are stored as ints. The default is cast to int, which selects
                    // the int overload, and the result is cast back. The cast does not check that
                    // the number names a defined member of the enum.
                    setpointUnits = (BACnetEngineeringUnits)propertyList.GetValue("Setpoint Object", "EngineeringUnits", (int)BACnetEngineeringUnits.UNITS_DEGREES_FAHRENHEIT);
                    // Present value range, default 0 to 100 for every setpoint group.
                    setpointMinPresValue = propertyList.GetValue("Setpoint Object", "MinPresValue", 0);
                    setpointMaxPresValue = propertyList.GetValue("Setpoint Object", "MaxPresValue", 100);
                    // The default 0.1 is a double, so it is cast to float. The _CA and _HB
                    // resolutions use an int default instead.
                    setpointResolution = (float)propertyList.GetValue("Setpoint Object", "Resolution", 0.1);
                    // Setpoint events default to off.
                    setpointAlarms = propertyList.GetValue("Setpoint Object", "Alarms", false);
                    setpointNotifyType = (BACnetNotifyType)propertyList.GetValue("Setpoint Object", "NotifyType", (int)BACnetNotifyType.ALARM);
                    // The int defaults select the int overload, and the result is widened to the
                    // float field.
                    setpointLoLimit = propertyList.GetValue("Setpoint Object", "Low Limit", 0);
                    setpointHiLimit = propertyList.GetValue("Setpoint Object", "High Limit", 100);
                    setpointDeadband = propertyList.GetValue("Setpoint Object", "Alarm Deadband", 1);
                    // The time delay defaults to 30 in every section that has one.
                    setpointTimeDelay = propertyList.GetValue("Setpoint Object", "Alarm Time Delay", 30);
                    // Limit enables default to true, so once alarms are on both limits are
                    // checked.
                    setpointLoLimitEnable = propertyList.GetValue("Setpoint Object", "Low Limit Enable", true);
                    setpointHiLimitEnable = propertyList.GetValue("Setpoint Object", "High Limit Enable", true);

                    //Load the setpoint values from the "Setpoint Unoccupied Object" section:
                    setpointObjectName_UN = propertyList.GetValue("Unoccupied_Setpoint Object", "ObjectName", "Unoccupied_Setpoint");
                    // Each group repeats the same keys under its own section name. The section and
                    // key strings must match the write-back below exactly, or a saved value would
                    // sit under a key that is never read.
                    setpointUnits_UN = (BACnetEngineeringUnits)propertyList.GetValue("Unoccupied_Setpoint Object", "EngineeringUnits", (int)BACnetEngineeringUnits.UNITS_DEGREES_FAHRENHEIT);
                    setpointMinPresValue_UN = propertyList.GetValue("Unoccupied_Setpoint Object", "MinPresValue", 0);
                    setpointMaxPresValue_UN = propertyList.GetValue("Unoccupied_Setpoint Object", "MaxPresValue", 100);
                    setpointResolution_UN = (float)propertyList.GetValue("Unoccupied_Setpoint Object", "Resolution", 0.1);
                    setpointAlarms_UN = propertyList.GetValue("Unoccupied_Setpoint Object", "Alarms", false);
                    setpointNotifyType_UN = (BACnetNotifyType)propertyList.GetValue("Unoccupied_Setpoint Object", "NotifyType", (int)BACnetNotifyType.ALARM);
                    setpointLoLimit_UN = propertyList.GetValue("Unoccupied_Setpoint Object", "Low Limit", 0);
                    setpointHiLimit_UN = propertyList.GetValue("Unoccupied_Setpoint Object", "High Limit", 100);
                    setpointDeadband_UN = propertyList.GetValue("Unoccupied_Setpoint Object", "Alarm Deadband", 1);
                    setpointTimeDelay_UN = propertyList.GetValue("Unoccupied_Setpoint Object", "Alarm Time Delay", 30);
                    setpointLoLimitEnable_UN = propertyList.GetValue("Unoccupied_Setpoint Object", "Low Limit Enable", true);
                    setpointHiLimitEnable_UN = propertyList.GetValue("Unoccupied_Setpoint Object", "High Limit Enable", true);

                    //Load the setpoint values from the "Setpoint_CoolAbove Object" section:
                    setpointObjectName_CA = propertyList.GetValue("Setpoint_CoolAbove Object", "ObjectName", "Setpoint_CoolAbove");
                    // Cool-above settings for analog output 3. The keys are the same as in the
                    // sections above.
                    setpointUnits_CA = (BACnetEngineeringUnits)propertyList.GetValue("Setpoint_CoolAbove Object", "EngineeringUnits", (int)BACnetEngineeringUnits.UNITS_DEGREES_FAHRENHEIT);
                    setpointMinPresValue_CA = propertyList.GetValue("Setpoint_CoolAbove Object", "MinPresValue", 0);
                    setpointMaxPresValue_CA = propertyList.GetValue("Setpoint_CoolAbove Object", "MaxPresValue", 100);
                    setpointResolution_CA = propertyList.GetValue("Setpoint_CoolAbove Object", "Resolution", 1);
                    setpointAlarms_CA = propertyList.GetValue("Setpoint_CoolAbove Object", "Alarms", false);
                    setpointNotifyType_CA = (BACnetNotifyType)propertyList.GetValue("Setpoint_CoolAbove Object", "NotifyType", (int)BACnetNotifyType.ALARM);
                    setpointLoLimit_CA = propertyList.GetValue("Setpoint_CoolAbove Object", "Low Limit", 0);
                    setpointHiLimit_CA = propertyList.GetValue("Setpoint_CoolAbove Object", "High Limit", 100);
                    setpointDeadband_CA = propertyList.GetValue("Setpoint_CoolAbove Object", "Alarm Deadband", 1);
                    setpointTimeDelay_CA = propertyList.GetValue("Setpoint_CoolAbove Object", "Alarm Time Delay", 30);
                    setpointLoLimitEnable_CA = propertyList.GetValue("Setpoint_CoolAbove Object", "Low Limit Enable", true);
                    setpointHiLimitEnable_CA = propertyList.GetValue("Setpoint_CoolAbove Object", "High Limit Enable", true);

                    //Load the setpoint values from the "Setpoint_HeatBelow Object" section:
                    setpointObjectName_HB = propertyList.GetValue("Setpoint_HeatBelow Object", "ObjectName", "Setpoint_HeatBelow");
                    // Heat-below settings for analog output 4.
                    setpointUnits_HB = (BACnetEngineeringUnits)propertyList.GetValue("Setpoint_HeatBelow Object", "EngineeringUnits", (int)BACnetEngineeringUnits.UNITS_DEGREES_FAHRENHEIT);
                    setpointMinPresValue_HB = propertyList.GetValue("Setpoint_HeatBelow Object", "MinPresValue", 0);
                    setpointMaxPresValue_HB = propertyList.GetValue("Setpoint_HeatBelow Object", "MaxPresValue", 100);
                    setpointResolution_HB = propertyList.GetValue("Setpoint_HeatBelow Object", "Resolution", 1);
                    setpointAlarms_HB = propertyList.GetValue("Setpoint_HeatBelow Object", "Alarms", false);
                    setpointNotifyType_HB = (BACnetNotifyType)propertyList.GetValue("Setpoint_HeatBelow Object", "NotifyType", (int)BACnetNotifyType.ALARM);
                    setpointLoLimit_HB = propertyList.GetValue("Setpoint_HeatBelow Object", "Low Limit", 0);
                    setpointHiLimit_HB = propertyList.GetValue("Setpoint_HeatBelow Object", "High Limit", 100);
                    setpointDeadband_HB = propertyList.GetValue("Setpoint_HeatBelow Object", "Alarm Deadband", 1);
                    setpointTimeDelay_HB = propertyList.GetValue("Setpoint_HeatBelow Object", "Alarm Time Delay", 30);
                    setpointLoLimitEnable_HB = propertyList.GetValue("Setpoint_HeatBelow Object", "Low Limit Enable", true);
                    setpointHiLimitEnable_HB = propertyList.GetValue("Setpoint_HeatBelow Object", "High Limit Enable", true);


                    //Load the setpoint values from the "Unoccupied_Setpoint_CoolAbove Object" section:
                    setpointObjectName_CA_UN = propertyList.GetValue("Unoccupied_Setpoint_CoolAbove Object", "ObjectName", "Unoccupied_Setpoint_CoolAbove");
                    // Unoccupied cool-above settings for analog output 5.
                    setpointUnits_CA_UN = (BACnetEngineeringUnits)propertyList.GetValue("Unoccupied_Setpoint_CoolAbove Object", "EngineeringUnits", (int)BACnetEngineeringUnits.UNITS_DEGREES_FAHRENHEIT);
                    setpointMinPresValue_CA_UN = propertyList.GetValue("Unoccupied_Setpoint_CoolAbove Object", "MinPresValue", 0);
                    setpointMaxPresValue_CA_UN = propertyList.GetValue("Unoccupied_Setpoint_CoolAbove Object", "MaxPresValue", 100);
                    setpointResolution_CA_UN = propertyList.GetValue("Unoccupied_Setpoint_CoolAbove Object", "Resolution", 1);
                    setpointAlarms_CA_UN = propertyList.GetValue("Unoccupied_Setpoint_CoolAbove Object", "Alarms", false);
                    setpointNotifyType_CA_UN = (BACnetNotifyType)propertyList.GetValue("Unoccupied_Setpoint_CoolAbove Object", "NotifyType", (int)BACnetNotifyType.ALARM);
                    setpointLoLimit_CA_UN = propertyList.GetValue("Unoccupied_Setpoint_CoolAbove Object", "Low Limit", 0);
                    setpointHiLimit_CA_UN = propertyList.GetValue("Unoccupied_Setpoint_CoolAbove Object", "High Limit", 100);
                    setpointDeadband_CA_UN = propertyList.GetValue("Unoccupied_Setpoint_CoolAbove Object", "Alarm Deadband", 1);
                    setpointTimeDelay_CA_UN = propertyList.GetValue("Unoccupied_Setpoint_CoolAbove Object", "Alarm Time Delay", 30);
                    setpointLoLimitEnable_CA_UN = propertyList.GetValue("Unoccupied_Setpoint_CoolAbove Object", "Low Limit Enable", true);
                    setpointHiLimitEnable_CA_UN = propertyList.GetValue("Unoccupied_Setpoint_CoolAbove Object", "High Limit Enable", true);

                    //Load the setpoint values from the "Unoccupied_Setpoint_HeatBelow Object" section:
                    setpointObjectName_HB_UN = propertyList.GetValue("Unoccupied_Setpoint_HeatBelow Object", "ObjectName", "Unoccupied_Setpoint_HeatBelow");
                    // Unoccupied heat-below settings for analog output 6.
                    setpointUnits_HB_UN = (BACnetEngineeringUnits)propertyList.GetValue("Unoccupied_Setpoint_HeatBelow Object", "EngineeringUnits", (int)BACnetEngineeringUnits.UNITS_DEGREES_FAHRENHEIT);
                    setpointMinPresValue_HB_UN = propertyList.GetValue("Unoccupied_Setpoint_HeatBelow Object", "MinPresValue", 0);
                    setpointMaxPresValue_HB_UN = propertyList.GetValue("Unoccupied_Setpoint_HeatBelow Object", "MaxPresValue", 100);
                    setpointResolution_HB_UN = propertyList.GetValue("Unoccupied_Setpoint_HeatBelow Object", "Resolution", 1);
                    setpointAlarms_HB_UN = propertyList.GetValue("Unoccupied_Setpoint_HeatBelow Object", "Alarms", false);
                    setpointNotifyType_HB_UN = (BACnetNotifyType)propertyList.GetValue("Unoccupied_Setpoint_HeatBelow Object", "NotifyType", (int)BACnetNotifyType.ALARM);
                    setpointLoLimit_HB_UN = propertyList.GetValue("Unoccupied_Setpoint_HeatBelow Object", "Low Limit", 0);
                    setpointHiLimit_HB_UN = propertyList.GetValue("Unoccupied_Setpoint_HeatBelow Object", "High Limit", 100);
                    setpointDeadband_HB_UN = propertyList.GetValue("Unoccupied_Setpoint_HeatBelow Object", "Alarm Deadband", 1);
                    setpointTimeDelay_HB_UN = propertyList.GetValue("Unoccupied_Setpoint_HeatBelow Object", "Alarm Time Delay", 30);
                    setpointLoLimitEnable_HB_UN = propertyList.GetValue("Unoccupied_Setpoint_HeatBelow Object", "Low Limit Enable", true);
                    setpointHiLimitEnable_HB_UN = propertyList.GetValue("Unoccupied_Setpoint_HeatBelow Object", "High Limit Enable", true);

                    //Load the setpoint values from the "Temperature Object" section:
                    temperatureObjectName = propertyList.GetValue("Temperature Object", "ObjectName", "Current_Temp");
                    // Temperature units default to degrees Fahrenheit like the setpoints, so
                    // readings and setpoints share a unit unless the profile changes one of them.
                    tempUnits = (BACnetEngineeringUnits)propertyList.GetValue("Temperature Object", "EngineeringUnits", (int)BACnetEngineeringUnits.UNITS_DEGREES_FAHRENHEIT);
                    tempMinPresValue = propertyList.GetValue("Temperature Object", "MinPresValue", 0);
                    tempMaxPresValue = propertyList.GetValue("Temperature Object", "MaxPresValue", 100);
                    tempResolution = (float)propertyList.GetValue("Temperature Object", "Resolution", 0.1);
                    // Temperature events default to on, unlike the setpoints.
                    tempAlarms = propertyList.GetValue("Temperature Object", "Alarms", true);
                    tempNotifyType = (BACnetNotifyType)propertyList.GetValue("Temperature Object", "NotifyType", (int)BACnetNotifyType.ALARM);
                    temperatureLoLimit = propertyList.GetValue("Temperature Object", "Low Limit", 0);
                    temperatureHiLimit = propertyList.GetValue("Temperature Object", "High Limit", 100);
                    temperatureDeadband = propertyList.GetValue("Temperature Object", "Alarm Deadband", 1);
                    temperatureTimeDelay = propertyList.GetValue("Temperature Object", "Alarm Time Delay", 30);
                    temperatureLoLimitEnable = propertyList.GetValue("Temperature Object", "Low Limit Enable", true);
                    temperatureHiLimitEnable = propertyList.GetValue("Temperature Object", "High Limit Enable", true);

                    //Load the setpoint values from the "BranchPressure Object" section:
                    branchPressureObjectName = propertyList.GetValue("BranchPressure Object", "ObjectName", "Branch_Pressure");
                    // Pressure is the only node group whose units default to pounds-force per
                    // square inch.
                    branchPressureUnits = (BACnetEngineeringUnits)propertyList.GetValue("BranchPressure Object", "EngineeringUnits", (int)BACnetEngineeringUnits.UNITS_POUNDS_FORCE_PER_SQUARE_INCH);
                    branchPressureMinPresValue = propertyList.GetValue("BranchPressure Object", "MinPresValue", 0);
                    branchPressureMaxPresValue = propertyList.GetValue("BranchPressure Object", "MaxPresValue", 100);
                    branchPressureResolution = (float)propertyList.GetValue("BranchPressure Object", "Resolution", 0.1);
                    // Pressure events default to on.
                    branchPressureAlarms = propertyList.GetValue("BranchPressure Object", "Alarms", true);
                    branchPressureNotifyType = (BACnetNotifyType)propertyList.GetValue("BranchPressure Object", "NotifyType", (int)BACnetNotifyType.ALARM);
                    branchPressureLoLimit = propertyList.GetValue("BranchPressure Object", "Low Limit", 0);
                    branchPressureHiLimit = propertyList.GetValue("BranchPressure Object", "High Limit", 100);
                    branchPressureDeadband = propertyList.GetValue("BranchPressure Object", "Alarm Deadband", 1);
                    branchPressureTimeDelay = propertyList.GetValue("BranchPressure Object", "Alarm Time Delay", 30);
                    branchPressureLoLimitEnable = propertyList.GetValue("BranchPressure Object", "Low Limit Enable", true);
                    branchPressureHiLimitEnable = propertyList.GetValue("BranchPressure Object", "High Limit Enable", true);

                    //Load the setpoint values from the "BatteryLevel Object" section:
                    batteryLevelObjectName = propertyList.GetValue("BatteryLevel Object", "ObjectName", "Battery_Level");
                    // Battery units default to percent, and its resolution uses the int overload
                    // with a default of 1.
                    batteryLevelUnits = (BACnetEngineeringUnits)propertyList.GetValue("BatteryLevel Object", "EngineeringUnits", (int)BACnetEngineeringUnits.UNITS_PERCENT);
                    batteryLevelMinPresValue = propertyList.GetValue("BatteryLevel Object", "MinPresValue", 0);
                    batteryLevelMaxPresValue = propertyList.GetValue("BatteryLevel Object", "MaxPresValue", 100);
                    batteryLevelResolution = propertyList.GetValue("BatteryLevel Object", "Resolution", 1);
                    batteryLevelAlarms = propertyList.GetValue("BatteryLevel Object", "Alarms", true);
                    batteryLevelNotifyType = (BACnetNotifyType)propertyList.GetValue("BatteryLevel Object", "NotifyType", (int)BACnetNotifyType.ALARM);
                    batteryLevelLoLimit = propertyList.GetValue("BatteryLevel Object", "Low Limit", 0);
                    batteryLevelHiLimit = propertyList.GetValue("BatteryLevel Object", "High Limit", 100);
                    batteryLevelDeadband = propertyList.GetValue("BatteryLevel Object", "Alarm Deadband", 1);
                    batteryLevelTimeDelay = propertyList.GetValue("BatteryLevel Object", "Alarm Time Delay", 30);
                    batteryLevelLoLimitEnable = propertyList.GetValue("BatteryLevel Object", "Low Limit Enable", true);
                    batteryLevelHiLimitEnable = propertyList.GetValue("BatteryLevel Object", "High Limit Enable", true);

                    //Load the setpoint values from the "OccupancyOverride Object" section:
                    occupancyOverrideObjectName = propertyList.GetValue("Occupancy Object", "ObjectName", "Occ_Override");
                    // These override settings live in the section named Occupancy Object, and the
                    // write-back uses the same name. The texts default to On and Off.
                    occupancyOverrideActiveText = propertyList.GetValue("Occupancy Object", "ActiveText", "On");
                    occupancyOverrideInactiveText = propertyList.GetValue("Occupancy Object", "InactiveText", "Off");
                    occupancyOverrideAlarms = propertyList.GetValue("Occupancy Object", "Alarms", false);
                    occupancyOverrideNotifyType = (BACnetNotifyType)propertyList.GetValue("Occupancy Object", "NotifyType", (int)BACnetNotifyType.ALARM);
                    // The default true becomes BINARY_ACTIVE in LoadPelvoriaDevice.
                    occupancyOverrideAlarmValue = propertyList.GetValue("Occupancy Object", "AlarmValue", true);
                    occupancyOverrideTimeDelay = propertyList.GetValue("Occupancy Object", "Alarm Time Delay", 30);

                    //Load the setpoint values from the "OccupancyState Object" section:
                    occupancyStateObjectName = propertyList.GetValue("OccupancyState Object", "ObjectName", "Occ_State");
                    // The texts default to Occupied and Unoccupied for binary output 1.
                    occupancyStateActiveText = propertyList.GetValue("OccupancyState Object", "ActiveText", "Occupied");
                    occupancyStateInactiveText = propertyList.GetValue("OccupancyState Object", "InactiveText", "Unoccupied");
                    occupancyStateAlarms = propertyList.GetValue("OccupancyState Object", "Alarms", false);
                    occupancyStateNotifyType = (BACnetNotifyType)propertyList.GetValue("OccupancyState Object", "NotifyType", (int)BACnetNotifyType.ALARM);
                    occupancyStateAlarmValue = propertyList.GetValue("OccupancyState Object", "AlarmValue", true);
                    occupancyStateTimeDelay = propertyList.GetValue("OccupancyState Object", "Alarm Time Delay", 30);

                    //Load the setpoint values from the "Notification Class" section:
                    notificationClassObjectName = propertyList.GetValue("Notification Class", "ObjectName", "Alarms");
                    // -1 is the default and means no recipient is added to the notification class.
                    notificationClassRecipientDevice = propertyList.GetValue("Notification Class", "Recipient Device", -1);
                    // The default priority of 192 is used for every transition slot.
                    notificationClassPriority = propertyList.GetValue("Notification Class", "Priority", 192);

                    // Runs a database query while the configuration is read. A failure here lands
                    // in the catch below, which leaves the lighting settings unread until the retry.
                    m_IsAduraPresent = IsAduraPresent();
                    // The lighting sections are read only when the table exists. A profile on a
                    // system without it never gains those sections, and the lighting fields keep
                    // their type defaults.
                    if (m_IsAduraPresent)
                    {
                        //Load the setpoint values from the "LightWattage Object" section:
                        lightWattageObjectName = propertyList.GetValue("LightWattage Object", "ObjectName", "Light_Wattage");
                        lightWattageUnits = (BACnetEngineeringUnits)propertyList.GetValue("LightWattage Object", "EngineeringUnits", (int)BACnetEngineeringUnits.UNITS_KILOWATTS);
                        lightWattageMinPresValue = propertyList.GetValue("LightWattage Object", "MinPresValue", 0);
                        lightWattageMaxPresValue = propertyList.GetValue("LightWattage Object", "MaxPresValue", 100);
                        lightWattageResolution = propertyList.GetValue("LightWattage Object", "Resolution", 1);
                        lightWattageAlarms = propertyList.GetValue("LightWattage Object", "Alarms", true);
                        lightWattageNotifyType = (BACnetNotifyType)propertyList.GetValue("LightWattage Object", "NotifyType", (int)BACnetNotifyType.ALARM);
                        lightWattageLoLimit = propertyList.GetValue("LightWattage Object", "Low Limit", 0);
                        lightWattageHiLimit = propertyList.GetValue("LightWattage Object", "High Limit", 100);
                        lightWattageDeadband = propertyList.GetValue("LightWattage Object", "Alarm Deadband", 1);
                        lightWattageTimeDelay = propertyList.GetValue("LightWattage Object", "Alarm Time Delay", 30);
                        lightWattageLoLimitEnable = propertyList.GetValue("LightWattage Object", "Low Limit Enable", true);
                        lightWattageHiLimitEnable = propertyList.GetValue("LightWattage Object", "High Limit Enable", true);

                        //Load the setpoint values from the "LightCurrent Object" section:
                        lightCurrentObjectName = propertyList.GetValue("LightCurrent Object", "ObjectName", "Light_Current");
                        lightCurrentUnits = (BACnetEngineeringUnits)propertyList.GetValue("LightCurrent Object", "EngineeringUnits", (int)BACnetEngineeringUnits.UNITS_MILLIAMPERES);
                        lightCurrentMinPresValue = propertyList.GetValue("LightCurrent Object", "MinPresValue", 0);
                        lightCurrentMaxPresValue = propertyList.GetValue("LightCurrent Object", "MaxPresValue", 100);
                        lightCurrentResolution = propertyList.GetValue("LightCurrent Object", "Resolution", 1);
                        lightCurrentAlarms = propertyList.GetValue("LightCurrent Object", "Alarms", true);
                        lightCurrentNotifyType = (BACnetNotifyType)propertyList.GetValue("LightCurrent Object", "NotifyType", (int)BACnetNotifyType.ALARM);
                        lightCurrentLoLimit = propertyList.GetValue("LightCurrent Object", "Low Limit", 0);
                        lightCurrentHiLimit = propertyList.GetValue("LightCurrent Object", "High Limit", 100);
                        lightCurrentDeadband = propertyList.GetValue("LightCurrent Object", "Alarm Deadband", 1);
                        lightCurrentTimeDelay = propertyList.GetValue("LightCurrent Object", "Alarm Time Delay", 30);
                        lightCurrentLoLimitEnable = propertyList.GetValue("LightCurrent Object", "Low Limit Enable", true);
                        lightCurrentHiLimitEnable = propertyList.GetValue("LightCurrent Object", "High Limit Enable", true);

                        //Load the setpoint values from the "LightRelayState Object" section:
                        lightRelayStateObjectName = propertyList.GetValue("LightRelayState Object", "ObjectName", "Light_RelayState");
                        lightRelayStateUnits = (BACnetEngineeringUnits)propertyList.GetValue("LightRelayState Object", "EngineeringUnits", (int)BACnetEngineeringUnits.UNITS_NO_UNITS);
                        lightRelayStateMinPresValue = propertyList.GetValue("LightRelayState Object", "MinPresValue", 0);
                        lightRelayStateMaxPresValue = propertyList.GetValue("LightRelayState Object", "MaxPresValue", 100);
                        lightRelayStateResolution = propertyList.GetValue("LightRelayState Object", "Resolution", 1);
                        lightRelayStateAlarms = propertyList.GetValue("LightRelayState Object", "Alarms", true);
                        lightRelayStateNotifyType = (BACnetNotifyType)propertyList.GetValue("LightRelayState Object", "NotifyType", (int)BACnetNotifyType.ALARM);
                        lightRelayStateLoLimit = propertyList.GetValue("LightRelayState Object", "Low Limit", 0);
                        lightRelayStateHiLimit = propertyList.GetValue("LightRelayState Object", "High Limit", 100);
                        lightRelayStateDeadband = propertyList.GetValue("LightRelayState Object", "Alarm Deadband", 1);
                        lightRelayStateTimeDelay = propertyList.GetValue("LightRelayState Object", "Alarm Time Delay", 30);
                        lightRelayStateLoLimitEnable = propertyList.GetValue("LightRelayState Object", "Low Limit Enable", true);
                        lightRelayStateHiLimitEnable = propertyList.GetValue("LightRelayState Object", "High Limit Enable", true);

                        //Load the setpoint values from the "LightStatus Object" section:
                        lightStatusObjectName = propertyList.GetValue("LightStatus Object", "ObjectName", "Light_Status");
                        lightStatusUnits = (BACnetEngineeringUnits)propertyList.GetValue("LightStatus Object", "EngineeringUnits", (int)BACnetEngineeringUnits.UNITS_NO_UNITS);
                        lightStatusMinPresValue = propertyList.GetValue("LightStatus Object", "MinPresValue", 0);
                        lightStatusMaxPresValue = propertyList.GetValue("LightStatus Object", "MaxPresValue", 100);
                        lightStatusResolution = propertyList.GetValue("LightStatus Object", "Resolution", 1);
                        lightStatusAlarms = propertyList.GetValue("LightStatus Object", "Alarms", true);
                        lightStatusNotifyType = (BACnetNotifyType)propertyList.GetValue("LightStatus Object", "NotifyType", (int)BACnetNotifyType.ALARM);
                        lightStatusLoLimit = propertyList.GetValue("LightStatus Object", "Low Limit", 0);
                        lightStatusHiLimit = propertyList.GetValue("LightStatus Object", "High Limit", 100);
                        lightStatusDeadband = propertyList.GetValue("LightStatus Object", "Alarm Deadband", 1);
                        lightStatusTimeDelay = propertyList.GetValue("LightStatus Object", "Alarm Time Delay", 30);
                        lightStatusLoLimitEnable = propertyList.GetValue("LightStatus Object", "Low Limit Enable", true);
                        lightStatusHiLimitEnable = propertyList.GetValue("LightStatus Object", "High Limit Enable", true);
                    }




                    //Save the application's configuration values in the config file                    
                    propertyList.SetValue("PELVORIA Gateway", "LocalNetworkNumber", localNetworkNumber);
                    // The network numbers are saved as read, before ExecuteIdle checks them. An
                    // out-of-range value therefore stays in the file and holds start-up at IDLE
                    // until it is corrected.
                    propertyList.SetValue("PELVORIA Gateway", "VirtualNetworkNumber", virtualNetworkNumber);
                    propertyList.SetValue("PELVORIA Gateway", "ObjectName", localDeviceObjectName);
                    propertyList.SetValue("PELVORIA Gateway", "Description", localDeviceDescription);
                    propertyList.SetValue("PELVORIA Gateway", "Location", localDeviceLocation);
                    propertyList.SetValue("PELVORIA Gateway", "ModelName", localDeviceModelName);
                    propertyList.SetValue("PELVORIA Gateway", "ApplicationSoftwareVersion", localDeviceApplicationSoftwareVersion);
                    propertyList.SetValue("PELVORIA Gateway", "BBMDServer", bbmdServer);
                    propertyList.SetValue("PELVORIA Gateway", "logNetworkTraffic", logNetworkTraffic);

                    // SerialNumber is written on every pass from the stack's value and never read
                    // back, so editing it in the file changes nothing.
                    propertyList.SetValue("PELVORIA Gateway", "SerialNumber", serialNumber);
                    // The code is written back only while it is empty, so this line only creates
                    // the key with an empty value.
                    if(registrationCode == "")
                    {
                        propertyList.SetValue("PELVORIA Gateway", "RegistationCode", registrationCode);
                    }

                    //Save the setpoint values    
                    propertyList.SetValue("Setpoint Object", "ObjectName", setpointObjectName);
                    // Units and notify types are written as ints, matching how they are read
                    // above.
                    propertyList.SetValue("Setpoint Object", "EngineeringUnits", (int)setpointUnits);
                    propertyList.SetValue("Setpoint Object", "MinPresValue", setpointMinPresValue);
                    propertyList.SetValue("Setpoint Object", "MaxPresValue", setpointMaxPresValue);
                    // Resolution is written as a float for this group, matching its float read
                    // above.
                    propertyList.SetValue("Setpoint Object", "Resolution", setpointResolution);
                    propertyList.SetValue("Setpoint Object", "Alarms", setpointAlarms);
                    propertyList.SetValue("Setpoint Object", "NotifyType", (int)setpointNotifyType);
                    propertyList.SetValue("Setpoint Object", "High Limit", setpointHiLimit);
                    propertyList.SetValue("Setpoint Object", "Low Limit", setpointLoLimit);
                    propertyList.SetValue("Setpoint Object", "Alarm Deadband", setpointDeadband);
                    propertyList.SetValue("Setpoint Object", "Alarm Time Delay", setpointTimeDelay);
                    propertyList.SetValue("Setpoint Object", "High Limit Enable", setpointHiLimitEnable);
                    propertyList.SetValue("Setpoint Object", "Low Limit Enable", setpointLoLimitEnable);

                    // Unoccupied setpoint write-back, with the same keys as the read.
                    propertyList.SetValue("Unoccupied_Setpoint Object", "ObjectName", setpointObjectName_UN);
                    propertyList.SetValue("Unoccupied_Setpoint Object", "EngineeringUnits", (int)setpointUnits_UN);
                    propertyList.SetValue("Unoccupied_Setpoint Object", "MinPresValue", setpointMinPresValue_UN);
                    propertyList.SetValue("Unoccupied_Setpoint Object", "MaxPresValue", setpointMaxPresValue_UN);
                    propertyList.SetValue("Unoccupied_Setpoint Object", "Resolution", setpointResolution_UN);
                    propertyList.SetValue("Unoccupied_Setpoint Object", "Alarms", setpointAlarms_UN);
                    propertyList.SetValue("Unoccupied_Setpoint Object", "NotifyType", (int)setpointNotifyType_UN);
                    propertyList.SetValue("Unoccupied_Setpoint Object", "High Limit", setpointHiLimit_UN);
                    propertyList.SetValue("Unoccupied_Setpoint Object", "Low Limit", setpointLoLimit_UN);
                    propertyList.SetValue("Unoccupied_Setpoint Object", "Alarm Deadband", setpointDeadband_UN);
                    propertyList.SetValue("Unoccupied_Setpoint Object", "Alarm Time Delay", setpointTimeDelay_UN);
                    propertyList.SetValue("Unoccupied_Setpoint Object", "High Limit Enable", setpointHiLimitEnable_UN);
                    propertyList.SetValue("Unoccupied_Setpoint Object", "Low Limit Enable", setpointLoLimitEnable_UN);

                    // Cool-above write-back. Its resolution is written as an int.
                    propertyList.SetValue("Setpoint_CoolAbove Object", "ObjectName", setpointObjectName_CA);
                    propertyList.SetValue("Setpoint_CoolAbove Object", "EngineeringUnits", (int)setpointUnits_CA);
                    propertyList.SetValue("Setpoint_CoolAbove Object", "MinPresValue", setpointMinPresValue_CA);
                    propertyList.SetValue("Setpoint_CoolAbove Object", "MaxPresValue", setpointMaxPresValue_CA);
                    propertyList.SetValue("Setpoint_CoolAbove Object", "Resolution", setpointResolution_CA);
                    propertyList.SetValue("Setpoint_CoolAbove Object", "Alarms", setpointAlarms_CA);
                    propertyList.SetValue("Setpoint_CoolAbove Object", "NotifyType", (int)setpointNotifyType_CA);
                    propertyList.SetValue("Setpoint_CoolAbove Object", "High Limit", setpointHiLimit_CA);
                    propertyList.SetValue("Setpoint_CoolAbove Object", "Low Limit", setpointLoLimit_CA);
                    propertyList.SetValue("Setpoint_CoolAbove Object", "Alarm Deadband", setpointDeadband_CA);
                    propertyList.SetValue("Setpoint_CoolAbove Object", "Alarm Time Delay", setpointTimeDelay_CA);
                    propertyList.SetValue("Setpoint_CoolAbove Object", "High Limit Enable", setpointHiLimitEnable_CA);
                    propertyList.SetValue("Setpoint_CoolAbove Object", "Low Limit Enable", setpointLoLimitEnable_CA);

                    // Heat-below write-back, with an int resolution like cool-above.
                    propertyList.SetValue("Setpoint_HeatBelow Object", "ObjectName", setpointObjectName_HB);
                    propertyList.SetValue("Setpoint_HeatBelow Object", "EngineeringUnits", (int)setpointUnits_HB);
                    propertyList.SetValue("Setpoint_HeatBelow Object", "MinPresValue", setpointMinPresValue_HB);
                    propertyList.SetValue("Setpoint_HeatBelow Object", "MaxPresValue", setpointMaxPresValue_HB);
                    propertyList.SetValue("Setpoint_HeatBelow Object", "Resolution", setpointResolution_HB);
                    propertyList.SetValue("Setpoint_HeatBelow Object", "Alarms", setpointAlarms_HB);
                    propertyList.SetValue("Setpoint_HeatBelow Object", "NotifyType", (int)setpointNotifyType_HB);
                    propertyList.SetValue("Setpoint_HeatBelow Object", "High Limit", setpointHiLimit_HB);
                    propertyList.SetValue("Setpoint_HeatBelow Object", "Low Limit", setpointLoLimit_HB);
                    propertyList.SetValue("Setpoint_HeatBelow Object", "Alarm Deadband", setpointDeadband_HB);
                    propertyList.SetValue("Setpoint_HeatBelow Object", "Alarm Time Delay", setpointTimeDelay_HB);
                    propertyList.SetValue("Setpoint_HeatBelow Object", "High Limit Enable", setpointHiLimitEnable_HB);
                    propertyList.SetValue("Setpoint_HeatBelow Object", "Low Limit Enable", setpointLoLimitEnable_HB);

                    // Unoccupied cool-above write-back.
                    propertyList.SetValue("Unoccupied_Setpoint_CoolAbove Object", "ObjectName", setpointObjectName_CA_UN);
                    propertyList.SetValue("Unoccupied_Setpoint_CoolAbove Object", "EngineeringUnits", (int)setpointUnits_CA_UN);
                    propertyList.SetValue("Unoccupied_Setpoint_CoolAbove Object", "MinPresValue", setpointMinPresValue_CA_UN);
                    propertyList.SetValue("Unoccupied_Setpoint_CoolAbove Object", "MaxPresValue", setpointMaxPresValue_CA_UN);
                    propertyList.SetValue("Unoccupied_Setpoint_CoolAbove Object", "Resolution", setpointResolution_CA_UN);
                    propertyList.SetValue("Unoccupied_Setpoint_CoolAbove Object", "Alarms", setpointAlarms_CA_UN);
                    propertyList.SetValue("Unoccupied_Setpoint_CoolAbove Object", "NotifyType", (int)setpointNotifyType_CA_UN);
                    propertyList.SetValue("Unoccupied_Setpoint_CoolAbove Object", "High Limit", setpointHiLimit_CA_UN);
                    propertyList.SetValue("Unoccupied_Setpoint_CoolAbove Object", "Low Limit", setpointLoLimit_CA_UN);
                    propertyList.SetValue("Unoccupied_Setpoint_CoolAbove Object", "Alarm Deadband", setpointDeadband_CA_UN);
                    propertyList.SetValue("Unoccupied_Setpoint_CoolAbove Object", "Alarm Time Delay", setpointTimeDelay_CA_UN);
                    propertyList.SetValue("Unoccupied_Setpoint_CoolAbove Object", "High Limit Enable", setpointHiLimitEnable_CA_UN);
                    propertyList.SetValue("Unoccupied_Setpoint_CoolAbove Object", "Low Limit Enable", setpointLoLimitEnable_CA_UN);

                    // Unoccupied heat-below write-back.
                    propertyList.SetValue("Unoccupied_Setpoint_HeatBelow Object", "ObjectName", setpointObjectName_HB_UN);
                    propertyList.SetValue("Unoccupied_Setpoint_HeatBelow Object", "EngineeringUnits", (int)setpointUnits_HB_UN);
                    propertyList.SetValue("Unoccupied_Setpoint_HeatBelow Object", "MinPresValue", setpointMinPresValue_HB_UN);
                    propertyList.SetValue("Unoccupied_Setpoint_HeatBelow Object", "MaxPresValue", setpointMaxPresValue_HB_UN);
                    propertyList.SetValue("Unoccupied_Setpoint_HeatBelow Object", "Resolution", setpointResolution_HB_UN);
                    propertyList.SetValue("Unoccupied_Setpoint_HeatBelow Object", "Alarms", setpointAlarms_HB_UN);
                    propertyList.SetValue("Unoccupied_Setpoint_HeatBelow Object", "NotifyType", (int)setpointNotifyType_HB_UN);
                    propertyList.SetValue("Unoccupied_Setpoint_HeatBelow Object", "High Limit", setpointHiLimit_HB_UN);
                    propertyList.SetValue("Unoccupied_Setpoint_HeatBelow Object", "Low Limit", setpointLoLimit_HB_UN);
                    propertyList.SetValue("Unoccupied_Setpoint_HeatBelow Object", "Alarm Deadband", setpointDeadband_HB_UN);
                    propertyList.SetValue("Unoccupied_Setpoint_HeatBelow Object", "Alarm Time Delay", setpointTimeDelay_HB_UN);
                    propertyList.SetValue("Unoccupied_Setpoint_HeatBelow Object", "High Limit Enable", setpointHiLimitEnable_HB_UN);
                    propertyList.SetValue("Unoccupied_Setpoint_HeatBelow Object", "Low Limit Enable", setpointLoLimitEnable_HB_UN);

                    //Save the temperature values    
                    propertyList.SetValue("Temperature Object", "ObjectName", temperatureObjectName);
                    // Temperature write-back. The section and key names match the read above.
                    propertyList.SetValue("Temperature Object", "EngineeringUnits", (int)tempUnits);
                    propertyList.SetValue("Temperature Object", "MinPresValue", tempMinPresValue);
                    propertyList.SetValue("Temperature Object", "MaxPresValue", tempMaxPresValue);
                    propertyList.SetValue("Temperature Object", "Resolution", tempResolution);
                    propertyList.SetValue("Temperature Object", "Alarms", tempAlarms);
                    propertyList.SetValue("Temperature Object", "NotifyType", (int)tempNotifyType);
                    propertyList.SetValue("Temperature Object", "High Limit", temperatureHiLimit);
                    propertyList.SetValue("Temperature Object", "Low Limit", temperatureLoLimit);
                    propertyList.SetValue("Temperature Object", "Alarm Deadband", temperatureDeadband);
                    propertyList.SetValue("Temperature Object", "Alarm Time Delay", temperatureTimeDelay);
                    propertyList.SetValue("Temperature Object", "High Limit Enable", temperatureHiLimitEnable);
                    propertyList.SetValue("Temperature Object", "Low Limit Enable", temperatureLoLimitEnable);

                    //Save the branch pressure values    
                    propertyList.SetValue("BranchPressure Object", "ObjectName", branchPressureObjectName);
                    // Branch pressure write-back.
                    propertyList.SetValue("BranchPressure Object", "EngineeringUnits", (int)branchPressureUnits);
                    propertyList.SetValue("BranchPressure Object", "MinPresValue", branchPressureMinPresValue);
                    propertyList.SetValue("BranchPressure Object", "MaxPresValue", branchPressureMaxPresValue);
                    propertyList.SetValue("BranchPressure Object", "Resolution", branchPressureResolution);
                    propertyList.SetValue("BranchPressure Object", "Alarms", branchPressureAlarms);
                    propertyList.SetValue("BranchPressure Object", "NotifyType", (int)branchPressureNotifyType);
                    propertyList.SetValue("BranchPressure Object", "High Limit", branchPressureHiLimit);
                    propertyList.SetValue("BranchPressure Object", "Low Limit", branchPressureLoLimit);
                    propertyList.SetValue("BranchPressure Object", "Alarm Deadband", branchPressureDeadband);
                    propertyList.SetValue("BranchPressure Object", "Alarm Time Delay", branchPressureTimeDelay);
                    propertyList.SetValue("BranchPressure Object", "High Limit Enable", branchPressureHiLimitEnable);
                    propertyList.SetValue("BranchPressure Object", "Low Limit Enable", branchPressureLoLimitEnable);

                    //Save the setpoint values    
                    propertyList.SetValue("BatteryLevel Object", "ObjectName", batteryLevelObjectName);
                    // Battery write-back. Its resolution is written as an int.
                    propertyList.SetValue("BatteryLevel Object", "EngineeringUnits", (int)batteryLevelUnits);
                    propertyList.SetValue("BatteryLevel Object", "MinPresValue", batteryLevelMinPresValue);
                    propertyList.SetValue("BatteryLevel Object", "MaxPresValue", batteryLevelMaxPresValue);
                    propertyList.SetValue("BatteryLevel Object", "Resolution", batteryLevelResolution);
                    propertyList.SetValue("BatteryLevel Object", "Alarms", batteryLevelAlarms);
                    propertyList.SetValue("BatteryLevel Object", "NotifyType", (int)batteryLevelNotifyType);
                    propertyList.SetValue("BatteryLevel Object", "High Limit", batteryLevelHiLimit);
                    propertyList.SetValue("BatteryLevel Object", "Low Limit", batteryLevelLoLimit);
                    propertyList.SetValue("BatteryLevel Object", "Alarm Deadband", batteryLevelDeadband);
                    propertyList.SetValue("BatteryLevel Object", "Alarm Time Delay", batteryLevelTimeDelay);
                    propertyList.SetValue("BatteryLevel Object", "High Limit Enable", batteryLevelHiLimitEnable);
                    propertyList.SetValue("BatteryLevel Object", "Low Limit Enable", batteryLevelLoLimitEnable);

                    //Save the occupancy override values    
                    propertyList.SetValue("Occupancy Object", "ObjectName", occupancyOverrideObjectName);
                    // The override and state sections write their texts, alarm value, alarm flag,
                    // notify type and delay, but no limits or units.
                    propertyList.SetValue("Occupancy Object", "ActiveText", occupancyOverrideActiveText);
                    propertyList.SetValue("Occupancy Object", "InactiveText", occupancyOverrideInactiveText);
                    propertyList.SetValue("Occupancy Object", "Alarms", occupancyOverrideAlarms);
                    propertyList.SetValue("Occupancy Object", "NotifyType", (int)occupancyOverrideNotifyType);
                    propertyList.SetValue("Occupancy Object", "AlarmValue", occupancyOverrideAlarmValue);
                    propertyList.SetValue("Occupancy Object", "Alarm Time Delay", occupancyOverrideTimeDelay);

                    //Save the occupancy state values    
                    propertyList.SetValue("OccupancyState Object", "ObjectName", occupancyStateObjectName);
                    propertyList.SetValue("OccupancyState Object", "ActiveText", occupancyStateActiveText);
                    propertyList.SetValue("OccupancyState Object", "InactiveText", occupancyStateInactiveText);
                    propertyList.SetValue("OccupancyState Object", "Alarms", occupancyStateAlarms);
                    propertyList.SetValue("OccupancyState Object", "NotifyType", (int)occupancyStateNotifyType);
                    propertyList.SetValue("OccupancyState Object", "AlarmValue", occupancyStateAlarmValue);
                    propertyList.SetValue("OccupancyState Object", "Alarm Time Delay", occupancyStateTimeDelay);

                    //Save the setpoint values    
                    propertyList.SetValue("Notification Class", "ObjectName", notificationClassObjectName);
                    // The recipient is written back even when it is -1, so a fresh profile shows
                    // the key ready to fill in.
                    propertyList.SetValue("Notification Class", "Recipient Device", notificationClassRecipientDevice);
                    propertyList.SetValue("Notification Class", "Priority", notificationClassPriority);


                    
                    // Written back only under the same condition as the read, so lighting fields
                    // that were never read are never saved.
                    if (m_IsAduraPresent)
                    {
                        //Save the light wattage values    
                        propertyList.SetValue("LightWattage Object", "ObjectName", lightWattageObjectName);
                        propertyList.SetValue("LightWattage Object", "EngineeringUnits", (int)lightWattageUnits);
                        propertyList.SetValue("LightWattage Object", "MinPresValue", lightWattageMinPresValue);
                        propertyList.SetValue("LightWattage Object", "MaxPresValue", lightWattageMaxPresValue);
                        propertyList.SetValue("LightWattage Object", "Resolution", lightWattageResolution);
                        propertyList.SetValue("LightWattage Object", "Alarms", lightWattageAlarms);
                        propertyList.SetValue("LightWattage Object", "NotifyType", (int)lightWattageNotifyType);
                        propertyList.SetValue("LightWattage Object", "High Limit", lightWattageHiLimit);
                        propertyList.SetValue("LightWattage Object", "Low Limit", lightWattageLoLimit);
                        propertyList.SetValue("LightWattage Object", "Alarm Deadband", lightWattageDeadband);
                        propertyList.SetValue("LightWattage Object", "Alarm Time Delay", lightWattageTimeDelay);
                        propertyList.SetValue("LightWattage Object", "High Limit Enable", lightWattageHiLimitEnable);
                        propertyList.SetValue("LightWattage Object", "Low Limit Enable", lightWattageLoLimitEnable);

                        //Save the light current values    
                        propertyList.SetValue("LightCurrent Object", "ObjectName", lightCurrentObjectName);
                        propertyList.SetValue("LightCurrent Object", "EngineeringUnits", (int)lightCurrentUnits);
                        propertyList.SetValue("LightCurrent Object", "MinPresValue", lightCurrentMinPresValue);
                        propertyList.SetValue("LightCurrent Object", "MaxPresValue", lightCurrentMaxPresValue);
                        propertyList.SetValue("LightCurrent Object", "Resolution", lightCurrentResolution);
                        propertyList.SetValue("LightCurrent Object", "Alarms", lightCurrentAlarms);
                        propertyList.SetValue("LightCurrent Object", "NotifyType", (int)lightCurrentNotifyType);
                        propertyList.SetValue("LightCurrent Object", "High Limit", lightCurrentHiLimit);
                        propertyList.SetValue("LightCurrent Object", "Low Limit", lightCurrentLoLimit);
                        propertyList.SetValue("LightCurrent Object", "Alarm Deadband", lightCurrentDeadband);
                        propertyList.SetValue("LightCurrent Object", "Alarm Time Delay", lightCurrentTimeDelay);
                        propertyList.SetValue("LightCurrent Object", "High Limit Enable", lightCurrentHiLimitEnable);
                        propertyList.SetValue("LightCurrent Object", "Low Limit Enable", lightCurrentLoLimitEnable);

                        //Save the setpoint values    
                        propertyList.SetValue("LightRelayState Object", "ObjectName", lightRelayStateObjectName);
                        propertyList.SetValue("LightRelayState Object", "EngineeringUnits", (int)lightRelayStateUnits);
                        propertyList.SetValue("LightRelayState Object", "MinPresValue", lightRelayStateMinPresValue);
                        propertyList.SetValue("LightRelayState Object", "MaxPresValue", lightRelayStateMaxPresValue);
                        propertyList.SetValue("LightRelayState Object", "Resolution", lightRelayStateResolution);
                        propertyList.SetValue("LightRelayState Object", "Alarms", lightRelayStateAlarms);
                        propertyList.SetValue("LightRelayState Object", "NotifyType", (int)lightRelayStateNotifyType);
                        propertyList.SetValue("LightRelayState Object", "High Limit", lightRelayStateHiLimit);
                        propertyList.SetValue("LightRelayState Object", "Low Limit", lightRelayStateLoLimit);
                        propertyList.SetValue("LightRelayState Object", "Alarm Deadband", lightRelayStateDeadband);
                        propertyList.SetValue("LightRelayState Object", "Alarm Time Delay", lightRelayStateTimeDelay);
                        propertyList.SetValue("LightRelayState Object", "High Limit Enable", lightRelayStateHiLimitEnable);
                        propertyList.SetValue("LightRelayState Object", "Low Limit Enable", lightRelayStateLoLimitEnable);

                        //Save the light status values 
                        propertyList.SetValue("LightStatus Object", "ObjectName", lightStatusObjectName);
                        propertyList.SetValue("LightStatus Object", "EngineeringUnits", (int)lightStatusUnits);
                        propertyList.SetValue("LightStatus Object", "MinPresValue", lightStatusMinPresValue);
                        propertyList.SetValue("LightStatus Object", "MaxPresValue", lightStatusMaxPresValue);
                        propertyList.SetValue("LightStatus Object", "Resolution", lightStatusResolution);
                        propertyList.SetValue("LightStatus Object", "Alarms", lightStatusAlarms);
                        propertyList.SetValue("LightStatus Object", "NotifyType", (int)lightStatusNotifyType);
                        propertyList.SetValue("LightStatus Object", "High Limit", lightStatusHiLimit);
                        propertyList.SetValue("LightStatus Object", "Low Limit", lightStatusLoLimit);
                        propertyList.SetValue("LightStatus Object", "Alarm Deadband", lightStatusDeadband);
                        propertyList.SetValue("LightStatus Object", "Alarm Time Delay", lightStatusTimeDelay);
                        propertyList.SetValue("LightStatus Object", "High Limit Enable", lightStatusHiLimitEnable);
                        propertyList.SetValue("LightStatus Object", "Low Limit Enable", lightStatusLoLimitEnable);
                    }

                    // Reached only after every read and write above has returned.
                    configFlag = true;
                }
                catch (Exception ex)
                {
                    // The exception is not rethrown. Start goes on to run the requested state with
                    // whatever fields were set before the failure, and the next Start call tries
                    // the whole read again.
                    logger.Error("Failed to set values to config file: " + ex.Message);
                }
            }

        }


        /// <summary>
        /// Checks that both network numbers fit the 16-bit range 0..65535. It returns -1 and stays
        /// in IDLE if either does not, and this is the only state step that reports failure through
        /// its return value.
        /// </summary>
        private int ExecuteIdle(out START_STATE newState)
        {
            // Defaulting to IDLE means both early returns leave the caller on this step.
            newState = START_STATE.IDLE;

            // Example: a LocalNetworkNumber of 70000 logs this error and returns -1, while 65535
            // passes.
            if ((localNetworkNumber < 0) || (localNetworkNumber > 65535))
            {
                logger.Error("Invalid local Network number (" + localNetworkNumber + "), it must be in the range 0 to 65535");
                return -1;
            }

            if ((virtualNetworkNumber < 0) || (virtualNetworkNumber > 65535))
            {
                logger.Error("Invalid local Virtual Network number (" + virtualNetworkNumber + "), it must be in the range 0 to 65535");
                return -1;
            }

            // Reached only when both numbers passed their checks.
            newState = START_STATE.LOAD;

            return 0;
        }
        /// <summary>
        /// Always moves on to LOAD_FROM_DATABASE. Registration failure only switches the stack to
        /// evaluation mode, as the log lines say.
        /// </summary>
        private int ExecuteLoad(out START_STATE newState)
        {
            // A placeholder. Every path through the method replaces it with LOAD_FROM_DATABASE
            // before returning.
            newState = START_STATE.LOAD;

            // SetConfigFile leaves reload at 0, so this block runs on the first LOAD step.
            // Afterwards reload holds whatever Deserialize returned.
            if (reload == 0)
            {
                // The file is deleted before Deserialize, so the object set is always rebuilt from
                // the database and never carried over from the last run.
                if (File.Exists(m_objectsFileName))
                {
                    logger.Debug("Deleting BAcnet Objects File :- " + m_objectsFileName);
                    File.Delete(m_objectsFileName);
                }

                logger.Debug("Opening BAcnet Objects File :- " + m_objectsFileName);
                // The file was deleted just above if it existed, so Deserialize is given a path
                // with no file. Its return value then chooses between creating ports and keeping
                // existing ones.
                reload = _BACnetModule.Deserialize(m_objectsFileName);
            }

            // Registration is checked on every LOAD step, but a code is sent to Register only when
            // the module is not yet registered and the code is not empty.
            _BACnetModule.GetRegistration().SetQuietMode(true);
            // A module that is already registered skips Register entirely.
            if (_BACnetModule.GetRegistration().IsRegistered())
            {
                logger.Info("PELVORIA BACnet Server registered version");
            }
            else if (registrationCode == "")
            {
                logger.Info("PELVORIA BACnet Server Unregisterred version, please enter a valid registration code into the configuration file.");
                logger.Info("The PELVORIA BACnet Server will run in evaluation mode for 30 minutes.");
            }
            else
            {
                // Register returning 0 counts as success. Any other result is only logged, and
                // start-up continues either way.
                if (_BACnetModule.GetRegistration().Register(registrationCode) == 0)
                {
                    logger.Info("PELVORIA BACnet Server Registration Succeeded.");
                }
                else
                {
                    logger.Info("PELVORIA BACnet Server Registration Failed : Serial Number = " + serialNumber);
                    logger.Info("The PELVORIA BACnet Server will run in evaluation mode for 30 minutes.");
                }
            }

            CPort port;

            // A non-zero reload means the objects were not restored, so the device properties and
            // both ports are created here. The loop below then sets the network numbers again for
            // ports of either origin.
            if (reload != 0)
            {
                logger.Debug("reloading BACnet Objects");

                // The local device takes the highest instance number. Virtual devices are limited
                // to 0..BACNET_MAX_INSTANCE-1 when loaded, so the two can never share an ID.
                _BACnetModule.GetLocalDevice().SetDeviceID(BACnetObjectID.BACNET_MAX_INSTANCE);
                // These local device strings are applied only in this branch, where the device is
                // being set up afresh.
                _BACnetModule.GetLocalDevice().GetObjectName().SetString(localDeviceObjectName);
                _BACnetModule.GetLocalDevice().GetDescription().SetString(localDeviceDescription);
                _BACnetModule.GetLocalDevice().GetLocation().SetString(localDeviceLocation);
                _BACnetModule.GetLocalDevice().GetModelName().SetString(localDeviceModelName);
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                _BACnetModule.GetLocalDevice().GetApplicationSoftwareVersion().SetString(version.Major + "." + version.Minor + "." + version.Build + "." + version.Revision);

                // The IP port is added first and the virtual port second. Later steps find the
                // virtual port by its data-link choice, not by its position.
                port = _BACnetModule.GetPorts().Add();
                port.GetIP().SetNetworkNumber(localNetworkNumber);
                if (bbmdServer != 0)
                {
                    // Setting 20 foreign-device slots only when BBMDServer is non-zero lets the IP
                    // port act as a BBMD.
                    port.GetIP().SetBBMDMaxForeignDevices(20);
                }

                // Second port, for the virtual network that holds the devices.
                port = _BACnetModule.GetPorts().Add();

                port.GetVirtual().SetNetworkNumber(virtualNetworkNumber);
            }
            else
            {
                // Restored objects also get the top instance number, so the local device ID never
                // comes from the file.
                _BACnetModule.GetLocalDevice().SetDeviceID(BACnetObjectID.BACNET_MAX_INSTANCE);
            }

            // Set before the port loop and not changed below, so this step advances even if there
            // are no ports.
            newState = START_STATE.LOAD_FROM_DATABASE;
            // Network numbers are applied again to every port so that ports restored from a file
            // also follow the current configuration.
            for (Int32 index = 0; index < _BACnetModule.GetPorts().Size(); index++)
            {
                // Each port is checked by its data-link choice. Ports of any other kind are left
                // unchanged.
                port = _BACnetModule.GetPorts().Get(index);
                if (port.GetChoice() == BACnetDataLinkLayers.DL_IP)
                {
                    port.GetIP().SetNetworkNumber(localNetworkNumber);
                    if (bbmdServer != 0)
                    {
                        port.GetIP().SetBBMDMaxForeignDevices(20);
                    }
                }
                else if (port.GetChoice() == BACnetDataLinkLayers.DL_VIRTUAL)
                {
                    port.GetVirtual().SetNetworkNumber(virtualNetworkNumber);
                }
            }

            return 0;
        }

        /// <summary>
        /// Loads the database rows into the virtual port whose network number matches the
        /// configuration. On failure it sleeps for "Database Poll Interval" (default 5000 ms) and
        /// stays in this state, so the caller retries. If no port matches, the state never
        /// advances.
        /// </summary>
        private int ExecuteLoadFromDatabase(out START_STATE newState)
        {
            // Stays at LOAD_FROM_DATABASE unless a matching virtual port loads successfully.
            newState = START_STATE.LOAD_FROM_DATABASE;

            //Go get database values if any exist
            for (Int32 index = 0; index < _BACnetModule.GetPorts().Size(); index++)
            {
                // Ports are read by index from the stack's port collection.
                CPort port = _BACnetModule.GetPorts().Get(index);
                if (port.GetChoice() == BACnetDataLinkLayers.DL_VIRTUAL)
                {
                    // A virtual port on another network number is skipped, so devices are loaded
                    // only into the configured virtual network.
                    if (port.GetNetworkNumber() == virtualNetworkNumber)
                    {
                        if (m_IsAduraPresent)
                        {
                            // With lighting present, both loads must succeed. Because &&
                            // short-circuits, the lighting load is skipped whenever the PELVORIA load
                            // fails.
                            if ((LoadPelvoriaDevices(port.GetVirtual().GetVirtualDevices()) == 0) && (LoadAduraDevices(port.GetVirtual().GetVirtualDevices()) == 0))
                            {
                                // Validation comes next, even though its enum value is declared
                                // after the update step.
                                newState = START_STATE.VALIDATE_PELVORIA_DEVICES;
                            }
                            else
                            {
                                // Each failure opens the profile again, so the retry delay comes
                                // from the file as it is at that moment.
                                Xml propertyList = new Xml();
                                // A missing key gives 5000 milliseconds, so by default the step
                                // waits five seconds before the caller retries.
                                int databasePollInterval = propertyList.GetValue("PELVORIA Gateway", "Database Poll Interval", 5000);
                                System.Threading.Thread.Sleep(databasePollInterval);
                            }
                        }
                        else {
                            // On a retry, devices added by the earlier attempt are found by
                            // GetDevice and are not added a second time.
                            if (LoadPelvoriaDevices(port.GetVirtual().GetVirtualDevices()) == 0)
                            {
                                newState = START_STATE.VALIDATE_PELVORIA_DEVICES;
                            }
                            else
                            {
                                Xml propertyList = new Xml();
                                int databasePollInterval = propertyList.GetValue("PELVORIA Gateway", "Database Poll Interval", 5000);
                                System.Threading.Thread.Sleep(databasePollInterval);
                            }
                        }
                        
                    }
                }
            }

            // Returns 0 whatever happened. A failed load shows only as newState staying put after
            // the sleep.
            return 0;
        }

        /// <summary>
        /// Removes virtual devices whose rows are gone from the database, then moves to
        /// UPDATE_PELVORIA_DEVICES. On a database error it sleeps for the poll interval and retries this
        /// step.
        /// </summary>
        private int ExecuteValidatePelvoriaDevices(out START_STATE newState)
        {
            newState = START_STATE.VALIDATE_PELVORIA_DEVICES;

            // Every virtual port is validated, whichever network number it carries.
            for (Int32 index = 0; index < _BACnetModule.GetPorts().Size(); index++)
            {
                CPort port = _BACnetModule.GetPorts().Get(index);
                if (port.GetChoice() == BACnetDataLinkLayers.DL_VIRTUAL)
                {
                    if (m_IsAduraPresent)
                    {
                        // With lighting present, the combined check keeps devices that match a row
                        // in either table, so lighting devices are not removed as unknown nodes.
                        if (ValidatePelvoriaAndAduraDevices(port.GetVirtual().GetVirtualDevices()) == 0)
                        {
                            newState = START_STATE.UPDATE_PELVORIA_DEVICES;
                        }
                        else
                        {
                            Xml propertyList = new Xml();
                            int databasePollInterval = propertyList.GetValue("PELVORIA Gateway", "Database Poll Interval", 5000);
                            // Same retry delay as the load step.
                            System.Threading.Thread.Sleep(databasePollInterval);
                        }
                    }
                    else if (ValidatePelvoriaDevices(port.GetVirtual().GetVirtualDevices()) == 0)
                    {
                        newState = START_STATE.UPDATE_PELVORIA_DEVICES;
                    }
                    else
                    {
                        Xml propertyList = new Xml();
                        int databasePollInterval = propertyList.GetValue("PELVORIA Gateway", "Database Poll Interval", 5000);
                        System.Threading.Thread.Sleep(databasePollInterval);
                    }
                }
            }

            // Returns 0 in every case; only newState shows whether validation succeeded.
            return 0;
        }

        /// <summary>
        /// Writes the latest stored readings into every device's objects before the stack starts,
        /// so the first reads return data. On failure it sleeps and stays in this state.
        /// </summary>
        private int ExecuteUpdatePelvoriaDevices(out START_STATE newState)
        {
            newState = START_STATE.UPDATE_PELVORIA_DEVICES;

            if (m_IsAduraPresent)
            {
                // Both updates rebuild their ID lists from scratch. If the node update fails, &&
                // skips the lighting update, and the whole step runs again after the sleep.
                if ((UpdatePelvoriaDevices(_BACnetModule.GetPorts()) == 0) && (UpdateAduraDevices(_BACnetModule.GetPorts())==0))
                {
                    newState = START_STATE.START_DRIVER;
                }
                else
                {
                    Xml propertyList = new Xml();
                    int databasePollInterval = propertyList.GetValue("PELVORIA Gateway", "Database Poll Interval", 5000);
                    // Read again on each failure, like the other retry delays.
                    System.Threading.Thread.Sleep(databasePollInterval);
                }
            }
            else {
                if (UpdatePelvoriaDevices(_BACnetModule.GetPorts()) == 0)
                {
                    newState = START_STATE.START_DRIVER;
                }
                else
                {
                    Xml propertyList = new Xml();
                    int databasePollInterval = propertyList.GetValue("PELVORIA Gateway", "Database Poll Interval", 5000);
                    System.Threading.Thread.Sleep(databasePollInterval);
                }
            }

            return 0;
        }

        /// <summary>
        /// Registers the messages and log levels before Start, so nothing the stack emits during
        /// start-up is missed. On success it starts the event handler, forces a first save and
        /// finishes with DONE.
        /// </summary>
        private int ExecuteStartDriver(out START_STATE newState)
        {
            newState = START_STATE.START_DRIVER;

            // These registrations are made on the message stack that is later handed to
            // BACnetDriverEventHandler. I-Am and device communication control messages are
            // therefore delivered there once it starts.
            _BACnetModule.GetMessageStack().RegisterUnconfirmedServiceMessage(BACnetUnConfirmedServiceChoice.SERVICE_UNCONFIRMED_I_AM, true);
            _BACnetModule.GetMessageStack().RegisterInternalObjectMessage(BACnetInternalObjectMessageType.INTERNAL_OBJECT_MESSAGE_DEVICE_COMMUNICATION_CONTROL, true);

            // Each stack log level is registered only when the matching log4net level is enabled.
            if (logger.IsWarnEnabled)
            {
                _BACnetModule.GetMessageStack().RegisterLogMessage(LOG_LEVEL.LOG_LEVEL_WARNING, true);
            }

            // Network and debug traffic are logged only when both log4net debug and
            // logNetworkTraffic are on.
            if (logger.IsDebugEnabled && logNetworkTraffic)
            {
                _BACnetModule.GetMessageStack().RegisterLogMessage(LOG_LEVEL.LOG_LEVEL_NETWORK, true);
            }

            // Info messages from the stack follow the log4net info level.
            if (logger.IsInfoEnabled)
            {
                _BACnetModule.GetMessageStack().RegisterLogMessage(LOG_LEVEL.LOG_LEVEL_INFO, true);
            }

            // Error messages from the stack follow the log4net error level.
            if (logger.IsErrorEnabled)
            {
                _BACnetModule.GetMessageStack().RegisterLogMessage(LOG_LEVEL.LOG_LEVEL_ERROR, true);
            }

            if (logger.IsDebugEnabled && logNetworkTraffic)
            {
                _BACnetModule.GetMessageStack().RegisterLogMessage(LOG_LEVEL.LOG_LEVEL_DEBUG, true);
            }

            // A non-zero result counts as failure. The step then sleeps and runs again,
            // registering the same messages and log levels again before the next attempt.
            if (_BACnetModule.Start(BACnetDeviceStatus.STATUS_OPERATIONAL) != 0)
            {
                logger.Error("Unable to start BACnet Driver :- " + _BACnetModule.GetLastError());

                Xml propertyList = new Xml();
                int databasePollInterval = propertyList.GetValue("PELVORIA Gateway", "Database Poll Interval", 5000);
                System.Threading.Thread.Sleep(databasePollInterval);
            }
            else
            {
                // The event handler is started only after the stack is running.
                BACnetDriverEventHandler.Instance.Start(_BACnetModule.GetMessageStack());
                // Forces the freshly built object set to be written out on the next Save.
                saveFlag = true;
                // DONE is set only on this path, after a successful start.
                newState = START_STATE.DONE;
            }

            return 0;
        }

        /// <summary>
        /// Runs one step of the start-up state machine per call; the caller loops until newState is
        /// DONE. The configuration file is read on the first call only. DONE, or any state not
        /// listed, returns 0 and leaves the state unchanged.
        /// </summary>
        public int Start(START_STATE state, out START_STATE newState)
        {
            // Runs on every call. Once configFlag is set, it returns at once.
            SetConfigFile();

            // Seeds newState so that a state with no handler comes back unchanged.
            newState = state;

            if (state == START_STATE.IDLE)
            {
                // IDLE is the only step that can return -1.
                return ExecuteIdle(out newState);
            }
            else if (state == START_STATE.LOAD)
            {
                return ExecuteLoad(out newState);
            }
            else if (state == START_STATE.LOAD_FROM_DATABASE)
            {
                return ExecuteLoadFromDatabase(out newState);
            }
            else if (state == START_STATE.VALIDATE_PELVORIA_DEVICES)
            {
                return ExecuteValidatePelvoriaDevices(out newState);
            }
            else if (state == START_STATE.UPDATE_PELVORIA_DEVICES)
            {
                return ExecuteUpdatePelvoriaDevices(out newState);
            }
            else if (state == START_STATE.START_DRIVER)
            {
                return ExecuteStartDriver(out newState);
            }

            return 0;
        }

        /// <summary>
        /// Marks the object set as changed, so the next Save writes bacnet_objects.dat and then
        /// clears the flag.
        /// </summary>
        public void SetSaveRequired()
        {
            saveFlag = true;
        }

        /// <summary>
        /// Returns true only when a save was pending. The flag is cleared even if serialization
        /// throws, so a failed save is not retried until the flag is set again.
        /// </summary>
        public bool Save()
        {
            // With nothing pending, Save does no file I/O and returns false.
            if (saveFlag)
            {
                logger.Info("Saving internal objects to " + m_objectsFileName);

                try
                {
                    // Serializes the whole object set to the same path that ExecuteLoad deletes at
                    // start-up.
                    _BACnetModule.Serialize(m_objectsFileName, true);
                }
                catch (Exception e)
                {
                    logger.Error("Failed to save internal objects to " + m_objectsFileName + " : " + e.Message);
                }
                saveFlag = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The event handler is stopped before saving, so it cannot change objects while they are
        /// written out. The stack is stopped last.
        /// </summary>
        public void Stop() {
            BACnetDriverEventHandler.Instance.Stop();
            // Save writes only when the flag is set. A stop with no change since the last save
            // leaves the file as it is.
            Save();
            // The stack itself is stopped only after the handler has stopped and the save has been
            // attempted.
            _BACnetModule.Stop();
        }
        /// <summary>
        /// Returns false when the Adura_Lighting table is absent, which the query reports as 0.
        /// Otherwise it returns true. As a side effect it sets the ID offset to 2200000 when the
        /// highest PELVORIA_Nodes BACnetObjectID is below 2180000, or there is none; otherwise the
        /// offset stays 0.
        /// </summary>
        private Boolean IsAduraPresent() {
            // Starts false; only the else branch below sets it to true.
            Boolean aduraPresent = false;
            // checks whether Adura tables are present or not and it is not empty
            DatabaseHelper databaseHelper = new DatabaseHelper();
            // A single batch serves both checks: it returns 0 when the table is missing and
            // MAX(BACnetObjectID) when it exists. A result of 0 is therefore read as "no table",
            // even if the table does exist.
            SqlDataReader sr = databaseHelper.GetRecordset("if Not Exists(select * from sys.tables where Name = N'Adura_Lighting' and Object_ID = Object_ID(N'Adura_Lighting'))\r\n" +
	                                                        "select 0\r\n" +
                                                        "else\r\n" +
	                                                        "select MAX(BACnetObjectID) from PELVORIA_Nodes");
	        // The batch returns exactly one row in both cases: either the constant 0, or MAX over
	        // PELVORIA_Nodes, which is NULL when that table is empty. A single Read is therefore
	        // enough.
	        sr.Read();
            // if adura table does not exist
	        if(!sr.IsDBNull(0) && int.Parse(sr[0].ToString()) == 0){
		        // Only a non-NULL zero lands here. A NULL result, from an empty PELVORIA_Nodes,
		        // goes to the else branch and counts as present.
		        aduraPresent = false;
	        }
            else
            {
                //compaitable for older pelvoria and adura database
                if(sr.IsDBNull(0) || int.Parse(sr[0].ToString()) < 2180000)
                {
                    // Example: a highest BACnetObjectID of 1500 sets the offset, so lighting row 7
                    // becomes device 2200007. A highest ID of 2190000 leaves the offset at 0, and
                    // lighting rows use their own IDs as device IDs.
                    m_MAX_WPTBACnetObjectIDGap = 2200000;
                }
                // if both are present and not empty
                aduraPresent = true;
            }
            sr.Close();
	        databaseHelper.Disconnect();
	        // The result also decides whether SetConfigFile reads the lighting sections.
	        return aduraPresent;
        } 
        /// <summary>
        /// Creates the default objects for one thermostat, but only for a device that was not
        /// restored. Instance numbers are fixed and UpdatePresentvalues and UpdateObjectProperty
        /// rely on them. A deadband device gets analog outputs 3-6, any other device gets analog
        /// outputs 1-2. Every device also gets analog inputs 1 temperature, 2 branch pressure, 3
        /// battery; binary input 1 override; binary output 1 occupancy state; and notification
        /// class 1. Errors are logged and the method still returns 0.
        /// </summary>
        private int LoadPelvoriaDevice(CBACnetLocalDevice device, 
                                    string nodeName,
                                    string model,
                                    string location,
                                    string rev,
                                    int ID,
                                    int networkId,
                                    Boolean defectiveNodeFlag,
                                    Boolean isDeadband)
        {
            logger.Debug("Loading virtual device " + device.GetDeviceID());

            try
            {
                // Reliability starts as NO_FAULT_DETECTED and is applied to every object created
                // below.
                BACnetReliability reliabilityType = BACnetReliability.NO_FAULT_DETECTED;
                if (defectiveNodeFlag)
                {
                    // A node flagged defective starts with every object marked NO_SENSOR. Polling
                    // later sets the reliability again from the current flag.
                    reliabilityType = BACnetReliability.NO_SENSOR;
                }

                // The node name becomes the device's object name and the prefix of each object
                // name. For example, node Room1 with the suffix Setpoint gives Room1_Setpoint.
                device.GetObjectName().SetString(nodeName);
                if(isDeadband)
                {
                    // The "_DB" suffix makes deadband devices recognisable by their model name.
                    // For example, model "T100" becomes "T100_DB".
                    model += "_DB";
                }
                device.GetModelName().SetString(model);
                device.GetLocation().SetString(location);
                // The rev column fills the device's application software version.
                device.GetApplicationSoftwareVersion().SetString(rev);
                // The description carries the database keys, for example ID 12 on network 3 gives
                // "12_3".
                device.GetDescription().SetString(ID + "_" + networkId);

                // The vendor identifier and vendor name are fixed and are the same for every node
                // device.
                device.SetVendorIdentifier(319);
                device.GetVendorName().SetString("Example Controls ");

                // Objects are added to this device's own collection, so instance numbers only need
                // to be unique within the device.
                CBACnetLocalObjects objects = device.GetObjects();

                // The deadband flag picks which setpoint outputs exist. Later writes choose
                // outputs by the flag in their own query, so they address these outputs only while
                // the database flag matches the one used here.
                if (!isDeadband)
                {
                    // objects.Add creates analog output instance 1, and the wrapper then
                    // configures it.
                    CBACnetObjectAnalogOutput setpoint = new CBACnetObjectAnalogOutput(objects.Add(BACnetObjectType.OBJECT_ANALOG_OUTPUT, 1));
                    // Outputs take reliability through their present value, whereas the inputs
                    // below set it on the object directly.
                    setpoint.GetPresentValue().SetReliability(reliabilityType);
                    setpoint.GetObjectName().SetString(nodeName + "_" + setpointObjectName);
                    setpoint.GetDescription().SetString(nodeName + "_" + setpointObjectName);
                    setpoint.SetEngineeringUnits(setpointUnits);
                    setpoint.SetMinPresValue(setpointMinPresValue);
                    setpoint.SetMaxPresValue(setpointMaxPresValue);
                    // Float resolution, default 0.1.
                    setpoint.SetResolution(setpointResolution);
                    setpoint.SetNotifyType(setpointNotifyType);
                    // Every object reports through notification class instance 1, which is created
                    // at the end of this method.
                    setpoint.SetNotificationClass(1);
                    setpoint.SetLowLimit(setpointLoLimit);
                    setpoint.SetHighLimit(setpointHiLimit);
                    setpoint.SetDeadband(setpointDeadband);
                    setpoint.SetTimeDelay(setpointTimeDelay);
                    setpoint.GetLimitEnable().SetLowLimit(setpointLoLimitEnable);
                    setpoint.GetLimitEnable().SetHighLimit(setpointHiLimitEnable);
                    // One Alarms flag turns reporting, the optional event properties and all three
                    // event transitions on or off together.
                    setpoint.SetEventReportingDisable(!setpointAlarms);
                    setpoint.SetOptionalPropertiesFlag(OPTIONAL_PROPERTIES.OPTIONAL_EVENT_PROPERTIES, setpointAlarms);
                    setpoint.GetEventEnable().SetToFault(setpointAlarms);
                    setpoint.GetEventEnable().SetToNormal(setpointAlarms);
                    setpoint.GetEventEnable().SetToOffNormal(setpointAlarms);

                    // Output 2 repeats the setup of output 1 with the unoccupied settings.
                    CBACnetObjectAnalogOutput setpoint_UN = new CBACnetObjectAnalogOutput(objects.Add(BACnetObjectType.OBJECT_ANALOG_OUTPUT, 2));
                    setpoint_UN.GetPresentValue().SetReliability(reliabilityType);
                    setpoint_UN.GetObjectName().SetString(nodeName + "_" + setpointObjectName_UN);
                    setpoint_UN.GetDescription().SetString(nodeName + "_" + setpointObjectName_UN);
                    setpoint_UN.SetEngineeringUnits(setpointUnits_UN);
                    setpoint_UN.SetMinPresValue(setpointMinPresValue_UN);
                    setpoint_UN.SetMaxPresValue(setpointMaxPresValue_UN);
                    setpoint_UN.SetResolution(setpointResolution_UN);
                    setpoint_UN.SetNotifyType(setpointNotifyType_UN);
                    setpoint_UN.SetNotificationClass(1);
                    setpoint_UN.SetLowLimit(setpointLoLimit_UN);
                    setpoint_UN.SetHighLimit(setpointHiLimit_UN);
                    setpoint_UN.SetDeadband(setpointDeadband_UN);
                    setpoint_UN.SetTimeDelay(setpointTimeDelay_UN);
                    setpoint_UN.GetLimitEnable().SetLowLimit(setpointLoLimitEnable_UN);
                    setpoint_UN.GetLimitEnable().SetHighLimit(setpointHiLimitEnable_UN);
                    setpoint_UN.SetEventReportingDisable(!setpointAlarms_UN);
                    setpoint_UN.SetOptionalPropertiesFlag(OPTIONAL_PROPERTIES.OPTIONAL_EVENT_PROPERTIES, setpointAlarms_UN);
                    setpoint_UN.GetEventEnable().SetToFault(setpointAlarms_UN);
                    setpoint_UN.GetEventEnable().SetToNormal(setpointAlarms_UN);
                    setpoint_UN.GetEventEnable().SetToOffNormal(setpointAlarms_UN);
                }
                else
                {
                    // Deadband outputs 3 to 6 take int resolutions, default 1.
                    CBACnetObjectAnalogOutput setpoint_CA = new CBACnetObjectAnalogOutput(objects.Add(BACnetObjectType.OBJECT_ANALOG_OUTPUT, 3));
                    setpoint_CA.GetPresentValue().SetReliability(reliabilityType);
                    setpoint_CA.GetObjectName().SetString(nodeName + "_" + setpointObjectName_CA);
                    setpoint_CA.GetDescription().SetString(nodeName + "_" + setpointObjectName_CA);
                    setpoint_CA.SetEngineeringUnits(setpointUnits_CA);
                    setpoint_CA.SetMinPresValue(setpointMinPresValue_CA);
                    setpoint_CA.SetMaxPresValue(setpointMaxPresValue_CA);
                    setpoint_CA.SetResolution(setpointResolution_CA);
                    setpoint_CA.SetNotifyType(setpointNotifyType_CA);
                    setpoint_CA.SetNotificationClass(1);
                    setpoint_CA.SetLowLimit(setpointLoLimit_CA);
                    setpoint_CA.SetHighLimit(setpointHiLimit_CA);
                    setpoint_CA.SetDeadband(setpointDeadband_CA);
                    setpoint_CA.SetTimeDelay(setpointTimeDelay_CA);
                    setpoint_CA.GetLimitEnable().SetLowLimit(setpointLoLimitEnable_CA);
                    setpoint_CA.GetLimitEnable().SetHighLimit(setpointHiLimitEnable_CA);
                    setpoint_CA.SetEventReportingDisable(!setpointAlarms_CA);
                    setpoint_CA.SetOptionalPropertiesFlag(OPTIONAL_PROPERTIES.OPTIONAL_EVENT_PROPERTIES, setpointAlarms_CA);
                    setpoint_CA.GetEventEnable().SetToFault(setpointAlarms_CA);
                    setpoint_CA.GetEventEnable().SetToNormal(setpointAlarms_CA);
                    setpoint_CA.GetEventEnable().SetToOffNormal(setpointAlarms_CA);

                    // Output 4 is set up the same way with the heat-below settings.
                    CBACnetObjectAnalogOutput setpoint_HB = new CBACnetObjectAnalogOutput(objects.Add(BACnetObjectType.OBJECT_ANALOG_OUTPUT, 4));
                    setpoint_HB.GetPresentValue().SetReliability(reliabilityType);
                    setpoint_HB.GetObjectName().SetString(nodeName + "_" + setpointObjectName_HB);
                    setpoint_HB.GetDescription().SetString(nodeName + "_" + setpointObjectName_HB);
                    setpoint_HB.SetEngineeringUnits(setpointUnits_HB);
                    setpoint_HB.SetMinPresValue(setpointMinPresValue_HB);
                    setpoint_HB.SetMaxPresValue(setpointMaxPresValue_HB);
                    setpoint_HB.SetResolution(setpointResolution_HB);
                    setpoint_HB.SetNotifyType(setpointNotifyType_HB);
                    setpoint_HB.SetNotificationClass(1);
                    setpoint_HB.SetLowLimit(setpointLoLimit_HB);
                    setpoint_HB.SetHighLimit(setpointHiLimit_HB);
                    setpoint_HB.SetDeadband(setpointDeadband_HB);
                    setpoint_HB.SetTimeDelay(setpointTimeDelay_HB);
                    setpoint_HB.GetLimitEnable().SetLowLimit(setpointLoLimitEnable_HB);
                    setpoint_HB.GetLimitEnable().SetHighLimit(setpointHiLimitEnable_HB);
                    setpoint_HB.SetEventReportingDisable(!setpointAlarms_HB);
                    setpoint_HB.SetOptionalPropertiesFlag(OPTIONAL_PROPERTIES.OPTIONAL_EVENT_PROPERTIES, setpointAlarms_HB);
                    setpoint_HB.GetEventEnable().SetToFault(setpointAlarms_HB);
                    setpoint_HB.GetEventEnable().SetToNormal(setpointAlarms_HB);
                    setpoint_HB.GetEventEnable().SetToOffNormal(setpointAlarms_HB);

                    // Output 5 uses the unoccupied cool-above settings.
                    CBACnetObjectAnalogOutput setpoint_CA_UN = new CBACnetObjectAnalogOutput(objects.Add(BACnetObjectType.OBJECT_ANALOG_OUTPUT, 5));
                    setpoint_CA_UN.GetPresentValue().SetReliability(reliabilityType);
                    setpoint_CA_UN.GetObjectName().SetString(nodeName + "_" + setpointObjectName_CA_UN);
                    setpoint_CA_UN.GetDescription().SetString(nodeName + "_" + setpointObjectName_CA_UN);
                    setpoint_CA_UN.SetEngineeringUnits(setpointUnits_CA_UN);
                    setpoint_CA_UN.SetMinPresValue(setpointMinPresValue_CA_UN);
                    setpoint_CA_UN.SetMaxPresValue(setpointMaxPresValue_CA_UN);
                    setpoint_CA_UN.SetResolution(setpointResolution_CA_UN);
                    setpoint_CA_UN.SetNotifyType(setpointNotifyType_CA_UN);
                    setpoint_CA_UN.SetNotificationClass(1);
                    setpoint_CA_UN.SetLowLimit(setpointLoLimit_CA_UN);
                    setpoint_CA_UN.SetHighLimit(setpointHiLimit_CA_UN);
                    setpoint_CA_UN.SetDeadband(setpointDeadband_CA_UN);
                    setpoint_CA_UN.SetTimeDelay(setpointTimeDelay_CA_UN);
                    setpoint_CA_UN.GetLimitEnable().SetLowLimit(setpointLoLimitEnable_CA_UN);
                    setpoint_CA_UN.GetLimitEnable().SetHighLimit(setpointHiLimitEnable_CA_UN);
                    setpoint_CA_UN.SetEventReportingDisable(!setpointAlarms_CA_UN);
                    setpoint_CA_UN.SetOptionalPropertiesFlag(OPTIONAL_PROPERTIES.OPTIONAL_EVENT_PROPERTIES, setpointAlarms_CA_UN);
                    setpoint_CA_UN.GetEventEnable().SetToFault(setpointAlarms_CA_UN);
                    setpoint_CA_UN.GetEventEnable().SetToNormal(setpointAlarms_CA_UN);
                    setpoint_CA_UN.GetEventEnable().SetToOffNormal(setpointAlarms_CA_UN);

                    // Output 6 uses the unoccupied heat-below settings.
                    CBACnetObjectAnalogOutput setpoint_HB_UN = new CBACnetObjectAnalogOutput(objects.Add(BACnetObjectType.OBJECT_ANALOG_OUTPUT, 6));
                    setpoint_HB_UN.GetPresentValue().SetReliability(reliabilityType);
                    setpoint_HB_UN.GetObjectName().SetString(nodeName + "_" + setpointObjectName_HB_UN);
                    setpoint_HB_UN.GetDescription().SetString(nodeName + "_" + setpointObjectName_HB_UN);
                    setpoint_HB_UN.SetEngineeringUnits(setpointUnits_HB_UN);
                    setpoint_HB_UN.SetMinPresValue(setpointMinPresValue_HB_UN);
                    setpoint_HB_UN.SetMaxPresValue(setpointMaxPresValue_HB_UN);
                    setpoint_HB_UN.SetResolution(setpointResolution_HB_UN);
                    setpoint_HB_UN.SetNotifyType(setpointNotifyType_HB_UN);
                    setpoint_HB_UN.SetNotificationClass(1);
                    setpoint_HB_UN.SetLowLimit(setpointLoLimit_HB_UN);
                    setpoint_HB_UN.SetHighLimit(setpointHiLimit_HB_UN);
                    setpoint_HB_UN.SetDeadband(setpointDeadband_HB_UN);
                    setpoint_HB_UN.SetTimeDelay(setpointTimeDelay_HB_UN);
                    setpoint_HB_UN.GetLimitEnable().SetLowLimit(setpointLoLimitEnable_HB_UN);
                    setpoint_HB_UN.GetLimitEnable().SetHighLimit(setpointHiLimitEnable_HB_UN);
                    setpoint_HB_UN.SetEventReportingDisable(!setpointAlarms_HB_UN);
                    setpoint_HB_UN.SetOptionalPropertiesFlag(OPTIONAL_PROPERTIES.OPTIONAL_EVENT_PROPERTIES, setpointAlarms_HB_UN);
                    setpoint_HB_UN.GetEventEnable().SetToFault(setpointAlarms_HB_UN);
                    setpoint_HB_UN.GetEventEnable().SetToNormal(setpointAlarms_HB_UN);
                    setpoint_HB_UN.GetEventEnable().SetToOffNormal(setpointAlarms_HB_UN);
                }

                // Inputs 1 to 3 exist on both device kinds, so UpdateObjectProperty writes their
                // reliability without checking the flag.
                CBACnetObjectAnalogInput temperature = new CBACnetObjectAnalogInput(objects.Add(BACnetObjectType.OBJECT_ANALOG_INPUT, 1));
                temperature.SetReliability(reliabilityType);
                temperature.GetObjectName().SetString(nodeName + "_" + temperatureObjectName);
                temperature.GetDescription().SetString(nodeName + "_" + temperatureObjectName);
                temperature.SetEngineeringUnits(tempUnits);
                temperature.SetMinPresValue(tempMinPresValue);
                temperature.SetMaxPresValue(tempMaxPresValue);
                temperature.SetResolution(tempResolution);
                temperature.SetNotifyType(tempNotifyType);
                temperature.SetNotificationClass(1);
                temperature.SetLowLimit(temperatureLoLimit);
                temperature.SetHighLimit(temperatureHiLimit);
                temperature.SetDeadband(temperatureDeadband);
                temperature.SetTimeDelay(temperatureTimeDelay);
                temperature.GetLimitEnable().SetLowLimit(temperatureLoLimitEnable);
                temperature.GetLimitEnable().SetHighLimit(temperatureHiLimitEnable);
                temperature.SetEventReportingDisable(!tempAlarms);
                temperature.SetOptionalPropertiesFlag(OPTIONAL_PROPERTIES.OPTIONAL_EVENT_PROPERTIES, tempAlarms);

                temperature.GetEventEnable().SetToFault(tempAlarms);
                temperature.GetEventEnable().SetToNormal(tempAlarms);
                temperature.GetEventEnable().SetToOffNormal(tempAlarms);

                // Analog input 2 carries branch pressure with its own group of settings.
                CBACnetObjectAnalogInput pressure = new CBACnetObjectAnalogInput(objects.Add(BACnetObjectType.OBJECT_ANALOG_INPUT, 2));
                pressure.SetReliability(reliabilityType);
                pressure.GetObjectName().SetString(nodeName + "_" + branchPressureObjectName);
                pressure.GetDescription().SetString(nodeName + "_" + branchPressureObjectName);
                pressure.SetEngineeringUnits(branchPressureUnits);
                pressure.SetMinPresValue(branchPressureMinPresValue);
                pressure.SetMaxPresValue(branchPressureMaxPresValue);
                pressure.SetResolution(branchPressureResolution);
                pressure.SetNotifyType(branchPressureNotifyType);
                pressure.SetNotificationClass(1);
                pressure.SetLowLimit(branchPressureLoLimit);
                pressure.SetHighLimit(branchPressureHiLimit);
                pressure.SetDeadband(branchPressureDeadband);
                pressure.SetTimeDelay(branchPressureTimeDelay);
                pressure.GetLimitEnable().SetLowLimit(branchPressureLoLimitEnable);
                pressure.GetLimitEnable().SetHighLimit(branchPressureHiLimitEnable);
                pressure.SetEventReportingDisable(!branchPressureAlarms);
                pressure.SetOptionalPropertiesFlag(OPTIONAL_PROPERTIES.OPTIONAL_EVENT_PROPERTIES, branchPressureAlarms);
                pressure.GetEventEnable().SetToFault(branchPressureAlarms);
                pressure.GetEventEnable().SetToNormal(branchPressureAlarms);
                pressure.GetEventEnable().SetToOffNormal(branchPressureAlarms);

                // Analog input 3 carries the battery level.
                CBACnetObjectAnalogInput battery = new CBACnetObjectAnalogInput(objects.Add(BACnetObjectType.OBJECT_ANALOG_INPUT, 3));
                battery.SetReliability(reliabilityType);
                battery.GetObjectName().SetString(nodeName + "_" + batteryLevelObjectName);
                battery.GetDescription().SetString(nodeName + "_" + batteryLevelObjectName);
                battery.SetEngineeringUnits(batteryLevelUnits);
                battery.SetMinPresValue(batteryLevelMinPresValue);
                battery.SetMaxPresValue(batteryLevelMaxPresValue);
                battery.SetResolution(batteryLevelResolution);
                battery.SetNotifyType(batteryLevelNotifyType);
                battery.SetNotificationClass(1);
                battery.SetLowLimit(batteryLevelLoLimit);
                battery.SetHighLimit(batteryLevelHiLimit);
                battery.SetDeadband(batteryLevelDeadband);
                battery.SetTimeDelay(batteryLevelTimeDelay);
                battery.GetLimitEnable().SetLowLimit(batteryLevelLoLimitEnable);
                battery.GetLimitEnable().SetHighLimit(batteryLevelHiLimitEnable);
                battery.SetEventReportingDisable(!batteryLevelAlarms);
                battery.SetOptionalPropertiesFlag(OPTIONAL_PROPERTIES.OPTIONAL_EVENT_PROPERTIES, batteryLevelAlarms);
                battery.GetEventEnable().SetToFault(batteryLevelAlarms);
                battery.GetEventEnable().SetToNormal(batteryLevelAlarms);
                battery.GetEventEnable().SetToOffNormal(batteryLevelAlarms);

                // Binary input 1 has no limits or deadband. Its event is driven by a single alarm
                // value.
                CBACnetObjectBinaryInput occOverride = new CBACnetObjectBinaryInput(objects.Add(BACnetObjectType.OBJECT_BINARY_INPUT, 1));
                occOverride.SetReliability(reliabilityType);
                occOverride.GetObjectName().SetString(nodeName + "_" + occupancyOverrideObjectName);
                occOverride.GetDescription().SetString(nodeName + "_" + occupancyOverrideObjectName);
                occOverride.GetActiveText().SetString(occupancyOverrideActiveText);
                occOverride.GetInactiveText().SetString(occupancyOverrideInactiveText);
                occOverride.SetNotifyType(occupancyOverrideNotifyType);
                occOverride.SetNotificationClass(1);
                occOverride.SetEventReportingDisable(!occupancyOverrideAlarms);
                if (occupancyOverrideAlarmValue)
                {
                    occOverride.SetAlarmValue(BACnetBinaryPV.BINARY_ACTIVE);
                }
                else
                {
                    occOverride.SetAlarmValue(BACnetBinaryPV.BINARY_INACTIVE);
                }

                occOverride.SetTimeDelay(occupancyOverrideTimeDelay);
                occOverride.SetOptionalPropertiesFlag(OPTIONAL_PROPERTIES.OPTIONAL_EVENT_PROPERTIES, occupancyOverrideAlarms);
                occOverride.GetEventEnable().SetToFault(occupancyOverrideAlarms);
                occOverride.GetEventEnable().SetToNormal(occupancyOverrideAlarms);
                occOverride.GetEventEnable().SetToOffNormal(occupancyOverrideAlarms);

                // Binary output 1 gets texts, a delay and event settings, but no alarm value.
                CBACnetObjectBinaryOutput occupancyState = new CBACnetObjectBinaryOutput(objects.Add(BACnetObjectType.OBJECT_BINARY_OUTPUT, 1));
                occupancyState.GetPresentValue().SetReliability(reliabilityType);
                occupancyState.GetObjectName().SetString(nodeName + "_" + occupancyStateObjectName);
                occupancyState.GetDescription().SetString(nodeName + "_" + occupancyStateObjectName);
                occupancyState.GetActiveText().SetString(occupancyStateActiveText);
                occupancyState.GetInactiveText().SetString(occupancyStateInactiveText);
                occupancyState.SetNotifyType(occupancyStateNotifyType);
                occupancyState.SetNotificationClass(1);
                occupancyState.SetEventReportingDisable(!occupancyStateAlarms);
                occupancyState.SetTimeDelay(occupancyStateTimeDelay);
                occupancyState.SetOptionalPropertiesFlag(OPTIONAL_PROPERTIES.OPTIONAL_EVENT_PROPERTIES, occupancyStateAlarms);
                occupancyState.GetEventEnable().SetToFault(occupancyStateAlarms);
                occupancyState.GetEventEnable().SetToNormal(occupancyStateAlarms);
                occupancyState.GetEventEnable().SetToOffNormal(occupancyStateAlarms);

                CBACnetObjectNotificationClass notificationClass = new CBACnetObjectNotificationClass(objects.Add(BACnetObjectType.OBJECT_NOTIFICATION_CLASS, 1));
                // Named after the node, such as Room1_Alarms.
                notificationClass.GetObjectName().SetString(nodeName + "_" + notificationClassObjectName);
                notificationClass.GetDescription().SetString(nodeName + "_" + notificationClassObjectName);
                // Indexes 0, 1 and 2 are the to-offnormal, to-fault and to-normal priorities, and
                // all three get the same value.
                notificationClass.SetPriority(notificationClassPriority, 0);
                notificationClass.SetPriority(notificationClassPriority, 1);
                notificationClass.SetPriority(notificationClassPriority, 2);
                // Every transition needs an acknowledgement.
                notificationClass.GetAckRequired().SetToFault(true);
                notificationClass.GetAckRequired().SetToNormal(true);
                notificationClass.GetAckRequired().SetToOffNormal(true);

                // Example: the default -1 skips this, while 5 adds device 5 as the class's one
                // recipient.
                if (notificationClassRecipientDevice > -1)
                {
                    notificationClass.GetRecipientList().Add().Set(notificationClassRecipientDevice);
                }
            }
            catch(Exception e)
            {
                // Objects created before the failure stay on the device, which the caller has
                // already added to the port.
                logger.Error("Failed to add objects to device " + device.GetDeviceID() + " : " + e.Message);
            }

            return 0;
        }
        /// <summary>
        /// Creates the four analog inputs of a lighting controller: 1 wattage, 2 current, 3 relay
        /// state, 4 status. UpdateAduraPresentvalues and UpdateAduraObjectProperty use the same
        /// instance numbers. Errors are logged and the method still returns 0.
        /// </summary>
        private int LoadAduraDevice(CBACnetLocalDevice device,
                                    string sensorName,
                                    string model,
                                    string location,
                                    string rev,
                                    int Status)
        {
            logger.Debug("Loading virtual Adura device " + device.GetDeviceID());

            try
            {
                // Reliability starts as NO_FAULT_DETECTED unless the status says otherwise.
                BACnetReliability reliabilityType = BACnetReliability.NO_FAULT_DETECTED;
                // Status 2 marks every object NO_SENSOR. The same rule is applied again on each
                // poll.
                if (Status == 2) //fault 
                {
                    reliabilityType = BACnetReliability.NO_SENSOR;
                }

                // The sensor name is both the device's object name and the prefix of each object
                // name.
                device.GetObjectName().SetString(sensorName);
                device.GetModelName().SetString(model);
                device.GetLocation().SetString(location);
                device.GetApplicationSoftwareVersion().SetString(rev);

                // Example: a model containing LC2R gives the description Adura Light Controller
                // dual relay on/off module. An unmatched model leaves only the prefix, which ends
                // in a space.
                string description = "";
                // The model checks run in order, and the first match wins. A model matching none
                // of them leaves the description as just the prefix.
                if (model.Contains("LC1R"))
                {
                    description = "single relay on/off module";
                }
                else if (model.Contains("LC2R"))
                {
                    description = "dual relay on/off module";
                }
                else if (model.Contains("LC1D")) {
                    description = "single relay dimmable module";
                }
                device.GetDescription().SetString("Adura Light Controller " + description);
                // The vendor identifier and name are fixed for every lighting device.
                device.SetVendorIdentifier(500);
                device.GetVendorName().SetString("Adura Technologies ");

                // Objects go into this device's own collection, with instance numbers 1 to 4.
                CBACnetLocalObjects objects = device.GetObjects();

                // Each lighting input is set up like the node inputs, with settings from its own
                // group.
                CBACnetObjectAnalogInput lightWattage = new CBACnetObjectAnalogInput(objects.Add(BACnetObjectType.OBJECT_ANALOG_INPUT, 1));
                lightWattage.SetReliability(reliabilityType);
                lightWattage.GetObjectName().SetString(sensorName + "_" + lightWattageObjectName);
                lightWattage.GetDescription().SetString(sensorName + "_" + lightWattageObjectName);
                lightWattage.SetEngineeringUnits(lightWattageUnits);
                lightWattage.SetMinPresValue(lightWattageMinPresValue);
                lightWattage.SetMaxPresValue(lightWattageMaxPresValue);
                lightWattage.SetResolution(lightWattageResolution);
                lightWattage.SetNotifyType(lightWattageNotifyType);
                lightWattage.SetNotificationClass(1);
                lightWattage.SetLowLimit(lightWattageLoLimit);
                lightWattage.SetHighLimit(lightWattageHiLimit);
                lightWattage.SetDeadband(lightWattageDeadband);
                lightWattage.SetTimeDelay(lightWattageTimeDelay);
                lightWattage.GetLimitEnable().SetLowLimit(lightWattageLoLimitEnable);
                lightWattage.GetLimitEnable().SetHighLimit(lightWattageHiLimitEnable);
                lightWattage.SetEventReportingDisable(!lightWattageAlarms);
                lightWattage.SetOptionalPropertiesFlag(OPTIONAL_PROPERTIES.OPTIONAL_EVENT_PROPERTIES, lightWattageAlarms);
                lightWattage.GetEventEnable().SetToFault(lightWattageAlarms);
                lightWattage.GetEventEnable().SetToNormal(lightWattageAlarms);
                lightWattage.GetEventEnable().SetToOffNormal(lightWattageAlarms);

                // Input 2 takes the current settings.
                CBACnetObjectAnalogInput lightCurrent = new CBACnetObjectAnalogInput(objects.Add(BACnetObjectType.OBJECT_ANALOG_INPUT, 2));
                lightCurrent.SetReliability(reliabilityType);
                lightCurrent.GetObjectName().SetString(sensorName + "_" + lightCurrentObjectName);
                lightCurrent.GetDescription().SetString(sensorName + "_" + lightCurrentObjectName);
                lightCurrent.SetEngineeringUnits(lightCurrentUnits);
                lightCurrent.SetMinPresValue(lightCurrentMinPresValue);
                lightCurrent.SetMaxPresValue(lightCurrentMaxPresValue);
                lightCurrent.SetResolution(lightCurrentResolution);
                lightCurrent.SetNotifyType(lightCurrentNotifyType);
                lightCurrent.SetNotificationClass(1);
                lightCurrent.SetLowLimit(lightCurrentLoLimit);
                lightCurrent.SetHighLimit(lightCurrentHiLimit);
                lightCurrent.SetDeadband(lightCurrentDeadband);
                lightCurrent.SetTimeDelay(lightCurrentTimeDelay);
                lightCurrent.GetLimitEnable().SetLowLimit(lightCurrentLoLimitEnable);
                lightCurrent.GetLimitEnable().SetHighLimit(lightCurrentHiLimitEnable);
                lightCurrent.SetEventReportingDisable(!lightCurrentAlarms);
                lightCurrent.SetOptionalPropertiesFlag(OPTIONAL_PROPERTIES.OPTIONAL_EVENT_PROPERTIES, lightCurrentAlarms);
                lightCurrent.GetEventEnable().SetToFault(lightCurrentAlarms);
                lightCurrent.GetEventEnable().SetToNormal(lightCurrentAlarms);
                lightCurrent.GetEventEnable().SetToOffNormal(lightCurrentAlarms);

                // Input 3 takes the relay state settings.
                CBACnetObjectAnalogInput lightRelayState = new CBACnetObjectAnalogInput(objects.Add(BACnetObjectType.OBJECT_ANALOG_INPUT, 3));
                lightRelayState.SetReliability(reliabilityType);
                lightRelayState.GetObjectName().SetString(sensorName + "_" + lightRelayStateObjectName);
                lightRelayState.GetDescription().SetString(sensorName + "_" + lightRelayStateObjectName);
                lightRelayState.SetEngineeringUnits(lightRelayStateUnits);
                lightRelayState.SetMinPresValue(lightRelayStateMinPresValue);
                lightRelayState.SetMaxPresValue(lightRelayStateMaxPresValue);
                lightRelayState.SetResolution(lightRelayStateResolution);
                lightRelayState.SetNotifyType(lightRelayStateNotifyType);
                lightRelayState.SetNotificationClass(1);
                lightRelayState.SetLowLimit(lightRelayStateLoLimit);
                lightRelayState.SetHighLimit(lightRelayStateHiLimit);
                lightRelayState.SetDeadband(lightRelayStateDeadband);
                lightRelayState.SetTimeDelay(lightRelayStateTimeDelay);
                lightRelayState.GetLimitEnable().SetLowLimit(lightRelayStateLoLimitEnable);
                lightRelayState.GetLimitEnable().SetHighLimit(lightRelayStateHiLimitEnable);
                lightRelayState.SetEventReportingDisable(!lightRelayStateAlarms);
                lightRelayState.SetOptionalPropertiesFlag(OPTIONAL_PROPERTIES.OPTIONAL_EVENT_PROPERTIES, lightRelayStateAlarms);
                lightRelayState.GetEventEnable().SetToFault(lightRelayStateAlarms);
                lightRelayState.GetEventEnable().SetToNormal(lightRelayStateAlarms);
                lightRelayState.GetEventEnable().SetToOffNormal(lightRelayStateAlarms);

                // Input 4 takes the status settings.
                CBACnetObjectAnalogInput lightStatus = new CBACnetObjectAnalogInput(objects.Add(BACnetObjectType.OBJECT_ANALOG_INPUT, 4));
                lightStatus.SetReliability(reliabilityType);
                lightStatus.GetObjectName().SetString(sensorName + "_" + lightStatusObjectName);
                lightStatus.GetDescription().SetString(sensorName + "_" + lightStatusObjectName);
                lightStatus.SetEngineeringUnits(lightStatusUnits);
                lightStatus.SetMinPresValue(lightStatusMinPresValue);
                lightStatus.SetMaxPresValue(lightStatusMaxPresValue);
                lightStatus.SetResolution(lightStatusResolution);
                lightStatus.SetNotifyType(lightStatusNotifyType);
                lightStatus.SetNotificationClass(1);
                lightStatus.SetLowLimit(lightStatusLoLimit);
                lightStatus.SetHighLimit(lightStatusHiLimit);
                lightStatus.SetDeadband(lightStatusDeadband);
                lightStatus.SetTimeDelay(lightStatusTimeDelay);
                lightStatus.GetLimitEnable().SetLowLimit(lightStatusLoLimitEnable);
                lightStatus.GetLimitEnable().SetHighLimit(lightStatusHiLimitEnable);
                lightStatus.SetEventReportingDisable(!lightStatusAlarms);
                lightStatus.SetOptionalPropertiesFlag(OPTIONAL_PROPERTIES.OPTIONAL_EVENT_PROPERTIES, lightStatusAlarms);
                lightStatus.GetEventEnable().SetToFault(lightStatusAlarms);
                lightStatus.GetEventEnable().SetToNormal(lightStatusAlarms);
                lightStatus.GetEventEnable().SetToOffNormal(lightStatusAlarms);
               
            }
            catch (Exception e)
            {
                // Objects created before the failure stay on the device.
                logger.Error("Failed to add objects to Adura device " + device.GetDeviceID() + " : " + e.Message);
            }

            return 0;
        }

        /// <summary>
        /// Sets the start-up values. Setpoints go into the relinquish default, so any priority
        /// write from the network still overrides them. statusFlags is only logged here. The
        /// outputs written depend on occState: 1 writes the occupied outputs, 2 the unoccupied
        /// ones, and any other value writes no setpoint.
        /// </summary>
        private int UpdatePresentvalues(int deviceID,
                                        CBACnetLocalObjects objects,
                                        string statusFlags,
                                        float setpointTemp,
                                        float ambientTemp,
                                        int setpointTemp_CoolAbove,
                                        int setpointTemp_HeatBelow,
                                        float Pressure,
                                        float batteryStatus,
                                        Boolean overrideFlag,
                                        Boolean isDeadband,
                                        int occState)
        {
            logger.Debug("Updating values for Device = " + deviceID + " : "
                                                        + "ambientTemp = " + ambientTemp + " "
                                                        + "setpointTemp = " + setpointTemp + " "
                                                        + "setpointTemp_CoolAbove = " + setpointTemp_CoolAbove + " "
                                                        + "setpointTemp_HeatBelow = " + setpointTemp_HeatBelow + " "
                                                        + "Pressure = " + Pressure + " "
                                                        + "batteryStatus = " + batteryStatus + " "
                                                        + "overrideFlag = " + overrideFlag);
            try
            {
                if (!isDeadband)
                {
                    // A standard device has one setpoint per occupancy: output 1 when occupied,
                    // output 2 when unoccupied.
                    if (occState == 1)
                    {
                        // occState 1 writes output 1 and occState 2 writes output 2. The other
                        // output keeps the value it already had.
                        CBACnetObjectAnalogOutput setpoint = new CBACnetObjectAnalogOutput(objects.GetObject(BACnetObjectType.OBJECT_ANALOG_OUTPUT, 1));
                        setpoint.GetPresentValue().SetRelinquishDefault(setpointTemp);
                    }
                    if (occState == 2)
                    {
                        CBACnetObjectAnalogOutput setpoint = new CBACnetObjectAnalogOutput(objects.GetObject(BACnetObjectType.OBJECT_ANALOG_OUTPUT, 2));
                        setpoint.GetPresentValue().SetRelinquishDefault(setpointTemp);
                    }
                }
                else
                {
                    if (occState == 1)
                    {
                        CBACnetObjectAnalogOutput setpoint_CA = new CBACnetObjectAnalogOutput(objects.GetObject(BACnetObjectType.OBJECT_ANALOG_OUTPUT, 3));
                        // Deadband devices get the integer cool-above and heat-below limits that
                        // the SQL derives from SetTemp.
                        setpoint_CA.GetPresentValue().SetRelinquishDefault(setpointTemp_CoolAbove);

                        CBACnetObjectAnalogOutput setpoint_HB = new CBACnetObjectAnalogOutput(objects.GetObject(BACnetObjectType.OBJECT_ANALOG_OUTPUT, 4));
                        setpoint_HB.GetPresentValue().SetRelinquishDefault(setpointTemp_HeatBelow);
                    }
                    if (occState == 2)
                    {
                        CBACnetObjectAnalogOutput setpoint_CA_UN = new CBACnetObjectAnalogOutput(objects.GetObject(BACnetObjectType.OBJECT_ANALOG_OUTPUT, 5));
                        setpoint_CA_UN.GetPresentValue().SetRelinquishDefault(setpointTemp_CoolAbove);

                        CBACnetObjectAnalogOutput setpoint_HB_UN = new CBACnetObjectAnalogOutput(objects.GetObject(BACnetObjectType.OBJECT_ANALOG_OUTPUT, 6));
                        setpoint_HB_UN.GetPresentValue().SetRelinquishDefault(setpointTemp_HeatBelow);
                    }
                }

                // Inputs take the reading as their present value directly, since BACnet inputs
                // have no priority array.
                CBACnetObjectAnalogInput currentTemp = new CBACnetObjectAnalogInput(objects.GetObject(BACnetObjectType.OBJECT_ANALOG_INPUT, 1));
                currentTemp.SetPresentValue(ambientTemp);
                CBACnetObjectAnalogInput branchPressure = new CBACnetObjectAnalogInput(objects.GetObject(BACnetObjectType.OBJECT_ANALOG_INPUT, 2));
                branchPressure.SetPresentValue(Pressure);
                CBACnetObjectAnalogInput batteryLevel = new CBACnetObjectAnalogInput(objects.GetObject(BACnetObjectType.OBJECT_ANALOG_INPUT, 3));
                batteryLevel.SetPresentValue(batteryStatus);

                // The override flag becomes the binary input's present value.
                CBACnetObjectBinaryInput occOverride = new CBACnetObjectBinaryInput(objects.GetObject(BACnetObjectType.OBJECT_BINARY_INPUT, 1));
                if (overrideFlag)
                {
                    occOverride.SetPresentValue(BACnetBinaryPV.BINARY_ACTIVE);
                }
                else
                {
                    occOverride.SetPresentValue(BACnetBinaryPV.BINARY_INACTIVE);
                }

                CBACnetObjectBinaryOutput occupancyState = new CBACnetObjectBinaryOutput(objects.GetObject(BACnetObjectType.OBJECT_BINARY_OUTPUT, 1));
                // Only 2 reads as unoccupied. Every other value, including the default of 1 filled
                // in by the query, sets the state to active.
                if (occState == 2)
                {
                    occupancyState.GetPresentValue().SetRelinquishDefault(BACnetBinaryPV.BINARY_INACTIVE);
                }
                else
                {
                    occupancyState.GetPresentValue().SetRelinquishDefault(BACnetBinaryPV.BINARY_ACTIVE);
                }
            }
            catch (Exception e)
            {
                // A failure part-way leaves earlier objects set and still returns 0.
                // UpdatePelvoriaDevices ignores the result, so the device still joins the poll
                // list.
                logger.Error("Failed to update present value in device : " + e.Message);
            }

            return 0;
        }
        /// <summary>
        /// Seeds the four lighting inputs at start-up from the Adura_Lighting values: wattage,
        /// current, relay state and status on instances 1 to 4. Reliability is left as
        /// LoadAduraDevice set it. Errors are logged and 0 is returned, and UpdateAduraDevices does
        /// not check the result.
        /// </summary>
        private int UpdateAduraPresentvalues(int deviceID,
                                        CBACnetLocalObjects objects,
                                        float kW,
                                        float mAmps,
                                        float RelayState,
                                        int Status)
        {
            logger.Debug("Updating values for Adura Device = " + deviceID + " : "
                                                        + "kW = " + kW + " "
                                                        + "mAmps = " + mAmps + " "
                                                        + "RelayState = " + RelayState + " "
                                                        + "Status = " + Status);
            try
            {
                CBACnetObjectAnalogInput light_wattage = new CBACnetObjectAnalogInput(objects.GetObject(BACnetObjectType.OBJECT_ANALOG_INPUT, 1));
                light_wattage.SetPresentValue(kW);

                CBACnetObjectAnalogInput light_current = new CBACnetObjectAnalogInput(objects.GetObject(BACnetObjectType.OBJECT_ANALOG_INPUT, 2));
                light_current.SetPresentValue(mAmps);
                
                CBACnetObjectAnalogInput light_relay_state = new CBACnetObjectAnalogInput(objects.GetObject(BACnetObjectType.OBJECT_ANALOG_INPUT, 3));
                light_relay_state.SetPresentValue(RelayState);

                CBACnetObjectAnalogInput light_status = new CBACnetObjectAnalogInput(objects.GetObject(BACnetObjectType.OBJECT_ANALOG_INPUT, 4));
                // Status becomes the present value of input 4. The same number chose the
                // reliability when the device was created.
                light_status.SetPresentValue(Status);

            }
            catch (Exception e)
            {
                logger.Error("Failed to update present value in device : " + e.Message);
            }

            return 0;
        }

        /// <summary>
        /// Builds the ID list before deleting anything, because Remove changes the collection that
        /// the index walks. It runs one query per device and removes the device if the query
        /// returns no rows. It returns -1 on any database error.
        /// </summary>
        private int ValidatePelvoriaDevices(CVirtualDevices virtualDevices)
        {
            // Size is taken once. The array keeps the IDs fixed while Remove shrinks the
            // collection.
            Int32 size = virtualDevices.Size();
            Int32[] deviceIdList = new Int32[size];

            for (Int32 index = 0; index < size; index++)
            {
                deviceIdList[index] = virtualDevices.Item(index).GetDeviceID();
            }

            try
            {
                DatabaseHelper databaseHelper = new DatabaseHelper();

                for (Int32 index = 0; index < size; index++)
                {
                    // Example: device 101 runs select BACnetObjectId from PELVORIA_Nodes where
                    // BACnetObjectId = 101, and an empty result removes device 101.
                    SqlDataReader sr = databaseHelper.GetRecordset("select BACnetObjectId from PELVORIA_Nodes where BACnetObjectId = " + deviceIdList[index]);
                    if (!sr.HasRows)
                    {
                        logger.Info("Virtual device " + deviceIdList[index] + " : does not exist in database, it will be removed from the PELVORIA Server");
                        // Remove is given the device ID, not the index.
                        virtualDevices.Remove(deviceIdList[index]);
                    }
                    sr.Close();
                }

                // Disconnected only after every device has been checked.
                databaseHelper.Disconnect();

                return 0;
            }
            catch(Exception e)
            {
                // Devices removed before the error stay removed. The retry checks the remaining
                // devices again.
                logger.Error("Error validating virtual devices : " + e.Message);
            }

            return -1;
        }

        /// <summary>
        /// Like ValidatePelvoriaDevices, but a device is kept if it matches either a PELVORIA_Nodes row or an
        /// Adura_Lighting row, once the offset is taken back off. For example, with an offset of
        /// 2200000, device 2200005 checks Adura row 5.
        /// </summary>
        private int ValidatePelvoriaAndAduraDevices(CVirtualDevices virtualDevices)
        {
            Int32 size = virtualDevices.Size();
            Int32[] deviceIdList = new Int32[size];

            for (Int32 index = 0; index < size; index++)
            {
                deviceIdList[index] = virtualDevices.Item(index).GetDeviceID();
            }

            try
            {
                DatabaseHelper databaseHelper = new DatabaseHelper();

                for (Int32 index = 0; index < size; index++)
                {
                    // Example with offset 2200000: device 101 also looks up Adura_Lighting ID
                    // -2199899, which finds nothing, so the PELVORIA_Nodes half decides. Device
                    // 2200005 looks up Adura row 5. With offset 0, both halves use the same
                    // number.
                    SqlDataReader sr = databaseHelper.GetRecordset("select BACnetObjectId from PELVORIA_Nodes where BACnetObjectId = " + deviceIdList[index] +
                        " UNION select ID + " + m_MAX_WPTBACnetObjectIDGap + " as BACnetObjectId from Adura_Lighting where ID = " + (deviceIdList[index] - m_MAX_WPTBACnetObjectIDGap));
                    // UNION combines both lookups, so a row in either table keeps the device.
                    if (!sr.HasRows)
                    {
                        logger.Info("Virtual device " + deviceIdList[index] + " : does not exist in database, it will be removed from the PELVORIA Server");
                        virtualDevices.Remove(deviceIdList[index]);
                    }
                    sr.Close();
                }

                databaseHelper.Disconnect();

                return 0;
            }
            catch (Exception e)
            {
                logger.Error("Error validating virtual devices : " + e.Message);
            }

            return -1;
        }
        /// <summary>
        /// Adds a virtual device for each PELVORIA_Nodes row that has no device yet. Rows with a NULL or
        /// out-of-range ID are logged and skipped. The first parse error aborts the whole load and
        /// returns -1, so the state step retries.
        /// </summary>
        private int LoadPelvoriaDevices(CVirtualDevices virtualDevices)
        {
            logger.Debug("Loading virtual devices from database");

            // Created outside the try so the catch can disconnect it.
            DatabaseHelper databaseHelper = new DatabaseHelper();
            try
            {
                // A NULL IsDeadband is treated as 0, so column 8 always parses as a Boolean.
                SqlDataReader sr = databaseHelper.GetRecordset("select a.BACnetObjectId, a.NodeName, a.Model, a.Location, a.Rev, a.ID, a.NetworkId, a.DefectiveNodeFlag, ISNULL(a.IsDeadband, 0) from PELVORIA_Nodes a");
                Int32 deviceID;

                while (sr.Read())
                {
                    // With no object ID, column 5, the row's table ID, identifies the node in the
                    // log.
                    if (sr.IsDBNull(0))
                    {
                        logger.Error("Node ID " + sr[5].ToString() + " has an empty BAcnetObjectID");
                        continue;
                    }

                    deviceID = Int32.Parse(sr[0].ToString());
                    // The range stops one below BACNET_MAX_INSTANCE, because that value belongs to
                    // the local device.
                    if ((deviceID < 0) || (deviceID > BACnetObjectID.BACNET_MAX_INSTANCE - 1))
                    {
                        logger.Error("Node ID " + sr[5].ToString() + " has a BAcnetObjectID which is out of range, it shoud be between 0 and " + BACnetObjectID.BACNET_MAX_INSTANCE + ", it was " + deviceID);
                        continue;
                    }

                    // GetDevice returns an object whose ID is -1 when the device is absent. Only
                    // then is the device created and a save requested.
                    if (virtualDevices.GetDevice(deviceID).GetDeviceID() == -1)
                    {
                        // Each new device marks the object set for saving, so the next Save writes
                        // it.
                        saveFlag = true;

                        logger.Info("Loading default BACnet settings for Node ID " + sr[5].ToString());
                        // Columns map in query order: 1 name, 2 model, 3 location, 4 rev, 5 table
                        // ID, 6 network ID, 7 defective flag, 8 deadband flag. A NULL in column 5,
                        // 6 or 7 gives an empty string, and its Parse throws, which aborts the
                        // load.
                        LoadPelvoriaDevice(virtualDevices.Add(deviceID),
                                        sr[1].ToString(),
                                        sr[2].ToString(),
                                        sr[3].ToString(),
                                        sr[4].ToString(),
                                        Int32.Parse(sr[5].ToString()),
                                        Int32.Parse(sr[6].ToString()),
                                        Boolean.Parse(sr[7].ToString()),
                                        Boolean.Parse(sr[8].ToString()));
                    }
                    else
                    {
                        // Reached for any device already on the port, such as one added by an
                        // earlier attempt of this step. Its objects are left as they are.
                        logger.Info("Restoring BACnet settings from bacnet_objects.dat for Node ID " + sr[5].ToString());
                    }
                }

                sr.Close();
                databaseHelper.Disconnect();

                return 0;
            }
            catch (Exception e)
            {
                // Devices added before the error stay on the port. The retry skips them through
                // the GetDevice check.
                logger.Error("Failed to load virtual devices " + e.Message);
                databaseHelper.Disconnect();
            }

            return -1;
        }
        /// <summary>
        /// Adds a virtual device for each Adura_Lighting row, with ID plus the offset as the device
        /// ID, using the same skip and range rules as LoadPelvoriaDevices.
        /// </summary>
        private int LoadAduraDevices(CVirtualDevices virtualDevices)
        {
            logger.Debug("Loading virtual Adura devices from database");

            DatabaseHelper databaseHelper = new DatabaseHelper();
            try
            {

                Int32 deviceID = -1;
                // The offset is added in SQL, so column 0 already holds the device ID. Example:
                // row ID 3 with offset 2200000 gives 2200003.
                SqlDataReader sr = databaseHelper.GetRecordset("select b.ID + " + m_MAX_WPTBACnetObjectIDGap + " as BACnetObjectId, b.SensorName, b.Status from Adura_Lighting b");
                
                while (sr.Read())
                {
                    if (sr.IsDBNull(0))
                    {
                        logger.Error("Sensor Name " + sr[1].ToString() + " has an empty BAcnetObjectID");
                        continue;
                    }

                    deviceID = Int32.Parse(sr[0].ToString());
                    // The same upper bound as for node devices keeps lighting devices below the
                    // local device's instance number.
                    if ((deviceID < 0) || (deviceID > BACnetObjectID.BACNET_MAX_INSTANCE - 1))
                    {
                        logger.Error("Sensor Name " + sr[1].ToString() + " has a BAcnetObjectID which is out of range, it shoud be between 0 and " + BACnetObjectID.BACNET_MAX_INSTANCE + ", it was " + deviceID);
                        continue;
                    }

                    if (virtualDevices.GetDevice(deviceID).GetDeviceID() == -1)
                    {
                        saveFlag = true;

                        logger.Info("Loading default BACnet settings for Sensor Name " + sr[1].ToString());
                        // The model is the second '.'-separated part of the sensor name; for
                        // example, Hall.LC1R.2 gives LC1R. A name with no '.' gives an empty
                        // model. Location and rev are passed as empty strings, and column 2
                        // supplies the status.
                        LoadAduraDevice(virtualDevices.Add(deviceID),
                                        sr[1].ToString(),
                                        sr[1].ToString().Split('.').Length > 1 ? sr[1].ToString().Split('.')[1] : "",
                                        "",
                                        "",
                                        Int32.Parse(sr[2].ToString()));
                    }
                    else
                    {
                        // A device already on the port, for example from an earlier attempt, is
                        // left unchanged.
                        logger.Info("Restoring BACnet settings from bacnet_objects.dat for Sensor Name " + sr[1].ToString());
                    }
                }

                sr.Close();
                databaseHelper.Disconnect();

                return 0;
            }
            catch (Exception e)
            {
                logger.Error("Failed to load virtual devices " + e.Message);
                databaseHelper.Disconnect();
            }

            return -1;
        }
        /// <summary>
        /// Uses the last virtual port found. For each node it takes the newest PELVORIA_FwdChannelData
        /// row and rebuilds virtualDeviceList from the devices that exist on that port.
        /// </summary>
        private int UpdatePelvoriaDevices(CPorts ports)
        {
            CVirtualDevices virtualDevices = null;
            for (Int32 index = 0; index < ports.Size(); index++)
            {
                if (ports.Get(index).GetChoice() == BACnetDataLinkLayers.DL_VIRTUAL)
                {
                    virtualDevices = ports.Get(index).GetVirtual().GetVirtualDevices();
                }
            }

            DatabaseHelper databaseHelper = new DatabaseHelper();
            try
            {
                // A new list is made on each attempt, so a retry starts empty instead of adding
                // IDs twice.
                virtualDeviceList = new List<int>();
                // Deadband nodes get SetTemp as NULL and two integer limits; other nodes get
                // SetTemp and NULL limits. Example: SetTemp 72 and DeadbandSpan 4 give CoolAbove
                // floor(72 + 2 + 0.51) = 74 and HeatBelow floor(72 - 2 + 0.51) = 70. The joins
                // keep each originator's row with the newest CreatedTime, and a NULL OccState
                // reads as 1.
                SqlDataReader sr = databaseHelper.GetRecordset("select a.BACnetObjectId, b.BACnetStatusFlag, \r\n" +
                                                    "case when a.IsDeadband = 1 Then NULL\r\n" +
		                                            "else b.SetTemp \r\n" +
		                                            "end as [SetTemp], \r\n" +
                                                    "b.AmbientTemp, \r\n" +
                                                    "case when a.IsDeadband =1 Then\r\n" +
		                                                "Floor( b.SetTemp + b.DeadbandSpan / 2.0 + 0.51 ) \r\n" +
	                                                "else\r\n" +
		                                                "NULL\r\n" +
	                                                "end as [CoolAbove],\r\n" +
	                                                "case when a.IsDeadband =1 Then\r\n" +
		                                                "Floor( b.SetTemp - b.DeadbandSpan / 2.0 + 0.51 ) \r\n" +
	                                                "else \r\n" +
		                                                "NULL\r\n" +
	                                                "end as [HeatBelow],\r\n" +
                                                    "b.Pressure, b.BatteryStatus, b.OverrideFlag, ISNULL(a.IsDeadband, 0), ISNULL(b.OccState, 1)  from PELVORIA_Nodes a\t\r\n" +
                                                    "JOIN PELVORIA_FwdChannelData b on a.ID = b.OrginatorID " +
                                                    "JOIN (SELECT OrginatorId, MAX(CreatedTime) CreatedTime FROM PELVORIA_FwdChannelData GROUP BY OrginatorId) c " +
                                                        "on b.OrginatorID = c.OrginatorID and b.CreatedTime = c.CreatedTime");

                Int32 deviceID;

                while (sr.Read())
                {
                    if (!sr.IsDBNull(0))
                    {
                        // Column 0 is the node's BACnetObjectId, the same number used as the
                        // device ID.
                        deviceID = Int32.Parse(sr[0].ToString());
                        // Rows for devices not present on the port are skipped, so they never
                        // enter virtualDeviceList and are never polled.
                        if (virtualDevices.GetDevice(deviceID).GetDeviceID() == deviceID)
                        {
                            float setpointTemp = 0;
                            // The query returns NULL for whichever setpoint columns do not apply
                            // to the device type, and those values are left at 0.
                            if (!sr.IsDBNull(2)) { setpointTemp = float.Parse(sr[2].ToString()); }
                            int setpointTemp_CoolAbove = 0;
                            if (!sr.IsDBNull(4)) { setpointTemp_CoolAbove = int.Parse(sr[4].ToString()); }
                            int setpointTemp_HeatBelow = 0;
                            if (!sr.IsDBNull(5)) { setpointTemp_HeatBelow = int.Parse(sr[5].ToString()); }

                            // The remaining columns map as 1 status flags, 3 ambient, 6 pressure,
                            // 7 battery, 8 override, 9 deadband flag and 10 occupancy. A NULL in
                            // column 3, 6, 7 or 8 makes its Parse throw, and the step fails and
                            // retries.
                            UpdatePresentvalues(deviceID,
                                                virtualDevices.GetDevice(deviceID).GetObjects(),
                                                sr[1].ToString(),
                                                setpointTemp,
                                                float.Parse(sr[3].ToString()),
                                                setpointTemp_CoolAbove,
                                                setpointTemp_HeatBelow,
                                                float.Parse(sr[6].ToString()),
                                                float.Parse(sr[7].ToString()),
                                                Boolean.Parse(sr[8].ToString()),
                                                Boolean.Parse(sr[9].ToString()),
                                                int.Parse(sr[10].ToString()));

                            // Added after the seeding call, so PollDatabase polls only devices
                            // that existed on the port and had a data row.
                            virtualDeviceList.Add(deviceID);
                        }
                    }
                }

                sr.Close();
                databaseHelper.Disconnect();

                return 0;
            }
            catch (Exception e)
            {
                // IDs added before the error are kept until the retry replaces the list.
                logger.Error("Failed to load virtual device present values " + e.Message);
                databaseHelper.Disconnect();
            }

            return -1;
        }
        /// <summary>
        /// Same as UpdatePelvoriaDevices for lighting rows. virtualAduraDeviceList holds device IDs, so
        /// PollDatabase takes the offset back off before querying.
        /// </summary>
        private int UpdateAduraDevices(CPorts ports)
        {
            CVirtualDevices virtualDevices = null;
            for (Int32 index = 0; index < ports.Size(); index++)
            {
                if (ports.Get(index).GetChoice() == BACnetDataLinkLayers.DL_VIRTUAL)
                {
                    virtualDevices = ports.Get(index).GetVirtual().GetVirtualDevices();
                }
            }

            DatabaseHelper databaseHelper = new DatabaseHelper();
            try
            {
                // Rebuilt from scratch on each attempt, like virtualDeviceList.
                virtualAduraDeviceList = new List<int>();
                // query for updated values
                SqlDataReader sr = databaseHelper.GetRecordset("select b.ID + " + m_MAX_WPTBACnetObjectIDGap + " as BACnetObjectID, b.KW, b.mAmps, b.RelayState, b.Status from Adura_Lighting b");
                Int32 deviceID;

                while (sr.Read())
                {
                    if (!sr.IsDBNull(0))
                    {
                        deviceID = Int32.Parse(sr[0].ToString());
                        // Rows with no device on the port are skipped and never polled.
                        if (virtualDevices.GetDevice(deviceID).GetDeviceID() == deviceID)
                        {
                            // Columns 1 to 3 are wattage, current and relay state, and column 4 is
                            // the status. A NULL in any of them makes its Parse throw, and the
                            // step retries.
                            UpdateAduraPresentvalues(deviceID,
                                                virtualDevices.GetDevice(deviceID).GetObjects(),
                                                float.Parse(sr[1].ToString()),
                                                float.Parse(sr[2].ToString()),
                                                float.Parse(sr[3].ToString()),
                                                int.Parse(sr[4].ToString()));

                            virtualAduraDeviceList.Add(deviceID);
                        }
                    }
                }

                sr.Close();
                databaseHelper.Disconnect();

                return 0;
            }
            catch (Exception e)
            {
                logger.Error("Failed to load virtual device present values " + e.Message);
                databaseHelper.Disconnect();
            }

            return -1;
        }

        /// <summary>
        /// Sends pending readings to the stack and acknowledges them. Newest rows with StatusID
        /// 2520 are written to the objects, and the rows whose write was queued are moved to 2530
        /// so they are not sent again. Lighting rows follow the same pattern using BACnetStatus.
        /// Any error is logged and nothing is rethrown.
        /// </summary>
        public void PollDatabase(DatabaseHelper database)
        {
            logger.Debug("Checking for database updates");

            try
            {
                // Nothing is done while the connection is down. This method does not reconnect.
                if (database.IsConnected())
                {
                    SqlDataReader sr;
                    // Collects every node write for this poll so they reach the stack in one Write
                    // call.
                    CBACnetObjectPropertyValues propertyValues = new CBACnetObjectPropertyValues();

                    string keyString = "";

                    // The IN list is built from numeric IDs joined by ", ", for example "101, 102,
                    // 105".
                    for (int index = 0; index < virtualDeviceList.Count; index++)
                    {
                        if (keyString.Length == 0)
                        {
                            keyString = "" + virtualDeviceList[index];
                        }
                        else
                        {
                            keyString = keyString + ", " + virtualDeviceList[index];
                        }
                    }

                    // With no tracked PELVORIA devices the method returns here, and lighting rows are
                    // not polled either.
                    if (keyString == "")
                        return;

                    // Same newest-row selection and setpoint derivation as UpdatePelvoriaDevices,
                    // with ManualSetpointFlag and BACnetStatusFlag added, and rows limited to
                    // StatusID 2520 for tracked devices. Column 1 here is the node's
                    // DefectiveNodeFlag.
                    sr = database.GetRecordset("select b.BACnetObjectId, b.DefectiveNodeFlag, \r\n" +
                                                    "case when b.IsDeadband = 1 Then NULL\r\n" +
		                                            "else a.SetTemp \r\n" +
		                                            "end as [SetTemp], \r\n" +
                                                    "a.AmbientTemp, \r\n" +
                                                    "case when b.IsDeadband =1 Then\r\n" +
			                                            "Floor( a.SetTemp + a.DeadbandSpan / 2.0 + 0.51 ) \r\n" +
		                                            "else\r\n" +
			                                            "NULL\r\n" +
		                                            "end as [CoolAbove],\r\n" +
		                                            "case when b.IsDeadband =1 Then\r\n" +
			                                            "Floor( a.SetTemp - a.DeadbandSpan / 2.0 + 0.51 ) \r\n" +
		                                            "else \r\n" +
			                                            "NULL\r\n" +
		                                            "end as [HeatBelow],\r\n" +
                                                    "a.Pressure, a.BatteryStatus, a.OverrideFlag, a.ManualSetpointFlag, a.BACnetStatusFlag, ISNULL(b.IsDeadband, 0), ISNULL(a.OccState, 1) " +
                                                    " from PELVORIA_FwdChannelData a " +
                                                    "JOIN PELVORIA_Nodes b on a.OrginatorID = b.ID " +
                                                    "JOIN (SELECT OrginatorId, MAX(CreatedTime) CreatedTime FROM PELVORIA_FwdChannelData GROUP BY OrginatorId) c " + 
                                                        "on a.OrginatorID = c.OrginatorID and a.CreatedTime = c.CreatedTime " +
                                                    "where a.StatusID = 2520 and b.BACnetObjectId in (" + keyString + ")");

                    // Reset so the same string can now collect only the IDs whose update was
                    // queued without error.
                    keyString = string.Empty;
                    while (sr.Read())
                    {
                        float setpointTemp = 0;
                        if (!sr.IsDBNull(2)) { setpointTemp = float.Parse(sr[2].ToString()); }
                        int setpointTemp_CoolAbove = 0;
                        if (!sr.IsDBNull(4)) { setpointTemp_CoolAbove = int.Parse(sr[4].ToString()); }
                        int setpointTemp_HeatBelow = 0;
                        if (!sr.IsDBNull(5)) { setpointTemp_HeatBelow = int.Parse(sr[5].ToString()); }
                        // The parses are the arguments of UpdateObjectProperty, so they run before
                        // its own error handling. A bad value throws out of the loop into the
                        // outer catch, and none of the rows read so far are acknowledged.
                        if ((!sr.IsDBNull(0)) &&
                            (UpdateObjectProperty(propertyValues,
                            int.Parse(sr[0].ToString()),
                            Boolean.Parse(sr[1].ToString()),
                            setpointTemp,
                            float.Parse(sr[3].ToString()),
                            setpointTemp_CoolAbove,
                            setpointTemp_HeatBelow,
                            float.Parse(sr[6].ToString()),
                            float.Parse(sr[7].ToString()),
                            Boolean.Parse(sr[8].ToString()),
                            Boolean.Parse(sr[9].ToString()),
                            sr[10].ToString(),
                            Boolean.Parse(sr[11].ToString()),
                            int.Parse(sr[12].ToString())) == 0))
                        {
                            // keyString now collects the BACnetObjectIds of rows whose writes were
                            // queued. A row whose UpdateObjectProperty returned -1 is left at 2520
                            // for the next poll.
                            if (keyString.Length == 0)
                            {
                                keyString = sr[0].ToString();
                            }
                            else
                            {
                                keyString = keyString + ", " + sr[0].ToString();
                            }
                        }
                    }

                    // All queued writes go out in a single call before the rows are marked, so a
                    // row is acknowledged only after its values have been handed to the stack.
                    propertyValues.Write();

                    sr.Close();

                    // With no row queued, no UPDATE runs.
                    if (keyString.Length > 0)
                    {
                        //update rl status
                        string updateQuery = "UPDATE PELVORIA_FwdChannelData SET StatusID=2530 where StatusID=2520 and OrginatorId in (select id from PELVORIA_Nodes where BACnetObjectId in (" + keyString + "))";
                        // The UPDATE marks every 2520 row of those nodes, not only the newest one,
                        // so older pending rows are acknowledged together with it.
                        database.ExecuteQuery(updateQuery);
                    }

                    //ADURA
                    if (m_IsAduraPresent)
                    {
                        // A separate list, so the lighting writes go out in their own Write call.
                        CBACnetObjectPropertyValues AduraPropertyValues = new CBACnetObjectPropertyValues();
                        keyString = string.Empty;
                        for (int index = 0; index < virtualAduraDeviceList.Count; index++)
                        {
                            if (keyString.Length == 0)
                            {
                                // Device IDs are turned back into table IDs. Example: device
                                // 2200007 with offset 2200000 gives 7.
                                keyString = "" + (virtualAduraDeviceList[index] - m_MAX_WPTBACnetObjectIDGap);
                            }
                            else
                            {
                                keyString = keyString + ", " + (virtualAduraDeviceList[index] - m_MAX_WPTBACnetObjectIDGap);
                            }
                        }
                        // Returns when no lighting device is tracked.
                        if (keyString == "")
                            return;

                        // query for updated values
                        sr = database.GetRecordset("select b.ID + " + m_MAX_WPTBACnetObjectIDGap + " as BACnetObjectID, b.KW, b.mAmps, b.RelayState, b.Status from Adura_Lighting b" +
                            " where b.BACnetStatus = 2520 and b.ID in (" + keyString + ")");

                        // Reset so it collects the table IDs of rows whose writes were queued.
                        keyString = string.Empty;
                        while (sr.Read())
                        {                  
                            // Lighting rows are picked by the table's own BACnetStatus column, not
                            // by a separate data table.
                            if ((!sr.IsDBNull(0)) &&
                                (UpdateAduraObjectProperty(AduraPropertyValues,
                                int.Parse(sr[0].ToString()),
                                float.Parse(sr[1].ToString()),
                                float.Parse(sr[2].ToString()),
                                float.Parse(sr[3].ToString()),
                                int.Parse(sr[4].ToString())) == 0))
                            {
                                if (keyString.Length == 0)
                                {
                                    // The offset comes off again so the acknowledgement uses table
                                    // IDs.
                                    keyString = (int.Parse(sr[0].ToString()) - m_MAX_WPTBACnetObjectIDGap).ToString();
                                }
                                else
                                {
                                    keyString = keyString + ", " + (int.Parse(sr[0].ToString()) - m_MAX_WPTBACnetObjectIDGap).ToString();
                                }
                            }
                        }

                        AduraPropertyValues.Write();

                        sr.Close();

                        if (keyString.Length > 0)
                        {
                            //update rl status
                            string updateAduraQuery = "UPDATE Adura_Lighting SET BACnetStatus = 2530 where BACnetStatus = 2520 and ID in (" + keyString + ")";
                            // Only rows still at 2520 whose write was queued move to 2530.
                            database.ExecuteQuery(updateAduraQuery);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error("Failed to get database updates " + e.Message);
                // Closes the reader left open on the shared connection; the next poll reconnects.
                database.Disconnect();
            }
        }

        /// <summary>
        /// Reads a flag string from left to right. For example, "10100" has bits 0 and 2 set. An
        /// index past the end, or any character other than '1', counts as clear.
        /// </summary>
        private Boolean IsBitSet(string bitString, int index)
        {
            Char[] chars = bitString.ToCharArray();

            // Example: IsBitSet("10100", 2) is true, IsBitSet("101", 4) is false because index 4
            // is past the end, and an empty string gives false for every index.
            if ((index < chars.GetLength(0)) && (chars[index] == '1'))
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Queues property writes for one thermostat. Reliability is always written. The other
        /// values are written only where their statusFlags bit is set: 0 temperature, 1 setpoints
        /// and occupancy, 2 pressure, 3 battery, 4 override. Returns 0 when everything was queued
        /// and -1 on a stack error, and PollDatabase acknowledges the row only on 0.
        /// </summary>
        private int UpdateObjectProperty(CBACnetObjectPropertyValues propertyValues,
                                        Int32 deviceID,
                                        Boolean defectiveNodeFlag,
                                        float setpointTemp,
                                        float ambientTemp,
                                        int setpointTemp_CoolAbove,
                                        int setpointTemp_HeatBelow,
                                        float Pressure,
                                        float batteryStatus,
                                        Boolean overrideFlag,
                                        Boolean manualSetpointFlag,
                                        string statusFlags,
                                        Boolean isDeadband,
                                        int occState)
        {
            // A placeholder; each Add below replaces it.
            CBACnetObjectPropertyValue propertyValue = new CBACnetObjectPropertyValue();

            BACnetReliability reliabilityType = BACnetReliability.NO_FAULT_DETECTED;

            logger.Debug("Updating values for Device = " + deviceID + " : "
                                            + "defectiveNodeFlag = " + defectiveNodeFlag + " "
                                            + "ambientTemp = " + ambientTemp + " "
                                            + "setpointTemp = " + setpointTemp + " "
                                            + "setpointTemp_CoolAbove = " + setpointTemp_CoolAbove + " "
                                            + "setpointTemp_HeatBelow = " + setpointTemp_HeatBelow + " "
                                            + "Pressure = " + Pressure + " "
                                            + "batteryStatus = " + batteryStatus + " "
                                            + "overrideFlag = " + overrideFlag + " "
                                            + "manualSetpointFlag = " + manualSetpointFlag + " "
                                            + "statusFlags = " + statusFlags);

            // Reliability follows the node flag on each poll that finds a pending row. Clearing
            // DefectiveNodeFlag in the database clears NO_SENSOR at the next such poll.
            if (defectiveNodeFlag)
            {
                reliabilityType = BACnetReliability.NO_SENSOR;
            }

            try
            {
                // Reliability goes to all four inputs whatever statusFlags holds.
                propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, BACnetObjectType.OBJECT_ANALOG_INPUT, 1, BACnetPropertyIdentifier.PROP_RELIABILITY);
                propertyValue.GetWriteValue().SetEnumerated((int)reliabilityType);
                propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, BACnetObjectType.OBJECT_ANALOG_INPUT, 2, BACnetPropertyIdentifier.PROP_RELIABILITY);
                propertyValue.GetWriteValue().SetEnumerated((int)reliabilityType);
                propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, BACnetObjectType.OBJECT_ANALOG_INPUT, 3, BACnetPropertyIdentifier.PROP_RELIABILITY);
                propertyValue.GetWriteValue().SetEnumerated((int)reliabilityType);
                propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, BACnetObjectType.OBJECT_BINARY_INPUT, 1, BACnetPropertyIdentifier.PROP_RELIABILITY);
                propertyValue.GetWriteValue().SetEnumerated((int)reliabilityType);

                // The reliability writes must match the outputs this device type has, because a
                // deadband device has only outputs 3-6 and a standard one only outputs 1-2.
                if (!isDeadband)
                {
                    propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, BACnetObjectType.OBJECT_ANALOG_OUTPUT, 1, BACnetPropertyIdentifier.PROP_RELIABILITY);
                    propertyValue.GetWriteValue().SetEnumerated((int)reliabilityType);
                    propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, BACnetObjectType.OBJECT_ANALOG_OUTPUT, 2, BACnetPropertyIdentifier.PROP_RELIABILITY);
                    propertyValue.GetWriteValue().SetEnumerated((int)reliabilityType);
                }
                else
                {
                    propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, BACnetObjectType.OBJECT_ANALOG_OUTPUT, 3, BACnetPropertyIdentifier.PROP_RELIABILITY);
                    propertyValue.GetWriteValue().SetEnumerated((int)reliabilityType);
                    propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, BACnetObjectType.OBJECT_ANALOG_OUTPUT, 4, BACnetPropertyIdentifier.PROP_RELIABILITY);
                    propertyValue.GetWriteValue().SetEnumerated((int)reliabilityType);
                    propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, BACnetObjectType.OBJECT_ANALOG_OUTPUT, 5, BACnetPropertyIdentifier.PROP_RELIABILITY);
                    propertyValue.GetWriteValue().SetEnumerated((int)reliabilityType);
                    propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, BACnetObjectType.OBJECT_ANALOG_OUTPUT, 6, BACnetPropertyIdentifier.PROP_RELIABILITY);
                    propertyValue.GetWriteValue().SetEnumerated((int)reliabilityType);
                }


                // Example: statusFlags 11000 writes temperature, setpoints and occupancy, and
                // leaves pressure, battery and override as they were.
                if (IsBitSet(statusFlags, 0))
                {
                    propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, BACnetObjectType.OBJECT_ANALOG_INPUT, 1, BACnetPropertyIdentifier.PROP_PRESENT_VALUE);
                    propertyValue.GetWriteValue().SetReal(ambientTemp);
                }

                // Bit 1 covers both the setpoints and the occupancy state, so those values always
                // change together. An occState other than 1 or 2 writes no setpoint but still
                // writes the occupancy state.
                if (IsBitSet(statusFlags, 1))
                {
                    if (!isDeadband)
                    {
                        if (occState == 1)
                        {
                            //Update set point present value.
                            AddSetpoint(propertyValues, deviceID, BACnetObjectType.OBJECT_ANALOG_OUTPUT, 1, setpointTemp);

                            // The manual setpoint flag goes to the same output as the setpoint.
                            propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, BACnetObjectType.OBJECT_ANALOG_OUTPUT, 1, BACnetPropertyIdentifier.PROP_MANUAL_SETPOINT_FLAG);
                            propertyValue.GetWriteValue().SetBoolean(manualSetpointFlag);
                        }
                        if (occState == 2)
                        {
                            AddSetpoint(propertyValues, deviceID, BACnetObjectType.OBJECT_ANALOG_OUTPUT, 2, setpointTemp);

                            propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, BACnetObjectType.OBJECT_ANALOG_OUTPUT, 2, BACnetPropertyIdentifier.PROP_MANUAL_SETPOINT_FLAG);
                            propertyValue.GetWriteValue().SetBoolean(manualSetpointFlag);
                        }
                    }
                    else
                    {
                        if (occState == 1)
                        {
                            // The int limit is passed to the float parameter of AddSetpoint.
                            AddSetpoint(propertyValues, deviceID, BACnetObjectType.OBJECT_ANALOG_OUTPUT, 3, setpointTemp_CoolAbove);

                            propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, BACnetObjectType.OBJECT_ANALOG_OUTPUT, 3, BACnetPropertyIdentifier.PROP_MANUAL_SETPOINT_FLAG);
                            propertyValue.GetWriteValue().SetBoolean(manualSetpointFlag);

                            AddSetpoint(propertyValues, deviceID, BACnetObjectType.OBJECT_ANALOG_OUTPUT, 4, setpointTemp_HeatBelow);

                            propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, BACnetObjectType.OBJECT_ANALOG_OUTPUT, 4, BACnetPropertyIdentifier.PROP_MANUAL_SETPOINT_FLAG);
                            propertyValue.GetWriteValue().SetBoolean(manualSetpointFlag);
                        }
                        if (occState == 2)
                        {
                            AddSetpoint(propertyValues, deviceID, BACnetObjectType.OBJECT_ANALOG_OUTPUT, 5, setpointTemp_CoolAbove);

                            propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, BACnetObjectType.OBJECT_ANALOG_OUTPUT, 5, BACnetPropertyIdentifier.PROP_MANUAL_SETPOINT_FLAG);
                            propertyValue.GetWriteValue().SetBoolean(manualSetpointFlag);

                            AddSetpoint(propertyValues, deviceID, BACnetObjectType.OBJECT_ANALOG_OUTPUT, 6, setpointTemp_HeatBelow);

                            propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, BACnetObjectType.OBJECT_ANALOG_OUTPUT, 6, BACnetPropertyIdentifier.PROP_MANUAL_SETPOINT_FLAG);
                            propertyValue.GetWriteValue().SetBoolean(manualSetpointFlag);
                        }
                    }

                    // Occupancy uses the same relinquish-default and priority-clearing path as the
                    // setpoints.
                    AddOccupancyState(propertyValues, deviceID, BACnetObjectType.OBJECT_BINARY_OUTPUT, 1, occState);
                }

                if (IsBitSet(statusFlags, 2))
                {
                    propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, BACnetObjectType.OBJECT_ANALOG_INPUT, 2, BACnetPropertyIdentifier.PROP_PRESENT_VALUE);
                    propertyValue.GetWriteValue().SetReal(Pressure);
                }

                if (IsBitSet(statusFlags, 3))
                {
                    propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, BACnetObjectType.OBJECT_ANALOG_INPUT, 3, BACnetPropertyIdentifier.PROP_PRESENT_VALUE);
                    propertyValue.GetWriteValue().SetReal(batteryStatus);
                }

                if (IsBitSet(statusFlags, 4))
                {
                    propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, BACnetObjectType.OBJECT_BINARY_INPUT, 1, BACnetPropertyIdentifier.PROP_PRESENT_VALUE);
                    if (overrideFlag)
                    {
                        propertyValue.GetWriteValue().SetEnumerated((int)BACnetBinaryPV.BINARY_ACTIVE);
                    }
                    else
                    {
                        propertyValue.GetWriteValue().SetEnumerated((int)BACnetBinaryPV.BINARY_INACTIVE);
                    }
                }

                return 0;
            }
            catch (Exception e)
            {
                // Writes queued before the error stay in propertyValues and still go out in the
                // caller's Write. Only the row's acknowledgement is skipped.
                logger.Error("Unable to update object property :- " + e.Message);
            }

            return -1;
        }

        /// <summary>
        /// Puts the value in the relinquish default and then clears priorities 1 to 16. With the
        /// whole priority array empty, BACnet present value falls back to the relinquish default,
        /// so the database value replaces any earlier commanded value.
        /// </summary>
        private void AddSetpoint(CBACnetObjectPropertyValues propertyValues,
                                    Int32 deviceID,
                                    BACnetObjectType objectType,
                                    int instance,
                                    float value)
        {
            CBACnetObjectPropertyValue propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, objectType, instance, BACnetPropertyIdentifier.PROP_RELINQUISH_DEFAULT);
            propertyValue.GetWriteValue().SetReal(value);

            // Example: each call queues one relinquish default and 16 NULL writes, so an occupied
            // deadband update queues two defaults and 32 NULL writes for outputs 3 and 4.
            for (int pri = 1; pri <= 16; pri++)
            {
                propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, objectType, instance, BACnetPropertyIdentifier.PROP_PRESENT_VALUE);
                propertyValue.GetWriteValue().SetNull();
                propertyValue.SetPriority(pri);
            }
        }

        /// <summary>
        /// Writes the occupancy the same way as AddSetpoint: 2 gives 0 (inactive) and any other
        /// value gives 1 (active), which matches the binary values used at start-up. All 16
        /// priorities are then cleared so the default shows.
        /// </summary>
        private void AddOccupancyState(CBACnetObjectPropertyValues propertyValues,
                            Int32 deviceID,
                            BACnetObjectType objectType,
                            int instance,
                            int occState)
        {
            CBACnetObjectPropertyValue propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, objectType, instance, BACnetPropertyIdentifier.PROP_RELINQUISH_DEFAULT);
            if(occState == 2)
            {
                propertyValue.GetWriteValue().SetEnumerated((int)BACnetBinaryPV.BINARY_INACTIVE);
            }
            else
            {
                propertyValue.GetWriteValue().SetEnumerated((int)BACnetBinaryPV.BINARY_ACTIVE);
            }

            // Same clearing of priorities 1 to 16 as in AddSetpoint.
            for (int pri = 1; pri <= 16; pri++)
            {
                propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, objectType, instance, BACnetPropertyIdentifier.PROP_PRESENT_VALUE);
                propertyValue.GetWriteValue().SetNull();
                propertyValue.SetPriority(pri);
            }
        }

        // update Adura Bacnet objects when values are chhanges at Adura_Lighting
        private int UpdateAduraObjectProperty(CBACnetObjectPropertyValues propertyValues,
                                        Int32 deviceID,
                                        float kW,
                                        float mAmps,
                                        float RelayState,
                                        int Status)
        {
            // A placeholder; each Add below replaces it.
            CBACnetObjectPropertyValue propertyValue = new CBACnetObjectPropertyValue();

	        // All four bits are set, so every poll writes all four lighting values. The string
	        // keeps the same bit layout as the thermostat path.
	        String bitString   = "1111";
	
	        BACnetReliability reliabilityType = BACnetReliability.NO_FAULT_DETECTED;


            logger.Debug("Updating values for Adura Device = " + deviceID + " : "
                                                        + "kW = " + kW + " "
                                                        + "mAmps = " + mAmps + " "
                                                        + "RelayState = " + RelayState + " "
                                                        + "Status = " + Status);


            // Status 2 gives NO_SENSOR, the same rule LoadAduraDevice applied at creation, and
            // reliability is written again on every poll of the row.
            if (Status == 2)
            {
                reliabilityType = BACnetReliability.NO_SENSOR;
            }

            try
            {

                // Reliability goes to all four lighting inputs for each pending row.
                propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, BACnetObjectType.OBJECT_ANALOG_INPUT, 1, BACnetPropertyIdentifier.PROP_RELIABILITY);
                propertyValue.GetWriteValue().SetEnumerated((int)reliabilityType);
                propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, BACnetObjectType.OBJECT_ANALOG_INPUT, 2, BACnetPropertyIdentifier.PROP_RELIABILITY);
                propertyValue.GetWriteValue().SetEnumerated((int)reliabilityType);
                propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, BACnetObjectType.OBJECT_ANALOG_INPUT, 3, BACnetPropertyIdentifier.PROP_RELIABILITY);
                propertyValue.GetWriteValue().SetEnumerated((int)reliabilityType);
                propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, BACnetObjectType.OBJECT_ANALOG_INPUT, 4, BACnetPropertyIdentifier.PROP_RELIABILITY);
                propertyValue.GetWriteValue().SetEnumerated((int)reliabilityType);
                

                if (IsBitSet(bitString, 0))
                {
                    propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, BACnetObjectType.OBJECT_ANALOG_INPUT, 1, BACnetPropertyIdentifier.PROP_PRESENT_VALUE);
                    propertyValue.GetWriteValue().SetReal(kW);
                }

                if (IsBitSet(bitString, 1))
                {
                    propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, BACnetObjectType.OBJECT_ANALOG_INPUT, 2, BACnetPropertyIdentifier.PROP_PRESENT_VALUE);
                    propertyValue.GetWriteValue().SetReal(mAmps);
                }

                if (IsBitSet(bitString, 2))
                {
                    propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, BACnetObjectType.OBJECT_ANALOG_INPUT, 3, BACnetPropertyIdentifier.PROP_PRESENT_VALUE);
                    propertyValue.GetWriteValue().SetReal(RelayState);
                }

                if (IsBitSet(bitString, 3))
                {
                    propertyValue = propertyValues.GetObjectPropertyValues().Add(deviceID, BACnetObjectType.OBJECT_ANALOG_INPUT, 4, BACnetPropertyIdentifier.PROP_PRESENT_VALUE);
                    // Status is written as a signed integer, whereas start-up stores it as a
                    // float.
                    propertyValue.GetWriteValue().SetSignedInteger(Status);
                }

                // 0 lets PollDatabase acknowledge the row.
                return 0;
            }
            catch (Exception e)
            {
                // Writes queued before the error still go out in the caller's Write, but the row
                // stays pending.
                logger.Error("Unable to update object property :- " + e.Message);
            }

            return -1;
        }
    }

 
}
