/*
 * Moves customer contacts between the server and a local SQLite table in both directions.
 * Downloaded contacts replace any local rows that share both ContactId and CustomerId, and are
 * then inserted. Local rows flagged HasToBeSync are uploaded one at a time through the inherited
 * save call and are removed locally once that call reports success.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DravaRo.Client.Models;
using DravaRo.Client.Models.Local;
using DravaRo.Client.Persistance;
using DravaRo.Client.Services.Sync;
using SQLite;

namespace DravaRo.Client.Services.Sync
{
    public class CustomersContactsSyncService : CustomerContactsService, ICustomersContactsSyncService
    {
        private readonly SQLiteAsyncConnection connection;

        public CustomersContactsSyncService()
        {
            connection = SQLiteDb.GetAsyncConnection();
        }

        public async Task<IEnumerable<CustomerContact>> DownloadCustomerContactsAsync(string authToken,
            int selectedSegmentId, int selectedTerritoryId, DateTime? lastDownloadDateTime)
        {
            var url = ApiEndpoint + "/API/Customers/GetCustomerContactsForVPMobile?";
            url += $"SelectedSegmentID={selectedSegmentId}&";
            url += $"SelectedTerritoryID={selectedTerritoryId}";

            if (lastDownloadDateTime.HasValue)
            {
                // Only the date part is sent, and the time of day of the last download is dropped.
                // The invariant culture keeps the separators and digits independent of the device
                // locale.
                url += $"&ModifiedDate={lastDownloadDateTime.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)}";
            }

            var request = new HttpRequestMessage(HttpMethod.Get, new Uri(url));

            return await this.SendAuthenticatedRequestAsync<IEnumerable<CustomerContact>>(request, authToken, Enumerable.Empty<CustomerContact>());
        }

        public async Task SaveCustomerContactsAsync(IEnumerable<CustomerContact> contacts)
        {
            // Empty input returns before any delete, so an empty download leaves the local
            // contacts untouched.
            if (!contacts.Any())
            {
                return;
            }

            // Select is lazy, so the delete step and InsertAllAsync each enumerate it and each
            // builds its own LocalCustomerContact objects.
            var localContacts =
                contacts.Select(x => new LocalCustomerContact()
                {
                    CustomerId = x.CustomerId,
                    ContactId = x.ContactId,
                    FirstName = x.FirstName,
                    LastName = x.LastName,
                    BusinessPhone = x.BusinessPhone,
                    BusinessPhoneId = x.BusinessPhoneId,
                    Email = x.Email,
                    EmailId = x.EmailId,
                    PrimaryContact = x.PrimaryContact,
                    Active = x.Active
                });

            await DeleteExistingContactsAsync(localContacts);
            await connection.InsertAllAsync(localContacts);
        }

        public async Task SyncLocalCustomersContactsAsync(string authToken)
        {
            var localContacts = await connection.Table<LocalCustomerContact>()
                .Where(x => x.HasToBeSync)
                .ToListAsync();

            if (localContacts.Any())
            {
                foreach (var localContact in localContacts)
                {
                    // A contact whose upload returns false stays flagged in the table and is tried
                    // again on the next sync.
                    var synced = await UploadLocalContactAsync(authToken, localContact);
                    if (synced)
                    {
                        await connection.DeleteAsync(localContact);
                    }
                }
            }
        }

        private async Task<bool> UploadLocalContactAsync(string authToken, LocalCustomerContact localContact)
        {
            // Only the customer id, names, phone and email are sent. The local row's ContactId and
            // its phone and email ids are not copied.
            var contact = new CustomerContact(localContact.CustomerId)
            {
                FirstName = localContact.FirstName,
                LastName = localContact.LastName,
                BusinessPhone = localContact.BusinessPhone,
                Email = localContact.Email
            };

            return await SaveCustomerContactAsync(authToken, contact);
        }

        private async Task DeleteExistingContactsAsync(IEnumerable<LocalCustomerContact> contactsToBeAdded)
        {
            // Loads the whole local table and tests each row against every incoming contact, so
            // the cost grows with the product of the two counts.
            var allLocalContacts = await connection.Table<LocalCustomerContact>().ToListAsync();
            var contactsToBeRemoved = allLocalContacts.Where(existingContact => ContactShouldBeRemoved(existingContact, contactsToBeAdded)).ToList();

            var tasks = new List<Task>();
            foreach (var contactToBeRemoved in contactsToBeRemoved)
            {
                // The deletes are all started before any is awaited, and Task.WhenAll waits for
                // the whole group.
                tasks.Add(connection.DeleteAsync(contactToBeRemoved));
            }

            await Task.WhenAll(tasks);
        }

        private bool ContactShouldBeRemoved(LocalCustomerContact existingContact,
            IEnumerable<LocalCustomerContact> contactsToBeAdded)
        {
            // A row matches only when both ids agree, so the same ContactId under another customer
            // is kept.
            return contactsToBeAdded.Any(newContact => newContact.ContactId == existingContact.ContactId && newContact.CustomerId == existingContact.CustomerId);
        }
    }
}
