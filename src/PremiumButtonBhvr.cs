/*
 * A ButtonBehaviour that shows the disabled look whenever the backend is offline or has no
 * products. It re-checks at start and whenever either backend event fires, and dispose removes
 * both subscriptions.
 */
using UnityEngine;


internal sealed class PremiumButtonBhvr : ButtonBehaviour {
    public PremiumButtonBhvr(GuiElement element) : base(element) {
        Backend.OnConnectivityChanged += Backend_OnConnectivityChanged;
        Backend.OnProductsLoaded += Backend_OnProductsLoaded;
    }

    protected override void dispose() {
        Backend.OnProductsLoaded -= Backend_OnProductsLoaded;
        Backend.OnConnectivityChanged -= Backend_OnConnectivityChanged;

        base.dispose();
    }

    internal override void OnStart() {
        base.OnStart();
        refreshState();
    }

    private void refreshState() {
        // Being disabled here only changes the texture through the base class; clicks are still
        // raised.
        Disabled = !Backend.IsConnected || !Backend.HasProducts;
    }

    private void Backend_OnProductsLoaded(bool success) {
        refreshState();
    }

    private void Backend_OnConnectivityChanged(bool hasConnectivity) {
        refreshState();
    }
}
