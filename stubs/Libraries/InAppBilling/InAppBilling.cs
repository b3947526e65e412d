// Stand-in for Xamarin.InAppBilling (Google Play billing): the store lists the products asked
// for (none while the phone is offline), holds no purchase, and no purchase completes on this
// device (nothing is paid). When the device has no store account (a file named "no-play-account"
// in the app's data folder), connecting fails with OnInAppBillingError. Only test code adds to
// TestPurchases.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.InAppBilling
{
    public static class ItemType
    {
        public const string Product = "inapp";
        public const string Subscription = "subs";
    }

    public static class ReservedTestProductIDs
    {
        public const string Purchased = "android.test.purchased";
    }

    public class Product
    {
        public string ProductId { get; set; }
    }

    public class Purchase
    {
        public string ProductId { get; set; }

        // ItemType.Product or ItemType.Subscription.
        public string Type { get; set; }
    }

    public enum InAppBillingErrorType
    {
        BillingNotSupported
    }

    public delegate void OnConnectedDelegate();

    public delegate void InAppBillingErrorDelegate(InAppBillingErrorType error, string message);

    public delegate void OnProductPurchasedCompletedDelegate(int response, Purchase purchase);

    public class InAppBillingServiceConnection : Java.Lang.Object
    {
        // Purchases held by the store account of this device. Nothing in the app or the stand-ins
        // adds to it: only TEST code does, to stand for a purchase made earlier.
        public static readonly List<Purchase> TestPurchases = new List<Purchase>();

        const string NoAccountFlagFile = "no-play-account";

        readonly Context context;

        public InAppBillingServiceConnection(Context context, string publicKey)
        {
            this.context = context;
        }

        public event OnConnectedDelegate OnConnected;

        public event InAppBillingErrorDelegate OnInAppBillingError;

        public BillingHandler BillingHandler { get; private set; }

        // The connection answers on the UI loop, as the bound billing service does.
        public void Connect()
        {
            new Handler(Looper.MainLooper).Post(() =>
            {
                string dataFolder = Path.GetDirectoryName(context.FilesDir.AbsolutePath);
                if (File.Exists(Path.Combine(dataFolder, NoAccountFlagFile)))
                {
                    if (OnInAppBillingError != null)
                    {
                        OnInAppBillingError(InAppBillingErrorType.BillingNotSupported, "No Google Play account on this device.");
                    }
                    return;
                }
                BillingHandler = new BillingHandler();
                if (OnConnected != null)
                {
                    OnConnected();
                }
            });
        }

        public void Disconnect()
        {
            BillingHandler = null;
        }
    }

    public class BillingHandler
    {
        internal BillingHandler()
        {
        }

        public event OnProductPurchasedCompletedDelegate OnProductPurchaseCompleted;

        public Task<IList<Product>> QueryInventoryAsync(IList<string> skuList, string itemType)
        {
            // Offline the store can't be asked: no list comes back.
            if (!Network.IsOnline)
            {
                return Task.FromResult<IList<Product>>(null);
            }
            IList<Product> products = skuList
                .Where(id => !id.StartsWith("android.test."))
                .Select(id => new Product { ProductId = id })
                .ToList();
            return Task.FromResult(products);
        }

        public IList<Purchase> GetPurchases(string itemType)
        {
            return InAppBillingServiceConnection.TestPurchases.Where(p => p.Type == itemType).ToList();
        }

        public void BuyProduct(Product product)
        {
            Console.WriteLine("BILLING: buy " + product.ProductId + " — no purchase completes on this device");
        }

        public bool HandleActivityResult(int requestCode, Result resultCode, Intent data)
        {
            return false;
        }
    }
}
