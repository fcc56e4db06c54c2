/*
 * Connection settings that mix fixed constants with registry-backed values. Credential, cluster,
 * channel bounds and prefix are returned straight from constants converted to T; Enabled and
 * ResetChannelCode are stored booleans defaulting to false. The channel code and topic are created
 * on their first read and then stored, so every later read returns the same value until the
 * registry value is removed. SetValue writes whatever detail name it gets, without checking it
 * against the names GetValue knows.
 */
using System;
using Utilities.Numbers;

namespace BrateNix.Setting
{
    internal class HedgeConnect : SpecificSettingBase
    {
        private const string APP_ID = "YOUR_APP_ID";
        private const string KEY = "YOUR_KEY";
        private const string SECRET = "YOUR_SECRET";
        private const string CLUSTER = "eu";

        private const int CHANNELCODE_LOWERBOUND = 100000;
        private const int CHANNELCODE_UPPERBOUND = 1000000;
        private const string CHANNEL_PREFIX = "presence-hedge-pairing-";

        private const string TOPIC = "Topic";

        #region SpecificSettingBase Methods

        /// <summary>
        /// Only SetRegistryKeyValue checks anything here: T must be bool, int, string or byte[], or
        /// NotSupportedException is thrown.
        /// </summary>
        public override void SetValue<T>(T newValue, string settingDetail)
        {
            SetRegistryKeyValue(newValue, settingDetail);
        }

        public override T GetValue<T>(string settingDetail)
        {
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            // Details match in any casing; an unknown one throws ArgumentException.
            switch (settingDetail.ToUpperInvariant())
            {
                case "APP_ID":
                    return (T)Convert.ChangeType(APP_ID, typeof(T));
                case "KEY":
                    return (T)Convert.ChangeType(KEY, typeof(T));
                case "SECRET":
                    return (T)Convert.ChangeType(SECRET, typeof(T));
                case "CLUSTER":
                    return (T)Convert.ChangeType(CLUSTER, typeof(T));
                case "CHANNELCODELOWERBOUND":
                    return (T)Convert.ChangeType(CHANNELCODE_LOWERBOUND, typeof(T));
                case "CHANNELCODEUPPERBOUND":
                    return (T)Convert.ChangeType(CHANNELCODE_UPPERBOUND, typeof(T));
                case "CHANNELPREFIX":
                    return (T)Convert.ChangeType(CHANNEL_PREFIX, typeof(T));
                case "ENABLED":
                    return GetRegistryValueSpecialization(defaultValue: (T)Convert.ChangeType(false, typeof(T)), specialization: "Enabled");
                case "RESETCHANNELCODE":
                    return GetRegistryValueSpecialization(defaultValue: (T)Convert.ChangeType(false, typeof(T)), specialization: "ResetChannelCode");
                case "CHANNELCODE":
                    return (T)Convert.ChangeType(RetrieveChannelCode<T>(), typeof(T));
                case "TOPIC":
                    return (T)Convert.ChangeType(RetrieveTopic<T>(), typeof(T));
                default:
                    ThrowArgumentException($"Setting Detail: {settingDetail} does not exists");
                    return (T)Convert.ChangeType(string.Empty, typeof(T));
            }
        }

        #endregion

        #region PrivateMethods

        private int RetrieveChannelCode<T>()
        {
            // First read only: a random number between the bounds is stored as
            // HedgeConnectChannelCode, e.g. 427315, and reused afterwards.
            if(!RegistryKeyExists("ChannelCode"))
            {
                SetRegistryKeyValue(NumbersHelper.GetRandomNumber(CHANNELCODE_LOWERBOUND, CHANNELCODE_UPPERBOUND), "ChannelCode");
            }
            
            // Reads back through T and converts to int, so T must be a type whose value
            // Convert.ToInt32 accepts, such as int or a numeric string.
            return Convert.ToInt32(GetRegistryValueSpecialization<T>(defaultValue: (T)Convert.ChangeType(0, typeof(T)), specialization: "ChannelCode"));
        }

        private string RetrieveTopic<T>()
        {
            if (!RegistryKeyExists(TOPIC))
            {
                // A new Guid without its dashes gives a 32-character hex string (36 characters
                // minus 4), stored once as HedgeConnectTopic.
                SetRegistryKeyValue(Guid.NewGuid().ToString().Replace("-", string.Empty), TOPIC);
            }
            
            return GetRegistryValueSpecialization(defaultValue: (T)Convert.ChangeType(string.Empty, typeof(T)), specialization: TOPIC).ToString();
        }
        #endregion
    }
}
