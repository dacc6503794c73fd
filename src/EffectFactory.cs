/*
 * Spawns effects through ObjectManager and tags each one with a running counter suffix. It can
 * also fill a spawned effect's LocalizeTextMeshes with one string per slot.
 */
using UnityEngine;

sealed class EffectFactory {
	private static int effectID = 0;

	internal static Effect SpawnEffect(Effect prototype, Vector3 pos)
	{
		return SpawnEffect(prototype, pos, Quaternion.identity);
	}

	internal static Effect SpawnEffect(Effect prototype, Vector3 pos, Quaternion rot)
	{
		Effect result = ObjectManager.SpawnEffect(prototype, pos, rot);
		result.name = result.name + "_" + effectID;
		effectID++;
		return result;
	}

	internal static Effect SpawnTextEffect(Effect prototype, Vector3 pos, string[] text)
	{
		Effect effect = SpawnEffect(prototype, pos);
		LocalizeTextMeshes tm = effect.GetComponent(typeof(LocalizeTextMeshes)) as LocalizeTextMeshes;
		// On failure the effect has already been spawned and stays in the scene; only the caller
		// gets null.
		if (tm == null) {
			Debug.LogWarning("Failed to spawn text effect: component LocalizeTextMeshes not found");
			return null;
		}
		for (int i = 0; i < text.Length; i++) {
			// String i goes to text slot i.
			tm.SetText(text[i], i);
		}
		return effect;
	}
}
