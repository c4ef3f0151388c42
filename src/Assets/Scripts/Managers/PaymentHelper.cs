using System;

namespace PixelStarships
{
    public class PaymentHelper : SingletonManager<PaymentHelper>
    {
        protected PaymentHelper()
        {
        }

        public void AutoPayment(CurrencyType currency, int amount, Action<ServerMessage> completeAction, bool confirmed)
        {
            throw new System.NotImplementedException("[Friends]");
        }

        public void MakeAPayment(CurrencyType currency, int amount, Action<ServerMessage> completeAction)
        {
            throw new System.NotImplementedException("[Friends]");
        }
    }
}
