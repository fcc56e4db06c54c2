using Newtonsoft.Json;

namespace IBusinessLogic.Entities.Review
{
    /// <summary>
    /// Represents a yes/no parameter for review session
    /// </summary>
    public class ReviewFieldBoolean : ReviewFieldBase
    {
        private bool m_Value;

        public ReviewFieldBoolean()
        {
            Type = "bool";
        }

        /// <summary>
        /// Default value for parameter
        /// </summary>
        [JsonProperty("defaultValue")]
        public bool DefaultValue { get; set; }

        /// <summary>
        /// Value of the parameter
        /// </summary>
        [JsonProperty("value")]
        public bool Value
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
        /// A yes/no answer is always given, so it never asks for input.
        /// </summary>
        public override bool InputRequired => false;

        public override string ValueToString(string format = null)
        {
            return Value.ToString();
        }

        public override void SetValue(object value)
        {
            Value = System.Convert.ToBoolean(value);
        }

        public override void ResetValue()
        {
            Value = DefaultValue;
        }
    }
}
