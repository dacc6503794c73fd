/*
 * Turns keyboard, joystick, mouse and touch input into ship movement, gun switches, gun-menu open
 * and close events, and consumable use for the Player on the same object. Start registers two
 * groups of handlers with InputManager, at PlayerControls and GunSelection priority, and OnDestroy
 * unregisters them. Update reads axes, moves the ship through Player.MoveClipped and throttles gun
 * switches. Touch handlers either set a target the ship eases toward or move the ship by the
 * finger's delta. Freeze stops movement and shows a cursor, and Unfreeze hides it.
 */
using UnityEngine;
using System;

public sealed class PlayerControls : MonoBehaviour
{
	/// <summary>
	/// In Direct mode the finger sets a target the ship moves toward at player.speed. In Joystick
	/// mode the ship moves by the finger's motion times joystickScale.
	/// </summary>
	public PlayerTouchControlType touchControlType;
	
	public LevelGUI newGUI;
	
	public float joystickScale = 1f;
	
	public event EventHandler CloseGunMenu;
	
	public event EventHandler OpenGunMenu;
	
	internal event OnGunSetSelectedHandler GunSelected;
	
	/// <summary>
	/// The world point the ship moves toward in Direct touch mode. OnEnable resets it to the
	/// current position so the ship does not jump.
	/// </summary>
	private Vector3 target;
	
	private Player player;
	
	/// <summary>
	/// The previous finger point on the z = 0 plane, used for Joystick deltas.
	/// </summary>
	private Vector3 lastMouseWorldPos;
	
	/// <summary>
	/// One slot each for buttons 0 to 2. It records a press so that mouse-up can tell whether the
	/// release followed a press seen here.
	/// </summary>
	private bool[] mouseState = new bool[3];
	
	private Vector3[] mouseDownPos = new Vector3[3];
	
	private bool touch0IsDown;

	/// <summary>
	/// Set by any touch press or drag and cleared when other input moves the ship noticeably. It
	/// gates moveTowardsTarget.
	/// </summary>
	private bool useTouchInput;

	private bool wasConsumableButtonDownLastFrame;

	/// <summary>
	/// When true, a touch release opens the menu only after a drag longer than 2% of the screen
	/// height.
	/// </summary>
	private bool onlySelectGunAfterDrag = false;
	
	/// <summary>
	/// Set when a mouse press opened the menu, so the release of that same click leaves it open.
	/// </summary>
	private bool dontCloseOnNextMouseUp = false;
	
	/// <summary>
	/// The queued gun index, or -1 when nothing is queued.
	/// </summary>
	private int nextGunSwitchIdx = -1;
	
	/// <summary>
	/// The earliest realtimeSinceStartup at which the next queued switch may apply.
	/// </summary>
	private float nextGunSwitchTime = 0f;
	
	/// <summary>
	/// Queried for the menu's open state, since this class keeps none of its own.
	/// </summary>
	public Func<bool> IsGunMenuOpenRetriever;
	
	private bool isFrozen;

	private void Start()
    {
		player = GetComponent<Player>();
		
		InputManager.Instance.RegisterMouseDownHandler(InputManagerPriority.PlayerControls, InputManager_Player_OnMouseDown);
		InputManager.Instance.RegisterMouseDragHandler(InputManagerPriority.PlayerControls, InputManager_Player_OnMouseDrag);
		InputManager.Instance.RegisterMouseUpHandler(InputManagerPriority.PlayerControls, InputManager_Player_OnMouseUp);
		
		InputManager.Instance.RegisterMouseDownHandler(InputManagerPriority.GunSelection, InputManager_GunSelection_OnMouseDown);
		InputManager.Instance.RegisterMouseUpHandler(InputManagerPriority.GunSelection, InputManager_GunSelection_OnMouseUp);
		InputManager.Instance.RegisterMouseDragHandler(InputManagerPriority.GunSelection, InputManager_GunSelection_OnMouseDrag);
    }
	
	private void OnDestroy()
	{
		if(InputManager.Instance != null) {
			InputManager.Instance.UnregisterMouseDownHandler(InputManagerPriority.PlayerControls);
			InputManager.Instance.UnregisterMouseDragHandler(InputManagerPriority.PlayerControls);
			InputManager.Instance.UnregisterMouseUpHandler(InputManagerPriority.PlayerControls);
			InputManager.Instance.UnregisterMouseDownHandler(InputManagerPriority.GunSelection);
			InputManager.Instance.UnregisterMouseUpHandler(InputManagerPriority.GunSelection);
			InputManager.Instance.UnregisterMouseDragHandler(InputManagerPriority.GunSelection);
		}
	}
	
	/// <summary>
	/// Starts the target at the current position, so Direct mode holds still until touched.
	/// </summary>
	private void OnEnable()
	{
		target = transform.position;
	}
	
	/// <summary>
	/// Menu selection by key or stick runs before the frozen check, so it still works while
	/// controls are frozen.
	/// </summary>
	private void Update()
	{
		if(InputManager.Instance.IsKeyboardPresent || InputManager.Instance.IsJoystickPresent) {
			if(GunSelected != null && CloseGunMenu != null && IsGunMenuOpenRetriever()) {
				// Later checks win: right or Gun 3 overrides up or Gun 1, which in turn overrides
				// left or Gun 2.
				int gunidx = -1;
				
				if(Input.GetAxis("Move X") + Input.GetAxis("Move X Joystick") < 0f || Input.GetAxis("Gun 2") > 0f) {
					gunidx = 1;
				}
				
				if(Input.GetAxis("Move Y") + Input.GetAxis("Move Y Joystick") > 0f || Input.GetAxis("Gun 1") > 0f) {
					gunidx = 0;
				}
				
				if(Input.GetAxis("Move X") + Input.GetAxis("Move X Joystick") > 0f || Input.GetAxis("Gun 3") > 0f) {
					gunidx = 2;
				}
				
				if(gunidx > -1) {
					GunSelected(gunidx);
					CloseGunMenu(this, null);
					return;
				}
			}
		}
		
		if(this.isFrozen) {
			return;
		}
		
		if(Input.GetAxis("Open Gun Menu") > 0f) {
			player.GunMenuOffset = Vector3.zero;
			OpenGunMenu(this, null);
		}
		
		// Gun keys only queue a switch, and the throttle at the end of Update applies it.
		if(Input.GetAxis("Gun 1") > 0f) {
			nextGunSwitchIdx = 0;
		}
		
		if(Input.GetAxis("Gun 2") > 0f) {
			nextGunSwitchIdx = 1;
		}
		
		if(Input.GetAxis("Gun 3") > 0f) {
			nextGunSwitchIdx = 2;
		}
		
		if(Input.GetAxis("Consumable") > 0f) {
			if(!wasConsumableButtonDownLastFrame) {
				// only execute first time
				player.ActivateConsumable();
			}
			
			wasConsumableButtonDownLastFrame = true;
		} else {
			wasConsumableButtonDownLastFrame = false;
		}
		
		if(useTouchInput && touchControlType == PlayerTouchControlType.Direct) {
			moveTowardsTarget();
		}
		
		// Keyboard and joystick scale with deltaTime for frame-rate independence, so a full key
		// press moves 40 / 60 ≈ 0.67 units per frame at 60 fps. Mouse axes already give per-frame
		// motion, so they use a fixed 0.2.
		float keyMoveScale = 40f * Time.deltaTime;
		float joystickMoveScale = 20f * Time.deltaTime;
		float mouseMoveScale = 0.2f;
		
		Vector3 keyMove = new Vector3(Input.GetAxis("Move X") * keyMoveScale
		                              + Input.GetAxis("Move X Mouse") * mouseMoveScale
		                              + Input.GetAxis("Move X Joystick") * joystickMoveScale,
																		Input.GetAxis("Move Y") * keyMoveScale
		                              + Input.GetAxis("Move Y Mouse") * mouseMoveScale
		                              + Input.GetAxis("Move Y Joystick") * joystickMoveScale,
		                              0f);

		// Turn off touch input if it is superceeded by other input.
		if(keyMove.sqrMagnitude > 0.03f) {
			// A squared length over 0.03 means a step longer than about 0.17 units.
			useTouchInput = false;
		}
		
		GetComponent<Player>().MoveClipped(keyMove);

		// Allows at most one switch per half second of real time, so slow motion does not slow the
		// throttle. A key pressed during the wait stays queued until the wait ends.
		if(nextGunSwitchIdx > -1 && Time.realtimeSinceStartup > nextGunSwitchTime) {
			if(this.GunSelected != null) {
				GunSelected(nextGunSwitchIdx);
			}
			
			nextGunSwitchIdx = -1;
			nextGunSwitchTime = Time.realtimeSinceStartup + 0.5f;
		}
    }
	
	/// <summary>
	/// Sets isFrozen, which makes Update return after menu selection and makes the touch handlers
	/// ignore input. It also shows the cursor.
	/// </summary>
	public void Freeze()
	{
		this.isFrozen = true;
		
		InputManager.Instance.SetupCursors(true, false);
		InputManager.Instance.ShowPreferredCursor();
	}
	
	public void Unfreeze()
	{
		this.isFrozen = false;
		InputManager.Instance.HideCursor();
	}
	
	/// <summary>
	/// Same capped step as the Player's autopilot, but clipped to the playfield.
	/// </summary>
	private void moveTowardsTarget()
	{
		Vector3 dist = target - transform.position;
		
		if(dist.magnitude > player.speed * Time.deltaTime) {
			dist = dist.normalized * player.speed * Time.deltaTime;
		}
		
		GetComponent<Player>().MoveClipped(dist);
	}
	
	/// <summary>
	/// Touch button 0 seeds the drag reference and, in Direct mode, the target. Touch button 1 or
	/// the right mouse button uses the consumable. The left mouse button opens the gun menu.
	/// </summary>
	private bool InputManager_Player_OnMouseDown(int button, Vector3 currentPos, InputDevice device)
	{
		if(this.isFrozen) {
			return false;
		}
		
		if(device == InputDevice.TouchScreen) {
			useTouchInput = true;
			
			if(button == 0) {
				touch0IsDown = true;
				
				Ray mouseRay = Camera.main.ScreenPointToRay(currentPos);
		        Vector3 mouseWorldPos = Utils.IntersectRayWithZPlane(mouseRay, 0f);

				lastMouseWorldPos = mouseWorldPos;
				
				if(touchControlType == PlayerTouchControlType.Direct) {
					target = mouseWorldPos - player.FingerRefOffset;
				}
			}
		 	else if(button == 1) {
				Player.Instance.ActivateConsumable();
			}
		}
		
		if(device == InputDevice.Mouse) {
			if(button == 1) {
				Player.Instance.ActivateConsumable();
			}
			
			if(button == 0) {
				OpenGunMenu(this, null);
			}
		}

		return true;
	}
	
	/// <summary>
	/// A drag that arrives without a press first seeds lastMouseWorldPos, so Joystick mode starts
	/// with a zero delta. For example, a 2-unit finger move with joystickScale 1.5 moves the ship 3
	/// units.
	/// </summary>
	private bool InputManager_Player_OnMouseDrag(int button, Vector3 startPos, Vector3 currentPos, InputDevice device)
	{
		if(this.isFrozen) {
			return false;
		}
		
		if(device == InputDevice.TouchScreen) {
			useTouchInput = true;
			
			if(button == 0) {
				Ray mouseRay = Camera.main.ScreenPointToRay(currentPos);
		        Vector3 mouseWorldPos = Utils.IntersectRayWithZPlane(mouseRay, 0f);
				
				if(!touch0IsDown) {
					lastMouseWorldPos = mouseWorldPos;
					touch0IsDown = true;
				}
				
				switch(touchControlType) {
				case PlayerTouchControlType.Direct:
					target = mouseWorldPos - player.FingerRefOffset;
					break;
				case PlayerTouchControlType.Joystick:
					player.MoveClipped((mouseWorldPos - lastMouseWorldPos) * joystickScale);
					break;
				}

				lastMouseWorldPos = mouseWorldPos;
			}
		}

		return true;
	}
	
	/// <summary>
	/// Clears the touch-down flag so the next drag reseeds its reference point.
	/// </summary>
	private bool InputManager_Player_OnMouseUp(int button, Vector3 currentPos, InputDevice device)
	{
		if(device == InputDevice.TouchScreen) {
			if(button == 0) {
				touch0IsDown = false;
			}
		}

		return true;
	}
	
	/// <summary>
	/// A touch press closes the menu, and onlySelectGunAfterDrag remembers that it was open, so
	/// lifting without dragging does not reopen it. A mouse press opens a closed menu and marks its
	/// own release to be ignored.
	/// </summary>
	private bool InputManager_GunSelection_OnMouseDown(int button, Vector3 currentPos, InputDevice device)
	{
		if(device == InputDevice.Joystick) {
			return false;
		}
		
		mouseState[button] = true;
		mouseDownPos[button] = currentPos;
		onlySelectGunAfterDrag = false;
		
		if(device == InputDevice.TouchScreen && button == 0) {
			if(IsGunMenuOpenRetriever()) {
				onlySelectGunAfterDrag = true;
			}
			
			CloseGunMenu(this, null);
		}
		
		if(device == InputDevice.Mouse && button == 0) {
			if(!IsGunMenuOpenRetriever()) {
				player.GunMenuOffset = Vector3.zero;
				OpenGunMenu(this, null);
				dontCloseOnNextMouseUp = true;
			} else {
				dontCloseOnNextMouseUp = false;
			}
		}

		return false;
	}
	
	/// <summary>
	/// A touch release opens the menu at the finger offset, unless the press had just closed it. In
	/// that case the drag must exceed 2% of the screen height, so a 1080-pixel screen needs more
	/// than 21.6 pixels. A mouse release closes the menu unless its press opened it.
	/// </summary>
	private bool InputManager_GunSelection_OnMouseUp(int button, Vector3 currentPos, InputDevice device)
	{
		if(device == InputDevice.Joystick) {
			return false;
		}
		
		bool wasDown = mouseState[button];
		float dragDistance = (currentPos - mouseDownPos[button]).magnitude;
		mouseState[button] = false;
		
		if(device == InputDevice.TouchScreen && button == 0 && wasDown) {
			if(!onlySelectGunAfterDrag || dragDistance > Screen.height * 0.02f) {
				if(!IsGunMenuOpenRetriever()) {
					player.GunMenuOffset = player.FingerRefOffset;
					OpenGunMenu(this, null);
				}
			}
		}
		
		if(device == InputDevice.Mouse && button == 0 && !dontCloseOnNextMouseUp) {
			CloseGunMenu(this, null);
		}
		
		dontCloseOnNextMouseUp = false;

		return false;
	}
	
	/// <summary>
	/// Any drag sets onlySelectGunAfterDrag, so its release reopens the menu only past the drag
	/// threshold. A touch drag on an open menu closes it.
	/// </summary>
	private bool InputManager_GunSelection_OnMouseDrag(int button, Vector3 startPos, Vector3 currentPos, InputDevice device)
	{
		if(device == InputDevice.Joystick) {
			return false;
		}
		
		mouseState[button] = true;
		mouseDownPos[button] = startPos;
		onlySelectGunAfterDrag = true;
		
		if(device == InputDevice.TouchScreen && button == 0 && IsGunMenuOpenRetriever()) {
			CloseGunMenu(this, null);
			return true;
		} else {
			return false;
		}
	}
}
