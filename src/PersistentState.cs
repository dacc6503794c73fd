/*
 * Keeps the player's settings, currency counts, pending purchase logs and processed message ids in
 * one lazily created instance, and saves them as an encrypted key/value file. Persist flattens the
 * fields into a string dictionary and hands it to SetFullPersistentState. That method writes
 * tab-separated lines, an EOF marker and a salted MD5 line, encrypts the text into a temporary
 * file, then moves it over the main file. Loading runs the other way: Instance calls Retrieve,
 * which takes the cached or freshly read dictionary from GetFullPersistentState and parses each
 * key back into a field. Loading and saving lock on the instance, and OnChanged is raised after
 * each readable load and each save.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

// Saves all persistable state data like the current coins etc.
internal sealed class PersistentState {

	/// <summary>
	/// Appended to the hashed content both when writing and when reading, so changing it makes
	/// every existing save fail the hash check and get deleted on load.
	/// </summary>
	private const string SavegameSalt = "SAVEGAME_SALT_PLACEHOLDER"; // Additional protection.

	internal sealed class ObfuscatedStreamReader : StreamReader {
		internal ObfuscatedStreamReader(Stream stream) : base(stream) {

		}
	}
	internal sealed class ObfuscatedStreamWriter : StreamWriter {
		internal ObfuscatedStreamWriter(Stream stream) : base(stream) {

		}
	}

	/// <summary>
	/// Created by the first read of Instance.
	/// </summary>
	private static PersistentState _instance = null;
	private int obfuscatedPremium;
	private int obfuscatedContinues;
	private int obfuscatedBestReachedOfflineScore;

	internal const char Seperator = '\t';
	/// <summary>
	/// Set only after Retrieve or setDefaults has run inside Instance, so OnChanged handlers raised
	/// during that first load still see false.
	/// </summary>
	internal bool FinishedInit = false;

	// Informs the backup manager to refresh.
	internal volatile int UnbackupedChangeCounter = 0;

	/// <summary>
	/// Only sets the two file paths and empty lists; the other fields get their values from
	/// Retrieve or setDefaults, which Instance calls right after.
	/// </summary>
	private PersistentState() {
		this.Filepath = Path.Combine(UnityEngine.Application.persistentDataPath, "cache.dat");
		this.NewFilepath = Path.Combine(UnityEngine.Application.persistentDataPath, "cache.tmp");
		this.deliveredTransactions = new List<string>();
		this.pendingIngamePurchaseLogs = new List<string>();
		this.processedClientMessages = new List<string>();
	}

	internal static PersistentState Instance {
		get {
			// Have to initialize now.
			if (PersistentState._instance == null) {
				PersistentState._instance = new PersistentState ();
				// Retrieve returns false only when no readable save exists, and only then are
				// defaults applied here; a save that reads but holds a bad value is reset inside
				// Retrieve.
				if (!PersistentState._instance.Retrieve()) {
					PersistentState._instance.setDefaults ();
				}
			}

			PersistentState._instance.FinishedInit = true;
			return PersistentState._instance;
		}
	}

	internal string Filepath {
		get;
		private set;
	}

	internal string NewFilepath {
		get;
		private set;
	}

	internal bool IsAdvanced {
		get;
		set;
	}

	internal string InstallId {
		get;
		set;
	}

	internal int PlayerId {
		get;
		set;
	}

	internal string RegisteredDeviceInfo {
		get;
		set;
	}

	internal int Premium {
		get {
			return Utils.Deobfuscate(this.obfuscatedPremium);
		}
		set {
			this.obfuscatedPremium = Utils.Obfuscate(value);
		}
	}

	internal int Continues {
		get {
			return Utils.Deobfuscate(this.obfuscatedContinues);
		}
		set {
			this.obfuscatedContinues = Utils.Obfuscate(value);
		}
	}

	internal string Name {
		get;
		set;
	}

	internal bool BackendMightHaveOldSave {
		get;
		set;
	}

	internal int BestReachedOfflineScore {
		get {
			return Utils.Deobfuscate(this.obfuscatedBestReachedOfflineScore);
		}
		set {
			this.obfuscatedBestReachedOfflineScore = Utils.Obfuscate(value);
		}
	}

	internal bool Running {
		get;
		set;
	}

	/// <summary>
	/// Compares with the default name from setDefaults, so a player who enters exactly that name
	/// counts as not set.
	/// </summary>
	internal bool PlayerNameSet {
		get {
			return !this.Name.Equals("Player");
		}
	}

	internal bool MusicEnabled {
		get;
		set;
	}

	internal bool SoundsEnabled {
		get;
		set;
	}

	internal bool PushNotificationsEnabled {
		get;
		set;
	}

	internal PlayerTouchControlType PlayerControlType {
		get;
		set;
	}

	internal float PlayerJoystickSensitivity {
		get;
		set;
	}

	internal int QualityLevel {
		get;
		set;
	}

	private List<string> deliveredTransactions;

	/// <summary>
	/// Returns a copy, so callers cannot change what Persist writes; additions go through
	/// StoreDeliveredTransaction.
	/// </summary>
	internal List<string> DeliveredTransactions {
		get {
			return new List<string>(this.deliveredTransactions);
		}
	}

	private List<string> pendingIngamePurchaseLogs;

	private List<string> processedClientMessages;

	internal List<string> ProcessedClientMessages {
		get {
			return new List<string>(this.processedClientMessages);
		}
	}

	private Coupon coupon;

	private Dictionary<string, string> fullPersistentState;

	internal event EventHandler OnChanged;


	/// <summary>
	/// An expired coupon is dropped and the state saved at once, so the next load does not bring it
	/// back.
	/// </summary>
	internal Coupon GetCoupon() {
		if (coupon != null && coupon.HasExpired()) {
			coupon = null;
			this.Persist ();
		}
		return coupon;
	}

	/// <summary>
	/// Accepts a coupon only if it is non-null and unexpired and no unexpired coupon is already
	/// held. Returns true on acceptance but does not save, so it stays in memory until the next
	/// Persist.
	/// </summary>
	internal bool SetCoupon(Coupon coupon) {
		if (coupon != null && !coupon.HasExpired()) {
			if (this.coupon == null || this.coupon.HasExpired()) {
				this.coupon = coupon;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Also empties the three lists, so a reset after a partly read save drops any entries already
	/// added from it.
	/// </summary>
	private void setDefaults() {
		this.InstallId = string.Empty;
		this.PlayerId = -1;
		this.RegisteredDeviceInfo = string.Empty;
		this.Premium = 0;
		this.Continues = 0;
		this.Name = "Player";
		this.BackendMightHaveOldSave = true;
		this.BestReachedOfflineScore = 0;
		this.Running = false;
		this.MusicEnabled = true;
		this.SoundsEnabled = true;
		this.PushNotificationsEnabled = true;
		this.PlayerControlType = PlayerTouchControlType.Direct;
		this.PlayerJoystickSensitivity = 1.0f;
		this.QualityLevel = 1;
		this.IsAdvanced = false;

		this.deliveredTransactions.Clear();
		this.pendingIngamePurchaseLogs.Clear();
		this.processedClientMessages.Clear();
	}

	/// <summary>
	/// Adds without checking for duplicates and does not save; the entry reaches disk on the next
	/// Persist.
	/// </summary>
	internal void StoreDeliveredTransaction(string transaction) {
		this.deliveredTransactions.Add(transaction);
	}

	internal void StoreProcessedClientMessage(string messageId) {
		this.processedClientMessages.Add(messageId);
	}

	/// <summary>
	/// The purchase id and display name are URL-escaped and the numbers written as they are. For
	/// example, item 7 priced 50 gives "...&amp;id=7&amp;amount=50&amp;name=...". Removal matches
	/// by equality, so callers must pass back this exact string.
	/// </summary>
	internal void StorePendingIngamePurchaseLog(Guid purchaseId, uint unixTimeOfPurchase, int itemId, string displayName, int premiumPrice) {
		string query = "transactionId=" + WWW.EscapeURL(purchaseId.ToString()) +
					   "&time=" + unixTimeOfPurchase +
					   "&id=" + itemId +
					   "&amount=" + premiumPrice +
					   "&name=" + WWW.EscapeURL(displayName);
		this.pendingIngamePurchaseLogs.Add(query);
	}

	internal void RemovePendingIngamePurchaseLog(string query) {
		this.pendingIngamePurchaseLogs.Remove(query);
	}

	internal string[] GetPendingIngamePurchaseLogs() {
		return this.pendingIngamePurchaseLogs.ToArray();
	}

	/// <summary>
	/// Keeps only the highest score; equal or lower scores are ignored, and nothing is saved until
	/// Persist.
	/// </summary>
	internal void RegisterOfflineScore(int playerScore) {
		if (playerScore > this.BestReachedOfflineScore) {
			this.BestReachedOfflineScore = playerScore;
		}}

	internal void ClearOfflineScore() {
		this.BestReachedOfflineScore = 0;
	}

	internal Dictionary<string, string> GetFullPersistentState() {
		int unbackupedChanges;
		return this.GetFullPersistentState(out unbackupedChanges);
	}

	/// <summary>
	/// Reads the save once and caches it; later calls return the same cached dictionary, not a
	/// copy, together with the change counter read under the lock.
	/// </summary>
	internal Dictionary<string, string> GetFullPersistentState(out int unbackupedChanges) {
		lock (this) {
			unbackupedChanges = this.UnbackupedChangeCounter;

			if (this.fullPersistentState != null) {
				return this.fullPersistentState;
			}

			// A leftover temporary file means a write was interrupted. If it reads back with a
			// valid hash, it is the newer save and replaces the main file; otherwise it is deleted
			// and the main file is used instead.
			this.fullPersistentState = this.getFullPersistentState(this.NewFilepath);
			if (this.fullPersistentState != null) {
				if (File.Exists(this.Filepath)) {
					File.Delete(this.Filepath);
					if (BuildInfo.ShouldShowDebug()) UnityEngine.Debug.LogWarning("Old save deleted (recovering from crash?): " + this.Filepath);
				}
				Utils.MoveFile(this.NewFilepath, this.Filepath);
				if (BuildInfo.ShouldShowDebug()) UnityEngine.Debug.Log("Moved " + this.NewFilepath + " to " + this.Filepath);
			} else {
				this.fullPersistentState = this.getFullPersistentState(this.Filepath);
				if (File.Exists(this.NewFilepath)) {
					File.Delete (this.NewFilepath);
					if (BuildInfo.ShouldShowDebug()) UnityEngine.Debug.LogWarning("Unreadable save deleted (recovering from crash?): " + this.NewFilepath);
				}
				// If neither file is readable, the broken main file is removed and null is
				// returned, so Retrieve reports no save and the next Persist starts from scratch.
				if (this.fullPersistentState == null && File.Exists(this.Filepath)) {
					File.Delete(this.Filepath);
					if (BuildInfo.ShouldShowDebug()) UnityEngine.Debug.LogWarning("Unreadable save deleted (save file format update?): " + this.Filepath);
				}
			}
			return this.fullPersistentState;
		}
	}

	/// <summary>
	/// Returns null for a missing file or for any failure, all of which are caught here. Failures
	/// include a decryption error, a line without a tab (Substring gets -1), a repeated key, no EOF
	/// line, or a hash mismatch.
	/// </summary>
	private Dictionary<string, string> getFullPersistentState(string filename) {
		lock (this) {
			try {
				if (!File.Exists (filename)) {
					return null;
				}

				Dictionary<string, string> returnValue = new Dictionary<string, string> ();

				string encBody = Utils.ReadAllText (filename);
				string body = decrypt(encBody);
				using(StreamReader sr = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(body)))) {
					string content = string.Empty;
					while (!sr.EndOfStream) {
						string line = sr.ReadLine ();
						// The hash input is every line up to and including EOF, joined with no
						// line breaks, as SetFullPersistentState builds it; the lines
						// "Name\tPlayer" and "EOF" give "Name\tPlayerEOF" plus the salt.
						content += line;
						if (line == "EOF") {
							break;
						}

						int firstSeperatorIndex = line.IndexOf (PersistentState.Seperator);
						string key = line.Substring (0, firstSeperatorIndex);
						string value = line.Substring (firstSeperatorIndex + 1);

						returnValue.Add (key, value);
					}

					// Also true when EOF is the last line, because the hash line that must follow
					// it is then missing.
					if (sr.EndOfStream) {
						throw new Exception("Savegame not readable"); // No 'EOF' found.
					}
				
					string hash = sr.ReadLine ();
					if (hash != MD5.MD5Core.GetHashString (content + PersistentState.SavegameSalt)) {
						throw new Exception("Savegame not readable"); // Unexpected content hash.
					}

					return returnValue;
				}
			} catch (Exception e) {
				if (BuildInfo.ShouldShowDebug()) UnityEngine.Debug.LogWarning(e);
			}
			return null;
		}
	}

	/// <summary>
	/// Parses each stored key into its field, ignoring unknown keys, then cleans the purchase logs
	/// and raises OnChanged. It returns true whenever a readable save existed, even if a value
	/// failed to parse.
	/// </summary>
	internal bool Retrieve() {
		lock (this) {
			Dictionary<string, string> state = this.GetFullPersistentState ();
			if (state == null) {
				return false;
			}

			foreach (string key in state.Keys) {
				try {
					string value = state[key];

					// A save marked with any environment other than Live throws, which sends it to
					// the reset below.
					if (key == "ServerEnvironment") {
						ServerEnvironment env = (ServerEnvironment)Enum.Parse(typeof(ServerEnvironment), value);
						if (env != ServerEnvironment.Live) {
							if (BuildInfo.ShouldShowDebug()) UnityEngine.Debug.LogWarning("Server-Environment changed. Refusing to load savegame. Reverting to defaults...");
							throw new Exception("Server-Environment changed.");
						}
					} else if (key == "InstallId") {
						this.InstallId = value;
					} else if (key == "PlayerId") {
						this.PlayerId = int.Parse(value);
					} else if (key == "RegisteredDeviceInfo") {
						this.RegisteredDeviceInfo = value;
					} else if (key == "Premium") {
						this.Premium = int.Parse (value);
					} else if (key == "Continues") {
						this.Continues = int.Parse (value);
					} else if (key == "Name") {
						this.Name = value;
					} else if (key == "MusicEnabled") {
						this.MusicEnabled = bool.Parse (value);
					} else if (key == "SoundsEnabled") {
						this.SoundsEnabled = bool.Parse (value);
					} else if (key == "PlayerControlType") {
						this.PlayerControlType = (PlayerTouchControlType)Enum.Parse(typeof(PlayerTouchControlType), value);
					} else if (key == "JoystickSensitivity") {
						this.PlayerJoystickSensitivity = float.Parse(value);
					} else if (key == "QualityLevel") {
						this.QualityLevel = int.Parse(value);
					} else if (key == "PushNotificationsEnabled") {
						this.PushNotificationsEnabled = bool.Parse(value);
					} else if (key == "BackendMightHaveOldSave") {
						this.BackendMightHaveOldSave = bool.Parse(value);
					} else if (key == "BestReachedOfflineScore") {
						this.BestReachedOfflineScore = int.Parse(value);
					} else if (key == "Running") {
						this.Running = bool.Parse(value);
					} else if (key == "IsAdvanced") {
						this.IsAdvanced = bool.Parse(value);
					} else if (key.StartsWith("Delivered")) {
						this.deliveredTransactions.Add(value);
					} else if (key.StartsWith("PendingIngamePurchaseLog")) {
						this.pendingIngamePurchaseLogs.Add(value);
					} else if (key.StartsWith("ProcessedClientMessages")) {
						this.processedClientMessages.Add(value);
					} else if (key == "Coupon") {
						this.coupon = Coupon.Parse(value);
					}
				} catch (Exception e) {
					if (BuildInfo.ShouldShowDebug()) UnityEngine.Debug.LogWarning(e);
					this.setDefaults();
					break;
				}
			}

			this.CleanPersistentState();

			if (this.OnChanged != null) {
				this.OnChanged(this, null);
			}

			return true;
		}
	}

	// Cleans away all input and output errors due to bugs in previous app versions.
	private void CleanPersistentState() {
		// Remove '&amp;' strings in purchase log upload queries.
		List<string> fixedStrings = new List<string>();
		foreach (string log in this.pendingIngamePurchaseLogs) {
			string test = log;
			// Repeats until nothing changes, so nested escapes such as "&amp;amp;" fall all the
			// way back to "&".
			while (true) {
				string newTest = test.Replace("&amp;", "&");
				if (newTest == test) {
					break;
				} else {
					test = newTest;
				}
			}
			fixedStrings.Add (test);
		}
		// Builds a new list and swaps it in rather than editing entries during the foreach, since
		// the list cannot change while it is enumerated.
		this.pendingIngamePurchaseLogs = fixedStrings;
	}

	/// <summary>
	/// Increments the change counter and replaces the cache. It writes the new file completely
	/// before removing the old one, so an interruption leaves a file that GetFullPersistentState
	/// can recover from.
	/// </summary>
	internal void SetFullPersistentState(Dictionary<string, string> state) {
		lock (this) {
			this.UnbackupedChangeCounter++;
			this.fullPersistentState = state;

			if (File.Exists (this.NewFilepath)) {
				File.Delete (this.NewFilepath);
			}

			using (MemoryStream ms = new MemoryStream()) {
				using(StreamWriter ssw = new StreamWriter(ms)) {
					string content = string.Empty;

					// A key or value containing a line break makes the file unreadable on load. A
					// key containing a tab is split at that tab when read back.
					foreach (string key in state.Keys) {
						ssw.WriteLine (key + (char)PersistentState.Seperator + state [key]);
						content += key + (char)PersistentState.Seperator + state [key];
					}

					ssw.WriteLine ("EOF");
					content += "EOF";
					ssw.WriteLine (MD5.MD5Core.GetHashString (content + PersistentState.SavegameSalt));
				}

				byte[] bytes = ms.ToArray ();

				Utils.CreateTextFile (this.NewFilepath, encrypt(Encoding.UTF8.GetString(bytes, 0, bytes.Length)));
				if (File.Exists(this.Filepath)) {
					File.Delete (this.Filepath);
				}
				Utils.MoveFile(this.NewFilepath, this.Filepath);
			}
		}
	}

	/// <summary>
	/// Snapshots every field into a new dictionary and saves it. Each list's entries are numbered
	/// from 0, so entries removed since the last save leave no gaps.
	/// </summary>
	internal void Persist() {
		lock (this) {
			Dictionary<string, string> state = new Dictionary<string, string>();
			// Always written as Live, the only value Retrieve accepts.
			state.Add("ServerEnvironment", ServerEnvironment.Live.ToString());
			state.Add("InstallId", this.InstallId);
			state.Add("PlayerId", this.PlayerId.ToString());
			state.Add("RegisteredDeviceInfo", this.RegisteredDeviceInfo);
			state.Add("Premium", this.Premium.ToString());
			state.Add("Continues", this.Continues.ToString());
			state.Add("Name", this.Name);
			state.Add("MusicEnabled", this.MusicEnabled.ToString());
			state.Add("SoundsEnabled", this.SoundsEnabled.ToString());
			state.Add("PlayerControlType", this.PlayerControlType.ToString());
			state.Add("JoystickSensitivity", this.PlayerJoystickSensitivity.ToString());
			state.Add("QualityLevel", this.QualityLevel.ToString());
			state.Add("PushNotificationsEnabled", this.PushNotificationsEnabled.ToString());
			state.Add("BackendMightHaveOldSave", this.BackendMightHaveOldSave.ToString());
			state.Add("BestReachedOfflineScore", this.BestReachedOfflineScore.ToString());
			state.Add("Running", this.Running.ToString());
			state.Add("IsAdvanced", this.IsAdvanced.ToString());

			if(this.coupon != null) {
				state.Add("Coupon", this.coupon.ToString());
			} else {
				// Stored as an empty string, so the Coupon key is always present.
				state.Add("Coupon", string.Empty);
			}

			var counter = 0;
			foreach (string transaction in this.deliveredTransactions) {
				state.Add("Delivered" + counter++, transaction);
			}

			counter = 0;
			foreach (string log in this.pendingIngamePurchaseLogs) {
				state.Add("PendingIngamePurchaseLog" + counter++, log);
			}

			counter = 0;
			foreach (string messageId in this.processedClientMessages) {
				state.Add("ProcessedClientMessages" + counter++, messageId);
			}

			this.SetFullPersistentState(state);

			if (this.OnChanged != null) {
				this.OnChanged(this, null);
			}
		}
	}

	/// <summary>
	/// The three parts from Crypt.Client are URL-escaped into a query-like string, and a format tag
	/// goes in d so that decrypt can choose the matching routine.
	/// </summary>
	private static string encrypt(string body) {
		string encBody, encKey, encIv;
		Crypt.Client.Encrypt(body, out encBody, out encKey, out encIv);

		return "a=" + WWW.EscapeURL(encBody) + "&b=" + WWW.EscapeURL(encKey) + "&c=" + WWW.EscapeURL(encIv) + "&d=" + WWW.EscapeURL("1.4");
	}

	/// <summary>
	/// A missing d tag or one starting with "1.1." selects an older Crypt client; every other tag,
	/// including the "1.4" that encrypt writes, goes to Crypt.Client.
	/// </summary>
	private static string decrypt(string encBody) {
		string validChars = "[a-zA-Z0-9/+=%]";
		Regex regex = new Regex ("a=(" + validChars + "*)&b=(" + validChars + "*)&c=(" + validChars + "*)(&d=(" + validChars + "*))?");
		Match match = regex.Match (encBody);	
		string encKey = WWW.UnEscapeURL(match.Groups [1].Value);
		string encIv = WWW.UnEscapeURL(match.Groups [2].Value);
		string encText = WWW.UnEscapeURL(match.Groups [3].Value);
		string cryptApiVersion = (match.Groups.Count > 5) ? WWW.UnEscapeURL(match.Groups [5].Value) : null;

		if (string.IsNullOrEmpty(cryptApiVersion)) { // no version info -> V1.0.0
			if(BuildInfo.ShouldShowDebug()) UnityEngine.Debug.Log("Safegame is V1.0 format.");
			return Crypt.Client1_0.Decrypt(encKey, encIv, encText);
		} else if (cryptApiVersion.StartsWith("1.1.")) { // 1.1 - 1.9 -> V1.1.x
			if(BuildInfo.ShouldShowDebug()) UnityEngine.Debug.Log("Safegame is V1.1 format.");
			return Crypt.Client1_1.Decrypt(encKey, encIv, encText);
		} else { // 2.0+
	        return Crypt.Client.Decrypt(encKey, encIv, encText);
		}
	}
}
