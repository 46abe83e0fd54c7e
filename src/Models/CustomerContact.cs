/*
 * Holds one contact person tied to a customer by id. Name, phone and email raise change
 * notifications through SetProperty, while the ids and flags are plain auto-properties.
 */
using MvvmHelpers;

namespace DravaRo.Client.Models
{
    public class CustomerContact : ObservableObject
    {
        /// <summary>
        /// This is the only constructor, so every contact is created with a customer id; ContactId
        /// stays 0 until it is set.
        /// </summary>
        public CustomerContact(int customerId)
        {
            this.CustomerId = customerId;
        }
        public int ContactId { get; set; }
        public int CustomerId { get; set; }
        private string firstName;
        public string FirstName
        {
            get
            {
                return firstName;
            }
            set
            {
                SetProperty(ref firstName, value);
            }
        }
        private string lastName;
        public string LastName
        {
            get
            {
                return lastName;
            }
            set
            {
                SetProperty(ref lastName, value);
            }
        }
        /// <summary>
        /// The nullable id is kept apart from the phone text, and this class never links the two.
        /// </summary>
        public int? BusinessPhoneId { get; set; }
        private string businessPhone;
        public string BusinessPhone
        {
            get
            {
                return businessPhone;
            }
            set
            {
                SetProperty(ref businessPhone, value);
            }
        }
        public int? EmailId { get; set; }
        private string email;
        public string Email
        {
            get
            {
                return email;
            }
            set
            {
                SetProperty(ref email, value);
            }
        }
        public bool PrimaryContact { get; set; }
        public bool Active { get; set; }

        public string FullName
        {
            get
            {
                // Joins the two parts with one space, so a null last name gives "Sam " with a
                // trailing space; FullName is not notified when either part changes.
                return $"{FirstName} {LastName}";
            }
        }
    }
}
