// Stand-in for Unibill (in-app billing): Unibiller, UnibillState and PurchasableItem, as Store calls them.
// Initialise reports SUCCESS; every purchase the game starts answers unpaid (onPurchaseFailed), since no
// store is reached. Only a test's own call, Unibiller.CompletePurchaseForTest (internal, visible to the
// test assembly alone), makes a purchase complete. Item names come from Resources/unibillInventory.json.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.Json;

[assembly: InternalsVisibleTo("FruitBump.Tests")]

public enum UnibillState { SUCCESS, SUCCESS_WITH_ERRORS, CRITICAL_ERROR }

public class PurchasableItem
{
    public PurchasableItem(string id, string name) { Id = id; this.name = name; }
    public string Id { get; private set; }
    public string name { get; private set; }
}

public static class Unibiller
{
    public static event Action<UnibillState> onBillerReady;
#pragma warning disable 0067 // raised by a real store only (restore, cancel)
    public static event Action<bool> onTransactionsRestored;
    public static event Action<PurchasableItem> onPurchaseCancelled;
#pragma warning restore 0067
    public static event Action<PurchasableItem> onPurchaseFailed;
    public static event Action<PurchasableItem> onPurchaseComplete;

    public static bool IsInitialised { get; private set; }

    // Ids of the purchases the game started, in order.
    public static readonly List<string> Requests = new List<string>();

    static readonly Dictionary<string, string> names = new Dictionary<string, string>();

    public static void Initialise()
    {
        names.Clear();
        var inventory = UnityEngine.Resources.Load("unibillInventory.json") as UnityEngine.TextAsset;
        if (inventory != null)
            foreach (var item in JsonDocument.Parse(inventory.text).RootElement.GetProperty("inventory").EnumerateObject())
                names[item.Name] = item.Value.TryGetProperty("name", out var n) ? n.GetString() : item.Name;
        IsInitialised = true;
        if (onBillerReady != null) onBillerReady(UnibillState.SUCCESS);
    }

    public static void initiatePurchase(string purchasableId, string developerPayload = "")
    {
        Requests.Add(purchasableId);
        if (onPurchaseFailed != null) onPurchaseFailed(Item(purchasableId));
    }

    // Test-only: the store reports the purchase paid.
    internal static void CompletePurchaseForTest(string purchasableId)
    {
        if (onPurchaseComplete != null) onPurchaseComplete(Item(purchasableId));
    }

    // Back to the state before Initialise (tests). The game's handlers stay subscribed, as its Store
    // singleton outlives a scene and subscribes only once.
    public static void Reset()
    {
        IsInitialised = false;
        Requests.Clear();
        names.Clear();
    }

    static PurchasableItem Item(string id)
    {
        return new PurchasableItem(id, names.TryGetValue(id, out var n) ? n : id);
    }
}
