using Resources.Types;
using Newtonsoft.Json;

namespace IBusinessLogic.Entities.Review
{
    /// <summary>
    /// Represents Hidden parameter for review session
    /// </summary>
    public class ReviewFieldHidden : ReviewFieldBase
    {
        public ReviewFieldHidden()
        {
            Type = "hidden";
        }

        /// <summary>
        /// Default value for parameter
        /// </summary>
        [JsonProperty("defaultValue")]
        public string DefaultValue { get; set; }

        /// <summary>
        /// Value of the parameter
        /// </summary>
        [JsonIgnore]
        public string Value { get; set; }

        /// <summary>
        /// Converts parameter value to string
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public override string ValueToString(string format = null)
        {
            // Any format argument is ignored, so the raw value is returned as-is and may be null.
            return Value;
        }

        /// <summary>
        /// Return true if input is required otherwise false
        /// </summary>
        public override bool InputRequired
        {
            get
            {
                // Session-persistent hidden fields always ask for input, whatever value they
                // already hold.
                if (Persistent == PersistenceType.Session)
                    return true;

                // Otherwise input is needed only while no value has been set and the base rules
                // still require it.
                return Value == null && base.InputRequired;
            }
        }

        /// <summary>
        /// Deep copies current value
        /// </summary>
        /// <returns></returns>
        public override IReviewField DeepCopy()
        {
            // The base copy is cast back to this type, so the base DeepCopy must create an
            // instance of the runtime type.
            var copy = (ReviewFieldHidden)base.DeepCopy();
            copy.DefaultValue = Utilities.StringExtensions.StringHelper.SafeStringCopy(DefaultValue);
            copy.Value = Utilities.StringExtensions.StringHelper.SafeStringCopy(Value);
            return copy;
        }

        /// <summary>
        /// Sets parameter value
        /// </summary>
        /// <param name="value"></param>
        public override void SetValue(object value)
        {
            // Throws InvalidCastException when given a non-string; null passes and clears the
            // value.
            Value = (string)value;
        }

        /// <summary>
        /// Resets parameter value to default
        /// </summary>
        public override void ResetValue()
        {
            // Reset shares the default string reference rather than copying it.
            Value = DefaultValue;
        }
    }
}
