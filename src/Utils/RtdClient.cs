using System.Runtime.InteropServices;
using System.Text;
using System.Timers;
using Microsoft.Office.Interop.Excel;
using AppX = VelneDex.AppX;
using Timer = System.Timers.Timer;

namespace VelneDex.Utils;

/// <summary>
/// Singleton RTD consumer. Two one-shot timers poll connection and permission state every 2 s and
/// pull updates every 250 ms; each handler restarts its own timer when it finishes.
/// </summary>
internal class RtdClient
{
	private static readonly RtdClient _instance = new RtdClient();

	public static RtdClient Instance => _instance;

	private IRtdServer? _rtdServer;
	private int _statusCount;
	private Topic? _permStateTopic;
	private bool _permStateChange;
	public event SimpleCallback StatusMonitor;
	// Guards the topics and their watch lists, which the UI thread and both timer threads use.
	private readonly object _topicLock = new object();

	private Timer _statusTimer = new Timer(2000);
	private Timer _refreshTimer = new Timer(250);

	private bool OKToConnect { get; set; }

	private bool NeedsRefresh { get; set; }

	private bool IsAlive { get; set; }

	public bool IsAllRight { get; private set; }

	private RtdClient()
	{
		OKToConnect = false;
		NeedsRefresh = false;
		IsAlive = false;
		IsAllRight = false;

		// AutoReset is off, so a slow handler never overlaps itself.
		_statusTimer.AutoReset = false;
		_statusTimer.Elapsed += OnTimedStatusEvent;
		_statusTimer.Start();

		_refreshTimer.AutoReset = false;
		_refreshTimer.Elapsed += OnTimedRefreshEvent;
		_refreshTimer.Start();
	}

	/// <summary>
	/// Requests connection to the server. This request may be repeated periodically by setting 
	/// OKToConnect to be true.
	/// </summary>
	private void Connect()
	{
		IsAlive = false;
		IsAllRight = false;
		try
		{
			if (OKToConnect)
			{
				// A registry value may name the server's type, where no COM activation is had.
				Microsoft.Win32.RegistryKey? pfkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\MINOZO\\VelneDex");
				object? v = pfkey?.GetValue("RtdServer");
				pfkey?.Close();
				Type? type = v != null ? Type.GetType(v.ToString()) : Type.GetTypeFromProgID("ProphetX.RtdServer");
				_rtdServer = (IRtdServer?)Activator.CreateInstance(type!);
				// The server reports success by returning 1. After a successful connect,
				// OKToConnect is cleared so no reconnect is attempted; a server that did not start
				// is terminated, as the next attempt creates another.
				IsAlive = _rtdServer!.ServerStart(new RtdEvents()) == 1;
				if (IsAlive)
					OKToConnect = false;
				else
					_rtdServer.ServerTerminate();
				Logging.Log(string.Format("RtdClient.Connect IsAlive={0} ProgId={1}",
					IsAlive, "ProphetX.RtdServer"), Logging.Level.Information);
			}
		}
		catch (Exception ex)
		{
			IsAlive = false;
			Logging.Log(string.Format("Exception in RtdClient.Connect, ProgId={0}: {1}",
				"ProphetX.RtdServer", ex), Logging.Level.Information);
		}
	}

	/// <summary>
	/// Explicitly check the login status as reported by ProphetX. Usually it's done periodically by a
	/// timer but may be necessary to do it on demand to insure accuracy.
	/// </summary>
	private void UpdateLoginStatus()
	{
		if (IsAlive)
		{
			try
			{
				object? value = GetValue(null, true, "INFO", "XLAPERMSTATE");
				// Permission is granted only when XLAPERMSTATE is exactly 1. A non-numeric value
				// throws, which resets all state.
				IsAllRight = value != null && int.Parse(value.ToString()) == 1;
				if (_permStateTopic == null)
					lock (_topicLock)
						_permStateTopic = Topics.Find(new[] { "INFO", "XLAPERMSTATE" });

				Logging.Log(string.Format("RtdClient.UpdateLoginStatus: IsAlive={0} IsAllRight={1}", IsAlive, IsAllRight), Logging.Level.Information);
				if (IsAlive && !IsAllRight && value != null)
					Logging.Log("***** User is not permissioned for the ProphetX Add-In.", Logging.Level.Information);
			}
			catch (Exception ex) // Something has gone wrong with the server, so zero out the state
			{
				Logging.Log(string.Format("RtdClient.UpdateLoginStatus: RTD server down - {0}", ex), Logging.Level.Information);
				ResetState();
			}
		}
		else
		{
			IsAllRight = false;
		}
	}

	/// <summary>
	/// Activate a topic if not already active. Add the new topic or refresh the callback's topics
	/// </summary>
	/// <param name="callback">Callback method</param>
	/// <param name="keepAlive">Maintain topic after updates is output</param>
	/// <param name="args">Topic string</param>
	/// <returns>Topic object or null.</returns>
	private Topic? ActivateTopic(TopicChangeCallback? callback, bool keepAlive, params object[]? args)
	{
		if (IsAlive == false)
			return null;

		Topic? topic = Topics.Find(args);
		// ConnectData is called only once per topic; later calls reuse the cached value until
		// cleanup clears it.
		if (topic.Value == null)
		{
			bool retVal = false;
			Array passedArgs = args;
			topic.Value = _rtdServer!.ConnectData(topic.Id, ref passedArgs, ref retVal);
		}

		// One-shot requests register their callback only while the value is still "Wait", so the
		// callback can deliver the real value later.
		if (keepAlive || (callback != null && topic.Value.ToString() == "Wait"))
		{
			bool foundIt = false;
			foreach (var entry in topic.WatchList)
			{
				// An entry counts as a duplicate only if both the callback and the keepAlive flag
				// match.
				foundIt = entry.Callback == callback && entry.KeepAlive == keepAlive;
				if (foundIt)
					break;
			}

			if (!foundIt)
				topic.WatchList.Add(new WatchListItem(callback, keepAlive));
		}

		return topic;
	}

	/// <summary>
	/// Gets a value and deletes the watch list entry
	/// </summary>
	/// <param name="callback">Callback method</param>
	/// <param name="keepAlive">Maintain topic after updates is output</param>
	/// <param name="args">Topic string</param>
	/// <returns>String containing the value</returns>
	public object? GetValue(TopicChangeCallback? callback, bool keepAlive, params object[]? args)
	{
		lock (_topicLock)
		{
			Topic? topic = ActivateTopic(callback, keepAlive, args);
			if (topic == null)
				return null;

			object? rc = topic.Value;
			// The topic is disconnected once it has a value and no watchers, so a plain read does
			// not keep it subscribed.
			TopicCleanup(ref topic);
			return rc;
		}
	}

	/// <summary>
	/// Calls a provided delegate with the current value. Asks the RTD server to keep the watch going if the refresh rate is non-zero
	/// </summary>
	/// <param name="callback">Delegate to call back with the value</param>
	/// <param name="keepAlive">Maintain topic after updates is output</param>
	/// <param name="args">Topic to watch</param>
	/// <returns>Returns true if it could fulfill the request</returns>
	internal bool Watch(TopicChangeCallback? callback, bool keepAlive, params object[] args)
	{
		string? topicKey;
		object? value;
		lock (_topicLock)
		{
			Topic? topic = ActivateTopic(callback, keepAlive, args);
			if (topic == null)
				return false;

			topicKey = topic.Key;
			// "Wait" is not passed to the callback; the real value arrives through RefreshData.
			value = (topic.Value != null && topic.Value.ToString() != "Wait") ?
				topic.Value : null;

			TopicCleanup(ref topic);
		}

		// Do the first callback to give a quick (non-narrative) callback. If simply wait for RTDUpdateEvent, we get 1) requests for streaming series, 2) large complicated event messages
		// and 3) callbacks from other requests
		if (topicKey != null && value != null)
			callback!(topicKey, value);

		return true;
	}

	/// <summary>
	/// Get a value bypassing the trip through TimedEvent for the Refresh. Warning, if you call Watch later 
	/// Topics may be deleted when the Refresh is done, which could mean the callback doesn't get the update
	/// </summary>
	/// <param name="args">Topic to watch</param>
	/// <returns></returns>
	public object? GetFreshValue(params object[] args)
	{
		if (!IsAlive)
			return null;

		lock (_topicLock)
		{
			Topic? topic = Topics.Find(args);
			bool retVal = false;
			Array passedArgs = args;
			// Connect and disconnect happen on every call. Any cached value or pending watch for
			// this topic is dropped.
			topic.Value = _rtdServer!.ConnectData(topic.Id, ref passedArgs, ref retVal);
			object? rc = topic.Value;
			_rtdServer.DisconnectData(topic.Id);
			topic.Value = null; // We want to insure we grab the next update even if it's the same as this value
			return rc;
		}
	}

	/// <summary>
	/// Closes the connection of its own accord
	/// </summary>
	public void Close()
	{
		ResetState();
		_rtdServer?.ServerTerminate();
	}

	internal void StartConnection()
	{
		_statusTimer.Stop();
		OKToConnect = true;
		// A 1 ms interval makes the status check, and with it the connect attempt, run almost at
		// once.
		_statusTimer.Interval = 1;
		_statusTimer.Start();
		StatusMonitor?.Invoke();
	}

	/// <summary>
	/// Restartable only when the client is fully idle and no connect request is pending.
	/// </summary>
	internal bool IsRestartable => IsAlive == false && IsAllRight == false && OKToConnect == false;

	/// <summary>
	/// Removes the watch list entry with the callback specified
	/// </summary>
	/// <param name="callback">Callback method</param>
	/// <param name="args">Topic string</param>
	internal void KillWatch(TopicChangeCallback callback, params object[] args)
	{
		try
		{
			lock (_topicLock)
			{
				Topic? topic = Topics.Find(args);
				// The loop runs backwards so RemoveAt does not skip entries.
				for (int index = topic.WatchList.Count - 1; index >= 0; index--)
				{
					if (topic.WatchList[index].Callback == callback)
					{
						topic.WatchList.RemoveAt(index);
					}
				}

				TopicCleanup(ref topic);
			}
		}
		catch (Exception ex) // This is a possibility if ProphetX isn't running
		{
			Logging.Log(string.Format("Exception in RtdClient.KillWatch: {0}", ex), Logging.Level.Information);
		}
	}

	/// <summary>
	/// Checks on the state of the connection and the login if logged in
	/// </summary>
	private void OnTimedStatusEvent(Object source, ElapsedEventArgs e)
	{
		try
		{
			if (_permStateChange)
			{
				UpdateLoginStatus();
				StatusMonitor?.Invoke();
				_permStateChange = false;
			}

			CheckLoginStatus();
		}
		catch (COMException ex)
		{
			Logging.Log(string.Format("RtdClient.OnTimedStatusEvent: RTD server error - {0}", ex), Logging.Level.Information);
			// RPC_E_SERVERCALL_RETRYLATER means the server is busy. Only that error is tolerated
			// without a reset.
			if (ex.ErrorCode != unchecked((int)0x8001010A)) // Any other problem causes a reset
			{
				ResetState();
				StatusMonitor?.Invoke();
			}
		}
		catch (Exception ex) // Something has gone badly wrong with the server, so zero out the state
		{
			Logging.Log(string.Format("RtdClient.OnTimedStatusEvent: RTD server down - {0}", ex), Logging.Level.Information);
			ResetState();
			StatusMonitor?.Invoke();
		}

		// The timer is restarted after every outcome, returning to the normal 2 s interval.
		_statusTimer.Interval = 2000;
		_statusTimer.Start();
	}

	/// <summary>
	/// Checks on the login status with the ProphetX RTD server and attempts to connect
	/// </summary>
	public void CheckLoginStatus()
	{
		bool bNeedsUpdate = false;
		// A dead heartbeat throws on purpose, so the timer handler resets state.
		if (IsAlive && _rtdServer!.Heartbeat() <= 0)
			throw new Exception("RTD server shows no heartbeat");

		if (IsAllRight)
		{
			// Once permission is known, it is tracked from the pushed topic value rather than by
			// querying the server.
			IsAllRight = _permStateTopic!.Value != null && int.Parse(_permStateTopic.Value.ToString()) == 1;
			if (!IsAllRight)
				bNeedsUpdate = true;
			_statusCount = (_statusCount + 1) % 1000;
		}
		else if (IsAlive == false && OKToConnect)
		{
			Connect();
			if (IsAlive)
			{
				bNeedsUpdate = true;

				
				// Blocks the timer thread; this is safe from re-entry only because the timer does
				// not auto-reset.
				System.Threading.Thread.Sleep(2000); // Give ProphetX.RtdServer (updater.exe updating it?) a moment to 
				                                    // finish initializing before checking the permission.
				// Immediate verification that we're alive since we may have just refreshed the situation
				UpdateLoginStatus(); // Call this directly rather than signal timer since we need to be SURE
				                     // it has happened before we restart the servers
				try
				{
					// If we're good to go, restart any studies that may have cached odd values
					if (IsAllRight)
						AppX.GetApp().RTD.RestartServers();
				}
				catch (Exception ex)
				{
					Logging.Log(string.Format("RtdClient.CheckLoginStatus: Error restarting RTD server {0}", ex), Logging.Level.Information);
				}
			}
		}

		if (bNeedsUpdate)
			StatusMonitor?.Invoke();
	}

	/// <summary>
	/// Refreshes the data from the server if the server signals there is something new
	/// </summary>
	private void OnTimedRefreshEvent(Object source, ElapsedEventArgs e)
	{
		try
		{
			if (NeedsRefresh && IsAlive)
			{
				// The flag is cleared before refreshing, so a notification that arrives during the
				// refresh triggers another pass.
				NeedsRefresh = false; // Could signal after here but still doing it.
				RefreshData();
			}
		}
		catch (Exception ex) // Something has gone badly wrong with the server, so zero out the state
		{
			Logging.Log(string.Format("RtdClient.OnTimedRefreshEvent: RTD server down - {0}", ex), Logging.Level.Information);
			ResetState();
			StatusMonitor?.Invoke();
		}

		_refreshTimer.Start();
	}

	/// <summary>
	/// Scans through changed topics and replays the topic updates to the specific call back methods
	/// If those methods don't request future updates, the topic is closed
	/// </summary>
	private void RefreshData()
	{
		int topicCount = 0;
		// Row 0 of the result holds topic IDs and row 1 holds their values. An ID unknown after a
		// reset is logged and skipped.
		var data = (object[,])_rtdServer!.RefreshData(ref topicCount);
		for (var topicIndex = 0; topicIndex < topicCount; topicIndex++)
		{
			int topicId = 0;
			Topic? topic;
			object? value;
			List<WatchListItem> watchList;
			lock (_topicLock)
			{
				try
				{
					topicId = (int)(data[0, topicIndex]);
					topic = Topics.Find(topicId);
					value = topic.Value = data[1, topicIndex];
				}
				catch (Exception e) // This is a possibility if ProphetX isn't running
				{
					Logging.Log(string.Format("Exception in RtdClient.RefreshData id={0}: {1}", topicId, e), Logging.Level.Information);
					continue;
				}

				if (_permStateTopic != null && topic.Id == _permStateTopic.Id)
					_permStateChange = true;

				// Each callback fires once. Only keepAlive entries survive to the next update, with
				// any watch added while the callbacks run. The callbacks run outside the lock, as
				// one may wait on the UI thread while that thread waits for the lock.
				watchList = topic.WatchList;
				topic.WatchList = watchList.Where(watchEntry => watchEntry.KeepAlive).ToList(); // "Keep alive" means to keep it in the list for the next callback
			}

			foreach (var watchEntry in watchList)
			{
				if (watchEntry.Callback != null)
					watchEntry.Callback(topic.Key, value);
			}

			lock (_topicLock)
				TopicCleanup(ref topic);
		}
	}

	/// <summary>
	/// Only topics that have a value are disconnected. A topic still waiting keeps its server
	/// subscription.
	/// </summary>
	private void TopicCleanup(ref Topic topic)
	{
		if (topic.Value != null)
		{
			if (topic.WatchList.Count == 0)
			{
				if (IsAlive)
					_rtdServer!.DisconnectData(topic.Id);

				topic.Value = null;
			}
		}
	}

	/// <summary>
	/// Erases state, but saves what we know IF we knew we were good to start with
	/// </summary>
	private void ResetState()
	{
		// If the connection had been good, automatic reconnect is turned off until StartConnection
		// runs again.
		if (IsAllRight)
			OKToConnect = false;
		IsAlive = false;
		IsAllRight = false;
		_permStateTopic = null;
		// Clearing the topics also drops every watcher; callers must Watch again after a
		// reconnect.
		lock (_topicLock)
			Topics.Clear();
	}

	private class RtdEvents : IRTDUpdateEvent
	{
		public void Disconnect()
		{
			RtdClient.Instance.IsAlive = false;
			RtdClient.Instance.IsAllRight = false;
		}

		public int HeartbeatInterval { get; set; }

		public void UpdateNotify()
		{
			RtdClient.Instance.NeedsRefresh = true;
		}
	}

	private class WatchListItem
	{
		public TopicChangeCallback? Callback { get; set; }
		public bool KeepAlive { get; set; }

		public WatchListItem(TopicChangeCallback? callback, bool bKeepAlive)
		{
			Callback = callback;
			KeepAlive = bKeepAlive;
		}
	}

	private class Topic
	{
		private static int _topicId = 0;
		public int Id { get; private set; }
		public string Key { get; private set; }
		public object? Value { get; set; }
		public List<WatchListItem> WatchList;

		public Topic(Array args)
		{
			Id = -1;
			Value = null;
			WatchList = new List<WatchListItem>();
			StringBuilder sb = new StringBuilder();
			foreach (object arg in args)
				sb.Append(arg.ToString() + "|");
			// Argument strings are joined with "|". ("INFO","HELP") gives "INFO|HELP". An empty
			// argument list would throw here.
			sb.Length--;
			Key = sb.ToString();
		}

		public void CreateId()
		{
			if (Id < 0)
			{
				// IDs increase across resets and are never reused, so stale IDs from the server do
				// not match new topics.
				Id = ++_topicId;
			}
		}

		public override string ToString()
		{
			return string.Format("{0}:{1} - {2} - {3}", Id, Key, Value, WatchList.Count);
		}
	}

	private static class Topics
	{
		private static Dictionary<int, Topic> _topicsById = new Dictionary<int, Topic>();
		private static Dictionary<string, Topic> _topicsByKey = new Dictionary<string, Topic>();

		public static Topic Find(Array args)
		{
			// A throwaway Topic is built just to compute the key. A key that already exists
			// returns the existing topic unchanged.
			Topic topic = new Topic(args);
			if (_topicsByKey.ContainsKey(topic.Key))
				return _topicsByKey[topic.Key];

			topic.CreateId();
			_topicsByKey[topic.Key] = topic;
			_topicsById[topic.Id] = topic;
			return topic;
		}

		public static Topic Find(int topicId)
		{
			return _topicsById[topicId];
		}

		public static void Clear()
		{
			_topicsById.Clear();
			_topicsByKey.Clear();
		}
	}
}
