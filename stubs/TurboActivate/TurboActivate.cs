// Stands in for the TurboActivate licensing library (namespace wyDay.TurboActivate), which no registry here
// serves and which asks the licence server. This stand-in never finds a licence: it is never genuine nor
// activated, reads no product key or licence field, refuses every key and every trial with the exceptions
// the library throws, and makes no key.
using System;

namespace wyDay.TurboActivate
{
    public enum IsGenuineResult
    {
        Genuine,
        GenuineFeaturesChanged,
        NotGenuine,
        InternetError
    }

    [Flags]
    public enum TA_Flags : uint
    {
        TA_SYSTEM = 1,
        TA_VERIFIED_TRIAL = 2
    }

    public enum TA_DateCheckFlags : uint
    {
        TA_HAS_NOT_EXPIRED = 1
    }

    public class StatusArgs : EventArgs
    {
    }

    public class TurboActivate
    {
        public TurboActivate(string versionGuid, string pdetsFilename)
        {
        }

        /// <summary>
        /// Raised when a trial runs out while the program runs; no trial ever runs here.
        /// </summary>
        public event EventHandler<StatusArgs> TrialChange
        {
            add { }
            remove { }
        }

        public IsGenuineResult IsGenuine()
        {
            return IsGenuineResult.NotGenuine;
        }

        public bool IsActivated()
        {
            return false;
        }

        public string GetPKey()
        {
            throw new TurboActivateException("No product key is saved.");
        }

        public string GetFeatureValue(string featureName)
        {
            throw new TurboActivateException("The feature " + featureName + " is not set: the product is not activated.");
        }

        public bool IsDateValid(string dateTime, TA_DateCheckFlags flags)
        {
            return false;
        }

        /// <summary>
        /// Saves nothing: no key is valid.
        /// </summary>
        public bool CheckAndSavePKey(string productKey, TA_Flags flags)
        {
            return false;
        }

        public void Activate()
        {
            throw new InvalidProductKeyException();
        }

        public void Deactivate(bool eraseProductKey)
        {
            throw new TurboActivateException("The product is not activated.");
        }

        public void UseTrial(TA_Flags flags, string extraData)
        {
            throw new TrialExpiredException();
        }

        public uint TrialDaysRemaining(TA_Flags flags)
        {
            throw new TrialExpiredException();
        }

        public void ExtendTrial(string trialExtension, TA_Flags flags)
        {
            throw new InvalidProductKeyException();
        }
    }

    public class TurboActivateException : Exception
    {
        public TurboActivateException(string message) : base(message)
        {
        }
    }

    public class TrialExpiredException : TurboActivateException
    {
        public TrialExpiredException() : base("The trial has expired or is not available.")
        {
        }
    }

    public class InvalidProductKeyException : TurboActivateException
    {
        public InvalidProductKeyException() : base("The product key is invalid or no product key was saved.")
        {
        }
    }

    public class InternetTimeoutException : TurboActivateException
    {
        public InternetTimeoutException() : base("The connection to the server timed out.")
        {
        }
    }

    public class PkeyMaxUsedException : TurboActivateException
    {
        public PkeyMaxUsedException() : base("The product key has no activations left.")
        {
        }
    }

    public class PkeyRevokedException : TurboActivateException
    {
        public PkeyRevokedException() : base("The product key has been revoked.")
        {
        }
    }

    public class AlreadyActivatedException : TurboActivateException
    {
        public AlreadyActivatedException() : base("The product is already activated.")
        {
        }
    }
}
