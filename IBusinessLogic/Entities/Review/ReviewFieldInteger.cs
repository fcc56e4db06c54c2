using Newtonsoft.Json;

namespace IBusinessLogic.Entities.Review
{
    /// <summary>
    /// Represents a number parameter for review session, optionally counting up per source
    /// </summary>
    public class ReviewFieldInteger : ReviewFieldBase
    {
        private int? m_Value;

        public ReviewFieldInteger()
        {
            Type = "int";
        }

        /// <summary>
        /// Default value for parameter
        /// </summary>
        [JsonProperty("defaultValue")]
        public int? DefaultValue { get; set; }

        /// <summary>
        /// Whether the value is raised by one for every new source
        /// </summary>
        [JsonProperty("autoIncrement")]
        public bool AutoIncrement { get; set; }

        /// <summary>
        /// Value of the parameter
        /// </summary>
        [JsonProperty("value")]
        public int? Value
        {
            get { return m_Value; }
            set
            {
                if (m_Value != value)
                {
                    m_Value = value;
                    IsPristine = false;
                    NotifyPropertyChanged();
                }
            }
        }

        public override bool InputRequired => Value == null && base.InputRequired;

        public override string ValueToString(string format = null)
        {
            return Value?.ToString(format);
        }

        public override void SetValue(object value)
        {
            Value = value == null ? (int?)null : System.Convert.ToInt32(value);
        }

        public override void ResetValue()
        {
            Value = DefaultValue;
        }
    }
}
