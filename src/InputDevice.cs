/// <summary>
/// Input device kinds and input handler priorities; Count follows the three real priorities.
/// </summary>
internal enum InputDevice {
  TouchScreen,
  Mouse,
  Joystick,
}

internal enum InputManagerPriority {
  Gui,
  GunSelection,
  PlayerControls,
  Count,
}
