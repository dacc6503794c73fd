using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A "table" of spawn scheduling information sorted by object type.
/// </summary>
internal sealed class ArcadeSpawnTable {

	/// <summary>
	/// Keyed by object type, as the summary describes.
	/// </summary>
	internal Dictionary<int, Scenery[]> sceneryPools = new Dictionary<int, Scenery[]>();

	/// <summary>
	/// Starts empty rather than null, so it can be iterated without a check.
	/// </summary>
	internal WaveConfiguration[] waveConfigPool = new WaveConfiguration[0];

	internal Texture2D background;

	internal TiledScenery tiledScenery;
}
