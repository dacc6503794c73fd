/*
 * Counts how many of its triggers are on and compares that count with comparator under the chosen
 * rule, to decide whether a set of behaviours and game objects should be on or off. Start caches
 * each trigger's state, subscribes to its change event and forces a first apply; each later change
 * updates the cached entry and evaluates again. Activation raises OnBecameActive, calls Activate
 * on IActivatable behaviours or enables the others, then activates the game objects. Deactivation
 * follows the same order in reverse sense.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class TriggeredActivationController : MonoBehaviour {
  #region Inspector data

  public List<Trigger> triggers;

  public List<MonoBehaviour> behaviours;

  public List<GameObject> gameObjects;

  public TriggeredActivationRule activationRule;
  public int comparator;

  #endregion

  #region State

  /// <summary>
  /// Cached IsTriggerActivated value for each trigger, at the same index as in triggers.
  /// </summary>
  private bool[] triggerStates;

  internal bool IsActivating {
    get;
    private set;
  }

  #endregion

  #region Events

  internal event EventHandler OnBecameActive;
  internal event EventHandler OnBecameInactive;

  #endregion

  #region Unity lifecycle

  private void Start() {
    this.triggerStates = new bool[this.triggers.Count];
    for (int i = 0; i < this.triggers.Count; i++) {
      this.triggers[i].OnTriggerActivationChanged += this.trigger_OnTriggerActivationChanged;
      this.triggerStates[i] = this.triggers[i].IsTriggerActivated;
    }

    this.refreshActivation(true);
  }

  private void OnDestroy() {
    for (int i = 0; i < this.triggers.Count; i++) {
      this.triggers[i].OnTriggerActivationChanged -= this.trigger_OnTriggerActivationChanged;
    }
  }

  #endregion

  #region Private

  private void trigger_OnTriggerActivationChanged(object sender, EventArgs e) {
    // IndexOf returns the first matching entry, so a trigger listed twice only ever updates that
    // first slot.
    this.triggerStates[this.triggers.IndexOf(sender as Trigger)] = (sender as Trigger).IsTriggerActivated;

    this.refreshActivation(false);
  }

  private void refreshActivation(bool forceUpdate) {
    var totalTriggersActivated = 0;
    for (var i = 0; i < this.triggerStates.Length; i++) {
      if (this.triggerStates[i]) {
        ++totalTriggersActivated;
      }
    }

    // A rule not handled below keeps the current activation.
    var wantsToActivate = this.IsActivating;
    switch (this.activationRule) {
      case TriggeredActivationRule.IfMoreThan:
        // Example with 3 triggers on and comparator 2: IfMoreThan activates, while IfLessThan and
        // IfEqualTo do not.
        wantsToActivate = (totalTriggersActivated > this.comparator);
        break;
      case TriggeredActivationRule.IfLessThan:
        wantsToActivate = (totalTriggersActivated < this.comparator);
        break;
      case TriggeredActivationRule.IfEqualTo:
        wantsToActivate = (totalTriggersActivated == this.comparator);
        break;
    }

    if (forceUpdate) {
      // Setting IsActivating to the opposite value makes setActivation see a change. As a result,
      // Start always applies the computed state to every target, even when it matches the default.
      this.IsActivating = !wantsToActivate;
    }

    this.setActivation(wantsToActivate);
  }

  private void setActivation(bool shouldBeActivating) {
    // Only real transitions do work, so repeated events with the same outcome do not toggle
    // targets again.
    if (shouldBeActivating == this.IsActivating) {
      return;
    }

    if (shouldBeActivating) {
        this.activate();
    } else {
        this.deactivate();
    }
  }

  private void activate() {
    this.IsActivating = true;

    // Listeners run before any behaviour or game object is switched.
    if (this.OnBecameActive != null) {
      this.OnBecameActive(this, null);
    }

    foreach (var behaviour in this.behaviours) {
      if (behaviour is IActivatable) {
        (behaviour as IActivatable).Activate();
      } else {
        behaviour.enabled = true;
      }
    }

    foreach (var gameObject in this.gameObjects) {
      gameObject.SetActive(true);
    }
  }

  private void deactivate() {
    this.IsActivating = false;

    if (this.OnBecameInactive != null) {
      this.OnBecameInactive(this, null);
    }

    foreach (var behaviour in this.behaviours) {
      if (behaviour is IActivatable) {
        (behaviour as IActivatable).Deactivate();
      } else {
        behaviour.enabled = false;
      }
    }

    foreach (var gameObject in this.gameObjects) {
      gameObject.SetActive(false);
    }
  }

  #endregion
}
