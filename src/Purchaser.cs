using System;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;

// Deriving the Purchaser class from IStoreListener enables it to receive messages from Unity Purchasing.
public class Purchaser : MonoBehaviour, IStoreListener {
  public delegate void CharBought (string productId);
  public event CharBought BoughtEvent;
  /// <summary>
  /// These are static, so the store connection outlives this component. A later instance skips
  /// initialization once they are set.
  /// </summary>
  private static IStoreController m_StoreController;          // The Unity Purchasing system.
  private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.
  /// <summary>
  /// These ids must match the products configured in each store.
  /// </summary>
  public static string kProductIDNoAds = "com.renvorix.fingerjumper.noads";
  public static string kProductIDChar = "com.renvorix.fingerjumper.char";
  public GameObject objToHide;
  void Start() {
    // If we haven't set up the Unity Purchasing reference
    if (m_StoreController == null) {
      InitializePurchasing();
    }
  }
  public void InitializePurchasing() {
    Debug.Log("INIT PURCHASING");
    // If we have already connected to Purchasing ...
    if (IsInitialized()) {
      // ... we are done here.
      return;
    }
    // Create a builder, first passing in a suite of Unity provided stores.
    var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
    // Add a product to sell / restore by way of its identifier, associating the general identifier
    // with its store-specific identifiers.
    builder.AddProduct(kProductIDNoAds, ProductType.NonConsumable);
    // Character products use suffixes 1 to 8, and Buychar must be given one of these.
    for (int i = 1; i < 9; i++) {
      builder.AddProduct(kProductIDChar + i, ProductType.NonConsumable);
    }
    builder.AddProduct(kProductIDNoAds, ProductType.NonConsumable);
    // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
    // and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
    UnityPurchasing.Initialize(this, builder);
  }
  /// <summary>
  /// Both references are set together in OnInitialized, so either being null means initialization
  /// has not succeeded yet.
  /// </summary>
  private bool IsInitialized() {
    // Only say we are initialized if both the Purchasing references are set.
    return m_StoreController != null && m_StoreExtensionProvider != null;
  }
  public void BuyNoAds() {
    // Buy the product using its general identifier. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
    Debug.Log("buy ni ADS");
    BuyProductID(kProductIDNoAds);
  }
  /// <summary>
  /// charIndex must be 1 to 8 to match a registered product. Any other value falls into the failure
  /// path of BuyProductID.
  /// </summary>
  public void Buychar(int charIndex) {
    Debug.Log("buy char");
    // Buy the product using its general identifier. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
    BuyProductID(kProductIDChar + charIndex);
  }
  public void BuySubscription() {
  }
  /// <summary>
  /// This returns null when the store isn't ready or the id is unknown, so callers must handle
  /// null.
  /// </summary>
  public string GetProductCost(string productId) {
    if (IsInitialized()) {
      Product product = m_StoreController.products.WithID(productId);
      Debug.Log("productid req cost: " + productId);
      if (product != null) {
        Debug.Log("product cost: " + product.metadata.localizedPriceString);
        return product.metadata.localizedPriceString;
      } else {
        return null;
      }
    } else {
      return null;
    }
  }
  public void BuyProductID(string productId) {
    // If Purchasing has been initialized ...
    if (IsInitialized()) {
      // ... look up the Product reference with the general product identifier and the Purchasing 
      // system's products collection.
      Product product = m_StoreController.products.WithID(productId);
      // If the look up found a product for this device's store and that product is ready to be sold ... 
      if (product != null && product.availableToPurchase) {
        Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));// ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
        m_StoreController.InitiatePurchase(product);
      } else {
        // HideProgressPanel is invoked by name after 0.2 s, so renaming that method stops these
        // calls without a compile error.
        Invoke("HideProgressPanel", 0.2f);
        Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
      }
    } else {
      Invoke("HideProgressPanel", 0.2f);
      Debug.Log("BuyProductID FAIL. Not initialized.");
    }
  }
  public void RestorePurchases() {
    // If Purchasing has not yet been set up ...
    if (!IsInitialized()) {
      // ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
      Debug.Log("RestorePurchases FAIL. Not initialized.");
      return;
    }
    // If we are running on an Apple device ... 
    if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer) {
      // ... begin restoring purchases
      Debug.Log("RestorePurchases started ...");
      // Fetch the Apple store-specific subsystem.
      var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
      // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
      // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
      apple.RestoreTransactions((result) => {
        // The first phase of restoration. If no more responses are received on ProcessPurchase then no purchases
        // are available to be restored.
        Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
        // This runs whatever the result, so the panel hides even when nothing is restored.
        Invoke("HideProgressPanel", 0.2f);
      });
    } else { // Otherwise ...
      // We are not running on an Apple device. No work is necessary to restore purchases.
      Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
    }
  }
  //  
  // --- IStoreListener
  //
  public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
    // Purchasing has succeeded initializing. Collect our Purchasing references.
    Debug.Log("OnInitialized: PASS");

    // Overall Purchasing system, configured with products for this application.
    m_StoreController = controller;
    // Store specific subsystem, for accessing device-specific store features.
    m_StoreExtensionProvider = extensions;
  }
  public void OnInitializeFailed(InitializationFailureReason error) {
    // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
    Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
  }
  public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) {
    Debug.Log("PurchaseProcessingResult.. ");
    Debug.Log("PurchaseProcessingResult..... " + args + "   " + args.purchasedProduct);
    if (String.Equals(args.purchasedProduct.definition.id, kProductIDNoAds, StringComparison.Ordinal)) {
      Debug.Log(string.Format("ProcessPurchaseNoAds: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
    } else if (args.purchasedProduct.definition.id.Contains(kProductIDChar)) {
      Debug.Log(string.Format("ProcessPurchasechar: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
      int charIndex = 999;
      // The index is the single character after the prefix, so only 1 to 9 can be read. TryParse
      // writes 0 on failure, replacing 999, and 0 fails the range check, so no event is sent.
      int.TryParse(args.purchasedProduct.definition.id.Substring(kProductIDChar.Length, 1), out charIndex);
      Debug.Log("ssuka??? " + charIndex);
      if (charIndex < 10 && charIndex > 0) {
        string eventKey = "charBought";
        Dictionary<string, object> charBought = new Dictionary<string, object>();
        charBought.Add("index", charIndex);
        Analytics.CustomEvent(eventKey, charBought);
      }
    } else {
      Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
    }
    // This is raised for every processed id, including unrecognized ones. A null id comes only
    // from failure or hide paths.
    if (BoughtEvent != null) {
      BoughtEvent(args.purchasedProduct.definition.id);
    }
    // Return a flag indicating whether this product has completely been received, or if the application needs 
    // to be reminded of this purchase at next app launch. Is useful when saving purchased products to the cloud, and when that save is delayed.
    return PurchaseProcessingResult.Complete;
  }
  private void HideProgressPanel() {
    Debug.Log("HideProgressPan");
    if (objToHide) {
      objToHide.SetActive(false);
    }
    // Subscribers receive null here. OnPurchaseFailed also sends null at once, so one failure
    // delivers null twice.
    if (BoughtEvent != null) {
      BoughtEvent(null);
    }
  }
  public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason) {
    Invoke("HideProgressPanel", 0.2f);
    if (BoughtEvent != null) {
      BoughtEvent(null);
    }
    // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
    // this reason with the user to guide their troubleshooting actions.
    Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
  }
}
