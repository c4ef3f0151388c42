using System;

namespace PixelStarships
{
    public class MarketManager : SingletonManager<MarketManager>
    {
        protected MarketManager()
        {
        }

        public void PurchaseItem(int saleId, Action<ServerMessage> completeAction)
        {
            throw new System.NotImplementedException("[Friends]");
        }
    }
}
