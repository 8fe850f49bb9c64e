using System;
using System.Security;
using System.Runtime.InteropServices;

namespace Matrox
{
    /// <summary>
    /// Pairs a name with a SecureString value; equality compares the values without making managed
    /// strings.
    /// </summary>
    public class SecureNameValuePair
    {
        public SecureNameValuePair()
        {
        }

        public SecureNameValuePair(string name, SecureString value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public SecureString Value { get; set; }

        /// <summary>Compares data of two SecureNameValuePair instances for equality.</summary>
        public override bool Equals(object obj)
        {
            bool equal = false;

            if (obj is SecureNameValuePair)
            {
                SecureNameValuePair valuePairObject = (SecureNameValuePair)obj;

                if (Name == valuePairObject.Name)
                {
                    IntPtr unmanagedStr1 = IntPtr.Zero;
                    IntPtr unmanagedStr2 = IntPtr.Zero;

                    try
                    {
                        // BSTR copies give direct access to the characters; both are zeroed and
                        // freed in the finally block even when an exception occurs.
                        unmanagedStr1 = Marshal.SecureStringToBSTR(Value);
                        unmanagedStr2 = Marshal.SecureStringToBSTR(valuePairObject.Value);

                        // Length of each SecureString is stored at offset -4 of its buffer
                        Int32 strLength1 = Marshal.ReadInt32(unmanagedStr1, -4);
                        // The BSTR length prefix counts bytes, not characters, so the loop below
                        // covers every byte of the value.
                        Int32 strLength2 = Marshal.ReadInt32(unmanagedStr2, -4);

                        if (strLength1 == strLength2)
                        {
                            equal = true;

                            // There's a terminating char at the end of the string - don't compare it, doesn't exist in string length
                            for (int i = 0; i < strLength1; ++i)
                            {
                                byte str1Char = Marshal.ReadByte(unmanagedStr1, i);
                                byte str2Char = Marshal.ReadByte(unmanagedStr2, i);
                                if (str1Char != str2Char)
                                {
                                    equal = false;
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any marshalling failure, such as a null value, is treated as not equal.
                        equal = false;
                    }
                    finally
                    {
                        if (unmanagedStr2 != IntPtr.Zero)
                        {
                            Marshal.ZeroFreeBSTR(unmanagedStr2);
                        }
                        if (unmanagedStr1 != IntPtr.Zero)
                        {
                            Marshal.ZeroFreeBSTR(unmanagedStr1);
                        }
                    }
                }
            }
            return equal;
        }

        /// <summary>Gives a hash code from the Name, which equal pairs share; the value stays unread.</summary>
        public override int GetHashCode()
        {
            return Name == null ? 0 : Name.GetHashCode();
        }
    }
}
