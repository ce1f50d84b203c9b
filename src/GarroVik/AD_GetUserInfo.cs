namespace GarroVik
{
    /// <summary>
    /// Parameters of the user-info request: "account_id", the key the code sends the account id
    /// under in its other requests.
    /// </summary>
    public static class AD_GetUserInfo
    {
        public const string account_id = "account_id";
    }
}
