/*
 * Checks and submits currency payments. AutoPayment only compares the amount with the player's
 * current balance in that currency, and reports a localized shortfall message or null without
 * contacting the server. MakeAPayment posts the currency, amount and access token to the server
 * through ShipManager.PostShipAction.
 */
using System;
using UnityEngine;

namespace PixelStarships
{
    public class PaymentHelper : SingletonManager<PaymentHelper>
    {
        protected PaymentHelper()
        {
        }

        public void AutoPayment(CurrencyType currency, int amount, Action<ServerMessage> completeAction, bool confirmed)
        {
            // A currency other than Starbux, Mineral or Gas leaves available at 0, so any positive
            // amount fails the check.
            int available = 0;
            if (currency == CurrencyType.Starbux)
            {
                available = SingletonManager<UserManager>.Instance.user.Credits;
            }
            else if (currency == CurrencyType.Mineral)
            {
                available = SingletonManager<ShipManager>.Instance.playerShip.TotalMinerals;
            }
            else if (currency == CurrencyType.Gas)
            {
                available = SingletonManager<ShipManager>.Instance.playerShip.TotalGas;
            }
            LocalizationManager localizationManager = SingletonManager<LocalizationManager>.Instance;
            ServerMessage error = null;
            // An exact balance passes, because 300 < 300 is false. An amount of 0 always passes.
            if (available < amount)
            {
                // For example, asking for 500 Gas with 300 on hand gives the localized form of
                // "You need 500 Gas but you only have 300.", with the currency name also
                // localized.
                error = new ServerMessage(string.Format(localizationManager.GetLocalizedText("You need {0} {1} but you only have {2}."), amount, localizationManager.GetLocalizedText(currency.ToString()), available));
            }
            completeAction(error);
        }

        public void MakeAPayment(CurrencyType currency, int amount, Action<ServerMessage> completeAction)
        {
            WWWForm form = new WWWForm();
            form.AddField("currency", currency.ToString());
            form.AddField("amount", amount);
            form.AddField("accessToken", SingletonManager<UserManager>.Instance.userLogin.accessToken);
            // completeAction goes straight to the server call and receives its error or null.
            SingletonManager<ShipManager>.Instance.PostShipAction("/UserService/MakePayment", form, completeAction);
        }
    }
}
