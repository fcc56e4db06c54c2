using Resources.Types;
using Utilities.Formatting;
using wyDay.TurboActivate;
using static Utilities.Collection.CollectionHelper;

namespace LimeLM
{
    public partial class LimeLMProvider
    {
        /// <summary>
        /// Works out the state when no genuine licence is found: a trial started on this machine runs while
        /// the library counts days left for it; an e-mail given for a trial not yet started reads as
        /// requested; a licence that was stored but is no longer genuine was deactivated elsewhere. A trial
        /// the library refuses throws out to CheckLicense. PaidUpdatesState is set to a trial state, so
        /// the onboarding chooses its screen from LicenseState; a state the older licence's migration set
        /// is kept unless a trial runs, so a failed migration shows the onboarding's migration-error screen.
        /// </summary>
        private void ProcessUnlicensed(LicenseState licenseStateBeforeUpdate)
        {
            if (!m_TrialCallbackSubscription)
            {
                m_TurboActivate.TrialChange += TurboActivate_TrialChange;
                m_TrialCallbackSubscription = true;
            }

            LicenseInformation.PaidUpdatesState = LicenseInformation.PaidUpdatesState.In(PaidUpdatesState.LicenseMigrationFailed, PaidUpdatesState.MigrationFromDevMateNotPerformed) ? LicenseInformation.PaidUpdatesState : PaidUpdatesState.TRIAL_ENDED;

            var progressState = BrateNix.SettingProvider.Instance.GetSetting("License").GetValue<LicenseProgressState>("ProgressState");

            if (progressState.In(LicenseProgressState.TrialProcessActivating, LicenseProgressState.TrialProcessCompleted))
            {
                // The library counts the days of a verified trial only after it is used again at each start.
                string email = BrateNix.SettingProvider.Instance.GetSetting("License").GetValue<string>("Email");
                m_TurboActivate.UseTrial(TA_Flags.TA_SYSTEM | TA_Flags.TA_VERIFIED_TRIAL, StringFormatting.Truncate(email, 255));
                LicenseInformation.TrialDaysLeft = (int)m_TurboActivate.TrialDaysRemaining(TA_Flags.TA_SYSTEM | TA_Flags.TA_VERIFIED_TRIAL);

                if (LicenseInformation.TrialDaysLeft > 0)
                {
                    LicenseInformation.LicenseState = LicenseState.UnlicensedTrialActivated;
                    LicenseInformation.PaidUpdatesState = PaidUpdatesState.TRIAL_RUNNING;
                }
                else
                {
                    LicenseInformation.LicenseState = LicenseState.UnlicensedTrialExpired;
                }
            }
            else if (licenseStateBeforeUpdate.In(LicenseState.Licensed, LicenseState.UnlicensedUpdatesExpired, LicenseState.UnlicensedProjectExpired))
            {
                LicenseInformation.LicenseState = LicenseState.LICENSE_DEACTIVATED_EXTERNALLY;
            }
            else if (progressState == LicenseProgressState.TrialProcessProvidingInfo)
            {
                LicenseInformation.LicenseState = LicenseState.UnlicensedTrialNotActivated;
            }
            else
            {
                LicenseInformation.LicenseState = LicenseState.Unlicensed;
            }
        }

        /// <summary>
        /// Hands the licence state to the program's settings. Only a licence (also one whose paid updates
        /// ended) or a trial with days left gives the full program; everything else runs Free, with the
        /// transfer limit.
        /// </summary>
        private void ApplyLicenseToSettings()
        {
            var settings = BrateNix.SettingProvider.Instance;
            bool licensed = LicenseInformation.LicenseState.In(LicenseState.Licensed, LicenseState.UnlicensedUpdatesExpired);
            bool trialRunning = LicenseInformation.LicenseState == LicenseState.UnlicensedTrialActivated && LicenseInformation.TrialDaysLeft > 0;

            settings.TrialDaysLeft = trialRunning ? LicenseInformation.TrialDaysLeft : 0;
            settings.LicenseType = licensed ? (LicenseInformation.Pro ? LicenseType.Pro : LicenseType.Plus) : trialRunning ? LicenseType.Trial : LicenseType.Free;
            settings.HedgeMode = licensed || trialRunning ? HedgeMode.FULL : HedgeMode.Free;
            settings.LicenseState = LicenseInformation.LicenseState;
        }
    }
}
