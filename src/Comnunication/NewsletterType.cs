namespace BeldeRio.Comnunication
{
    /// <summary>
    /// Queue levels for Newsletter.commandAdd: 0 appends, any other value goes to the front.
    /// </summary>
    static class NewsletterType
    {
        /// <summary>
        /// 与驱动器通信（普通级别，排在队尾）
        /// </summary>
        public const byte COMMUNICATION_WITH_BRASANEX = 0;
    }
}
