using UnityEngine;
using Billing;

// Real-money purchases (the diamond packs 201-203) through the app store's billing (a stand-in here).
public class Purchaser : MonoBehaviour
{
    // Only a paid purchase credits the pack's diamonds (its ObjectDiamondPrice; a Hard product's Price is
    // its rouble cost) on the server; the top panel follows its reply.
    public void BuyHard(BaseObject product)
    {
        if (!NetworkManager.Instance.isLoggedIn || !BillingService.Purchase("pack" + product.ObjectID))
        {
            Debug.Log("Purchase not paid: " + product.ObjectID);
            return;
        }
        NetworkManager.Instance.SendDiamonds(product.ObjectDiamondPrice, false);
    }
}
