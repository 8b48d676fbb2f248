using System;
namespace com.normenex.taldemex.client.sdk.components.resource.impl.nmas
{
    /// <summary>
    /// The PDX Integer.
    /// </summary>
    public class PDXInteger : PDXClass
    {
        
        //----------------------------------------------------------------------
        // Attributes
        //----------------------------------------------------------------------
        private int val;

        //----------------------------------------------------------------------
        // Constructors
        //----------------------------------------------------------------------
        /// <summary>
        /// Creates a PDX Integer object from a int value.
        /// </summary>
        /// <param name="val">integer</param>
        public PDXInteger(int val)
            : base(PDXClass.INT)
        {
            this.val = val;
        }
        /// <summary>
        /// Creates a PDX Integer object from a byte array.
        /// </summary>
        /// <param name="value">integer bytes</param>
        public PDXInteger(byte[] value)
            : base(PDXClass.INT)
        {
            // Little-endian. The 1-, 2- and 3-byte forms sign-extend their top byte, so {0xFF}
            // gives -1 and {0x2C, 0x01} gives 300. Any other length is read as four bytes.
            if (value.Length == 1)
            {
                this.val = ((sbyte)value[0]);
            } else if (value.Length == 2)
            {
                this.val = ((sbyte)value[1] << 8) +
                    ((value[0] & 0xff));
            } else if (value.Length == 3)
            {
                this.val = ((sbyte)value[2] << 16) +
                    ((value[1] & 0xff) << 8) +
                    ((value[0] & 0xff));
            } else // size should be 4
            {
                this.val = ((value[3] & 0xff) << 24) +
                    ((value[2] & 0xff) << 16) +
                    ((value[1] & 0xff) << 8) +
                    ((value[0] & 0xff));
            }
        }
        //----------------------------------------------------------------------
        // Overwritten methods
        //----------------------------------------------------------------------
        /// <summary>
        /// Creates data in PDX format.
        /// </summary>
        /// <returns>byte array with PDX data</returns>
        public virtual byte[] toByteArray()
        {
            // Writes the shortest of 1, 2 or 4 little-endian bytes. 300 encodes as C0 02 2C 01.
            // -128 takes two bytes because its absolute value is 128.
            byte[] value;

            // The cast to long keeps Math.Abs from throwing OverflowException on int.MinValue.
            if (System.Math.Abs((long) val) < 128) //fits in 1 signed byte
            {
                value = new byte[1];
                value[0] = (byte)((val) & 0xff);
            }
            else if (System.Math.Abs((long) val) < 32768) //fits insigned 2 byte
            {
                value = new byte[2];
                value[0] = (byte)((val) & 0xff);
                value[1] = (byte)((val >> 8) & 0xff);
            }
            else //fits in 4 bytes
            {
                value = new byte[4];
                value[0] = (byte)((val) & 0xff);
                value[1] = (byte)((val >> 8) & 0xff);
                value[2] = (byte)((val >> 16) & 0xff);
                value[3] = (byte)((val >> 24) & 0xff);
            }
            return base.toByteArray(value);
        }
        //----------------------------------------------------------------------
        // Utility-methods
        //----------------------------------------------------------------------
        /// <summary>
        /// Returns the integer.
        /// </summary>
        /// <returns>integer</returns>
        virtual public int Value
        {
            get
            {
                return val;
            }

        }
    }
}
