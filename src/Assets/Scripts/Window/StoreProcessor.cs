// The purchase waiting for the server's diamond check (NetworkManager.CheckDiamonds).
public static class StoreProcessor {
    public static PurchaseNotificator purchaseScript;
    public static BaseObject obj;
}
