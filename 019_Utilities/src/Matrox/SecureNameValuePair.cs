/*
 * Pairs a name with a SecureString value and compares two pairs by name and by the value's
 * characters, clearing the unmanaged copies it makes along the way.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Matrox
{
    public class SecureNameValuePair
    {
        //Methods
        public SecureNameValuePair()
        {
        }

        public SecureNameValuePair(string name, SecureString value)
        {
            this.Name = name;
            this.Value = value;
        }

        //Properties
        public string Name { get; set; }

        public SecureString Value { get; set; }

        public override bool Equals(object obj)
        {
            bool returnValue = false;
            if (obj is SecureNameValuePair)
            {
                SecureNameValuePair secureNameValuePair = (SecureNameValuePair)obj;
                // Values are compared only when the names match. Each SecureString is copied to an
                // unmanaged BSTR, whose length prefix at offset -4 gives its size in bytes, and
                // equal lengths are then compared byte by byte. Example: "ab" and "ab" both report
                // 4 bytes and match on all four.
                if (this.Name == secureNameValuePair.Name)
                {
                    IntPtr pValue1 = IntPtr.Zero;
                    IntPtr pValue2 = IntPtr.Zero;

                    try
                    {
                        pValue1 = Marshal.SecureStringToBSTR(this.Value);
                        pValue2 = Marshal.SecureStringToBSTR(secureNameValuePair.Value);

                        int length1 = Marshal.ReadInt32(pValue1, -4);
                        int length2 = Marshal.ReadInt32(pValue2, -4);
                        if (length1 == length2)
                        {
                            returnValue = true;

                            for (int index = 0; index < length1; ++index)
                            {
                                byte b1 = Marshal.ReadByte(pValue1, index);
                                byte b2 = Marshal.ReadByte(pValue2, index);

                                if (b1 != b2)
                                {
                                    returnValue = false;
                                    break;
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Any marshalling failure, such as a null Value, makes the pairs unequal.
                        returnValue = false;
                    }
                    finally
                    {
                        // Both BSTRs are zeroed and freed whether or not the comparison threw, so
                        // the plain-text copies don't stay in memory. The IntPtr.Zero checks skip
                        // a copy that was never made.
                        if (pValue2 != IntPtr.Zero)
                            Marshal.ZeroFreeBSTR(pValue2);

                        if (pValue1 != IntPtr.Zero)
                            Marshal.ZeroFreeBSTR(pValue1);
                    }
                }
            }
            return returnValue;
        }
    }
}
