/*
 * Attaches culture-tagged display texts to enum members. One member may carry several of these
 * attributes, one per culture. A lookup first looks for an exact culture match and then falls back
 * to the invariant-culture text.
 */
using System;
using System.Reflection;
using System.Globalization;

namespace ZALNOMEX.LightOne
{
    /// <summary>
    /// Represents a attribute for enum types.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class EnumDescriptionAttribute : Attribute
    {
        private string description;
        private CultureInfo culture;
        /// <summary>
        /// Gets a user friend description of enum.
        /// </summary>
        public string Description { get { return description; } }
        /// <summary>
        /// Gets or Sets the used culture to get the right description for a specific idiom.
        /// </summary>
        public CultureInfo Culture
        {
            get
            {
                return culture;
            }
            set
            {
                this.culture = value;
            }
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="description">The user friend join string.</param>
        public EnumDescriptionAttribute(string description)
        {
            this.description = description;
            // Defaulting to the invariant culture means that a description declared without a
            // culture is the one found by the fallback pass in GetDefinedAttribute(value,
            // culture).
            this.culture = CultureInfo.InvariantCulture;
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="description">The user friend join string.</param>
        /// <param name="culture">Indicates to what culture both description collection.</param>
        public EnumDescriptionAttribute(string description, CultureInfo culture)
        {
            this.description = description;
            this.culture = culture;
        }
        /// <summary>
        /// Gets a value indicating whether the specified value has defined an EnumDescriptionAttribute.
        /// </summary>
        /// <param name="value">The value to verify.</param>
        /// <remarks>Before calls any function of this class always first checks whether there is a change. <seealso cref="EnumDescriptionAttribute.GetDefinedAttribute(object)"/></remarks>
        public static bool IsDefined(object value)
        {
            // This checks the enum member field that both GetDefinedAttribute overloads read; a value
            // that matches no single member has none.
            FieldInfo field = value.GetType().GetField(Enum.GetName(value.GetType(), value) ?? String.Empty);
            return field != null && field.GetCustomAttributes(typeof(EnumDescriptionAttribute), false).Length > 0;
        }
        /// <summary>
        /// Gets a collection of EnumDescriptionAttribute.
        /// </summary>
        /// <param name="value">The enum value.</param>
        /// <returns>Returns all descriptions define into enum value.</returns>
        public static EnumDescriptionAttribute[] GetDefinedAttribute(object value)
        {
            Type type = value.GetType();
            // Enum.GetName returns null for a value that matches no single member, so the field
            // lookup then fails with an exception instead of returning an empty array.
            FieldInfo field = type.GetField(Enum.GetName(type, value));
            object[] attribute = field.GetCustomAttributes(typeof(EnumDescriptionAttribute), false);
            // The result has one entry per attribute on the member, in the order reflection
            // returns them, and is empty when the member has none.
            EnumDescriptionAttribute[] attributes = new EnumDescriptionAttribute[attribute.Length];

            for (int i = 0; i < attribute.Length; i++)
            {
                attributes[i] = attribute[i] as EnumDescriptionAttribute;
            }
            return attributes;
        }
        /// <summary>
        /// Gets the specified EnumDescriptionAttribute pertains to a culture, or null when not exists pertains to a culture, else returns a CultureInvariant culture.
        /// </summary>
        /// <param name="value">The enum value.</param>
        /// <param name="culture">The to what culture descripton was defined.</param>
        public static EnumDescriptionAttribute GetDefinedAttribute(object value, CultureInfo culture)
        {
            Type type = value.GetType();
            FieldInfo field = type.GetField(Enum.GetName(type, value));
            object[] attribute = field.GetCustomAttributes(typeof(EnumDescriptionAttribute), false);
            EnumDescriptionAttribute[] attributes = new EnumDescriptionAttribute[attribute.Length];

            for (int i = 0; i < attribute.Length; i++)
            {
                attributes[i] = attribute[i] as EnumDescriptionAttribute;
                // CultureInfo does not overload ==, so this is a reference comparison, and the
                // stored Culture must be the very instance passed in.
                if (attributes[i].Culture == culture)
                {
                    return attributes[i];
                }
            }
            // This is the second pass. For example, a member with an invariant "Red" and a
            // culture-tagged "Vermelho" returns "Vermelho" only for that exact culture instance
            // and "Red" for any other culture.
            for (int i = 0; i < attribute.Length; i++)
            {
                attributes[i] = attribute[i] as EnumDescriptionAttribute;
                if (attributes[i].Culture == CultureInfo.InvariantCulture)
                {
                    return attributes[i];
                }
            }
            // Null means the member has neither the requested culture nor an invariant-culture
            // description.
            return null;
        }
    }
}
