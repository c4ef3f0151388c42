/*
 * Shows a market sale message. It renders the base cell, hides the timestamp and, on the seller's
 * own listing, the buy button, and shows the price from a "currency:amount" argument with a
 * matching icon. BuyButtonPressed asks for confirmation, then runs three chained asynchronous
 * calls: AutoPayment, then PurchaseItem, then MakeAPayment. Each call starts only when the
 * previous one reported no error. showSoldMessageWithMessage swaps in a new message and hides the
 * buy area.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PixelStarships
{
    public class MarketChatCell : ChatCell
    {
        [Header("<|| Market Cell UI ||>")]
        public Button marketBuyButton;
        public Text marketBuyButtonText;
        public GameObject marketBuyButtonIcon;
        public GameObject timeTextGameObject;

        public override void UpdateUI()
        {
            base.UpdateUI();
            //hide timestamp
            timeTextGameObject.SetActive(false);

            // The seller's own listing hides the buy button's parent.
            if (messageModel.UserId == SingletonManager<UserManager>.Instance.user.Id)
            {
                marketBuyButton.transform.parent.gameObject.SetActive(false);
            }

            string activityArgument = messageModel.ActivityArgument;
            string[] strings = activityArgument.Split(':');
            // Example: "mineral:250" sets the mineral icon and the text "250". Any other type
            // leaves the icon and text as they were in the prefab.
            string resourceType = strings.First();
            string resourceValue = strings.Last();


            if (resourceType == "gas")
            {
                marketBuyButtonIcon.GetComponent<StableSpriteRenderScript>().SetSpriteKey("iconFuel");
                marketBuyButtonText.text = resourceValue;
            }
            else if (resourceType == "mineral")
            {
                marketBuyButtonIcon.GetComponent<StableSpriteRenderScript>().SetSpriteKey("iconMineral");
                marketBuyButtonText.text = resourceValue;
            }
            else if (resourceType == "starbux")
            {
                marketBuyButtonIcon.GetComponent<StableSpriteRenderScript>().SetSpriteKey("iconCash");
                marketBuyButtonText.text = resourceValue;
            }
            badgeUserIcon.GetComponent<Image>().preserveAspect = true;
        }

        /// <summary>
        /// Calls base.UpdateUI directly, skipping this class's override, so the timestamp and price
        /// are not handled again. The buy area stays hidden.
        /// </summary>
        public void showSoldMessageWithMessage(Message message)
        {
            marketBuyButton.transform.parent.gameObject.SetActive(false);
            messageModel = message;
            base.UpdateUI();
        }

        public void BuyButtonPressed()
        {
            string activityArgument = messageModel.ActivityArgument;
            string[] strings = activityArgument.Split(new string[] { ":" }, System.StringSplitOptions.None);
            string resourceType = strings[0];
            // int.Parse throws if the part after the first ':' is not an integer.
            int currencyValue = int.Parse(strings[1]);
            // Stays None for any type other than gas, mineral or starbux, and is passed on
            // unchanged.
            CurrencyType currency = CurrencyType.None;
            if(resourceType == "gas")
            {
                currency = CurrencyType.Gas;
            }
            else if (resourceType == "mineral")
            {
                currency = CurrencyType.Mineral;
            }
            else if (resourceType == "starbux")
            {
                currency = CurrencyType.Starbux;
            }

            // Example: a MessageString of "Selling Widget" with "mineral:250" asks "Buy Widget for
            // 250 mineral?".
            TempSingleton<MainSceneUIManager>.Instance.ShowOptionsPanel("Are you sure?", string.Format("Buy {0} for {1} {2}?", messageModel.MessageString.Replace("Selling ", string.Empty),currencyValue,resourceType), delegate(bool okClicked)
            {
                if (okClicked)
                {
                    // An error counts as absent when the object is null or its message is null or
                    // empty; the same test is used at each step.
                    System.Action<ServerMessage> purchaseSuccess = delegate (ServerMessage error) {
                        if (error == null || error.Message == null || error.Message.Length == 0)
                        {
                            Debug.LogWarning("Purchase Success");
                            System.Action<ServerMessage> marketPurchase = delegate(ServerMessage purchaseError) {
                                if (purchaseError == null || purchaseError.Message == null || purchaseError.Message.Length == 0) {
                                    // The resource panel is refreshed after MakeAPayment whether
                                    // or not it failed.
                                    SingletonManager<PaymentHelper>.Instance.MakeAPayment(currency, currencyValue, delegate(ServerMessage errorMessage) {
                                        if (errorMessage != null && errorMessage.Message != null && errorMessage.Message.Length != 0) {
                                            TempSingleton<MainSceneUIManager>.Instance.ShowPopupPanel("Payment Failed:", errorMessage.Message);
                                        }
                                        TempSingleton<MainSceneUIManager>.Instance.UpdateResourcePanel();
                                    });
                                }else{
                                    // When PurchaseItem fails, the buy button is disabled,
                                    // labelled "Unavailable", and its icon is hidden.
                                    marketBuyButton.interactable = false;
                                    marketBuyButtonText.text = "Unavailable";
                                    marketBuyButtonIcon.SetActive(false);
                                    TempSingleton<MainSceneUIManager>.Instance.ShowPopupPanel("Purchase Failed:", purchaseError.Message);
                                }
                            };
                            SingletonManager<MarketManager>.Instance.PurchaseItem(messageModel.SaleId, marketPurchase);
                        } else
                        {
                            Debug.LogWarning("Purchase Failed: " + error.Message);
                            TempSingleton<MainSceneUIManager>.Instance.ShowPopupPanel("Purchase Failed", error.Message);
                        }
                    };
                    // AutoPayment starts the chain with the parsed currency and amount.
                    // purchaseSuccess then decides whether PurchaseItem runs.
                    SingletonManager<PaymentHelper>.Instance.AutoPayment(currency, currencyValue, purchaseSuccess, false);
                }
            }, "Buy", "No");
        }
    }
}
