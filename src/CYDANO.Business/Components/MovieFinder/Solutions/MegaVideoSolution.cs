using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using CYDANO.Business.Helpers;
using CYDANO.Shared.Data.MovieFinder;

namespace CYDANO.Business.Components.MovieFinder.Solutions
{
    /// <summary>
    /// http://www.megavideo.com/
    /// </summary>
    public class MegaVideoSolution
    {
         public Movie GetMovie(string url, string pageContent)
        {
            try
            {
                // Each pattern reads a flashvars.NAME = "value"; assignment with single spaces
                // around '='. A missing one leaves an empty string, which GenerateMovie rejects
                // for every value except title and description.
                var regex = new Regex("flashvars\\.k1\\s=\\s\\\"(.+?)\\\";");
                string k1 = regex.Match(pageContent).Groups[1].Value;

                regex = new Regex("flashvars\\.k2\\s=\\s\\\"(.+?)\\\";");
                string k2 = regex.Match(pageContent).Groups[1].Value;

                regex = new Regex("flashvars\\.un\\s=\\s\\\"(.+?)\\\";");
                string un = regex.Match(pageContent).Groups[1].Value;

                regex = new Regex("flashvars\\.s\\s=\\s\\\"(.+?)\\\";");
                string s = regex.Match(pageContent).Groups[1].Value;

                regex = new Regex("flashvars\\.title\\s=\\s\\\"(.+?)\\\";");
                string title = regex.Match(pageContent).Groups[1].Value;

                regex = new Regex("flashvars\\.description\\s=\\s\\\"(.+?)\\\";");
                string description = regex.Match(pageContent).Groups[1].Value;

                regex = new Regex("http://(?:www\\.)?(.+?\\.com)/.+");
                string domain = regex.Match(url).Groups[1].Value;

                return GenerateMovie(k1, k2, un, s, title, description, domain);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public Movie GenerateMovie(string k1, string k2, string un, string s, string title, string description, string domain)
        {
            // Title and description are not checked here; if either is null, Replace throws and
            // the catch returns null.
            if (string.IsNullOrEmpty(k1) || string.IsNullOrEmpty(k2) || string.IsNullOrEmpty(un) || string.IsNullOrEmpty(s) || string.IsNullOrEmpty(domain))
            {
                return null;
            }
            try
            {
                var movie = new Movie();
                movie.MovieUrl = string.Concat("http://www", s, ".", domain, "/files/", Decrypt(un, int.Parse(k1), int.Parse(k2)), "/");
                // Plus signs in the title and description become spaces before cleaning.
                movie.Name = title.Replace("+", " ");
                movie.Name = HtmlCleaningHelper.CleanString(movie.Name);

                movie.Description = description.Replace("+", " ");
                movie.Description = HtmlCleaningHelper.CleanString(movie.Description);

                return movie;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Expands each lowercase hex digit of str into four '0'/'1' characters. It then swaps and
        /// flips the first 128 of them using a key sequence derived from key1 and key2, and packs
        /// the result back into hex. The input needs at least 32 valid digits (128 bit characters),
        /// or the indexing throws, and GenerateMovie's catch turns that into null.
        /// </summary>
        private string Decrypt(string str, int key1, int key2)
        {
            var bits = new StringBuilder();
            for (int i = 0; i < str.Length; i++)
            {
                // Characters outside 0-9 and a-f, including uppercase letters, match no case and
                // are dropped.
                switch (str[i])
                {
                    case '0':
                        {
                            bits.Append("0000");
                            continue;
                        }
                    case '1':
                        {
                            bits.Append("0001");
                            continue;
                        }
                    case '2':
                        {
                            bits.Append("0010");
                            continue;
                        }
                    case '3':
                        {
                            bits.Append("0011");
                            continue;
                        }
                    case '4':
                        {
                            bits.Append("0100");
                            continue;
                        }
                    case '5':
                        {
                            bits.Append("0101");
                            continue;
                        }
                    case '6':
                        {
                            bits.Append("0110");
                            continue;
                        }
                    case '7':
                        {
                            bits.Append("0111");
                            continue;
                        }
                    case '8':
                        {
                            bits.Append("1000");
                            continue;
                        }
                    case '9':
                        {
                            bits.Append("1001");
                            continue;
                        }
                    case 'a':
                        {
                            bits.Append("1010");
                            continue;
                        }
                    case 'b':
                        {
                            bits.Append("1011");
                            continue;
                        }
                    case 'c':
                        {
                            bits.Append("1100");
                            continue;
                        }
                    case 'd':
                        {
                            bits.Append("1101");
                            continue;
                        }
                    case 'e':
                        {
                            bits.Append("1110");
                            continue;
                        }
                    case 'f':
                        {
                            bits.Append("1111");
                            continue;
                        }
                }
            }
            var keys = new List<int>();
            // Builds 384 values. Each step advances key1 and key2 by multiply, add and modulo, and
            // stores their sum modulo 128, so every entry lies in 0..127 while the keys stay
            // non-negative.
            for (int j = 0; j < 0x180; j++)
            {
                key1 = ((key1 * 11) + 77213) % 81371;
                key2 = ((key2 * 0x11) + 92717) % 192811;
                keys.Add((key1 + key2) % 0x80);
            }
            // Runs 257 swaps from k = 256 down to 0, each exchanging position keys[k] with
            // position k mod 128. For example, k = 130 swaps keys[130] with position 2.
            for (int k = 0x100; k >= 0; k--)
            {
                int sourceIndex = keys[k];
                int targetIndex = k % 0x80;
                char ch = bits[sourceIndex];
                bits[sourceIndex] = bits[targetIndex];
                bits[targetIndex] = ch;
            }
            // Entries 256 to 383 each supply one bit. XOR of '0' (48) or '1' (49) with 1 yields
            // the other digit character, so a key with low bit 1 flips that position.
            for (int m = 0; m < 0x80; m++)
            {
                bits[m] = (char)(bits[m] ^ (keys[m + 0x100] & 1));
            }
            string bitString = bits.ToString();
            var nibbles = new List<string>();
            // The length is a multiple of 4 because each accepted digit added four characters, so
            // Substring never runs past the end.
            for (int n = 0; n < bitString.Length; n += 4)
            {
                string item = bitString.Substring(n, 4);
                nibbles.Add(item);
            }
            var result = new StringBuilder();
            // Every nibble matches one of the 16 patterns, so the output has one lowercase hex
            // digit per valid input digit.
            for (int nibbleIndex = 0; nibbleIndex < nibbles.Count; nibbleIndex++)
            {
                string nibble = nibbles[nibbleIndex];
                switch (nibble)
                {
                    case "0000":
                        {
                            result.Append("0");
                            continue;
                        }
                    case "0001":
                        {
                            result.Append("1");
                            continue;
                        }
                    case "0010":
                        {
                            result.Append("2");
                            continue;
                        }
                    case "0011":
                        {
                            result.Append("3");
                            continue;
                        }
                    case "0100":
                        {
                            result.Append("4");
                            continue;
                        }
                    case "0101":
                        {
                            result.Append("5");
                            continue;
                        }
                    case "0110":
                        {
                            result.Append("6");
                            continue;
                        }
                    case "0111":
                        {
                            result.Append("7");
                            continue;
                        }
                    case "1000":
                        {
                            result.Append("8");
                            continue;
                        }
                    case "1001":
                        {
                            result.Append("9");
                            continue;
                        }
                    case "1010":
                        {
                            result.Append("a");
                            continue;
                        }
                    case "1011":
                        {
                            result.Append("b");
                            continue;
                        }
                    case "1100":
                        {
                            result.Append("c");
                            continue;
                        }
                    case "1101":
                        {
                            result.Append("d");
                            continue;
                        }
                    case "1110":
                        {
                            result.Append("e");
                            continue;
                        }
                    case "1111":
                        {
                            result.Append("f");
                            continue;
                        }
                }
            }
            return result.ToString();
        }
    }
}
