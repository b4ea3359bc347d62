/*
 * Removes a named PowerPoint add-in's registration from each user hive under HKEY_USERS.
 * ClearUserAddins stores the name in shared static state, and DeleteAddinKeys finds matching hives
 * before deleting.
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace Install
{
    public static class Install
    {
        /// <summary>
        /// This is read by DeleteAddinKeys, so it must be set before that method runs.
        /// </summary>
        static string softName = "";
        public static int ClearUserAddins(string sName)
        {
            softName = sName;
            DeleteAddinKeys(Registry.Users);
            return 0;
        }

        private static void DeleteAddinKeys(RegistryKey pKey)
        {
            List<RegistryKey> l = new List<RegistryKey>();
            RegistryKey KeyNew = null;
            string[] subkeyNames = pKey.GetSubKeyNames();
            foreach (string subKey in subkeyNames)
            {
                try
                {
                    // When the key is missing, OpenSubKey returns null, and any exception is also
                    // treated as missing, so such hives are skipped.
                    KeyNew = pKey.OpenSubKey(subKey + @"\Software\Microsoft\Office\PowerPoint\Addins\" + softName);
                }
                catch
                {
                    KeyNew = null;
                }
                if (KeyNew != null)
                {
                    KeyNew.Close();
                    // The parent is opened writable because DeleteSubKey needs write access on it.
                    RegistryKey subKeyNew = pKey.OpenSubKey(subKey + @"\Software\Microsoft\Office\PowerPoint\Addins", true);
                    l.Add(subKeyNew);
                }
            }
            for (int i = 0; i < l.Count; i++)
            {

                // Deletion waits until the scan has finished.
                l[i].DeleteSubKey(softName);
                l[i].Close();
            }
        }

    }
}
