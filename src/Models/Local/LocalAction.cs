/*
 * A SQLite row linking a customer id to one action id, with a display name and a selection flag.
 */
using MvvmHelpers;
using SQLite;

namespace DravaRo.Client.Models.Local
{
    public class LocalAction : ObservableObject
    {
        /// <summary>
        /// sqlite-net assigns this on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public int CustomerID { get; set; }

        [Indexed]
        public int ActionID { get; set; }
        public string ActionName { get; set; }
        /// <summary>
        /// Plain auto-property, so changes raise no PropertyChanged despite the ObservableObject
        /// base.
        /// </summary>
        public bool Selected { get; set; }
    }
}
