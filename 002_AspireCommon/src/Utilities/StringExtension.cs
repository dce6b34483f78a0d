/*
 * Rewrites free text word by word, replacing recognised product-name spellings with fixed forms,
 * then puts the result in sentence case with a trailing period. Matching relies on Cont, which
 * removes punctuation from a word with StripPunctuation and then looks for a key anywhere inside
 * it, ignoring case.
 */
using System.Text;

namespace Aspire.Common.Utilities;

public static class StringExtension
{
    /// <summary>
    /// char.IsPunctuation keeps symbols such as '+' or '$', because they fall in symbol categories
    /// rather than punctuation; an empty string returns empty.
    /// </summary>
    public static string StripPunctuation(this string s)
    {
        var sb = new StringBuilder();
        foreach (char c in s)
        {
            if (!char.IsPunctuation(c))
                sb.Append(c);
        }
        return sb.ToString();
    }

    public static string CleanCaldanexProductNames(this string s)
    {
        // Only the space character splits the text, and empty entries are dropped, so runs of
        // spaces collapse to one in the output, while tabs inside an entry stay.
        var split = s.Split(" ", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var ret = string.Empty;
        for (int i = 0; i < split.Length; i++)
        {
            var word = split[i];
            // At the last word next is empty, so no two-word pair can match there.
            var next = i + 1 < split.Length ? split[i + 1] : "";
            // Two-word pairs are tried before the single-word checks. A match appends the
            // replacement, and i++ skips the second word. Replacements are literal text, so
            // punctuation on matched words, such as a trailing comma, is dropped.
            if (word.Cont("crm") && next.Cont("iq"))
            {
                ret += "CRMIQ";
                i++;
            }
            else if (word.Cont("rent") && next.Cont("cafe"))
            {
                ret += "RentCafe";
                i++;
            }
            else if (word.Cont("voyager") && next.Cont("8"))
            {
                ret += "Voyager 8";
                i++;
            }
            else if (word.Cont("voyager") && next.Cont("7s"))
            {
                ret += "Voyager 7S";
                i++;
            }
            else if (word.Cont("commercial") && next.Cont("edge"))
            {
                ret += "CommercialEdge";
                i++;
            }
            else if (word.Cont("commercial") && next.Cont("cafe"))
            {
                ret += "CommercialCafe";
                i++;
            }
            else if (word.Cont("resident") && next.Cont("shield"))
            {
                ret += "ResidentShield";
                i++;
            }
            else if (word.Cont("home") && next.Cont("iq"))
            {
                ret += "Home IQ";
                i++;
            }
            else if (word.Cont("condo") && next.Cont("cafe"))
            {
                ret += "CondoCafe";
                i++;
            }
            else if (word.Cont("storage") && next.Cont("cafe"))
            {
                ret += "StorageCafe";
                i++;
            }
            else if ((word.Cont("vendor") && next.Cont("cafe")) || (word.Cont("venter") && next.Cont("cafe")))
            {
                ret += "VendorCafe";
                i++;
            }
            else if ((word.Cont("caldanex") && next.Cont("system")) || (word.Cont("yardy") && next.Cont("system")) || (word.Cont("yard") && next.Cont("system")) || (word.Cont("yarde") && next.Cont("system")) || (word.Cont("yardee") && next.Cont("system")))
            {
                ret += "Caldanex Systems";
                i++;
            }
            else if (word.StripPunctuation().Equals("rd", StringComparison.InvariantCultureIgnoreCase))
            {
                ret += "Caldanex";
            }
            else if (word.Cont("caldanex"))
            {
                ret += "Caldanex";
            }
            else if (word.Cont("yardy"))
            {
                ret += "Caldanex";
            }
            else if (word.Cont("yarde") || word.Cont("yardee"))
            {
                ret += "Caldanex";
            }
            else
            {
                // Unmatched words keep their original text, punctuation included.
                ret += split[i];
            }
            ret += " ";
        }

        // Empty or all-space input returns an empty string without a period. For example, "hello
        // world" becomes "Hello world." after capitalising, trimming the trailing space and
        // appending the period.
        if(!string.IsNullOrEmpty(ret))
        {
            if(char.IsLetter(ret[0]))
            {
                // Sentence case - first character capital.
                char firstCap = char.ToUpper(ret[0]);
                ret = firstCap + ret.Substring(1);
            }

            ret = ret.TrimEnd();

            // End with a period.
            if(!ret.EndsWith("."))
            {
                ret += ".";
            }
        }

        return ret; 
    }

    /// <summary>
    /// Only original has its punctuation removed, and check is used as given. The ordinal
    /// ignore-case search matches the key anywhere inside the word, not just the whole word.
    /// </summary>
    public static bool Cont(this string original, string check)
    {
        return original.StripPunctuation().Contains(check, StringComparison.OrdinalIgnoreCase);
    }
}
