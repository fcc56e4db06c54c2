using System;
using System.ComponentModel;
using Resources.Types;

namespace IBusinessLogic.Entities.Review
{
    /// <summary>
    /// The ReviewField Interface.
    /// </summary>
    public interface IReviewField : INotifyPropertyChanged, IComparable
    {
        /// <summary>
        /// Gets or sets the header.
        /// </summary>
        /// <value>
        /// The header.
        /// </value>
        string Header { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not this field is mandatory.
        /// </summary>
        /// <value>
        /// <c>true</c> if mandatory; otherwise, <c>false</c>.
        /// </value>
        bool Mandatory { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not this field is editable after saving it once.
        /// </summary>
        /// <value>
        /// <c>true</c> if edit ability; otherwise, <c>false</c>.
        /// </value>
        bool Editable { get; set; }

        /// <summary>
        /// Gets or sets the persistent.
        /// </summary>
        /// <value>
        /// The persistent.
        /// </value>
        PersistenceType Persistent { get; set; }

        /// <summary>
        /// If InputRequired returns true, the variable has to be filled out by the user.
        /// If InputRequired returns false, the variable has been provided by a file.
        /// </summary>
        bool InputRequired { get; }

        /// <summary>
        /// The variable this review field is linked to.
        /// </summary>
        string Variable { get; set; }

        /// <summary>
        /// Returns if the field is still pristine
        /// </summary>
        bool IsPristine { get; }

        /// <summary>
        /// The Value to string method.
        /// </summary>
        /// <param name="format">
        /// The format.
        /// </param>
        /// <returns>
        /// A String.
        /// </returns>
        string ValueToString(string format = null);

        /// <summary>
        /// Gets a deep copy of this review field.
        /// </summary>
        /// <returns>
        /// A deep copy.
        /// </returns>
        IReviewField DeepCopy();

        /// <summary>
        /// Set the value of the review field.
        /// </summary>
        /// <param name="value">
        /// The value to set.
        /// </param>
        void SetValue(object value);

        /// <summary>
        /// Reset this review field to its default value.
        /// </summary>
        void ResetValue();
    }
}
