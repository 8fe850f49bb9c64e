/*
 * Holds a name and a string value that are compared as a pair and printed as name=value.
 */
namespace Matrox
{
    public class NameValuePair
    {
        //Methods
        public NameValuePair()
        {
        }

        public NameValuePair(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }

        //Properties
        public string Name { get; set; }

        public string Value { get; set; }

        public override string ToString()
        {
            // A null part prints as empty, so Name "a" with a null Value gives "a=".
            return this.Name + "=" + this.Value;
        }

        public override bool Equals(object obj)
        {
            bool returnValue = false;
            if (obj is NameValuePair)
            {
                NameValuePair nameValuePair = (NameValuePair)obj;
                // Uses ordinal string equality, so case matters and two null names count as equal.
                if ((this.Name == nameValuePair.Name) && (this.Value == nameValuePair.Value))
                {
                    returnValue = true;
                }
            }
            return returnValue;
        }
    }
}
