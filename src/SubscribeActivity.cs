/*
 * Shows a subscription screen that connects to Google Play in-app billing, loads the subscription
 * products and lets the user buy one or open the coupon and recommendation screens. OnCreate
 * builds a spinner, wires the connection events, then connects. Once connected, GetInventory fills
 * the two product fields that the buy buttons rely on. A completed purchase goes into
 * TabGroupActivity's static purchase field and the activity finishes with Result.Ok. A billing
 * error shows an alert whose OK button closes the screen.
 */
using HockeyApp.Android;
using HockeyApp.Android.Metrics;
using LorveTec.Core;
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.InAppBilling;

namespace com.lorvetec.app
{
    [Activity(Label = "SubscribeActivity", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class SubscribeActivity : Activity
    {
        /// <summary>
        /// Non-cancelable spinner shown right after Connect; it is hidden at the end of
        /// GetInventory or by the billing error handler, whichever runs.
        /// </summary>
        public ProgressDialog progressDialog = null;

        /// <summary>
        /// Raw inventory result from GetInventory; it stays null until the query returns.
        /// </summary>
        IList<Product> _products = null;
        /// <summary>
        /// Stays null until GetInventory finds a matching ProductId, and a buy button tapped while
        /// its field is null only shows a toast.
        /// </summary>
        Product _product_yearly = null;
        Product _product_monthly = null;
        InAppBillingServiceConnection _serviceConnection = null;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.subscribe_layout);

            progressDialog = new ProgressDialog(this);
            progressDialog.Indeterminate = true;
            progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
            progressDialog.SetMessage("Loading...");
            progressDialog.SetCancelable(false);

            _serviceConnection = new InAppBillingServiceConnection(this, Constants.IAB_KEY);
            // The purchase-completed handler is attached only after the connection succeeds, next
            // to the inventory load, so BillingHandler is read only once the connection exists.
            _serviceConnection.OnConnected += () =>
            {
                GetInventory();
                _serviceConnection.BillingHandler.OnProductPurchaseCompleted += (response, purchase) =>
                {
                    SavePurchasePreferences(purchase);
                    Intent resultIntent = new Intent(this, typeof(TabGroupActivity));
                    SetResult(Result.Ok, resultIntent);
                    Finish();
                };
            };
            _serviceConnection.OnInAppBillingError += (error, message) =>
            {
                // The spinner is hidden first so the alert is visible, and OK finishes the
                // activity rather than leaving a screen with no products.
                progressDialog.Hide();
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle(GetString(Resource.String.InfoTitle));
                builder.SetMessage("To purchase subscriptions you will need to be logged in on your device with a Google Play account.");
                builder.SetPositiveButton("OK", (sender, e) =>
                {
                    Finish();
                }).Create().Show();
            };

            // Connect runs after both handlers are attached so that neither event can fire before
            // it has a subscriber.
            _serviceConnection.Connect();
            progressDialog.Show();

            FindViewById<Button>(Resource.Id.buyYearlyButton).Click += (sender, e) =>
            {
                if (_product_yearly != null)
                    _serviceConnection.BillingHandler.BuyProduct(_product_yearly);
                else
                    Toast.MakeText(this, "No product found", ToastLength.Short).Show();
            };

            FindViewById<Button>(Resource.Id.buyMonthlyButton).Click += (sender, e) =>
            {
                if (_product_monthly != null)
                    _serviceConnection.BillingHandler.BuyProduct(_product_monthly);
                else
                    Toast.MakeText(this, "No product found", ToastLength.Short).Show();
            };

            FindViewById<Button>(Resource.Id.recommendToFriendsButton).Click += (sender, e) =>
            {
                Intent intent = new Intent(this, typeof(RecommendFriendsActivity));
                StartActivity(intent);
            };

            FindViewById<Button>(Resource.Id.couponCodeButton).Click += (sender, e) =>
            {
                Intent intent = new Intent(this, typeof(CouponCodeActivity));
                StartActivity(intent);
            };

            // The trial notice is hidden by default in the layout path shown here and is made
            // visible only during a free trial, with the expiry date in short date format.
            if (TabGroupActivity.isFreeTrial)
            {
                string str = GetString(Resource.String.trial_expire) + " " + TabGroupActivity.trialExpiredDate.ToShortDateString();
                TextView trialExpireView = FindViewById<TextView>(Resource.Id.trialExpired);
                trialExpireView.Text = str;
                trialExpireView.Visibility = ViewStates.Visible;
            }
        }

        async void GetInventory()
        {
            _products = await _serviceConnection.BillingHandler.QueryInventoryAsync(new List<String>
            {
                Constants.YEARLY_SUBSCRIPTION, Constants.QUARTERLY_SUBSCRIPTION,
                ReservedTestProductIDs.Purchased
            }, ItemType.Subscription);

            // Existing purchases are checked with ItemType.Product, and only the first one
            // returned is stored.
            IList<Purchase> purchases = _serviceConnection.BillingHandler.GetPurchases(ItemType.Product);
            if (purchases != null && purchases.Count > 0)
            {
                SavePurchasePreferences(purchases[0]);
            }

            if (_products == null)
            {
                Toast.MakeText(this, "NULL products", ToastLength.Short).Show();
            }
            else
            {
                // Matching is exact on ProductId. If the list holds the same id twice, the later
                // entry wins. The monthly field takes the QUARTERLY_SUBSCRIPTION product.
                for (int i = 0; i < _products.Count; i++)
                {
                    Product product = _products[i];

                    if (product.ProductId.Equals(Constants.YEARLY_SUBSCRIPTION))
                        _product_yearly = product;
                    if (product.ProductId.Equals(Constants.QUARTERLY_SUBSCRIPTION))
                        _product_monthly = product;
                }
            }

            // Reached on both the null and non-null paths, so the spinner never stays up after a
            // completed query.
            progressDialog.Hide();
        }

        protected override async void OnResume()
        {
            base.OnResume();
            await ((App)Application).OnApplicationResume();
        }

        protected override async void OnPause()
        {
            base.OnPause();
            await ((App)Application).OnApplicationPause();
        }

        /// <summary>
        /// Needed so that the billing handler receives the result of the purchase flow started by
        /// BuyProduct.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // Forward results to billing handler
            _serviceConnection.BillingHandler.HandleActivityResult(requestCode, resultCode, data);
        }

        protected override void OnDestroy()
        {
            // The null check matches the field's initial value; Disconnect runs before
            // base.OnDestroy.
            if (_serviceConnection != null)
                _serviceConnection.Disconnect();

            base.OnDestroy();
        }

        public void SavePurchasePreferences(Purchase purchase)
        {
            // Overwrites the static purchase that TabGroupActivity reads, so the last purchase
            // saved, from startup or a new buy, is the one kept.
            TabGroupActivity.purchase = purchase;
        }
    }
}
