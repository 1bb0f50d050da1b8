/*
 * Wraps Unity IAP. The IAPManager constructor registers a list of IAPInfo products and starts
 * asynchronous initialization; the store then calls OnInitialized to hand over the controller and
 * clear notAvailable. Callers use InitiatePurchase, GetProductInfo and RestorePurchases. Results
 * come back through store callbacks that forward to static delegate fields, so other code
 * subscribes to those fields rather than to the instance. Purchases and lookups need OnInitialized
 * to have run first; before that they report failure or return null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using UnityEngine.SceneManagement;

/// <summary>
/// Describes one product. The constructor sets pack_name equal to product_id, and priceTag, title
/// and description stay null until they are filled from store metadata.
/// </summary>
public class IAPInfo
{
    public string product_id;
    public string pack_name;
    public string priceTag;
    public bool consumable;
    public string title;
    public string description;
    public IAPInfo (string product_id, bool consumable)
    {
        this.product_id = product_id;
        this.pack_name = product_id;
        this.consumable = consumable;
    }

    
}

public class IAPManager : IStoreListener
{
    private IStoreController controller;
    private IExtensionProvider extensions;

    /// <summary>
    /// The second argument carries the product receipt string passed on by ProcessPurchase.
    /// </summary>
    public delegate void PurchaseCompletedEvent (string product_id, string purchaseToken);
    public delegate void PurchaseFailedEvent (string error);

    public delegate void ConnectedEvent ();


    /// <summary>
    /// Set by the constructor, so it refers to the most recently constructed manager.
    /// </summary>
    public  static IAPManager instance;
    /// <summary>
    /// Each static event is null when it has no subscribers, which is why every raise is guarded by
    /// a null check.
    /// </summary>
    public static PurchaseCompletedEvent OnPurchaseIAPSucceeded;
    public static PurchaseFailedEvent OnPurchaseIAPFailed;
    public static PurchaseCompletedEvent OnRestoreIAPSucceeded;
    public static PurchaseFailedEvent OnRestoreIAPFailed;
    public static ConnectedEvent OnConnectionSucceeded;

    /// <summary>
    /// True from construction until OnInitialized succeeds; a failed initialization leaves it true.
    /// </summary>
    public static bool notAvailable = true;


    public IAPManager (List<IAPInfo> iapList) {
        Debug.Log ("IAPManager iapList:" + iapList);
        var builder = ConfigurationBuilder.Instance (StandardPurchasingModule.Instance ());
        IAPManager.instance = this;

        IAPManager.notAvailable = true;

        foreach (IAPInfo iapItem in iapList) {
			// Every product is mapped to the Google Play store name, so product_id becomes its ID
			// on that store while pack_name is the ID used across stores.
			string payment = GooglePlay.Name;
            Debug.Log("AddProduct " + iapItem.pack_name + " " + (iapItem.consumable ? "Consumable" : "NonConsumable") + " " + iapItem.product_id+" "+ payment);

            builder.AddProduct (iapItem.pack_name, iapItem.consumable ? ProductType.Consumable : ProductType.NonConsumable, new IDs() {
                { iapItem.product_id, payment }
            });
        }


        // Initialization is asynchronous: the store later calls OnInitialized or
        // OnInitializeFailed on this instance.
        UnityPurchasing.Initialize (this, builder);
    }

    /// <summary>
    /// Returns null before initialization or when no product matches. Otherwise it builds a new
    /// IAPInfo from the store's localized metadata on each call, so edits to a returned object are
    /// not kept.
    /// </summary>
    public IAPInfo GetProductInfo (string product_id) {
        if(controller==null)
        {
            return null;
        }
        foreach (Product p in controller.products.all) {
            if (p.definition.id == product_id) {
                return new IAPInfo (p.definition.id, p.definition.type == ProductType.Consumable) {
                    priceTag = p.metadata.localizedPriceString,
                  title = p.metadata.localizedTitle,
                   description = p.metadata.localizedDescription 
                };
            }
        }
        return null;
    }

    public void OnInitialized (IStoreController controller, IExtensionProvider extensions) {
        Debug.Log ("IAPManager.OnInitialized");
        Debug.Log (controller.products.all.Length + " products");

        this.controller = controller;
        this.extensions = extensions;

        foreach (Product p in controller.products.all) {
            Debug.Log ("App Store Info: " + p.definition.id + " title:" + p.metadata.localizedTitle + " description:" + p.metadata.localizedDescription + " price:" + p.metadata.localizedPriceString);
            IAPInfo iap = new IAPInfo (p.definition.id, p.definition.type == ProductType.Consumable);
            iap.priceTag = p.metadata.localizedPriceString;
            iap.title = p.metadata.localizedTitle;
            iap.description = p.metadata.localizedDescription;
        }
        // Availability is flipped and listeners are notified only after controller and extensions
        // are stored, so handlers can call InitiatePurchase or GetProductInfo right away.
        IAPManager.notAvailable = false;
        if (IAPManager.OnConnectionSucceeded != null) {
            IAPManager.OnConnectionSucceeded();
        }

    }

    public void OnInitializeFailed (InitializationFailureReason error) {
        Debug.Log ("OnInitializeFailed " + error);
    }

    public void InitiatePurchase(string product_id)
    {
        Debug.Log("InitiatePurchase " + product_id);

        if (controller == null)
        {
            Debug.LogError("Purchase failed because Purchasing was not initialized correctly");
            // Routing through OnPurchaseFailed with a null product lets OnPurchaseIAPFailed
            // subscribers see this case like any store-reported failure.
            OnPurchaseFailed(null,PurchaseFailureReason.PurchasingUnavailable);
            return;
        }

        controller.InitiatePurchase(product_id);
    }

    public void OnPurchaseFailed (Product product, PurchaseFailureReason reason) {
        Debug.Log ("Purchase failed:" + reason.ToString ());
        if (OnPurchaseIAPFailed != null) {
            OnPurchaseIAPFailed ("Purchase failed:" + reason.ToString ());
        }
    }
    /// <summary>
    /// Returning Complete tells Unity IAP the transaction is finished, so granting content must
    /// happen inside the OnPurchaseIAPSucceeded handlers before this returns.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase (PurchaseEventArgs e) {
        Debug.Log ("Purchase result:" + e.purchasedProduct.definition.id);
        if (OnPurchaseIAPSucceeded != null) {
            OnPurchaseIAPSucceeded (e.purchasedProduct.definition.id, e.purchasedProduct.receipt);
        }
        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Both references are set together in OnInitialized, so this agrees with the controller null
    /// checks used elsewhere.
    /// </summary>
    private bool IsInitialized () {
        return (controller != null) && (extensions != null);
    }


    /// 
    /// Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
    /// Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
    /// 
    public void RestorePurchases () {
        // If Purchasing has not yet been set up ...
        if (!IsInitialized ()) {
            // ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
            Debug.Log ("RestorePurchases FAIL. Not initialized.");
            if (OnRestoreIAPFailed != null) {
                OnRestoreIAPFailed ("Not initialized");
            }
            return;
        }

        // If we are running on an Apple device ... 
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer) {
            // ... begin restoring purchases
            Debug.Log ("RestorePurchases started ...");

            // Fetch the Apple store-specific subsystem.
            var apple = extensions.GetExtension<IAppleExtensions> ();
            // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
            // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
            apple.RestoreTransactions ((result) => {
                // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                // no purchases are available to be restored.
                Debug.Log ("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        } else {
            // We are not running on an Apple device. No work is necessary to restore purchases.
            Debug.Log ("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            // Even on unsupported platforms the result is reported through OnRestoreIAPFailed, so
            // callers need no platform check of their own. On Apple devices, restored items arrive
            // through ProcessPurchase.
            if (OnRestoreIAPFailed != null) {
                OnRestoreIAPFailed ("Not supported on " + Application.platform);
            }
        }
    }
}
