/*
 * Controller for the level scene. It registers itself as the current SceneState, sets up the
 * cursors, and applies the stored control type and joystick sensitivity to the player. It forwards
 * the game mode's end and retry events to AppStateHolder, which then loads the start screen or
 * reloads the level.
 */
using System;
using UnityEngine;

public sealed class LevelSceneState : SceneState
{
   public Player player;
   public GameMode gameMode;

   void Awake()
   {
      SceneState.Instance = this;
   }

   void Start()
   {
      InputManager.Instance.SetupCursors(false, true);
      InputManager.Instance.HideCursor();

      gameMode.OnEnded += gameMode_OnEnded;
      gameMode.OnRetry += gameMode_OnRetry;

      player.GetComponent<PlayerControls>().touchControlType = PersistentState.Instance.PlayerControlType;
      player.GetComponent<PlayerControls>().joystickScale = PersistentState.Instance.PlayerJoystickSensitivity;
   }

   private void gameMode_OnEnded(object sender, EventArgs e)
   {
      AppStateHolder.Instance.OnLevelEnded();
   }

   private void gameMode_OnRetry(object sender, EventArgs e)
   {
      AppStateHolder.Instance.OnLevelRetry();
   }
}
