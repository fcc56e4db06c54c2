using System;
using Resources.Types;

namespace LimeLM
{
    /// <summary>
    /// The licence as the last check found it: its state, the fields of the licence and the error of the
    /// last request.
    /// </summary>
    public class LimeLicenseInformation
    {
        public LicenseState LicenseState { get; set; }

        public PaidUpdatesState PaidUpdatesState { get; set; }

        public LimeError Error { get; set; }

        public string LimeErrorDescription { get; set; }

        public string ProductKey { get; set; }

        public string Email { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        /// <summary>
        /// -1 when no licence is stored.
        /// </summary>
        public int LicenseTypeId { get; set; }

        public string LicenseTypeDescription { get; set; }

        public int Seats { get; set; }

        /// <summary>
        /// -1 for a licence without a time limit.
        /// </summary>
        public int Validity { get; set; }

        public string UserMessage { get; set; }

        /// <summary>
        /// The revisions of closed beta builds the licence may run.
        /// </summary>
        public string[] ClosedBeta { get; set; }

        public bool Pro { get; set; }

        public DateTime? ExpirationDate { get; set; }

        public DateTime? UpdatesUntil { get; set; }

        public int TrialDaysLeft { get; set; }

        /// <summary>
        /// Whole days from today until the paid updates end; 0 without an end date or once it has passed.
        /// </summary>
        public int DaysWithUpdates
        {
            get { return DaysUntil(UpdatesUntil); }
        }

        /// <summary>
        /// Whole days from today until the licence expires; 0 without an expiration date or once it has
        /// passed.
        /// </summary>
        public int DaysUntilExpired
        {
            get { return DaysUntil(ExpirationDate); }
        }

        private static int DaysUntil(DateTime? date)
        {
            return date.HasValue ? Math.Max(0, (int)(date.Value.Date - DateTime.Today).TotalDays) : 0;
        }
    }
}
