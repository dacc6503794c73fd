/*
 * Switches a set of behaviours and game objects on and off in a repeating cycle. Start switches
 * everything off at once and schedules the first activation after StartDelay. After that, each
 * switch schedules the next from ActiveSeconds or InactiveSeconds. Behaviours that implement
 * IActivatable get Activate or Deactivate calls; other behaviours are enabled or disabled.
 * Listeners are told of each switch before the targets change.
 */
using UnityEngine;
using System;
using System.Collections.Generic;



/// <summary>
/// controls activation of components (such as attacks) after a waiting period.
/// it alternates between activating and deactivating.
/// 
/// </summary>
public sealed class TimedActivationController : MonoBehaviour {

	// numbers in seconds
	public float StartDelay;
	
	public float ActiveSeconds;
	public float InactiveSeconds;
	
	/// <summary>
	/// The game time at which the next switch is due.
	/// </summary>
	private float activationSwitchTime;

	internal event EventHandler OnBecameActive;
	internal event EventHandler OnBecameInactive;

	internal bool IsActivating { get; private set; }

	public List<MonoBehaviour> behaviours;
	public List<GameObject> gameObjects;

	void Start () 
	{
		// The inactive interval set here is replaced on the next line by the start delay.
		deactivate ();
		activationSwitchTime = Time.time + StartDelay;
	}

	void Update () 
	{
		updateActiveState ();
	}
	
	private void updateActiveState()
	{
		// If either duration is zero or negative, nothing switches again and the targets stay off
		// after Start.
		if (ActiveSeconds > 0 && InactiveSeconds > 0 && Time.time >= activationSwitchTime) 
		{
			// For example, with ActiveSeconds 2 and InactiveSeconds 3, the targets are on for 2
			// seconds, then off for 3, and so on.
			if (!IsActivating)
                activate ();
            else 
				deactivate ();
		}
	}

	private void activate()
	{
		IsActivating = true;
		activationSwitchTime = Time.time + ActiveSeconds;

		if (OnBecameActive != null)
			OnBecameActive (this, null);

		foreach (MonoBehaviour behaviour in behaviours)
		{
			// IActivatable targets keep their enabled state; only their own methods are called.
			if (behaviour is IActivatable)
				(behaviour as IActivatable).Activate ();
            else
                behaviour.enabled = true;
		}
		
		foreach (GameObject obj in gameObjects)
		{
			obj.SetActive(true);
		}
	}
	
	private void deactivate()
	{
		IsActivating = false;
		activationSwitchTime = Time.time + InactiveSeconds;

		if (OnBecameInactive != null)
			OnBecameInactive (this, null);
			
		foreach (MonoBehaviour behaviour in behaviours)
		{
			if (behaviour is IActivatable)
				(behaviour as IActivatable).Deactivate ();
            else
                behaviour.enabled = false;
		}
		
		foreach (GameObject obj in gameObjects)
		{
			obj.SetActive(false);
		}
	}
}
