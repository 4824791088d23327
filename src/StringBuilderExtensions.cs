using System.Text;

namespace StringLeakTest
{
    /// <summary>
    /// Appends formatted integers to a StringBuilder without building a string first, so a label
    /// refreshed every frame makes no garbage.
    /// </summary>
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Supports {i} and zero padded {i:00} items with i from 0 to 2, and {{ }} escapes; any
        /// other format string goes through AppendFormat. Returns the builder for chaining.
        /// </summary>
        public static StringBuilder ConcatFormat(this StringBuilder builder, string format, int arg0, int arg1, int arg2)
        {
            int i = 0;
            while (i < format.Length)
            {
                char c = format[i];
                if ((c == '{' || c == '}') && i + 1 < format.Length && format[i + 1] == c)
                {
                    builder.Append(c);
                    i += 2;
                    continue;
                }
                if (c != '{')
                {
                    builder.Append(c);
                    i++;
                    continue;
                }

                // Parses "{index}" or "{index:000}", where the count of zeros is the minimum width.
                int end = format.IndexOf('}', i);
                int index = end > i + 1 ? format[i + 1] - '0' : -1;
                int width = 0;
                bool plain = index >= 0 && index <= 2;
                if (plain && i + 2 < end)
                {
                    plain = format[i + 2] == ':';
                    for (int k = i + 3; plain && k < end; k++)
                    {
                        plain = format[k] == '0';
                        width++;
                    }
                }
                if (!plain || end < 0)
                {
                    return builder.AppendFormat(format.Substring(i), arg0, arg1, arg2);
                }

                AppendInt(builder, index == 0 ? arg0 : index == 1 ? arg1 : arg2, width);
                i = end + 1;
            }
            return builder;
        }

        static void AppendInt(StringBuilder builder, int value, int width)
        {
            long number = value;
            if (number < 0)
            {
                builder.Append('-');
                number = -number;
            }

            int digits = 1;
            for (long rest = number / 10; rest > 0; rest /= 10)
            {
                digits++;
            }
            for (int pad = digits; pad < width; pad++)
            {
                builder.Append('0');
            }
            builder.Append(number);
        }
    }
}
