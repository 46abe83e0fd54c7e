using System;

namespace DravaRo.Client.UI
{
    /// <summary>
    /// A yes/no question sent with the "Question" key; OnCompleted gets true for the positive
    /// button.
    /// </summary>
    public class AlertQuestion
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string PositiveButtonLabel { get; set; }

        public string NegativeButtonLabel { get; set; }

        public Action<bool> OnCompleted { get; set; }
    }
}
