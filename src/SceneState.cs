/*
 * Base class for per-scene controllers: each one sets Instance in Awake, and AppStateHolder calls
 * OnLeavingScene before loading another scene.
 */
using UnityEngine;

public abstract class SceneState : MonoBehaviour
{
   internal static SceneState Instance { get; set; }

   internal virtual void OnLeavingScene()
   { }
}
