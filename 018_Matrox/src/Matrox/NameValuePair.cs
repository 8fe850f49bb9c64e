using System;

namespace Matrox
{
    /// <summary>@brief Class <c>NameValuePair</c> is a utility class for manipulating strings;
    ///                 * public API: no.</summary>
    public class NameValuePair
    {
        /// <summary>@brief Default. constructor;
        ///                 * public API: no.</summary>
        public NameValuePair()
        {
        }

        /// <summary>@brief Name,value pair constructor.
        ///                 * public API: no.</summary>
        /// <param name="name">String <c>name</c> is the name of the pair;
        ///                     * public API: no.</param>
        /// <param name="value">String <c>value</c> is the value of the pair;
        ///                     * public API: no.</param>
        public NameValuePair(string name, string value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>@brief User access to the pair name;
        ///                 * public API: no.</summary>
        /// <value>
        ///     String Name is the pair name;
        ///     * public API: no.
        /// </value>
        /// <remarks>Public setter and getter;
        ///          * public API: no.</remarks>
        public string Name { get; set; }

        /// <summary>@brief User access to the pair value.
        ///                 * public API: no.</summary>
        /// <value>String Value is the pair value: no.</value>
        /// <remarks>Public setter and getter;
        ///          * public API: no.</remarks>
        public string Value { get; set; }

        /// <summary>
        /// Gives "name=value"; null parts become empty text.
        /// </summary>
        public override string ToString()
        {
            return Name + "=" + Value;
        }

        /// <summary>Compares data of two NameValuePair instances for equality.</summary>
        public override bool Equals(object obj)
        {
            bool equal = false;

            if (obj is NameValuePair)
            {
                NameValuePair valuePairObject = (NameValuePair)obj;

                equal = ((Name == valuePairObject.Name) && (Value == valuePairObject.Value));
            }

            return equal;
        }

        /// <summary>Gives a hash code built from the same data that Equals compares.</summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = (hash * 31) + (Name == null ? 0 : Name.GetHashCode());
                hash = (hash * 31) + (Value == null ? 0 : Value.GetHashCode());
                return hash;
            }
        }
        
    } // End of class <c>NameValuePair</c>;
}
