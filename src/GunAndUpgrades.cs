/*
 * Debug screen that holds the player at a fixed spot every frame. For each gun set it draws
 * buttons to lower, select or raise that gun's level, and every button press switches to that gun.
 */
using UnityEngine;

public sealed class GunAndUpgrades : MonoBehaviour {

	public Player Player;
	public GunSetConfiguration[] Guns;

	public Vector3 playerPos;

	void Start () {
		
	}

	/// <summary>
	/// LateUpdate runs after Update, so the fixed position (0, 6.8, 0) overrides any movement made
	/// this frame.
	/// </summary>
	void LateUpdate(){
		playerPos.x = 0.0f;
		playerPos.y = 6.8f;
		playerPos.z = 0.0f;
		Player.transform.position = playerPos;
	}

	void OnGUI () {

		Player player = global::Player.Instance;
		for (int i=0; i<player.gunSets.Length; i++) {
			GUILayout.BeginHorizontal ();
			if (GUILayout.Button ("-")) {
				// Levels stay within 0 to Levels-1. A press at either limit leaves the level
				// unchanged but still switches to that gun.
				if ((player.gunSetLevels [i] - 1) >= 0) {
					player.gunSetLevels [i]--;	
				}
				player.SwitchGun (i);
			}
			if (GUILayout.Button (player.gunSets[i].name + ": Level " + player.gunSetLevels [i])) {
				player.SwitchGun (i);
			}
			if (GUILayout.Button ("+")) {
				if ((player.gunSetLevels [i] + 1) < player.gunSets[i].Levels) {
					player.gunSetLevels [i]++;	
				}
				player.SwitchGun (i);
			}
			GUILayout.EndHorizontal ();
		}
	}
}
