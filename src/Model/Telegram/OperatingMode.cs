namespace CALRIBEX.LANVARO.Model.Telegram
{
    /// <summary>
    /// None comes first, so a new bot is not polled.
    /// </summary>
    public enum OperatingMode
    {
        None,
        Polling,
        Webhook
    }
}
