using UnityEngine;
using Billing;

// Real-money purchases (the diamond packs 201-203) through the app store's billing (a stand-in here).
public class Purchaser : MonoBehaviour
{
    // Diamonds each pack gives, for 201, 202, 203.
    [SerializeField]
    private int[] packDiamonds = { 100, 550, 1200 };

    // Only a paid purchase credits the pack's diamonds on the server (the top panel follows its reply).
    public void BuyHard(BaseObject product)
    {
        int index = product != null ? product.ObjectID - 201 : -1;
        if (index < 0 || index >= packDiamonds.Length || !NetworkManager.Instance.isLoggedIn
            || !BillingService.Purchase("pack" + product.ObjectID))
        {
            Debug.Log("Purchase not paid: " + (product != null ? product.ObjectID : 0));
            return;
        }
        NetworkManager.Instance.SendDiamonds(packDiamonds[index], false);
    }
}
