/// <summary>
/// Declares trigger-condition and comparison-rule enums, plus a callback delegate that receives a
/// success flag and a receipt string.
/// </summary>
public enum TriggerActivationCondition
    {
        OnWhileActivated,
        OnWhileTargetEnabled,
        OnIfLifetimeObjectDestroyed,
        OnWhilePlaying
    }

public enum TriggeredActivationRule
    {
        IfMoreThan,
        IfLessThan,
        IfEqualTo
    }

delegate void ValidatePaymentCompleteHandler(bool success, string receipt);
