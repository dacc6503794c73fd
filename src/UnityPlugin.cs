/*
 * Platform plugin reached through a singleton set in Awake. Device data comes from Unity:
 * LoadDeviceIdentifiers gathers identifiers into a dictionary, and the platform name and input
 * devices are derived from Application.platform. The payment, product and push notification calls
 * return fixed results without doing any work, and GetDeviceLocale returns en_US.
 */
using System.Collections.Generic;
using UnityEngine;

internal delegate void OnProductInformationReceivedHandler(string productId, string price, string currency, string title, string description);

internal delegate void OnPurchaseCompletedHandler(string transaction, string productIdNumbered, string receipt, string comparableTransaction);

internal delegate void OnPurchaseFailedHandler(string transaction, string errorCode);

internal delegate void OnPushNotificationReceivedHandler(string message);

internal delegate void OnPushNotificationTokenChangedHandler(string token);

public sealed class UnityPlugin : MonoBehaviour {
  #region Singleton access

  internal static UnityPlugin Instance {
    get;
    private set;
  }

  private void Awake() {
    // The first instance to wake becomes the singleton. Later instances keep running but cannot be
    // reached through Instance.
    if (Instance != null) {
      return;
    }

    Instance = this;
  }

  #endregion

  #region Types

  /// <summary>
  /// Fail is -1, so Success is 0 and SuccessDontRepeat is 1.
  /// </summary>
  internal enum Result {
    Fail = -1,
    Success,
    SuccessDontRepeat,
  }

  #endregion

  #region Public API

  internal Dictionary<string, string> DeviceIdentifiers;

  /// <summary>
  /// Replaces any earlier dictionary, so DeviceIdentifiers stays null until this is called. Keys
  /// and values are paired by index, and a repeated key keeps its last value.
  /// </summary>
  internal void LoadDeviceIdentifiers() {
    this.DeviceIdentifiers = new Dictionary<string, string>();
    string[] identifierKeys, identifierValues;

    this.getDeviceIdentifiers(out identifierKeys, out identifierValues);
    for (int i = 0; i < identifierKeys.Length; i++) {
      this.DeviceIdentifiers[identifierKeys[i]] = identifierValues[i];
    }
  }

  internal string GetDeviceModel() {
    return this.getDeviceModel();
  }

	internal string GetPlatform() {
		// Only Android and iPhone get their own names; both editors and every other platform
		// report windows.
		switch (Application.platform) {
			case RuntimePlatform.Android:
				return "android";
			case RuntimePlatform.IPhonePlayer:
				return "ios";
			case RuntimePlatform.OSXEditor:
				return "windows";
			case RuntimePlatform.WindowsEditor:
				return "windows";
			default:
				return "windows";
		}
	}

  internal bool InitializePlugin() {
    // Reports success without doing any setup.
    return true;
  }

  internal bool InitializePayment() {
    return true;
  }

  internal void InitializePushNotifications() {
  }

  internal bool RequestProductInformationForIds(string[] productIds) {
    // Returns false without requesting anything.
    return false;
  }

  internal bool PurchaseProduct(string productId) {
    return false;
  }

  internal void ConsumeProduct(string transaction, string productId, string receipt) {
  }

  /* Platform specific implementations */

  private void getDeviceIdentifiers(out string[] keys, out string[] values) {
    // Produces exactly one pair: the key unityId with SystemInfo.deviceUniqueIdentifier as its
    // value.
    keys = new string[1];
    values = new string[1];
    keys[0] = "unityId";
    values[0] = SystemInfo.deviceUniqueIdentifier;
  }

  private string getPlatform() {
    return this.GetPlatform();
  }

  private string getDeviceModel() {
    return SystemInfo.deviceModel;
  }

  internal string GetDeviceLocale() {
    return "en_US";
  }

  internal void GetInputDevices(out bool hasTouch, out bool hasMouse, out bool hasKeyboard) {
    // Android, iPhone and any unlisted platform report touch only; the macOS and Windows editors
    // report mouse and keyboard.
    switch (Application.platform) {
    case RuntimePlatform.Android:
      hasTouch = true;
      hasMouse = false;
      hasKeyboard = false;
      break;
    case RuntimePlatform.IPhonePlayer:
      hasTouch = true;
      hasMouse = false;
      hasKeyboard = false;
      break;
    case RuntimePlatform.OSXEditor:
      hasTouch = false;
      hasMouse = true;
      hasKeyboard = true;
      break;
    case RuntimePlatform.WindowsEditor:
      hasTouch = false;
      hasMouse = true;
      hasKeyboard = true;
      break;
    default:
      hasTouch = true;
      hasMouse = false;
      hasKeyboard = false;
      break;
    }
  }

  #endregion
}
