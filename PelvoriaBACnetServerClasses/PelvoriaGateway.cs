/*
 * Runs one shared gateway that starts a BACnet driver on a background thread and then services a
 * database at a configurable interval. Start sets the working directory to the assembly's folder,
 * raises the volatile gatewayStarted flag and launches the thread. The thread steps the driver
 * through its start states, then on each interval either restarts the driver when a restart flag
 * is set in PELVORIA_sysConfig or passes the shared DatabaseHelper to the driver's poll. Stop
 * clears the flag, waits for the thread, and then disconnects the database.
 */
using System;
using System.Threading;
using log4net;
using System.IO;
using System.Reflection;
using System.Data.SqlClient;

namespace PelvoriaBACnetServerClasses
{
	public class PelvoriaGateway
	{
		private static readonly ILog logger = LogManager.GetLogger(typeof(PelvoriaGateway));

		protected PelvoriaGateway()
		{
			AMS.Profile.Xml xml = new AMS.Profile.Xml();
			database = new DatabaseHelper();
			// Reads the poll interval in milliseconds, defaulting to 5000, and writes the value
			// back to the profile.
			pollInterval = xml.GetValue("PELVORIA Gateway", "Database Poll Interval", 5000);
			xml.SetValue("PELVORIA Gateway", "Database Poll Interval", pollInterval);
		}

		public static PelvoriaGateway Instance
		{
			// Every call returns the same instance, held in the nested creator class's static
			// readonly field.
			get { return PelvoriaGatewayCreator.CreatorInstance; }
		}

		public int Start()
		{
			try
			{
                Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
			}
			catch (UnauthorizedAccessException e)
			{
				logger.Error("Not authorized to access working directory");
			}
			catch (FileNotFoundException e)
			{
				logger.Error("Working directory does not exist");
            }

			logger.Info("Starting the PELVORIA Gatweway.");
            gatewayStarted = true;
            gatewayThread = new Thread(new ThreadStart(GatewayThreadFunction));
            gatewayThread.Name = "BACnet Message Thread";
            gatewayThread.Start();

            return 0;
		}
		public int Stop()
		{
			logger.Info("Stopping the PELVORIA Gatweway.");

			// If the gateway was never started or is already stopped, this returns -1 and does not
			// join the thread a second time.
			if (gatewayStarted)
			{
				gatewayStarted = false;
				// Wait for server thread to terminate
				gatewayThread.Join();
				// Only now, so the thread's last poll does not lose its connection or open a new one.
				database.Disconnect();
				
				return 0;
            }

			return -1;
		}

		private sealed class PelvoriaGatewayCreator
		{
			public PelvoriaGatewayCreator() {}
			private static readonly PelvoriaGateway _instance = new PelvoriaGateway();
			public static PelvoriaGateway CreatorInstance
			{
				get { return _instance; }
			}
		}

		private void StartPELVORIAServer()
		{
			logger.Info("Starting the PELVORIA Gatweway.");

			BACnetDriver.START_STATE startState = BACnetDriver.START_STATE.IDLE, nextState;

			// Steps the driver from IDLE until it reports DONE; a negative result from the driver
			// ends startup early, and so does a Stop that clears the flag.
			while (gatewayStarted && (startState != BACnetDriver.START_STATE.DONE))
			{
				if (BACnetDriver.Instance.Start(startState, out nextState) < 0)
                    return;

				startState = nextState;
			}
		}
		private bool IsRestartRequired(DatabaseHelper database)
		{
			bool status = false;
            try
            {
                if (database.IsConnected() == true)
                {
                    SqlDataReader rd = database.GetRecordset("select ConfigValue from PELVORIA_sysConfig where ConfigName = 'BACnetRestartFlag' and ConfigValue=1");
                    // Rows come back only when the flag equals 1. The reader is closed before the
                    // UPDATE resets the flag to 0, so each set flag triggers one restart. An
                    // exception is logged and counts as no restart.
                    if (rd.HasRows)
                    {

                        string query = "UPDATE PELVORIA_sysConfig SET ConfigValue=0 where ConfigName = 'BACnetRestartFlag'";
                        rd.Close();
                        database.ExecuteQuery(query);
                        status = true;
                    }
                    else
                    {
                        rd.Close();
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error("Failed to get database updates " + e.Message);
            }
			return status;
		}

		/// <summary>
		/// This is the thread function that controls the operation of the 
		/// gateway.  While running, it attempts to read and report to the DB
		/// based on the poll delay set in the config file.
		/// </summary>
		private void GatewayThreadFunction()
		{
			DateTime lastPoll = DateTime.Now;

			StartPELVORIAServer();

			while (gatewayStarted)
			{
				// lastPoll is taken after each poll, so the interval runs from the end of the
				// previous poll; with 5000, the next poll starts just over 5 s later, checked
				// every 10 ms.
				if (lastPoll.AddMilliseconds(pollInterval) < DateTime.Now)
				{
                    if (IsRestartRequired(database) == true)
                    {
                        BACnetDriver.Instance.Stop();
                        StartPELVORIAServer();
                    }
                    else
                    {
                        BACnetDriver.Instance.PollDatabase(database);
                    }
					lastPoll = DateTime.Now;
				}

				Thread.Sleep(10);
			}

            // The driver is stopped on this thread before Join returns in Stop.
            BACnetDriver.Instance.Stop();
        }


		private DatabaseHelper database;
        private double pollInterval;
        private Thread gatewayThread;
        private volatile bool gatewayStarted;
	}
}
