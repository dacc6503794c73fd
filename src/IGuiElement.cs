/*
 * GUI state enums for the level and start screens, plus callback signatures for screen changes,
 * visibility events and text placeholder replacement.
 */
using UnityEngine;

internal enum LevelGuiState {
  Off,
  Level,
}

internal enum StartScreenGuiState {
  Off,
  Level,
  Shop,
}

public delegate void PlatformScreenChanged();

internal delegate void OnVisibilityEventHandler(bool inFirstFrame);

internal delegate string TextGuiContentPlaceholderReplacer(GuiElement element, string origText);
