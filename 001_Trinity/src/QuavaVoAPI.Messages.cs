// The message keys QuavaVoAPI listens on, under the names its pieces use (QuavaVoApiMsgKeys, plus three older names).
public partial class QuavaVoAPI
{
    public class Messages : QuavaVoApiMsgKeys
    {
        public const string SetExternalInfo = SetApiSettings;
        public const string RefreshPurchase = RefreshPurchases;
        public const string UsePromoCode = RedeemPromoCode;
    }

    public const string UserInfoRefreshed = QuavaVoApiMsgKeys.UserInfoRefreshed;
    public const string NewSceneLoading = "NewSceneLoading";
}
