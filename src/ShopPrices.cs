using UnityEngine;

internal static class ShopPrices
{
	internal const int FreeDronesCount = 1;
	
	internal static int ContinuePrice {
		get { return Utils.Deobfuscate(-1654949725); }
	}
	
	internal static int DronePrice {
		get { return Utils.Deobfuscate(-1654949245); }
	}
}
