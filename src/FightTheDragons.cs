/*
 * Holds two largely separate pieces: RSA-plus-AES string encryption, and a singleton Unity
 * component that turns mouse, joystick, touch and keyboard input into prioritized button, drag and
 * key callbacks. Crypt.Initialize must run before the static Crypt instances are used; it reads
 * four key strings from splash image pixels and builds one public-only and three private-key Crypt
 * objects. Crypt.Encrypt and Crypt.Decrypt wrap a fresh AES key and IV with RSA and carry the text
 * under AES. InputManager polls devices each LateUpdate, keeps a virtual cursor position, and
 * routes button state changes through per-button pressed, drag and down-position arrays to
 * registered handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using static Backend;
using static Localization;
using static PersistentState;

/// <summary>
/// Wraps one RSA object held as a plain object, and reaches every RSA operation by reflection on
/// the runtime type of that object.
/// </summary>
internal sealed class ObfuscatedAsymmetricAlgorithm {
	internal object rsa;

	public ObfuscatedAsymmetricAlgorithm() {

	}

	internal static ObfuscatedAsymmetricAlgorithm Create() {
		ObfuscatedAsymmetricAlgorithm algorithm = new ObfuscatedAsymmetricAlgorithm();
		// The RSA instance comes from the static Create method reached through the named provider
		// type, called with the algorithm name "RSA".
		algorithm.rsa = Reflection.InvokeStaticMember(Type.GetType(
			"System.Security.Cryptography.RSACryptoServiceProvider, mscorlib"),
			"Create",
			new object[] {
				"RSA",
			});
		return algorithm;
	}

	/// <summary>
	/// Decodes the Base64 text and loads the resulting CSP key blob into the wrapped RSA object, so
	/// the blob decides whether a private key is present.
	/// </summary>
	internal void FromCspBlobBase64(String cspBlob, bool hasPrivateKey) {
		byte[] blob = Convert.FromBase64String(cspBlob);

		Reflection.InvokeMember(rsa.GetType(),
			"ImportCspBlob",
			rsa,
			new object[] {
				blob
			});
	}

	/// <summary>
	/// Copies only the public half of another instance's key, because ExportParameters is passed
	/// false; Crypt uses this to derive its encrypting key from the private one.
	/// </summary>
	internal void ImportPublicParameters(ObfuscatedAsymmetricAlgorithm from) {
		Reflection.InvokeMember(rsa.GetType(),
			"ImportParameters",
			rsa,
			new object[] {
				Reflection.InvokeMember(from.rsa.GetType(),
					"ExportParameters",
					from.rsa,
					new object[] {
						false
					})
			});
	}

	/// <summary>
	/// The false argument selects PKCS#1 v1.5 padding rather than OAEP, and Decrypt uses the same
	/// setting so the two match.
	/// </summary>
	internal object Encrypt(object data) {
		return Reflection.InvokeMember(rsa.GetType(),
			"Encrypt",
			rsa,
			new object[] {
				(byte[])data,
				false
			}) as byte[];
	}

	internal object Decrypt(object data) {
		return Reflection.InvokeMember(rsa.GetType(),
			"Decrypt",
			rsa,
			new object[] {
				(byte[])data,
				false
			}) as byte[];
	}
}

/// <summary>
/// Hybrid encryption: the RSA key pair protects a per-call AES key and IV, and AES carries the
/// message itself.
/// </summary>
internal sealed class Crypt {
	private ObfuscatedAsymmetricAlgorithm priv;
	private ObfuscatedAsymmetricAlgorithm pub;

	/// <summary>
	/// With a private key, the same blob feeds both halves: pub is derived from priv, so Encrypt
	/// and Decrypt on one instance form a matching pair. Without one, priv stays unset, and Decrypt
	/// needs an instance built with hasPriv true.
	/// </summary>
	private Crypt(String key, bool hasPriv) {
		if (hasPriv) {
			priv = ObfuscatedAsymmetricAlgorithm.Create();
			priv.FromCspBlobBase64(key, true);

			pub = ObfuscatedAsymmetricAlgorithm.Create();
			pub.ImportPublicParameters(priv);
		} else {
			pub = ObfuscatedAsymmetricAlgorithm.Create();
			pub.FromCspBlobBase64(key, false);
		}
	}

	internal static Crypt Client;
	internal static Crypt Client1_1;
	internal static Crypt Client1_0;
	internal static Crypt Server;

	internal static void Initialize() {
		String[] keys = new String[4];
		int j = 0;
		int i = 0;
		// Reverses the splash image's pixel bytes end to end, then reads the key strings from the
		// reversed buffer.
		byte[] pointer0 = Utils.GetPixelData(AppStateHolder.Instance.splashSmall);
		byte[] mem = new byte[pointer0.Length];

		for (int inverseI = 0; inverseI < pointer0.Length; inverseI++) {
			mem[pointer0.Length - inverseI - 1] = pointer0[inverseI];
		}
				

		// Reads four zero-terminated UTF-8 strings back to back. For example, with mem starting
		// "AB\0CDE\0", the first pass stops at i=2 and gives "AB" with j=3, and the second pass
		// gives "CDE" with j=7. Because i starts at 1, the first byte of each string is taken even
		// if it is zero.
		for (int k = 0; k < keys.Length; k++) {
			for (i = 1; mem[i + j] != 0; i++) ;
			keys[k] = System.Text.Encoding.UTF8.GetString(mem, j, i);
			// The next start is advanced by the string's character count plus the terminator,
			// which matches the byte count only while every key character is one byte in UTF-8.
			j += keys[k].Length + 1;
		}

		// The order of the strings fixes their roles: the first is public-only for Server, and the
		// rest are full key pairs for Client1_0, Client1_1 and Client.
		int key = 0;
		Server = new Crypt(keys[key++], false);
		Client1_0 = new Crypt(keys[key++], true);
		Client1_1 = new Crypt(keys[key++], true);
		Client = new Crypt(keys[key++], true);
	}

	/// <summary>
	/// Each call makes a new AES key and IV and returns three Base64 strings: the RSA-wrapped key,
	/// the RSA-wrapped IV and the AES ciphertext. Decrypt needs all three, passed back in the same
	/// roles.
	/// </summary>
	internal void Encrypt(String clearText, out String key, out String iv, out String code) {
		ObfuscatedAes2 aes = ObfuscatedAes2.Create();

		key = Convert.ToBase64String((byte[])pub.Encrypt(aes.ObfuscatedKey));
		iv = Convert.ToBase64String((byte[])pub.Encrypt(aes.ObfuscatedIV));
		using (ObfuscatedMemoryStream ms = new ObfuscatedMemoryStream()) {
			using (ObfuscatedCryptoStream cs = new ObfuscatedCryptoStream(ms, aes.ObfuscatedCreateEncryptor(), true)) {
				using (ObfuscatedStreamWriter sw = new ObfuscatedStreamWriter(cs)) {
					sw.Write(clearText);
				}
			}
			// The ciphertext is read only after the writer and crypto stream blocks have closed,
			// so their buffered output has reached ms.
			code = Convert.ToBase64String(ms.ToArray());
		}
	}

	internal String Decrypt(String key, String iv, String code) {
		ObfuscatedAes2 aes = ObfuscatedAes2.Create();

		aes.ObfuscatedKey = (byte[])priv.Decrypt(Convert.FromBase64String(key));
		aes.ObfuscatedIV = (byte[])priv.Decrypt(Convert.FromBase64String(iv));
		using (ObfuscatedMemoryStream ms = new ObfuscatedMemoryStream(Convert.FromBase64String(code))) {
			using (ObfuscatedCryptoStream cs = new ObfuscatedCryptoStream(ms, aes.ObfuscatedCreateDecryptor(), false)) {
				using (ObfuscatedStreamReader sr = new ObfuscatedStreamReader(cs)) {
					return sr.ReadToEnd();
				}
			}
		}
	}
}

/// <summary>
/// There is one live instance, reached through Instance, and the GUI registers at most one handler
/// per priority for each of down, up and drag.
/// </summary>
public sealed class InputManager : MonoBehaviour {
	internal delegate bool AnyButtonEventHandler(int button, Vector3 position, InputDevice device);
	internal delegate bool AnyDragEventHandler(int button, Vector3 startPos, Vector3 currentPos, InputDevice device);
	internal delegate void HardwareKeyboardEventHandler(string key);

	public GuiManager GuiManager;
	internal static InputManager Instance { get; private set; }

	// for states array
	internal const int SupportedMouseButtons = 3;
	/// <summary>
	/// Button slots 0 to 2 are shared by mouse buttons, the joystick's primary button (slot 0) and
	/// the first three touches, so these devices update the same pressed, drag and origin state.
	/// </summary>
	private bool[] pressedState = new bool[SupportedMouseButtons];
	private bool[] dragState = new bool[SupportedMouseButtons];
	private Vector3[] downPosition = new Vector3[SupportedMouseButtons];

	public bool IsMousePresent { get; private set; }
	public bool IsTouchPresent { get; private set; }
	public bool IsKeyboardPresent { get; private set; }
	public bool IsJoystickPresent { get; private set; }

	private bool EnableMouseHandling = true;

	private Vector3 mousePosition;

	public Vector3 MousePosition {
		get { return mousePosition; }
		set { mousePosition = value; }
	}

	private bool allowNativeMouseCursor;
	private bool allowSimulatedMouseCursor;
	private bool preferSimulatedOverNativeCursor;

	private bool shouldShowCursor;

	private Dictionary<InputManagerPriority, AnyButtonEventHandler> mouseDownHandlers;
	private Dictionary<InputManagerPriority, AnyButtonEventHandler> mouseUpHandlers;
	private Dictionary<InputManagerPriority, AnyDragEventHandler> mouseDragHandlers;

	internal event HardwareKeyboardEventHandler OnHardwareKey;

	private float lastMouseRealTime = 0;

	private void Awake() {
		if (Instance == null) {
			Instance = this;
		} else {
			UnityEngine.Debug.LogWarning("Second instance of InputManager will be destroyed. There can only be one instance of InputManager.");
			return;
		}

		mouseDownHandlers = new Dictionary<InputManagerPriority, AnyButtonEventHandler>();
		mouseUpHandlers = new Dictionary<InputManagerPriority, AnyButtonEventHandler>();
		mouseDragHandlers = new Dictionary<InputManagerPriority, AnyDragEventHandler>();
	}

	/// <summary>
	/// Awake leaves Instance pointing at the first component, so any later copy destroys its own
	/// game object here.
	/// </summary>
	private void Start() {
		if (Instance != this) {
			GameObject.DestroyImmediate(gameObject);
			return;
		}
		// Turning this off keeps Unity from also reporting touches as mouse buttons, which would
		// deliver them twice through the mouse and touch branches.
		UnityEngine.Input.simulateMouseWithTouches = false;

		refreshInputDevices();
		// The virtual cursor starts at the screen centre; integer division rounds odd sizes down.
		mousePosition = new Vector3(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2);
	}

	/// <summary>
	/// Each device check only refreshes the presence flags when activity arrives from a device not
	/// currently flagged present, so a device that appears mid-session turns on its handling.
	/// </summary>
	private void LateUpdate() {
		//check if native mouse was moved
		//this attempts to catch all physical mice
		if (UnityEngine.Mathf.Abs(UnityEngine.Input.GetAxis("Mouse X")) > 0f || UnityEngine.Mathf.Abs(UnityEngine.Input.GetAxis("Mouse Y")) > 0f) {
			onNativeMouseEvent();
		}

		//check if any joystick buttons were pressed
		if (UnityEngine.Mathf.Abs(UnityEngine.Input.GetAxis("Joystick X")) > 0f || UnityEngine.Mathf.Abs(UnityEngine.Input.GetAxis("Joystick Y")) > 0f) {
			onJoystickEvent();
		}

		//check if any touches are present
		if (UnityEngine.Input.touchCount > 0) {
			onTouchEvent();
		}

		//check if a keyboard key was pressed
		if (UnityEngine.Input.inputString.Length > 0) {
			onKeyboardEvent();
		}

		HandleMouse();

		//handle keyboard key press
		String chars = UnityEngine.Input.inputString;
		// Each typed character goes to OnHardwareKey as its own one-character string, in input
		// order.
		while (chars.Length > 0) {
			if (OnHardwareKey != null) {
				OnHardwareKey(chars.Substring(0, 1));
			}

			chars = chars.Substring(1);
		}

		if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Escape)) {
			AppStateHolder.Instance.OnEscapePressed();
		}
	}

	private void OnDestroy() {
		if (Instance == this) {
			Instance = null;
		}
	}

	internal void SetupCursors(bool allowNativeMouseCursor, bool allowSimulatedMouseCursor) {
	}

	internal void ShowPreferredCursor() {
	}

	internal void HideCursor() {
	}

	private void onNativeMouseEvent() {
		//have to make sure we're running this when input device is present
		//not application focused
		if (!IsMousePresent) {
			refreshInputDevices();
		}
	}

	private void onJoystickEvent() {
		//have to make sure we're running this when input device is present
		//not application focused
		if (!IsJoystickPresent) {
			refreshInputDevices();
		}
	}

	private void onTouchEvent() {
		//have to make sure we're running this when input device is present
		//not application focused
		if (!IsTouchPresent) {
			refreshInputDevices();
		}
	}

	private void onKeyboardEvent() {
		//have to make sure we're running this when input device is present
		//not application focused
		if (!IsKeyboardPresent) {
			refreshInputDevices();
		}
	}

	/// <summary>
	/// Touch, mouse and keyboard presence come from the native plugin; joystick presence is true
	/// when Unity lists at least one joystick name.
	/// </summary>
	private void refreshInputDevices() {
		bool touchPresent;
		bool mousePresent;
		bool keyboardPresent;

		UnityPlugin.Instance.GetInputDevices(out touchPresent, out mousePresent, out keyboardPresent);

		IsTouchPresent = touchPresent;
		IsKeyboardPresent = keyboardPresent;
		IsMousePresent = mousePresent;
		IsJoystickPresent = UnityEngine.Input.GetJoystickNames().Length > 0;
	}

	internal void DisableMouse(bool disable) {
		EnableMouseHandling = !disable;
	}

	// Registering on-mouse-press handlers with priorities

	internal void RegisterMouseDownHandler(InputManagerPriority priority, AnyButtonEventHandler handler) {
		// Registering at a priority that is already taken replaces the earlier handler.
		mouseDownHandlers[priority] = handler;
	}

	internal void RegisterMouseUpHandler(InputManagerPriority priority, AnyButtonEventHandler handler) {
		mouseUpHandlers[priority] = handler;
	}

	internal void RegisterMouseDragHandler(InputManagerPriority priority, AnyDragEventHandler handler) {
		mouseDragHandlers[priority] = handler;
	}

	internal void UnregisterMouseDownHandler(InputManagerPriority priority) {
		mouseDownHandlers.Remove(priority);
	}

	internal void UnregisterMouseUpHandler(InputManagerPriority priority) {
		mouseUpHandlers.Remove(priority);
	}

	internal void UnregisterMouseDragHandler(InputManagerPriority priority) {
		mouseDragHandlers.Remove(priority);
	}

	private void onAnyInputDown(int m, Vector3 pos, InputDevice device) {
		pressedState[m] = true;
		dragState[m] = false;
		downPosition[m] = pos;
		raiseOnMouseDown(m, pos, device);
	}

	private void onAnyInputUp(int m, Vector3 pos, InputDevice device) {
		pressedState[m] = false;
		dragState[m] = false;
		raiseOnMouseUp(m, pos, device);
	}

	// check for drag only when button is still held
	private void onAnyInputHold(int m, Vector3 pos, InputDevice device) {
		// already a drag OR it is a drag
		if (dragState[m] || (pos - downPosition[m]).magnitude > 1.1f) {
			// A hold becomes a drag once the pointer moves more than 1.1 pixels from its down
			// position. From a down at (100,100), (101,100) is not a drag but (102,100) is. Once
			// set, the drag state lasts until the next down or up.
			dragState[m] = true;
			raiseOnMouseDrag(m, downPosition[m], pos, device);
		}
	}

	/// <summary>
	/// Moves the virtual cursor, then turns each device's button changes into down, up or hold
	/// events, in the order mouse, joystick, touch.
	/// </summary>
	private void HandleMouse() {
		// make sure to always compute this, because inputs might override it (keyboard/mouse/joystick/etc)
		float eventDeltaTime = UnityEngine.Time.realtimeSinceStartup - lastMouseRealTime;

		// The timestamp still advances while disabled, so the first enabled frame does not see a
		// large delta time.
		if (!EnableMouseHandling) {
			lastMouseRealTime = UnityEngine.Time.realtimeSinceStartup;
			return;
		}

		if (IsMousePresent) {
			// get mouse delta first
			Vector3 deltaOffset = new Vector3(UnityEngine.Input.GetAxis("Mouse X"), UnityEngine.Input.GetAxis("Mouse Y"), 0);
			// then multiply it by some sensitivity value, close by eye..
			float speedMultiplier = 1.2f;
			float sensitivityFix = 0.0005f;
			// The speed boost scales with pointer speed and is clamped to between 1 and 4. A delta
			// of 10 over 0.001 s gives 5, clamped to 4, so the delta is multiplied by 4.8; the
			// same delta over 0.016 s gives 0.3125, raised to 1, for a factor of 1.2.
			float ppsScale = UnityEngine.Mathf.Min(
				UnityEngine.Mathf.Max(1, sensitivityFix * deltaOffset.magnitude / eventDeltaTime),
			4);
			deltaOffset *= speedMultiplier * ppsScale;

			// finally, update the position
			mousePosition.x = UnityEngine.Mathf.Max(UnityEngine.Mathf.Min(mousePosition.x + deltaOffset.x, UnityEngine.Screen.width - 1), 0f);
			mousePosition.y = UnityEngine.Mathf.Max(UnityEngine.Mathf.Min(mousePosition.y + deltaOffset.y, UnityEngine.Screen.height - 1), 0f);
		}

		if (IsJoystickPresent) {
			// do joystick
			float moveAmountPerSecondPercent = 1;

			// A full axis deflection moves the cursor one screen width per second. For example, a
			// width of 1920 and a delta time of 0.02 s give a step of 38.4 pixels.
			float moveAmount = UnityEngine.Screen.width * eventDeltaTime * moveAmountPerSecondPercent;
			mousePosition.x = UnityEngine.Mathf.Max(UnityEngine.Mathf.Min(mousePosition.x + UnityEngine.Input.GetAxis("Joystick X") * moveAmount, UnityEngine.Screen.width - 1), 0f);
			mousePosition.y = UnityEngine.Mathf.Max(UnityEngine.Mathf.Min(mousePosition.y + UnityEngine.Input.GetAxis("Joystick Y") * moveAmount, UnityEngine.Screen.height - 1), 0f);
		}

		if (IsMousePresent) {
			// check regular mouse buttons
			for (int m = 0; m < SupportedMouseButtons; m++) {
				// Down and up take precedence; a hold is only checked on frames where the button
				// is still held from an earlier down.
				if (UnityEngine.Input.GetMouseButtonDown(m)) {
					onAnyInputDown(m, getCursorPosition(), InputDevice.Mouse);
				} else if (UnityEngine.Input.GetMouseButtonUp(m)) {
					onAnyInputUp(m, getCursorPosition(), InputDevice.Mouse);
				} else if (pressedState[m]) {
					onAnyInputHold(m, getCursorPosition(), InputDevice.Mouse);
				}
			}
		}

		if (IsJoystickPresent) {
			//only left-mouse button, tap(all) joystick buttons to trigger
			if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.JoystickButton0) ||
				UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Joystick1Button0) ||
				UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Joystick2Button0) ||
				UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Joystick3Button0) ||
				UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Joystick4Button0)) {

				// Button 0 on any of the listed joysticks acts as the primary mouse button at the
				// virtual cursor position.
				onAnyInputDown(0, MousePosition, InputDevice.Joystick);
			} else if (UnityEngine.Input.GetKeyUp(UnityEngine.KeyCode.JoystickButton0) ||
				UnityEngine.Input.GetKeyUp(UnityEngine.KeyCode.Joystick1Button0) ||
				UnityEngine.Input.GetKeyUp(UnityEngine.KeyCode.Joystick2Button0) ||
				UnityEngine.Input.GetKeyUp(UnityEngine.KeyCode.Joystick3Button0) ||
				UnityEngine.Input.GetKeyUp(UnityEngine.KeyCode.Joystick4Button0)) {

				onAnyInputUp(0, MousePosition, InputDevice.Joystick);
			} else if (pressedState[0]) {
				onAnyInputHold(0, MousePosition, InputDevice.Joystick);
			}
		}

		if (IsTouchPresent) {
			// check touches
			for (int m = 0; m < SupportedMouseButtons; m++) {
				// Touch index m maps straight to button slot m. Stationary touches raise nothing,
				// and touches beyond the third are ignored.
				if (m < UnityEngine.Input.touchCount) {
					Touch touch = UnityEngine.Input.touches[m];

					if (touch.phase == TouchPhase.Began) {
						onAnyInputDown(m, touch.position, InputDevice.TouchScreen);
					} else if (touch.phase == TouchPhase.Moved) {
						onAnyInputHold(m, touch.position, InputDevice.TouchScreen);
					} else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
						onAnyInputUp(m, touch.position, InputDevice.TouchScreen);
					}
				}
			}
		}

		lastMouseRealTime = UnityEngine.Time.realtimeSinceStartup;
	}

	// raise handler for on mouse down below minimum allowed priority
	private void raiseOnMouseDown(int button, Vector3 pos, InputDevice device) {
		// Handlers run from priority 0 upward, and the first one that returns true consumes the
		// event so lower priorities never see it.
		for (int p = 0; p < 3; p++) {
			if (mouseDownHandlers.ContainsKey((InputManagerPriority)p) && mouseDownHandlers[(InputManagerPriority)p](button, pos, device)) {
				break;
			}
		}
	}

	// raise handler for on mouse up below minimum allowed priority
	private void raiseOnMouseUp(int button, Vector3 pos, InputDevice device) {
		for (int p = 0; p < 3; p++) {
			if (mouseUpHandlers.ContainsKey((InputManagerPriority)p) && mouseUpHandlers[(InputManagerPriority)p](button, pos, device)) {
				break;
			}
		}
	}

	// raise handler for on mouse drag below minimum allowed priority
	private void raiseOnMouseDrag(int button, Vector3 startPos, Vector3 currentPos, InputDevice device) {
		for (int p = 0; p < 3; p++) {
			if (mouseDragHandlers.ContainsKey((InputManagerPriority)p) && mouseDragHandlers[(InputManagerPriority)p](button, startPos, currentPos, device)) {
				break;
			}
		}
	}

	// check if the cursor is currently always locked at the same position
	private Vector3 getCursorPosition() {
		// When the cursor is locked, Unity's own pointer does not move, so the virtual position
		// built from the axis deltas is used instead.
		if (Cursor.lockState == CursorLockMode.Locked) {
			return mousePosition;
		} else {
			return UnityEngine.Input.mousePosition;
		}
	}
}
