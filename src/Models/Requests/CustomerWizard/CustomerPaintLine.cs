/*
 * Request body for one paint line on a customer. Several fields start with fixed defaults,
 * including -1 ids and a Created action.
 */
using System;
using DravaRo.Client.Models.Requests.WonLossCustomerWizard;

namespace DravaRo.Client.Models.Requests.CustomerWizard
{
    public class CustomerPaintLine
    {
        public long Id = -1;
        public long ActivationReasonId = 9575;
        /// <summary>
        /// Stores the EntityAction enum as its long value.
        /// </summary>
        public long Action = (long)EntityAction.Created;
        public long WizardId = -1;
        public long WizardBatchId = -1;
        public long PaintLineId { get; set; }
        public DateTime DateActivated { get; set; }
        public PaintBrand PaintBrand { get; set; }
    }
}
