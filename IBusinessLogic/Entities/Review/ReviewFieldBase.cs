/*
 * Base for one review field: the JSON-mapped settings (header, mandatory, editable, persistence,
 * type tag) plus abstract value handling that subclasses implement. A new field starts editable,
 * mandatory, not persisted and pristine, so InputRequired is true until either flag is cleared.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Resources.Types;
using Utilities.StringExtensions;

namespace IBusinessLogic.Entities.Review
{
    public abstract class ReviewFieldBase : IReviewField, INotifyPropertyChanged, IComparable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonProperty("header")]
        public string Header { get; set; }

        [JsonProperty("mandatory")]
        public bool Mandatory { get; set; }

        [JsonProperty("editable")]
        public bool Editable { get; set; }

        [JsonProperty("persistent")]
        public PersistenceType Persistent { get; set; }

        /// <summary>
        /// This is a protected field rather than a property, but Json.NET still reads and writes it
        /// because of the JsonProperty attribute.
        /// </summary>
        [JsonProperty("type")]
        protected string Type;

        [JsonIgnore]
        public string Variable { get; set; }

        [JsonIgnore]
        public bool IsPristine { get; protected set; }

        public virtual bool InputRequired => Mandatory && Editable;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public abstract string ValueToString(string format = null);
        public abstract void SetValue(object value);
        public abstract void ResetValue();

        /// <summary>
        /// MemberwiseClone copies every field, then Header and Variable are replaced through
        /// SafeStringCopy. Reference-type members added by subclasses stay shared unless an
        /// override copies them.
        /// </summary>
        public virtual IReviewField DeepCopy()
        {
            ReviewFieldBase copy = (ReviewFieldBase) this.MemberwiseClone();
            copy.Header = this.Header.SafeStringCopy();
            copy.Variable = this.Variable.SafeStringCopy();
            return copy;
        }

        /// <summary>
        /// Orders fields by Header using string CompareTo. Anything that is not a ReviewFieldBase,
        /// including null, throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            ReviewFieldBase field = obj as ReviewFieldBase;
            if (field == null) throw new ArgumentException();
            return Header.CompareTo(field.Header);
        }

        public ReviewFieldBase()
        {
            Editable = true;
            Mandatory = true;
            Persistent = PersistenceType.None;
            IsPristine = true;
        }
    }
}
