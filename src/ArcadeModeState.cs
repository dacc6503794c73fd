/*
 * Phases of the arcade game mode, from drone selection through to the end.
 */
using UnityEngine;

internal enum ArcadeModeState {
  DroneSelection,
  Intro,
  Play,
  Continue,
  GunSelection,
  Outro,
  Shop,
  AskReallyQuit,
  GameOver,
  End,
}
