/*
 * Talks to a game server over HTTP POST. Each public call builds a form-encoded body from a method
 * constant and the stored install id, and requestSecure sends it from a worker thread. The
 * response is handled on another worker thread, where HandleResponse parses the XML, updates
 * connectivity, applies server-pushed client messages and validation data, and then calls a
 * per-call handler that posts results to the main thread. Almost every call needs
 * PersistentState.Instance.InstallId, and RegisterOrUpdate is the call here that sets it, so it
 * must succeed first. Leaderboard lists, league id, connection state and token seeds are static
 * state shared across these threads, and worker threads are tracked with deadlines so
 * TimeoutThreads can abort them.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;
using System.Security.Cryptography;
using System.Reflection;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using System.Net;
using UnityEngine;
using UnityEngine.Analytics;

internal static class Backend
{
	#region Public members
	/// <summary>
	/// Raised on the main thread with the new state, only when a response flips IsConnected.
	/// </summary>
	internal static event OnConnectionChangedHandler OnConnectivityChanged;
	/// <summary>
	/// Raised at most once per run, when a VERSION_INCOMPATIBLE client message first arrives.
	/// </summary>
	internal static event EventHandler OnIncompatibleClientVersion;
	internal static event GetHighscoreCompletedHandler OnHighscoreLeagueReceived;
	/// <summary>
	/// Raised after a successful getLast response has replaced LastHighscoreLeague.
	/// </summary>
	internal static event GetHighscoreCompletedHandler OnLastHighscoreLeagueReceived;
	internal static event GetCouponCompletedHandler OnCouponReceived;

	/// <summary>
	/// True only after an ok response held at least one current-league entry; a later ok response
	/// with no entries makes it false again.
	/// </summary>
	internal static bool HasHighscoreLeague
	{
		get { return HighscoreLeague != null && HighscoreLeague.Count > 0; }
	}

	internal static bool HasLastHighscoreLeague
	{
		get { return LastHighscoreLeague != null && LastHighscoreLeague.Count > 0; }
	}

	internal static bool HasHighscoreGlobal
	{
		get { return HighscoreGlobal != null && HighscoreGlobal.Count > 0; }
	}

	/// <summary>
	/// Restart time of the current league minus UtcNow at parse time; it does not count down by
	/// itself and is negative once the restart has passed.
	/// </summary>
	internal static TimeSpan HighscoreLeagueRemainingTime;
	internal static string HighscoreLeagueId;

	/// <summary>
	/// Starts false and changes only in setConnectivity, called from HandleResponse, so requests
	/// sent without a handler never change it.
	/// </summary>
	internal static bool IsConnected { get; private set; }

	/// <summary>
	/// Set once the incompatible-version event has been posted and never reset, so the event fires
	/// once per run.
	/// </summary>
	internal static bool IsIncompatibleClientHandled { get; private set; }

	internal static void RegisterOrUpdate(RegisterOrUpdateCompletedHandler onDone)
	{
		// Restores normal priority for the request threads this call and later calls start.
		SetNormalThreadPriority();

		// The body becomes language, platform, escaped model and version 1.4, followed by one
		// credentials[key]=value pair per device identifier.
		var deviceInfo = "language=" + UnityPlugin.Instance.GetDeviceLocale();
		deviceInfo += "&platform=" + UnityPlugin.Instance.GetPlatform();
		deviceInfo += "&model=" + WWW.EscapeURL(UnityPlugin.Instance.GetDeviceModel());
		deviceInfo += "&version=" + WWW.EscapeURL("1.4");

		foreach (var deviceId in UnityPlugin.Instance.DeviceIdentifiers)
			deviceInfo += "&credentials[" + WWW.EscapeURL(deviceId.Key) + "]=" + WWW.EscapeURL(deviceId.Value);

		// Only this hash is stored; comparing it with the saved one decides whether an update is
		// sent, so any change in locale, platform, model or an identifier triggers one.
		var deviceInfoHashed = MD5.MD5Core.GetHashString(deviceInfo);

		// No install id yet: register and store the server-issued ids.
		if (string.IsNullOrEmpty(PersistentState.Instance.InstallId))
		{
			requestSecure(new Uri(BackendUrl), "POST", Method_DeviceRegister + "&" + deviceInfo, req =>
				{
					if (req.Status == HttpStatusCode.OK && responseIsOkay(req))
					{
						var xml = req.ProcessedResponseBody as XmlDocument;

						var node = xml.DocumentElement.SelectSingleNode("/nodes/response/installId");
						var node2 = xml.DocumentElement.SelectSingleNode("/nodes/response/playerId");

						int playerId;

						// Both nodes must exist and playerId must be an integer; otherwise nothing
						// is stored and onDone gets (false, true, false).
						if (node != null && node2 != null && int.TryParse(node2.InnerText, out playerId))
						{
							PersistentState.Instance.InstallId = node.InnerText;
							PersistentState.Instance.PlayerId = playerId;
							PersistentState.Instance.RegisteredDeviceInfo = deviceInfoHashed;

							PersistentState.Instance.Persist();

							if (onDone != null)
								AppStateHolder.Instance.PostForMainThread(() => onDone(true, true, false));
						}
						else
						{
							if (BuildInfo.ShouldShowDebug(true))
								Debug.Log(req.ResponseBody);

							if (onDone != null)
								AppStateHolder.Instance.PostForMainThread(() => onDone(false, true, false));
						}
					}
					else
					{
						if (onDone != null)
							AppStateHolder.Instance.PostForMainThread(() => onDone(false, true, false));
					}
				}
			);
		}
		else
		{
			// Known device whose details changed: send an update. When the hash matches, onDone
			// gets (true, false, false) and no request is made.
			if (deviceInfoHashed != PersistentState.Instance.RegisteredDeviceInfo)
			{
				requestSecure(new Uri(BackendUrl), "POST", Method_DeviceUpdate + "&" + deviceInfo + "&_installId=" + PersistentState.Instance.InstallId, req =>
					{
						if (req.Status == HttpStatusCode.OK && responseIsOkay(req))
						{
							// The hash is saved only on success, so a failed update is sent again
							// on the next call.
							PersistentState.Instance.RegisteredDeviceInfo = deviceInfoHashed;
							PersistentState.Instance.Persist();

							if (onDone != null)
								AppStateHolder.Instance.PostForMainThread(() => onDone(true, false, true));
						}
						else
						{
							if (onDone != null)
								AppStateHolder.Instance.PostForMainThread(() => onDone(false, false, true));
						}
					}
				);
			}
			else
			{
				if (onDone != null)
					AppStateHolder.Instance.PostForMainThread(() => onDone(true, false, false));
			}
		}
	}

	/// <summary>
	/// A true return only means the request was queued; onDone later receives the parsed coupon, or
	/// null when parsing fails.
	/// </summary>
	internal static bool GetCoupon(GetCouponCompletedHandler onDone)
	{
		// Asks the backend for the player's coupon; skipped without an install id.
		if (string.IsNullOrEmpty(PersistentState.Instance.InstallId))
			return false;

		requestSecure(new Uri(BackendUrl), "POST", Method_GetCoupon + "&_installId=" + PersistentState.Instance.InstallId, req =>
			{
				Coupon coupon;
				bool success = parseCouponInfoFromResponse(req, out coupon);
				if (onDone != null)
					AppStateHolder.Instance.PostForMainThread(() => onDone(success, coupon));
			}
		);

		return true;
	}

	/// <summary>
	/// Fetches current-league and global lists; parseHighscoreListFromResponse stores them and
	/// raises OnHighscoreLeagueReceived before onDone is posted.
	/// </summary>
	internal static bool GetHighscore(GetHighscoreCompletedHandler onDone)
	{
		if (string.IsNullOrEmpty(PersistentState.Instance.InstallId))
			return false;

		requestSecure(new Uri(BackendUrl), "POST", Method_GetLeague + "&_installId=" + PersistentState.Instance.InstallId, req =>
			{
				if (parseHighscoreListFromResponse(req))
				{
					if (onDone != null)
						AppStateHolder.Instance.PostForMainThread(() => onDone(true));
				}
				else
				{
					if (onDone != null)
						AppStateHolder.Instance.PostForMainThread(() => onDone(false));
				}
			}
		);

		return true;
	}

	/// <summary>
	/// Each successful parse replaces these lists outright, and they are written from worker
	/// threads.
	/// </summary>
	internal static List<HighscoreEntry> HighscoreLeague;
	internal static List<HighscoreEntry> LastHighscoreLeague;
	internal static List<HighscoreEntry> HighscoreGlobal;

	/// <summary>
	/// Same flow as GetHighscore, but fills LastHighscoreLeague from the getLast method.
	/// </summary>
	internal static bool GetLastHighscore(GetHighscoreCompletedHandler onDone)
	{
		if (string.IsNullOrEmpty(PersistentState.Instance.InstallId))
			return false;

		requestSecure(new Uri(BackendUrl), "POST", Method_GetLastLeague + "&_installId=" + PersistentState.Instance.InstallId, req =>
			{
				if (parseLastHighscoreListFromResponse(req))
				{
					if (onDone != null)
						AppStateHolder.Instance.PostForMainThread(() => onDone(true));
				}
				else
				{
					if (onDone != null)
						AppStateHolder.Instance.PostForMainThread(() => onDone(false));
				}
			}
		);

		return true;
	}

	/// <summary>
	/// Seconds a generated token stays current; zero until a response sends a lifetime, so until
	/// then each request asks for a new token.
	/// </summary>
	private static int signatureLifetimeSecs = 0;

	/// <summary>
	/// Submits both scores; the response carries fresh lists, which are stored even when onDone is
	/// null.
	/// </summary>
	internal static bool SetMyScore(string leagueId, int leagueScore, int globalScore, SetMyScoreCompletedHandler onDone)
	{
		if (string.IsNullOrEmpty(PersistentState.Instance.InstallId))
			return false;

		requestSecure(new Uri(BackendUrl), "POST", Method_SetScore + "&leagueId=" + leagueId + "&leagueScore=" + leagueScore + "&globalScore=" + globalScore + "&_installId=" + PersistentState.Instance.InstallId, req =>
			{
				parseHighscoreListFromResponse(req);

				if (onDone != null)
				{
					if (req.Status == HttpStatusCode.OK && responseIsOkay(req))
					{
						// HighscoreLeagueId only changes when the returned league list has
						// entries, so this can be the id from an earlier response.
						AppStateHolder.Instance.PostForMainThread(() => onDone(true, HighscoreLeagueId));
					}
					else
					{
						AppStateHolder.Instance.PostForMainThread(() => onDone(false, string.Empty));
					}
				}
			}
		);

		return true;
	}

	/// <summary>
	/// Reads playerId, score, name and rank from each node at path. A missing child or non-integer
	/// value throws and is caught, so the list holds the entries parsed before it; if the third
	/// node lacks a rank, two entries come back.
	/// </summary>
	private static List<HighscoreEntry> parseHighscoreFromXml(XmlDocument xml, string path)
	{
		var res = new List<HighscoreEntry>();

		try
		{
			var nodes = xml.DocumentElement.SelectNodes(path);
			foreach (XmlNode node in nodes)
			{
				var entry = new HighscoreEntry();
				entry.PlayerId = int.Parse(node.SelectSingleNode("playerId").InnerText);
				entry.Score = int.Parse(node.SelectSingleNode("score").InnerText);
				entry.Name = node.SelectSingleNode("name").InnerText;
				entry.Rank = int.Parse(node.SelectSingleNode("rank").InnerText);

				res.Add(entry);
			}
		}
		catch (Exception e)
		{
			if (BuildInfo.ShouldShowDebug(true))
				Debug.LogWarning(e);
		}

		// Sorted ascending by rank, so rank 1 comes first whatever order the server used.
		res.Sort((a, b) => a.Rank.CompareTo(b.Rank));

		return res;
	}

	/// <summary>
	/// Returns false and leaves LastHighscoreLeague unchanged when the HTTP status or the status
	/// node is not ok.
	/// </summary>
	private static bool parseLastHighscoreListFromResponse(OffscreenHttpRequest req)
	{
		if (req.Status == HttpStatusCode.OK && responseIsOkay(req))
		{
			var xml = req.ProcessedResponseBody as XmlDocument;
			LastHighscoreLeague = parseHighscoreFromXml(xml, "/nodes/response/highscore/node");

			if (OnLastHighscoreLeagueReceived != null)
				AppStateHolder.Instance.PostForMainThread(() => OnLastHighscoreLeagueReceived(true));

			return true;
		}

		return false;
	}

	private static bool parseCouponInfoFromResponse(OffscreenHttpRequest req, out Coupon coupon)
	{
		// An ok answer carries the code, the expiry in unix seconds and the
		// amount, and raises OnCouponReceived like the league's answer raises its event.
		coupon = null;
		if (req.Status != HttpStatusCode.OK || !responseIsOkay(req))
			return false;

		var xml = req.ProcessedResponseBody as XmlDocument;
		var received = coupon = new Coupon(xml.SelectSingleNode("/nodes/response/code").InnerText,
			Utils.GetDateTimeFromTimestamp(xml.SelectSingleNode("/nodes/response/expiry").InnerText),
			float.Parse(xml.SelectSingleNode("/nodes/response/amount").InnerText, System.Globalization.CultureInfo.InvariantCulture));

		if (OnCouponReceived != null)
			AppStateHolder.Instance.PostForMainThread(() => OnCouponReceived(true, received));

		return true;
	}

	/// <summary>
	/// On an ok response both lists are replaced; a section missing from the XML yields an empty
	/// list for it.
	/// </summary>
	private static bool parseHighscoreListFromResponse(OffscreenHttpRequest req)
	{
		if (req.Status == HttpStatusCode.OK && responseIsOkay(req))
		{
			var xml = req.ProcessedResponseBody as XmlDocument;
			HighscoreLeague = parseHighscoreFromXml(xml, "/nodes/response/highscoreCurrent/highscore/node");
			HighscoreGlobal = parseHighscoreFromXml(xml, "/nodes/response/highscoreGlobal/highscore/node");

			// League id and remaining time are read only when the league has entries, so for an
			// empty league they keep their old values.
			if (HasHighscoreLeague)
			{
				var endTime = xml.SelectSingleNode("nodes/response/highscoreCurrent/restart").InnerText;
				// A restart one hour after now gives a remaining time of about 1:00:00.
				HighscoreLeagueRemainingTime = Utils.GetDateTimeFromTimestamp(endTime).Subtract(DateTime.UtcNow);
				HighscoreLeagueId = xml.SelectSingleNode("nodes/response/highscoreCurrent/identifier").InnerText;
			}

			if (OnHighscoreLeagueReceived != null)
				AppStateHolder.Instance.PostForMainThread(() => OnHighscoreLeagueReceived(true));

			return true;
		}

		return false;
	}

	/// <summary>
	/// Sends the URL-escaped signature as the receipt; onDone receives the validity flag and the
	/// text of the response's first child.
	/// </summary>
	internal static bool ValidatePayment(string transaction, string signature, ValidatePaymentCompleteHandler onDone)
	{
		if (string.IsNullOrEmpty(PersistentState.Instance.InstallId))
			return false;

		transaction = WWW.EscapeURL(transaction);
		signature = WWW.EscapeURL(signature);

		bool validPayment = false;
		requestSecure(new Uri(BackendUrl), "POST", Method_PaymentValidateGoogle + "&_installId=" + PersistentState.Instance.InstallId + "&receipt=" + signature, req =>
			{
				if (req.Status == HttpStatusCode.OK && responseIsOkay(req))
				{
					var xml = req.ProcessedResponseBody as XmlDocument;
					var responseNode = xml.DocumentElement.SelectSingleNode("/nodes/response");

					// The second child of the response node decides validity: only the text "1"
					// counts as valid.
					if (responseNode.ChildNodes[1].InnerText.ToUpper() == "1")
						validPayment = true;

					if (onDone != null)
						AppStateHolder.Instance.PostForMainThread(() => onDone(validPayment, responseNode.ChildNodes[0].InnerText));
				}
				else
				{
					if (onDone != null)
						AppStateHolder.Instance.PostForMainThread(() => onDone(false, string.Empty));
				}
			}
		);

		return true;
	}

	internal static event LoadProductsCompleteHandler OnProductsLoaded;
	internal static bool HasProducts { get; private set; }
	internal static Dictionary<int, ProductDefinition> ProductsByItemId { get; private set; }
	internal static Dictionary<string, ProductDefinition> ProductsByProductId { get; private set; }
	internal static string ProductCurrency { get; private set; }

	internal static bool LoadProducts(string localCurrency, LoadProductsCompleteHandler onDone)
	{
		return true;
	}

	internal static bool UpdatePushToken(string token)
	{
		return true;
	}

	/// <summary>
	/// With a null handler the response is never read, so it neither updates IsConnected nor
	/// processes client messages.
	/// </summary>
	internal static bool LogLogin()
	{
		if (string.IsNullOrEmpty(PersistentState.Instance.InstallId))
			return false;

		requestSecure(new Uri(BackendUrl), "POST", Method_LogLogin + "&_installId=" + PersistentState.Instance.InstallId, null);

		return true;
	}

	internal static bool LogLogout()
	{
		if (string.IsNullOrEmpty(PersistentState.Instance.InstallId))
			return false;

		requestSecure(new Uri(BackendUrl), "POST", Method_LogLogout + "&_installId=" + PersistentState.Instance.InstallId, null);

		return true;
	}

	/// <summary>
	/// Uploads the whole persistent state as store[key]=value pairs. Returns false without an
	/// install id or while the server may hold an older save, and true without a request when
	/// nothing changed since the last backup.
	/// </summary>
	internal static bool BackupPersistentState()
	{
		if (string.IsNullOrEmpty(PersistentState.Instance.InstallId))
			return false;

		if (PersistentState.Instance.BackendMightHaveOldSave)
			return false;

		int unbackupedChangeCounter;
		// The count of changes this upload covers, captured together with the snapshot.
		var fullState = PersistentState.Instance.GetFullPersistentState(out unbackupedChangeCounter);

		if (unbackupedChangeCounter == 0)
			return true;

		var body = string.Empty;

		foreach (var entry in fullState.Keys)
		{
			if (body != string.Empty)
				body = body + "&";

			body = body + "store[" + entry + "]=" + WWW.EscapeURL(fullState[entry]);
		}

		requestSecure(new Uri(BackendUrl), "POST", Method_StoreSet + "&_installId=" + PersistentState.Instance.InstallId + "&" + body, req =>
			{
				if (req.Status == HttpStatusCode.OK && responseIsOkay(req))
					PersistentState.Instance.UnbackupedChangeCounter -= unbackupedChangeCounter;
			}
		);

		return true;
	}

	/// <summary>
	/// Downloads the stored key/value pairs; onDone gets the dictionary, or false and null on
	/// failure. Applying the state is left to the callback.
	/// </summary>
	internal static bool TryRecoverPersistentState(PersistentStateRetrievedHandler onDone)
	{
		if (string.IsNullOrEmpty(PersistentState.Instance.InstallId))
			return false;

		requestSecure(new Uri(BackendUrl), "POST", Method_StoreGet + "&_installId=" + PersistentState.Instance.InstallId, req =>
			{
				if (req.Status == HttpStatusCode.OK && responseIsOkay(req))
				{
					var xml = req.ProcessedResponseBody as XmlDocument;
					var persistentState = new Dictionary<string, string>();

					var nodes = xml.DocumentElement.SelectNodes("/nodes/response/node");

					foreach (XmlNode node in nodes)
					{
						var key = node.SelectSingleNode("key").InnerText;
						var value = node.SelectSingleNode("value").InnerText;
						persistentState.Add(key, value);
					}

					if (onDone != null)
						AppStateHolder.Instance.PostForMainThread(() => onDone(true, persistentState));
				}
				else
				{
					if (onDone != null)
						AppStateHolder.Instance.PostForMainThread(() => onDone(false, null));
				}
			}
		);

		return true;
	}

	/// <summary>
	/// onDone receives (HTTP OK, status ok, requested name); an HTTP OK with a non-ok status gives
	/// (true, false, name).
	/// </summary>
	internal static bool SetName(string name, SetNameCompleteHandler onDone)
	{
		if (string.IsNullOrEmpty(PersistentState.Instance.InstallId))
			return false;

		requestSecure(new Uri(BackendUrl), "POST", Method_SetName + "&_installId=" + PersistentState.Instance.InstallId + "&name=" + WWW.EscapeURL(name), req =>
			{
				if (onDone != null)
				{
					if (req.Status == HttpStatusCode.OK)
					{
						if (responseIsOkay(req))
							AppStateHolder.Instance.PostForMainThread(() => onDone(true, true, name));
						else
							AppStateHolder.Instance.PostForMainThread(() => onDone(true, false, name));
					}
					else
					{
						AppStateHolder.Instance.PostForMainThread(() => onDone(false, false, name));
					}
				}
			}
		);

		return true;
	}

	/// <summary>
	/// Sends at most five pending purchase logs per call, each as its own request; with eight
	/// pending, five go now and three wait for a later call.
	/// </summary>
	internal static bool LogIngamePurchases()
	{
		if (string.IsNullOrEmpty(PersistentState.Instance.InstallId))
			return false;

		var logsPending = PersistentState.Instance.GetPendingIngamePurchaseLogs();

		for (var i = 0; i < Mathf.Min(logsPending.Length, 5); i++)
		{

			// Declared inside the loop so each callback removes its own query string.
			var logQuery = logsPending[i];
			requestSecure(new Uri(BackendUrl), "POST", Method_LogIngamePurchase + "&_installId=" + PersistentState.Instance.InstallId + "&" + logQuery, req =>
				{
					if (req.Status == HttpStatusCode.OK && responseIsOkay(req))
					{
						// Removed and persisted only on success, so a failed log stays pending for
						// a later call.
						PersistentState.Instance.RemovePendingIngamePurchaseLog(logQuery);
						PersistentState.Instance.Persist();
					}
				}
			);
		}

		return true;
	}

	/// <summary>
	/// Besides the backend log, records a Unity Analytics custom "session" event that carries only
	/// the level.
	/// </summary>
	internal static bool LogGameSession(string roundId, int currentLevel, int currentScore, int currentRoundLengthSecs, string currentWaveName, string evnt)
	{
		if (string.IsNullOrEmpty(PersistentState.Instance.InstallId))
			return false;

		requestSecure(new Uri(BackendUrl), "POST", Method_LogGameSession + "&gamesessionId=" + roundId + "&level=" + currentLevel + "&score=" + currentScore + "&playtime=" + currentRoundLengthSecs + "&wave=" + WWW.EscapeURL(currentWaveName) + "&event=" + evnt + "&_installId=" + PersistentState.Instance.InstallId, null);


		var eventName = "session";
		var parameters = new Dictionary<string, object>();
		parameters.Add("level", currentLevel);

		AnalyticsEvent.Custom(eventName, parameters);

		return true;
	}

	/// <summary>
	/// Parses the body and stores the document in ProcessedResponseBody for the caller to read.
	/// True only when /nodes/status has inner XML exactly "ok"; unparsable XML or a missing node is
	/// caught and gives false.
	/// </summary>
	private static bool responseIsOkay(OffscreenHttpRequest req)
	{
		try
		{
			var xml = new XmlDocument();
			xml.LoadXml(req.ResponseBody);
			req.ProcessedResponseBody = xml;

			return xml.DocumentElement.SelectSingleNode("/nodes/status").InnerXml == "ok";
		}
		catch (Exception e)
		{
			if (BuildInfo.ShouldShowDebug(true))
				Debug.Log(e + "\n" + req.ResponseBody);

			return false;
		}
	}

	/// <summary>
	/// Last token produced by ArcadeLevelGenerator, replaced by generateNewToken.
	/// </summary>
	private static string currentSignature = string.Empty;
	/// <summary>
	/// Starts at load time, so the first request finds under five seconds left and generates a
	/// token.
	/// </summary>
	private static DateTime currentSignatureTimeout = DateTime.Now;
	/// <summary>
	/// Seeds for the next token, indexed 0 to 3 from validation nodes named a to d.
	/// </summary>
	private static int[] nextSignatureSeeds = new int[4]
	{
		0, 0, 0, 0
	};

	/// <summary>
	/// Does nothing when the generator is missing or cannot generate, leaving the timeout unchanged
	/// so the next request tries again.
	/// </summary>
	private static void generateNewToken()
	{
		if (ArcadeLevelGenerator.Instance == null || !ArcadeLevelGenerator.Instance.CanGenerateToken)
			return;

		currentSignature = ArcadeLevelGenerator.Instance.GenerateToken(nextSignatureSeeds[0], nextSignatureSeeds[1], nextSignatureSeeds[2], nextSignatureSeeds[3]).ToString();
		currentSignatureTimeout = DateTime.Now.AddSeconds(signatureLifetimeSecs);
	}

	/// <summary>
	/// Refreshes the token when under five seconds remain; with a 30-second lifetime the token is
	/// replaced once 25 seconds have passed. The body then gets _time and _version and is sent from
	/// one worker thread, and the response is handled on a second one.
	/// </summary>
	private static void requestSecure(Uri uri, string method, string body, Action<OffscreenHttpRequest> handler)
	{
		if ((currentSignatureTimeout - DateTime.Now).TotalSeconds < 5)
			generateNewToken();

		// Built on each send, so a retry from HandleResponse reuses the original body with a fresh
		// timestamp.
		var bodyExt = "&_time=" + Utils.GetUnixTimestamp();
		bodyExt += "&_version=1.4";

		Action backgroundReqStart = () =>
		{
			if (BuildInfo.ShouldShowDebug(true))
				Debug.Log("AsyncHttp: Executing Offscreen request: " + uri + "\n" + body + bodyExt);

			OffscreenHttpRequest.Request(uri, method, body + bodyExt, req =>
				{
					if (handler != null)
					{
						Action act = () =>
						{
							HandleResponse(uri, method, body, handler, req);
						};

						// Only reached when a handler exists; requests without one end at the
						// network callback.
						performAsyncTask(act, 5000);
					}
				}
			);
		};

		performAsyncTask(backgroundReqStart, 5000);
	}

	/// <summary>
	/// Each task gets its own thread, recorded with a deadline of now plus timeoutMs (5000 ms
	/// everywhere in this file) that TimeoutThreads checks.
	/// </summary>
	private static void performAsyncTask(Action task, int timeoutMs)
	{
		var thread = new Thread(() => task());
		thread.Priority = defaultThreadPriority;

		lock (runningThreads)
		{
			runningThreads.Add(thread, Environment.TickCount + timeoutMs);
		}

		thread.Start();
	}

	/// <summary>
	/// An OK status whose body is not XML becomes ServiceUnavailable, so connectivity goes false
	/// and the handler sees a failure.
	/// </summary>
	private static void HandleResponse(Uri uri, string method, string body, Action<OffscreenHttpRequest> handler, OffscreenHttpRequest req)
	{
		if (req.Status == HttpStatusCode.OK)
		{
			var xml = new XmlDocument();

			try
			{
				xml.LoadXml(req.ResponseBody);
				req.ProcessedResponseBody = xml;
			}
			catch (Exception e)
			{
				if (BuildInfo.ShouldShowDebug(true))
					Debug.LogError("AsyncHttp: Could not parse Xml from response:\n" + req.ResponseBody + "\nException was: " + e.Message);

				req.Status = HttpStatusCode.ServiceUnavailable;
				req.ProcessedResponseBody = null;
			}
		}

		if (req.Status == HttpStatusCode.OK)
		{
			setConnectivity(true);

			// Client messages and validation data are applied before the handler, on every OK
			// response that has a handler.
			handleClientMessages(req);
			bool valid = handleValidationData(req);

			// A failed validation has already set the timeout to DateTime.MinValue, so the
			// repeated requestSecure generates a fresh token; the original handler runs only with
			// the retry's response.
			if (!valid)
			{
				AppStateHolder.Instance.PostForMainThread(() =>
					{
						if (BuildInfo.ShouldShowDebug(true))
							Debug.LogWarning("Validation failed. Doing roundtrip with new token.");
						requestSecure(uri, method, body, handler);
					}
				);

				return;
			}
		}
		else
		{
			setConnectivity(false);
		}

		handler(req);
	}

	/// <summary>
	/// The flag changes at once on the worker thread; the event posted to the main thread reads
	/// IsConnected when it runs, which may differ if it changed again meanwhile.
	/// </summary>
	private static void setConnectivity(bool newState)
	{
		if (IsConnected != newState)
		{
			IsConnected = newState;

			AppStateHolder.Instance.PostForMainThread(() =>
				{
					if (OnConnectivityChanged != null)
						OnConnectivityChanged(IsConnected);
				}
			);
		}
	}

	/// <summary>
	/// Skipped while the server may hold an older save. Applies each new message through
	/// handleClientMessage, then acknowledges in one markAsProcessed request every id handled now
	/// or already recorded as processed.
	/// </summary>
	private static void handleClientMessages(OffscreenHttpRequest req)
	{
		if (PersistentState.Instance.BackendMightHaveOldSave)
			return;

		var processedMessagesIds = new List<string>();

		try
		{
			var xml = req.ProcessedResponseBody as XmlDocument;
			var nodes = xml.DocumentElement.SelectNodes("/nodes/message/node");

			foreach (XmlNode node in nodes)
			{
				var id = node.SelectSingleNode("deviceMessageId").InnerXml;
				var type = node.SelectSingleNode("messageType").InnerXml;
				var val = node.SelectSingleNode("messageValue").InnerXml;

				var res = false;

				if (!PersistentState.Instance.ProcessedClientMessages.Contains(id))
				{
					res = handleClientMessage(id, type, val);
				}
				else
				{
					// Handled in an earlier response but still sent by the server, so it is
					// acknowledged again.
					res = true;
				}

				if (res)
					processedMessagesIds.Add(id);
			}
		}
		catch (Exception e)
		{
			if (BuildInfo.ShouldShowDebug(true))
				Debug.Log(e);
		}

		if (processedMessagesIds.Count > 0)
		{
			var markReadQuery = string.Empty;
			var i = 0;

			foreach (var markId in processedMessagesIds)
			{
				// Yields a query such as &deviceMessageIds[0]=12&deviceMessageIds[1]=15, numbered
				// from zero.
				markReadQuery = markReadQuery + "&deviceMessageIds[" + (i++) + "]=" + WWW.EscapeURL(markId);
			}

			// Sent with a null handler, so its own response is not processed.
			requestSecure(new Uri(BackendUrl), "POST", Method_MarkClientMessagesAsProcessed + "&_installId=" + PersistentState.Instance.InstallId + markReadQuery, null);
		}
	}

	/// <summary>
	/// Nodes a to d set the seeds and lifetime sets the token lifetime; a status other than ok
	/// marks the response invalid and expires the token. A parse error stops the loop but keeps
	/// whatever was set before it.
	/// </summary>
	private static bool handleValidationData(OffscreenHttpRequest req)
	{
		var xml = req.ProcessedResponseBody as XmlDocument;
		var nodes = xml.DocumentElement.SelectNodes("/nodes/validation/*");
		bool valid = true;

		try
		{
			foreach (XmlNode node in nodes)
			{
				// A node named c writes seed index 2.
				if (node.Name.Length == 1 && "abcd".Contains(node.Name))
				{
					nextSignatureSeeds[node.Name[0] - 'a'] = int.Parse(node.InnerText);
				}
				else if (node.Name == "lifetime")
				{
					signatureLifetimeSecs = int.Parse(node.InnerText);
				}
				else if (node.Name == "status" && node.InnerText != "ok")
				{
					valid = false;
					currentSignatureTimeout = DateTime.MinValue;
				}
			}
		}
		catch (Exception e)
		{
			if (BuildInfo.ShouldShowDebug(true))
				Debug.LogWarning(e);
		}

		return valid;
	}

	/// <summary>
	/// Returns true only for message types applied here, so only those get acknowledged;
	/// VERSION_INCOMPATIBLE and unknown types return false and stay unacknowledged.
	/// </summary>
	private static bool handleClientMessage(string id, string messageType, string messageValue)
	{
		if (PersistentState.Instance.BackendMightHaveOldSave)
			return false;

		if (BuildInfo.ShouldShowDebug(true))
			Debug.Log("CLIENT MESSAGE: " + id + ": " + messageType + " " + messageValue);

		try
		{
			if (messageType == "PREMIUM_ADD")
			{
				// The id is recorded before persisting, so the credit is not applied twice even if
				// the acknowledgement request fails.
				PersistentState.Instance.Premium += int.Parse(messageValue);
				PersistentState.Instance.StoreProcessedClientMessage(id);

				PersistentState.Instance.Persist();
				Purchaser.RefreshCredits(int.Parse(messageValue));

				return true;
			}
			else if (messageType == "NAME_RESET")
			{
				PersistentState.Instance.Name = messageValue;
				PersistentState.Instance.StoreProcessedClientMessage(id);

				PersistentState.Instance.Persist();

				return true;
			}
			else if (messageType == "VERSION_INCOMPATIBLE")
			{
				if (!IsIncompatibleClientHandled && OnIncompatibleClientVersion != null)
				{
					IsIncompatibleClientHandled = true;
					AppStateHolder.Instance.PostForMainThread(() => OnIncompatibleClientVersion(typeof(Backend), null));
				}

				return false;
			}
		}
		catch (Exception e)
		{
			if (BuildInfo.ShouldShowDebug(true))
				Debug.LogWarning(e);
		}

		return false;
	}

	/// <summary>
	/// Takes key, iv and hmac strings from Crypt.Server.Encrypt and returns them as a, b and c,
	/// plus d holding the first three characters of sigVersion, which must be at least three long.
	/// </summary>
	private static string encrypt(string body, string sigVersion)
	{
		string key, iv, hmac;

		Crypt.Server.Encrypt(body, out key, out iv, out hmac);

		return "a=" + WWW.EscapeURL(key) + "&b=" + WWW.EscapeURL(iv) + "&c=" + WWW.EscapeURL(hmac) + "&d=" + WWW.EscapeURL(sigVersion.Substring(0, 3));
	}

	/// <summary>
	/// Pulls out the a, b and c fields, unescapes them and passes them to Crypt.Client.Decrypt; a
	/// non-matching body or an exception gives an empty string. The lazy groups stop a and b at the
	/// next field, while c takes the rest.
	/// </summary>
	private static string decrypt(string encBody)
	{
		if (string.IsNullOrEmpty(encBody))
			return string.Empty;

		var regex = new Regex(@"a=(.*?)&b=(.*?)&c=(.*)");
		var match = regex.Match(encBody);

		if (match.Success)
		{
			var key = WWW.UnEscapeURL(match.Groups[1].Value);
			var iv = WWW.UnEscapeURL(match.Groups[2].Value);
			var hmac = WWW.UnEscapeURL(match.Groups[3].Value);

			try
			{
				return Crypt.Client.Decrypt(key, iv, hmac);
			}
			catch (Exception e)
			{
				if (BuildInfo.ShouldShowDebug(true))
					Debug.Log(e);

				return string.Empty;
			}
		}

		if (BuildInfo.ShouldShowDebug(true))
			Debug.Log("Servernachricht konnte nicht ausgewertet werden: \"" + encBody);

		return string.Empty;
	}

	/// <summary>
	/// Wraps an instance of the System.Core Aes type reached only through reflection: aes holds the
	/// instance, aesType the type resolved by name, and the members call CreateDecryptor,
	/// CreateEncryptor, IV and Key on it.
	/// </summary>
	internal abstract class ObfuscatedAes
	{
		internal object aes;

		internal static Type aesType = Type.GetType("System.Security.Cryptography.Aes, System.Core");

		protected ObfuscatedAes()
		{

		}

		internal object ObfuscatedCreateDecryptor()
		{
			return Reflection.InvokeMember(aesType, "CreateDecryptor", aes, null);
		}

		internal object ObfuscatedCreateEncryptor()
		{
			return Reflection.InvokeMember(aesType, "CreateEncryptor", aes, null);
		}

		public byte[] ObfuscatedIV
		{
			get
			{
				return aesType.GetProperty("IV").GetValue(aes, null) as byte[];
			}
			set
			{
				aesType.GetProperty("IV").SetValue(aes, value, null);
			}
		}

		public byte[] ObfuscatedKey
		{
			get
			{
				return aesType.GetProperty("Key").GetValue(aes, null) as byte[];
			}
			set
			{
				aesType.GetProperty("Key").SetValue(aes, value, null);
			}
		}
	}

	internal sealed class ObfuscatedAes2 : ObfuscatedAes
	{
		public ObfuscatedAes2()
		{
		}

		/// <summary>
		/// Creates the Aes instance through its static Create method and sets its Padding property
		/// before returning.
		/// </summary>
		internal static ObfuscatedAes2 Create()
		{
			var ret = new ObfuscatedAes2();
			ret.aes = Reflection.InvokeStaticMember(aesType, "Create", null);
			aesType.GetProperty("Padding").SetValue(ret.aes, 3, null);

			return ret;
		}

		internal new ICryptoTransform ObfuscatedCreateDecryptor()
		{
			return base.ObfuscatedCreateDecryptor() as ICryptoTransform;
		}

		internal new ICryptoTransform ObfuscatedCreateEncryptor()
		{
			return base.ObfuscatedCreateEncryptor() as ICryptoTransform;
		}
	}

	/// <summary>
	/// A MemoryStream with no added behaviour; the second constructor wraps data.
	/// </summary>
	internal sealed class ObfuscatedMemoryStream : MemoryStream
	{
		internal ObfuscatedMemoryStream()
		{
		}

		internal ObfuscatedMemoryStream(byte[] data)
			: base(data)
		{
		}
	}

	#endregion

	#region Private members

	/// <summary>
	/// Every request goes to this one endpoint; the operation is chosen by the method field at the
	/// start of the body.
	/// </summary>
	internal static string BackendUrl = "https://backend.example/rest.php";

	/// <summary>
	/// Each constant is the first field of a request body, with the remaining fields appended after
	/// an ampersand.
	/// </summary>
	internal static string Method_DeviceRegister = "method=device.register";
	internal static string Method_DeviceUpdate = "method=device.update";
	internal static string Method_GetLeague = "method=highscore.get";
	internal static string Method_GetLastLeague = "method=highscore.getLast";
	internal static string Method_SetScore = "method=highscore.setScore";
	internal static string Method_GetProducts = "method=payment.getProducts";
	internal static string Method_PaymentValidateApple = "method=payment.validateApple";
	internal static string Method_PaymentValidateGoogle = "method=payment.validateGoogle";
	internal static string Method_PaymentValidateWinPhone8 = "method=payment.validateMicrosoft";
	internal static string Method_PaymentValidateWin8 = "method=payment.validateWindows";
	internal static string Method_PaymentGetProducts = "method=payment.getProducts";
	internal static string Method_DeviceUpdatePush = "method=device.registerPush";
	internal static string Method_LogLogin = "method=log.login";
	internal static string Method_LogLogout = "method=log.logout";
	internal static string Method_LogIngamePurchase = "method=log.transaction";
	internal static string Method_LogGameSession = "method=log.gamesession";
	internal static string Method_StoreSet = "method=store.set";
	internal static string Method_StoreGet = "method=store.get";
	internal static string Method_SetName = "method=name.set";
	internal static string Method_MarkClientMessagesAsProcessed = "method=devicemessage.markAsProcessed";
	internal static string Method_GetCoupon = "method=coupon.get";
	#endregion

	/// <summary>
	/// Maps each worker thread to its deadline in Environment.TickCount milliseconds; every access
	/// locks this dictionary.
	/// </summary>
	static Dictionary<Thread, int> runningThreads = new Dictionary<Thread, int>();
	/// <summary>
	/// Priority given to each new worker thread; SetThreadPriority changes it.
	/// </summary>
	static ThreadPriority defaultThreadPriority = ThreadPriority.Normal;

	/// <summary>
	/// Aborts and forgets threads past their deadline; this is also the only place tracked threads
	/// are removed, so timeouts take effect only when it is called.
	/// </summary>
	internal static void TimeoutThreads()
	{
		lock (runningThreads)
		{
			var timedOutThreads = new List<Thread>();
			foreach (var runningThread in runningThreads)
			{
				if (runningThread.Value < Environment.TickCount)
				{
					timedOutThreads.Add(runningThread.Key);
				}
			}

			foreach (var timedOutThread in timedOutThreads)
			{
				timedOutThread.Abort();
				runningThreads.Remove(timedOutThread);
			}
		}
	}

	/// <summary>
	/// Changes the priority for future worker threads and every live tracked one.
	/// </summary>
	internal static void SetThreadPriority(ThreadPriority priority)
	{
		defaultThreadPriority = priority;
		lock (runningThreads)
		{
			// Finished threads stay tracked until their deadline; setting their priority aborts
			// the process under Mono.
			foreach (var runningThread in runningThreads.Keys)
			{
				if (runningThread.IsAlive)
					runningThread.Priority = priority;
			}
		}
	}

	internal static void SetNormalThreadPriority()
	{
		SetThreadPriority(ThreadPriority.Normal);
	}

	internal static void SetBelowNormalThreadPriority()
	{
		SetThreadPriority(ThreadPriority.BelowNormal);
	}
}
