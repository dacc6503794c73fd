/*
 * Phases of the prototype game mode, from uninitialized through play to ended.
 */
using UnityEngine;

internal enum PrototypeGameModeState {
  Uninitialized,
  Intro,
  Play,
  WaitForClearScreen,
  Outro,
  Ended,
}
