// Plain stand-in for the open in-app billing plugin: a local store that answers unpaid unless a test pays.
using System;
using System.Collections.Generic;
using UnityEngine;
namespace OnePF {
public enum SearchStrategy { INSTALLER_THEN_BEST_FIT }
public class Options { public int checkInventoryTimeoutMs, discoveryTimeoutMs; public bool checkInventory; public Dictionary<string, string> storeKeys; public SearchStrategy storeSearchStrategy; }
public class Purchase { public string Sku, OrderId, Token; public override string ToString() => Sku + " " + OrderId; }
public class Inventory {
  internal Dictionary<string, Purchase> p;
  public bool HasPurchase(string sku) => p.ContainsKey(sku);
  public Purchase GetPurchase(string sku) => p.GetValueOrDefault(sku);
}
public static class OpenIAB_Android { public const string STORE_GOOGLE = "store.android"; }
public static class OpenIAB_iOS { public const string STORE = "store.ios"; }
public static class OpenIAB {
  // Only a test's own call may set this to true; nothing else (game, start, settings, server) sets it.
  public static bool testPays;
  public static void init(Options o) => OpenIABEventManager.Init();
  /// <summary>
  /// This stub ignores the mapping, unlike OpenIAB, where mapSku links the game's SKU to the
  /// store's SKU.
  /// </summary>
  public static void mapSku(string sku, string storeName, string storeSku) { }
  public static void purchaseProduct(string sku, string payload = "") => OpenIABEventManager.Buy(sku);
  public static void queryInventory(string[] skus) => OpenIABEventManager.Query();
  public static void consumeProduct(Purchase p) => OpenIABEventManager.Consume(p);
}
public static class OpenIABEventManager {
#pragma warning disable 67
  public static event Action billingSupportedEvent;
  public static event Action<string> billingNotSupportedEvent, queryInventoryFailedEvent, consumePurchaseFailedEvent;
  public static event Action<Inventory> queryInventorySucceededEvent;
  public static event Action<Purchase> purchaseSucceededEvent, consumePurchaseSucceededEvent;
  public static event Action<int, string> purchaseFailedEvent;
  static readonly Dictionary<string, Purchase> owned = new();
  static int n;
  internal static void Init() { Debug.Log("billing supported"); billingSupportedEvent?.Invoke(); }
  internal static void Query() => queryInventorySucceededEvent?.Invoke(new Inventory { p = new(owned) });
  internal static void Buy(string sku) {
    if (!OpenIAB.testPays) { purchaseFailedEvent?.Invoke(6, "UNPAID"); return; }
    var p = new Purchase { Sku = sku, OrderId = "order." + ++n, Token = "token." + n + "." + Guid.NewGuid().ToString("N") };
    owned[sku] = p;
    purchaseSucceededEvent?.Invoke(p);
  }
  internal static void Consume(Purchase p) {
    if (p != null && owned.TryGetValue(p.Sku, out var o) && o.OrderId == p.OrderId) { owned.Remove(p.Sku); consumePurchaseSucceededEvent?.Invoke(p); }
    else consumePurchaseFailedEvent?.Invoke("not owned: " + p);
  }
}
}
