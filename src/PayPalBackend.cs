/// <summary>
/// Callback signatures for the end of product loading and for a purchase result with error text.
/// </summary>
internal delegate void LoadProductsCompleteHandler(bool success);

internal delegate void OnPaymentPurchaseHandler(ProductDefinition product, string error);
