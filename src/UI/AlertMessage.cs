namespace DravaRo.Client.UI
{
    /// <summary>
    /// An alert sent with the "Message" key; App shows it with a single close button.
    /// </summary>
    public class AlertMessage
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string CloseButtonLabel => "OK";
    }
}
