namespace DravaRo.Client.UI
{
    /// <summary>
    /// One choice of a picker.
    /// </summary>
    public class DropdownItem
    {
        /// <summary>
        /// The shared blank choice put first in a list; its ID -1 means "none".
        /// </summary>
        public static DropdownItem EmptyItem { get; } = new DropdownItem { ID = -1, Name = string.Empty };

        public long ID { get; set; }

        public string Name { get; set; }
    }
}
