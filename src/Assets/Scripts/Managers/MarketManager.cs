/*
 * Sends a market purchase with the sale id and the user's access token through
 * ShipManager.PostShipAction. completeAction always runs, with the server's error or null. On
 * success, the inventories are refreshed before it runs, so the caller sees the updated state.
 */
using System;
using UnityEngine;

namespace PixelStarships
{
    public class MarketManager : SingletonManager<MarketManager>
    {
        protected MarketManager()
        {
        }

        public void PurchaseItem(int saleId, Action<ServerMessage> completeAction)
        {
            WWWForm form = new WWWForm();
            form.AddField("saleId", saleId);
            form.AddField("accessToken", SingletonManager<UserManager>.Instance.userLogin.accessToken);
            SingletonManager<ShipManager>.Instance.PostShipAction("/MarketService/PurchaseItem", form, error =>
            {
                if (error == null)
                {
                    TempSingleton<MainSceneUIManager>.Instance.UpdateInventories();
                }
                completeAction(error);
            });
        }
    }
}
