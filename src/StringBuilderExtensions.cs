/*
 * Appends integers and floats to a StringBuilder by writing digit characters straight into it
 * instead of formatting through ToString. The unsigned Concat does the digit work; the signed one
 * writes any minus sign and passes the magnitude on; the float one splits a value into an integer
 * part and a rounded fraction and writes both through the integer versions. The shorter overloads
 * fill in base 10, pad character '0', no padding and 5 decimal places.
 */
using System;
using System.Linq;
using System.Text;

namespace IndieEngine
{
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Covers bases up to 16, with upper-case letters for 10 to 15.
        /// </summary>
        static readonly char[] ms_digits = {'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'};
        static readonly uint ms_default_decimal_places = 5;
        static readonly char ms_default_pad_char = '0';

        static public StringBuilder Concat(this StringBuilder string_builder, uint uint_val, uint pad_amount, char pad_char, uint base_val)
        {
            uint num_chars = 0;
            uint value = uint_val;
            // The do-while counts at least one digit, so 0 writes "0".
            do
            {
                value /= base_val;
                num_chars++;
            }
            while (value > 0);

            // Reserves max(pad, digit count) pad characters, then overwrites the rightmost ones
            // from the least significant digit up: 42 with pad 5 becomes "00000", then "00042".
            string_builder.Append(pad_char, (int)Math.Max(pad_amount, num_chars));

            int write_idx = string_builder.Length;

            for (; num_chars > 0; --num_chars)
            {
                --write_idx;
                string_builder[write_idx] = ms_digits[uint_val % base_val];
                uint_val /= base_val;
            }

            return string_builder;
        }
        static public StringBuilder Concat(this StringBuilder string_builder, uint uint_val)
        {
            Concat(string_builder, uint_val, 0, ms_default_pad_char, 10);

            return string_builder;
        }

        static public StringBuilder Concat(this StringBuilder string_builder, uint uint_val, uint pad_amount)
        {
            Concat(string_builder, uint_val, pad_amount, ms_default_pad_char, 10);

            return string_builder;
        }

        static public StringBuilder Concat(this StringBuilder string_builder, uint uint_val, uint pad_amount, char pad_char)
        {
            Concat(string_builder, uint_val, pad_amount, pad_char, 10);

            return string_builder;
        }

        static public StringBuilder Concat(this StringBuilder string_builder, int int_val, uint pad_amount, char pad_char, uint base_val)
        {
            if (int_val < 0)
            {
                string_builder.Append('-');
                // Taking -1 - value and adding 1 in unsigned form avoids negating int.MinValue,
                // which has no positive int, and yields 2147483648. The minus sign goes before the
                // padding, so -42 with pad 5 writes "-00042".
                uint uint_val = (uint)(-1 - int_val) + 1;
                Concat(string_builder, uint_val, pad_amount, pad_char, base_val);
            }
            else
            {
                Concat(string_builder, (uint)int_val, pad_amount, pad_char, base_val);
            }

            return string_builder;
        }

        static public StringBuilder Concat(this StringBuilder string_builder, int int_val)
        {
            Concat(string_builder, int_val, 0, ms_default_pad_char, 10);

            return string_builder;
        }
        static public StringBuilder Concat(this StringBuilder string_builder, int int_val, uint pad_amount)
        {
            Concat(string_builder, int_val, pad_amount, ms_default_pad_char, 10);

            return string_builder;
        }
        static public StringBuilder Concat(this StringBuilder string_builder, int int_val, uint pad_amount, char pad_char)
        {
            Concat(string_builder, int_val, pad_amount, pad_char, 10);

            return string_builder;
        }
        static public StringBuilder Concat(this StringBuilder string_builder, float float_val, uint decimal_places, uint pad_amount, char pad_char)
        {
            if (decimal_places == 0)
            {
                int int_val;
                // With no decimal places the value rounds half away from zero: 2.5 gives 3 and
                // -2.5 gives -3.
                if (float_val >= 0)
                {
                    int_val = (int)(float_val + 0.5f);
                }
	            else
                {
                    int_val = (int)(float_val - 0.5f);
                }
	            Concat(string_builder, int_val, pad_amount, pad_char, 10);
            }
            else
            {
                // The cast truncates toward zero, so the fraction is taken as a magnitude for
                // either sign.
                int int_part = (int)float_val;

                float v = Math.Abs(float_val - int_part);
                uint fraction_digits = decimal_places;
                uint one = 1;
	
	            // Scales v by 10 per place while building one as the matching power of ten:
	            // 3.14159 with 2 places gives v = 14.159 and one = 100, rounded to 14 and written
	            // as "3.14".
	            do
                {
                    v *= 10;
                    one *= 10;
                    --decimal_places;
                }
	            while (decimal_places > 0);
	            v += 0.5f;
	            uint fraction = (uint)v;
	            // A fraction that rounds up to a whole one is carried: 1.999 with 2 places is 2.00.
	            if (fraction >= one)
	            {
	                fraction -= one;
	                int_part += float_val < 0 ? -1 : 1;
	            }
	            // An integer part of 0 carries no sign, so -0.5 writes its own minus.
	            if (int_part == 0 && float_val < 0 && fraction > 0)
	            {
	                string_builder.Append('-');
	            }
	            Concat(string_builder, int_part, pad_amount, pad_char, 10);
	            string_builder.Append('.');	
	            // The fraction is zero-padded to the requested places, so 3.05 writes "3.05" and
	            // not "3.5"; pad_amount applies only to the integer part.
	            Concat(string_builder, fraction, fraction_digits, '0', 10);
            }

            return string_builder;
        }
        
        static public StringBuilder Concat(this StringBuilder string_builder, float float_val)
        {
            Concat(string_builder, float_val, ms_default_decimal_places, 0, ms_default_pad_char);

            return string_builder;
        }
        static public StringBuilder Concat(this StringBuilder string_builder, float float_val, uint decimal_places)
        {
            Concat(string_builder, float_val, decimal_places, 0, ms_default_pad_char);

            return string_builder;
        }
        static public StringBuilder Concat(this StringBuilder string_builder, float float_val, uint decimal_places, uint pad_amount)
        {
            Concat(string_builder, float_val, decimal_places, pad_amount, ms_default_pad_char);

            return string_builder;
        }
    }
}
