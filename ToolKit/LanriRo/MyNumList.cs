/*
 * Parses a comma-separated list of positive numbers and dash ranges into distinct integers, kept
 * in the order first seen and capped at maxCount. For example, "5-3,4,9" gives 3, 4, 5, 9.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanriRo
{
    public class MyNumList
    {
        public static List<int> GetNumRange(string range, int maxCount = 65535)
        {
            List<int> lst = new List<int>();
            if (string.IsNullOrEmpty(range)) return lst;
            string[] select = range.Split(new char[] { ',' });
            if (select.Length > 0)
            {
                int t;
                int tmp= 0, k1 = 0, k2 = 0;
                foreach (string item in select)
                {
                    // Only the first two dash-separated parts are used. An entry like "-3" splits
                    // into an empty part that fails to parse, so negatives and malformed entries
                    // are skipped silently.
                    string[] ks = item.Split(new char[] { '-' });
                    if (ks.Length > 1)
                    {
                        if (int.TryParse(ks[0], out k1))
                        {
                            if (int.TryParse(ks[1], out k2))
                            {
                                if (k1 > 0 && k2 > 0)
                                {
                                    // Reversed bounds are swapped, so "5-3" yields 3, 4, 5; a zero
                                    // bound drops the whole range.
                                    if (k1 > k2) { tmp = k1; k1 = k2; k2 = tmp; }
                                    for (int k = k1; k <= k2; k++)
                                    {
                                        if (!lst.Contains(k))
                                        {
                                            // Once the list holds maxCount values, the next new
                                            // number ends parsing and returns what has been
                                            // gathered.
                                            if (lst.Count < maxCount) lst.Add(k);
                                            else return lst;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (int.TryParse(item, out t))
                        {
                            if (t > 0)
                            {
                                if (!lst.Contains(t))
                                {
                                    if (lst.Count < maxCount) lst.Add(t);
                                    else return lst;
                                }
                            }
                        }
                    }
                }
            }
            return lst;
        }
    }
}
