/*
 * Flag sets and enums for movement rules, roll behaviour and initializer steps, plus the delegate
 * that applies a movement configuration to an owner object with four scale factors.
 */
using UnityEngine;

internal delegate void MovementConfigurationInitializer(MovementConfiguration config, GameObject owner,
                                                      Vector4 scales);

[System.Flags]
public enum MovementRules {
  /// <summary>
  /// Each rule takes its own bit, so a single value can combine several rules.
  /// </summary>
  HasVelocityHeadOn = 1 << 0,
  HasThrustHeadOn = 1 << 1,
  NoDrift = 1 << 2,
  TurnHeadToTarget = 1 << 3,
  HasVelocityWorld = 1 << 4,
  HasThrustWorld = 1 << 5,
  WanderToReachableLocation = 1 << 6
}

public enum MovementBehaviorRollMode {
  ByTurnSpeed,
  ByStrafeSpeed,
}

[System.Flags]
public enum MovementConfigurationInitializers {
  None = 0,
  AddGunVelocity = 1 << 0,
  StartThrusterEffect = 1 << 1,
  StopThrusterEffect = 1 << 2,
  BreakOver2secs = 1 << 3,
}
