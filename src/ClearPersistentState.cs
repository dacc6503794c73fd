using UnityEngine;
using System.IO;

/**
 * This behaviour clears the game's persistent state file on execution.
 * This behaviour has to be contained in the title scene only to ensure a 
 * state reset anywhere in the game. 
 **/
public sealed class ClearPersistentState: MonoBehaviour 
{
    /// <summary>
    /// Use this for initialization.
    /// </summary>
	void Start () 
	{
		// File.Delete does not throw when the file is missing, so running this on every title load
		// is fine.
		File.Delete(PersistentState.Instance.Filepath);
	}
}
