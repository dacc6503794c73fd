/*
 * A trigger whose on/off state follows one chosen condition: a watched lifetime object being
 * destroyed or pooled, explicit Activate/Deactivate calls, a target being enabled, or a target
 * playing. Start hooks the lifetime event or seeds the state, Update polls enabled and playing
 * targets each frame, and setState raises OnTriggerActivationChanged only when the state flips.
 * Readers use IsTriggerActivated, which applies invertOutput, while IsActivated only records the
 * last Activate or Deactivate call.
 */
using System;
using UnityEngine;

/// <summary>
/// Something that can be switched on and off from outside. TriggeredActivationController calls
/// these methods instead of toggling enabled.
/// </summary>
internal interface IActivatable {
  #region Properties

  bool IsActivated {
    get;
  }

  #endregion

  #region Methods

  void Activate();

  void Deactivate();

  #endregion
}

public sealed class Trigger : MonoBehaviour, IActivatable {
  #region Inspector data

  public TriggerActivationCondition activationCondition;

  /// <summary>
  /// Raw condition result before invertOutput is applied; it changes only through setState.
  /// </summary>
  private bool internalTriggerState;
  public LifetimeEvents lifetimeObject;
  public UnityEngine.Object target;
  public bool invertOutput;

  #endregion

  #region State

  public bool IsActivated {
    get;
    private set;
  }

  internal bool IsTriggerActivated {
    get { return this.invertOutput ? !this.internalTriggerState : this.internalTriggerState; }
  }

  #endregion

  #region Events

  internal event EventHandler OnTriggerActivationChanged;

  #endregion

  #region Unity lifecycle

  private void Start() {
    switch (this.activationCondition) {
      // Once the lifetime object is gone, the trigger stays on, since nothing here sets it back to
      // false.
      case TriggerActivationCondition.OnIfLifetimeObjectDestroyed:
        if (this.lifetimeObject != null) {
          this.lifetimeObject.OnDestroyOrPooledEvent += this.lifetimeObject_OnDestroyOrPooledEvent;
        }
        break;
      case TriggerActivationCondition.OnWhileActivated:
        // Applies any Activate or Deactivate call made before Start. A false value matches the
        // initial state, so no event fires then.
        this.setState(this.IsActivated);
        break;
    }
  }

  private void lifetimeObject_OnDestroyOrPooledEvent(object sender, EventArgs e) {
    this.setState(true);
  }

  private void Update() {
    switch (this.activationCondition) {
      case TriggerActivationCondition.OnWhileTargetEnabled:
        // Targets of other types are ignored, and the state stays as it was.
        if (this.target is MonoBehaviour) {
          this.setState((this.target as MonoBehaviour).enabled);
        } else if (this.target is GameObject) {
          this.setState((this.target as GameObject).activeInHierarchy);
        }
        break;
      case TriggerActivationCondition.OnWhilePlaying:
        if (this.target is ParticleSystem) {
          this.setState((this.target as ParticleSystem).isPlaying);
        } else if (this.target is Animation) {
          this.setState((this.target as Animation).isPlaying);
        } else if (this.target is AudioSource) {
          this.setState((this.target as AudioSource).isPlaying);
        }
        break;
    }
  }

  #endregion

  #region IActivatable

  public void Activate() {
    this.IsActivated = true;

    // For other conditions the call is only recorded in IsActivated.
    if (activationCondition == TriggerActivationCondition.OnWhileActivated) {
      this.setState(true);
    }
  }

  public void Deactivate() {
    this.IsActivated = false;

    if (activationCondition == TriggerActivationCondition.OnWhileActivated) {
      this.setState(false);
    }
  }

  #endregion

  #region Private

  private void setState(bool state) {
    // Skipping unchanged states keeps the per-frame polling in Update from raising an event every
    // frame.
    if (state == this.internalTriggerState) {
      return;
    }

    this.internalTriggerState = state;
    if (this.OnTriggerActivationChanged != null) {
      // Listeners get null event args and must read IsTriggerActivated themselves.
      this.OnTriggerActivationChanged(this, null);
    }
  }

  #endregion
}
