/*
 * Callback signatures for player events, player damage with the dealer, and gun set selection by
 * index.
 */
using UnityEngine;

internal delegate void PlayerEventHandler(Player player);
internal delegate void PlayerDamageEventHandler(Player player, float damage, GameObject dealer);

internal delegate void OnGunSetSelectedHandler(int idx);
