// Stand-in for the app store's billing service: every real-money purchase comes back unpaid,
// except the next one after a test calls PayNext().
namespace Billing
{
    public static class BillingService
    {
        static bool payNext;

        // Only tests call this: the next Purchase answers paid.
        public static void PayNext() { payNext = true; }

        // Asks the store to charge for productId; true when paid.
        public static bool Purchase(string productId)
        {
            bool paid = payNext;
            payNext = false;
            return paid;
        }
    }
}
