internal sealed class ProductDefinition
{
    int obfuscatedPremiumAmount;

    internal int ItemId;
    internal string ProductId;
    internal string Label;

    internal decimal Price;
    internal string Currency;
    internal int PremiumAmount
    {
        get { return Utils.Deobfuscate(obfuscatedPremiumAmount); }
        set { obfuscatedPremiumAmount = Utils.Obfuscate(value); }
    }

    public override string ToString()
    {
        return ItemId + " (" + ProductId + "): " + Label + " (" + PremiumAmount + ") - " + Price + " " + Currency;
    }
}
