using System;
using System.Globalization;
using Newtonsoft.Json;

namespace IBusinessLogic.Entities.Review
{
    /// <summary>
    /// Represents a date and/or time parameter for review session
    /// </summary>
    public class ReviewFieldDateTime : ReviewFieldBase
    {
        private DateTime? m_Value;

        public ReviewFieldDateTime()
        {
            Type = "datetime";
            DateEnabled = true;
        }

        [JsonProperty("dateEnabled")]
        public bool DateEnabled { get; set; }

        [JsonProperty("timeEnabled")]
        public bool TimeEnabled { get; set; }

        /// <summary>
        /// Value of the parameter
        /// </summary>
        [JsonProperty("value")]
        public DateTime? Value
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

        /// <summary>
        /// "date" gives the date part, "time" the time part; without a format, the enabled parts.
        /// </summary>
        public override string ValueToString(string format = null)
        {
            if (Value == null)
            {
                return null;
            }

            string date = Value.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            string time = Value.Value.ToString("HH:mm:ss", CultureInfo.InvariantCulture);

            switch (format)
            {
                case "date":
                    return date;
                case "time":
                    return time;
                default:
                    return DateEnabled && TimeEnabled ? date + " " + time : TimeEnabled ? time : date;
            }
        }

        public override void SetValue(object value)
        {
            Value = value == null ? (DateTime?)null : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
        }

        public override void ResetValue()
        {
            Value = DateTime.Now;
        }
    }
}
