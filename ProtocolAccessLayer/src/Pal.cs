/*
 * Exposes one process-wide gateway to every connected device. The singleton scans on first use and
 * creates one AppLayer per device, and every public method addresses a device by its zero-based
 * index. Request methods build a protocol command and pass it to that layer's Execute. Replies
 * come back through OnALCommandHandler, which turns each command ID into the matching typed event.
 * Event download runs as a chain in which each reply queues the next request. Upgrade hands the
 * device over to an UpgradeManager that runs the external BSLScripter tool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoLinkProtocol;
using System.Diagnostics;
using System.Threading;
using log4net;
using System.Reflection;
using CommonData;
using AutoLinkProtocol.Commands;
using AutoLinkProtocol.Commands.List;
using AutoLinkProtocol.Exceptions;

namespace ProtocolAccessLayer
{
	/// <summary>
	/// Receives the number of app layers after Connect succeeds.
	/// </summary>
	public delegate void ConnectionHandler(int devCount);
	public delegate void DataNumberOfEventsHandler(DataNumberOfEvents data, int appLayerIndex);
	public delegate void DataEvetsHandler(DataEvent data, int appLayerIndex);
	public delegate void DataDeleteHandler(DataDelete data, int appLayerIndex);
	public delegate void DataCountersHandler(DataCounters data, int appLayerIndex);

	/// <summary>
	/// The constructor is private, so the only instance comes from Instance.
	/// </summary>
	public sealed class Pal
	{
		/// <summary>
		/// Set only when Upgrade fails and never cleared, so it keeps the most recent upgrade error
		/// message.
		/// </summary>
		public string InnerException { get; private set; }
		/// <summary>
		/// Static, unlike the other events, so its subscribers survive ShutDown and the creation of
		/// a new instance.
		/// </summary>
		public static event TimeOutHandler OnTimeOut;
		public event ConnectionHandler OnConnect;
		public event DataProtocolVersionHandler OnProtocolVersion;
		public event DataReadConfigurationHandler OnReadConfiguration;
		public event DataNumberOfEventsHandler OnNumberOfEvents;
		public event DataReadFactoryInfoHandler OnReadFactoryInfo;
		public event DataReadFwVersionHandler OnReadFwVersion;
		public event DataWriteConfigurationHandler OnWriteConfiguration;
		public event DataWriteFactoryInfoHandler OnWriteFactoryInfo;
		public event DataEvetsHandler OnDataEvents;
		public event DataDeleteHandler OnDataDelete;
		public event DataStatusLedHandler OnStatusLed;
		public event DataCountersHandler OnDataCounters;
		public event DataResetCountersHandler OnResetCounters;
		/// <summary>
		/// The index in this list is the appLayerIndex used everywhere else; each layer passes its
		/// own index back with its callbacks.
		/// </summary>
		List<AppLayer> apps = new List<AppLayer>();
		Pal()
		{
			try
			{
				FTDIManager.Scan();

				List<int> lstIds = new List<int>();
				for (int i = 0; i < FTDIManager.NumberOfDevices; i++)
				{
					AppLayer app = new AppLayer(i);
					app.OnALCommandHandler += OnALCommandHandler;
					app.OnALTimeOutHandler += al_OnALTimeOutHandler;
					apps.Add(app);
					// The default IDs are 1-based (device 0 gets ID 1) until a READ_CONFIGURATION
					// reply replaces the entry with the device's own ID.
					lstIds.Add(i + 1);
				}
				DeviceIDs = lstIds.ToArray();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Only refreshes the scan and returns the count; apps and DeviceIDs stay as built by the
		/// constructor. Any exception gives 0.
		/// </summary>
		public int Rescan()
		{
			try
			{
				FTDIManager.Scan();
				return FTDIManager.NumberOfDevices;
			}
			catch
			{
				return 0;
			}
		}

		private static Pal pal = null;
		/// <summary>
		/// Built lazily under the lock, so concurrent first callers share one instance; Global.Init
		/// runs once per instance created.
		/// </summary>
		public static Pal Instance
		{
			get
			{
				lock (sync)
				{
					if (pal == null)
					{
						pal = new Pal();
						CommonData.Global.Init();
					}
					return pal;
				}
			}
		}
		/// <summary>
		/// Also taken by Upgrade around CreateScripts, because every upgrade writes the same
		/// pwd.txt in the current directory.
		/// </summary>
		private static readonly object sync = new object();

		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Reads 0 after ShutDown, because ShutDown clears the list.
		/// </summary>
		public int NumberOfDevices { get { return apps.Count; } }
		public int[] DeviceIDs { get; set; }
		/// <summary>
		/// Volatile because it is written by caller threads and read by the reply handler and by
		/// pool threads; -1 means nothing is cancelled.
		/// </summary>
		private volatile int cancEvReq = -1; //Represents the index of the app layer for which events requests are to be cancelled.

		/// <summary>
		/// Runs once per reply and raises the typed event for the command ID, passing the layer
		/// index so subscribers can tell devices apart.
		/// </summary>
		void OnALCommandHandler(Command command, int appLayerIndex)
		{
			AppLayer app = apps[appLayerIndex];
			logger.DebugFormat("Response: {0} AppLayer: {1}", command.ResponsePayload, app.ToString());
			switch (command.ID)
			{
				case Cmds.GET_PROTOCOL:
					if (OnProtocolVersion != null)
						OnProtocolVersion((DataProtocolVersion)command.Data, appLayerIndex);
					break;
				case Cmds.READ_CONFIGURATION:

					// Throws if the reported DeviceID is not a plain integer, and in that case
					// OnReadConfiguration is not raised.
					DeviceIDs[appLayerIndex] = int.Parse(((DataConfiguration)command.Data).DeviceID);
					if (OnReadConfiguration != null)
						OnReadConfiguration((DataConfiguration)command.Data, appLayerIndex);
					break;
				case Cmds.GET_NUMBER_EVENTS:
					if (OnNumberOfEvents != null)
						OnNumberOfEvents((DataNumberOfEvents)command.Data, appLayerIndex);
					break;
				case Cmds.READ_FACTORY_INFO:
					if (OnReadFactoryInfo != null)
						OnReadFactoryInfo((DataFactoryInfo)command.Data, appLayerIndex);
					break;
				case Cmds.READ_FW_VERSION:
					if (OnReadFwVersion != null)
						OnReadFwVersion((DataFwVersion)command.Data, appLayerIndex);
					break;
				case Cmds.WRITE_CONFIGURATION:
					if (OnWriteConfiguration != null)
						OnWriteConfiguration((DataConfiguration)command.Data, appLayerIndex);
					break;
				case Cmds.WRITE_FACTORY_INFO:
					if (OnWriteFactoryInfo != null)
						OnWriteFactoryInfo((DataFactoryInfo)command.Data, appLayerIndex);
					break;
				case Cmds.GET_EVENTS:
					// Dropping the reply here ends the download chain for that layer, because no
					// further GetEvents is issued.
					if (cancEvReq == appLayerIndex)
						return;
					// The subscriber call and the follow-up request run on a pool thread. A reply
					// with NumOfEvents 3 raises the event and requests again, and a later reply
					// with 0 raises the event and stops.
					ThreadPool.QueueUserWorkItem(p =>
					{
						if (OnDataEvents != null)
							OnDataEvents((DataEvent)command.Data, appLayerIndex);
						if (((DataEvent)command.Data).NumOfEvents > 0)
						{
							GetEvents(appLayerIndex);
						}
					});
					break;
				// Both deletion variants reply with the same data type and share one event.
				case Cmds.DELETE_EVENTS:
				case Cmds.CLEAR_EVENTS:
					if (OnDataDelete != null)
						OnDataDelete((DataDelete)command.Data, appLayerIndex);
					break;
				case Cmds.SET_LED:
					if (OnStatusLed != null)
						OnStatusLed((DataStatusLed)command.Data, appLayerIndex);
					break;
				case Cmds.READ_COUNTERS:
					if (OnDataCounters != null)
						OnDataCounters((DataCounters)command.Data, appLayerIndex);
					break;
				case Cmds.RESET_COUNTERS:
					if (OnResetCounters != null)
						OnResetCounters((DataDelete)command.Data, appLayerIndex);
					break;
				case Cmds.LIFE_CHECK:
					logger.Debug("LIFECHECK");
					break;
				case Cmds.FW_UPGRADE:
					break;
				default:
					// Any command ID not listed here makes the handler throw.
					throw new NotImplementedException();
			}
		}
		/// <summary>
		/// Forwards a layer's timeout to the static event together with that layer's index.
		/// </summary>
		void al_OnALTimeOutHandler(int index, string descr)
		{
			if (OnTimeOut != null)
				OnTimeOut(index, descr);
		}

		public IEnumerable<string> GetCmdList(int appLayerIndex)
		{
			AppLayer app = apps[appLayerIndex];
			foreach (Command cm in app.CmdList)
				yield return cm.Description;
		}

		/// <summary>
		/// Does nothing when no command matches the description or when the description contains
		/// "Write", so write commands cannot be sent this way.
		/// </summary>
		public void ExecCommandByDescr(string descr, int appLayerIndex)
		{
			AppLayer app = apps[appLayerIndex];
			Command cmdTemplate = app.CmdList.Find(p => p.Description == descr);
			try
			{
				if (cmdTemplate != null && !descr.Contains("Write"))
				{
					app.Execute(cmdTemplate);
				}
			}
			catch (Exception ex)
			{
				logger.Error(ex.Message);
				throw ex;
			}
		}

		public void GetProtocolVersion(int appLayerIndex)
		{
			try
			{
				AppLayer app = apps[appLayerIndex];
				CmdGetProtocolVersion cmd = new CmdGetProtocolVersion();
				app.Execute(cmd);
			}
			catch (Exception ex)
			{
				logger.Error(ex.Message);
				throw ex;
			}
		}

		/// <summary>
		/// Gets the number of unloaded events.
		/// </summary>
		public void GetNumberOfEvents(int appLayerIndex)
		{
			try
			{
				// Clears any earlier cancellation so the event download that follows this count
				// request is not dropped.
				cancEvReq = -1;
				AppLayer app = apps[appLayerIndex];
				CmdGetNumberOfEvents cmd = new CmdGetNumberOfEvents();
				app.Execute(cmd);
			}
			catch (Exception ex)
			{
				logger.Error(ex.Message);
				throw ex;
			}
		}

		public void CancelEventsRequest(int index)
		{
			// Holds one index only, so a second call replaces the first, and the next
			// GetNumberOfEvents call clears it.
			cancEvReq = index;
		}

		public void ReadFwVersion(int appLayerIndex)
		{
			try
			{
				AppLayer app = apps[appLayerIndex];
				CmdReadFwVersion cmd = new CmdReadFwVersion();
				app.Execute(cmd);
			}
			catch (Exception ex)
			{
				logger.Error(ex.Message);
				throw ex;
			}
		}

		public void ReadConfiguration(int appLayerIndex)
		{
			try
			{
				AppLayer app = apps[appLayerIndex];
				CmdReadConfiguration cmd = new CmdReadConfiguration();
				app.Execute(cmd);
			}
			catch (Exception ex)
			{
				logger.Error(ex.Message);
				throw ex;
			}
		}

		public void WriteConfiguration(DataConfiguration data, int appLayerIndex)
		{
			try
			{
				AppLayer app = apps[appLayerIndex];
				CmdWriteConfiguration cmd = new CmdWriteConfiguration();
				// Stamps the caller's own object before sending it, so the caller sees the new
				// timestamp afterwards.
				data.ConfTimestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.FFF");
				cmd.Data = data;
				app.Execute(cmd);
			}
			catch (Exception ex)
			{
				logger.Error(ex.Message);
				throw ex;
			}
		}

		public void ReadFactoryInfo(int appLayerIndex)
		{
			try
			{
				AppLayer app = apps[appLayerIndex];
				CmdReadFactoryInfo cmd = new CmdReadFactoryInfo();
				app.Execute(cmd);
			}
			catch (Exception ex)
			{
				logger.Error(ex.Message);
				throw ex;
			}
		}

		public void WriteFactoryInfo(int appLayerIndex)
		{
			try
			{
				AppLayer app = apps[appLayerIndex];
				DataFactoryInfo data = new DataFactoryInfo();
				data.SerialNumber = "xxxx";
				data.ProductNumber = "yyyy";
				CmdWriteFactoryInfo cmd = new CmdWriteFactoryInfo();
				cmd.Data = data;
				app.Execute(cmd);
			}
			catch (Exception ex)
			{
				logger.Error(ex.Message);
				throw ex;
			}
		}
		public int ExpectedFwUpgradeDuration(string fwPath)
		{
			return FirmwareUpgradeManager.ExpectedUpgradeDuration(fwPath);
		}
		public int ExpectedBootUpgradeDuration(string fwPath)
		{
			return BootloaderUpgradeManager.ExpectedUpgradeDuration(fwPath);
		}
		/// <summary>
		/// The order matters: the file is validated and the scripts are written, the device is told
		/// the length and CRC, the layer is shut down, and then BSLScripter runs. Returns false on
		/// a failed run or on any exception, and the message is left in InnerException.
		/// </summary>
		public bool Upgrade(int appLayerIndex, string fwPath, Global.EnFwType type)
		{
			AppLayer app = apps[appLayerIndex];
			bool res = false;

			UpgradeManager um = null;
			try
			{
				string comPort = app.ComPort;
				logger.InfoFormat("Firmware Upgrade. AppIndex:{0} ComPort: {1}", appLayerIndex, comPort);
				// Any other type value leaves um null, so the next call throws and the method
				// returns false.
				switch (type)
				{
					case Global.EnFwType.Application:
						um = new FirmwareUpgradeManager(fwPath);
						break;
					case Global.EnFwType.Bootloader:
						um = new BootloaderUpgradeManager(fwPath);
						break;
				}

				lock (sync)
				{
					um.CreateScripts(comPort);
				}

				DataFwUpgrade upgradeInfo = new DataFwUpgrade();
				upgradeInfo.FwLength = um.FirmwareLength.ToString();
				upgradeInfo.FwCrc = um.FirmwareCrc.ToString();
				upgradeInfo.UpTimestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.FFF");
				CmdUpgradeFirmware cmd = new CmdUpgradeFirmware();
				cmd.Data = upgradeInfo;
				// The layer is given a second after sending the command and is then shut down
				// before the external tool runs on the same COM port.
				app.Execute(cmd);
				Thread.Sleep(1000);
				logger.InfoFormat("{0} ShutDown...", appLayerIndex);
				app.ShutDown();

				res = um.Upgrade();
			}
			catch (Exception ex)
			{
				logger.ErrorFormat(ex.Message);
				InnerException = ex.Message;
			}
			finally
			{
				// Runs on success and on failure, and nothing here reconnects the layer
				// afterwards.
				app.ShutDown();
			}
			return res;
		}

		/// <summary>
		/// Errors are shown in a message box and not rethrown, which ends the download chain
		/// started by the reply handler.
		/// </summary>
		public void GetEvents(int appLayerIndex)
		{
			try
			{
				AppLayer app = apps[appLayerIndex];
				CmdGetEvents cmd = new CmdGetEvents();
				app.Execute(cmd);
			}
			catch (Exception ex)
			{
				logger.ErrorFormat(ex.Message);
				System.Windows.Forms.MessageBox.Show("An error occured during download events", "Events", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);

			}
		}

		/// <summary>
		/// reset true sends DeleteEvents and false sends ClearEvents; both replies arrive through
		/// OnDataDelete.
		/// </summary>
		public void DeleteEvents(bool reset, int appLayerIndex)
		{
			try
			{
				AppLayer app = apps[appLayerIndex];
				Command cmd = null;
				if (reset)
				{
					cmd = new CmdDeleteEvents();
				}
				else
				{
					cmd = new CmdClearEvents();
				}
				app.Execute(cmd);
			}
			catch (Exception ex)
			{
				logger.ErrorFormat(ex.Message);
				throw ex;
			}
		}

		/// <summary>
		/// Errors are only logged; the caller is not told about a failure.
		/// </summary>
		public void SetStatusLed(int appLayerIndex, short status)
		{
			try
			{
				AppLayer app = apps[appLayerIndex];
				DataStatusLed data = new DataStatusLed();
				data.Status = status.ToString();
				CmdSetStatusLed cmd = new CmdSetStatusLed();
				cmd.Data = data;
				app.Execute(cmd);
			}
			catch (Exception ex)
			{
				logger.ErrorFormat(ex.Message);
			}
		}

		public void GetCounters(int appLayerIndex)
		{
			try
			{
				AppLayer app = apps[appLayerIndex];
				CmdGetOperationCounters cmd = new CmdGetOperationCounters();
				app.Execute(cmd);
			}
			catch (Exception ex)
			{
				logger.ErrorFormat(ex.Message);
				System.Windows.Forms.MessageBox.Show(ex.Message, "Counters", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
			}

		}

		/// <summary>
		/// A response-code error is shown to the user and swallowed, and any other exception is
		/// logged and rethrown.
		/// </summary>
		public void ResetCounters(int appLayerIndex)
		{
			try
			{
				AppLayer app = apps[appLayerIndex];
				CmdResetCounters cmd = new CmdResetCounters();
				app.Execute(cmd);
			}
			catch (ALResponseCodeException ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message, "Response Code Exception", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
				logger.ErrorFormat(ex.Message);
			}
			catch (Exception ex)
			{
				logger.ErrorFormat(ex.Message);
				throw ex;
			}
		}
		
		public void LifeCheck(int appLayerIndex)
		{
			try
			{
				AppLayer app = apps[appLayerIndex];
				CmdLifeCheck cmd = new CmdLifeCheck();
				app.Execute(cmd);
			}
			catch (Exception ex)
			{
				logger.Error(ex.Message);
				throw ex;
			}
		}

		/// <summary>
		/// Connects the layers in list order; the first failure stops the loop, and OnConnect is
		/// raised only when every layer connected.
		/// </summary>
		public void Connect(uint baudRate)
		{
			try
			{
				foreach (AppLayer app in apps)
					app.Connect(baudRate);
				if (OnConnect != null)
					OnConnect(apps.Count);
			}
			catch (Exception ex)
			{
				logger.Error(ex.Message);
				throw ex;
			}
		}

		/// <summary>
		/// Shuts down and drops every layer and the singleton, so the next Instance call scans
		/// again and builds new layers, while existing holders keep a Pal with no layers.
		/// </summary>
		public void ShutDown()
		{
			foreach (AppLayer app in apps)
			{
				app.ShutDown();
			}
			apps.Clear();
			pal = null;
		}
	}
}
