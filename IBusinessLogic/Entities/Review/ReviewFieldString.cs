using Newtonsoft.Json;

namespace IBusinessLogic.Entities.Review
{
    /// <summary>
    /// Represents a text parameter for review session
    /// </summary>
    public class ReviewFieldString : ReviewFieldBase
    {
        private string m_Value;
        private bool m_Editing;

        public ReviewFieldString()
        {
            Type = "string";
        }

        /// <summary>
        /// Default value for parameter
        /// </summary>
        [JsonProperty("defaultValue")]
        public string DefaultValue { get; set; }

        /// <summary>
        /// Value of the parameter
        /// </summary>
        [JsonProperty("value")]
        public string Value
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

        /// <summary>
        /// True while the user is typing in the field
        /// </summary>
        [JsonIgnore]
        public bool Editing
        {
            get { return m_Editing; }
            set
            {
                m_Editing = value;
                NotifyPropertyChanged();
            }
        }

        public override bool InputRequired => string.IsNullOrEmpty(Value) && base.InputRequired;

        public override string ValueToString(string format = null)
        {
            return Value;
        }

        public override void SetValue(object value)
        {
            Value = value?.ToString();
        }

        public override void ResetValue()
        {
            Value = DefaultValue;
        }
    }
}
