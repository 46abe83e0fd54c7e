/*
 * Request body for a territory: a sales key, a Created action with a -1 wizard id, and a
 * SalesArea.
 */
using System;
using DravaRo.Client.Models.Requests.WonLossCustomerWizard;

namespace DravaRo.Client.Models.Requests.CustomerWizard
{
    public class Territory
    {
        public long SalesKey { get; set; }
        public long Action = (long)EntityAction.Created;
        public long WizardId = -1;
        public SalesArea SalesArea { get; set; }
    }

    public class SalesArea
    {
        /// <summary>
        /// Wraps the int in a Structure, where it is widened to long.
        /// </summary>
        public SalesArea(int structure)
        {
            Structure = new Structure() { SalesStructureTypeId = structure };
        }

        public Structure Structure { get; set; }
    }

    public class Structure
    {
        public long SalesStructureTypeId { get; set; }
    }
}
