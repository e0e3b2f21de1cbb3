/*
 * Reads product values from a registry key under HKEY_LOCAL_MACHINE, whose path is an app setting.
 * Check hashes the key's values with the machine name and compares the result to a stored Check
 * value; GetInfo0 returns the Info0 value only when Check passes.
 */
using System;
using System.Web;
using System.Web.UI;
using Microsoft.Win32;
using System.Text;
using System.Security.Cryptography;
using System.Web.Configuration;

namespace SYRALIX.App_Code
{
    public static class CAppHelper
    {
        private static bool Check()
        {
            bool result = true;
            try
            {
                String ProductInfoRegistryPath = WebConfigurationManager.AppSettings["ProductInfoRegistryPath"];
                // A 64-bit process redirects a SOFTWARE\ path to its Wow6432Node branch. For
                // example, SOFTWARE\A\B becomes SOFTWARE\Wow6432Node\A\B, because Substring(9)
                // drops the nine characters of SOFTWARE\.
                if (Environment.Is64BitProcess && ProductInfoRegistryPath.ToUpper().StartsWith("SOFTWARE\\")
                    && !ProductInfoRegistryPath.ToUpper().StartsWith("SOFTWARE\\WOW6432NODE\\"))
                {
                    ProductInfoRegistryPath = "SOFTWARE\\Wow6432Node\\" + ProductInfoRegistryPath.Substring(9);
                }

                RegistryKey rk = Registry.LocalMachine.OpenSubKey(ProductInfoRegistryPath);

                string[] ValueNames = rk.GetValueNames();
                // A key with no values counts as passing.
                if (ValueNames.Length == 0)
                    return true;

                string checkvalue = "";
                string nonsensenumber = "";
                // Every value other than Check is appended as text, in the order GetValueNames
                // returns the names.
                foreach (string str in ValueNames)
                {
                    if (str == "Check")
                        checkvalue = (string)rk.GetValue("Check");
                    else
                        nonsensenumber += rk.GetValue(str).ToString();
                }
                

                // The machine name is appended only if at least one other value was found, so the
                // same values give a different digest on another machine.
                if(nonsensenumber.Length>0)
                    nonsensenumber += System.Environment.MachineName;

                {
                    SHA1 CryptoTransform = SHA1.Create();
                    byte[] ba = CryptoTransform.ComputeHash(Encoding.UTF8.GetBytes(nonsensenumber));

                    StringBuilder hex = new StringBuilder();
                    // SHA-1 yields 20 bytes, which become 40 uppercase hex characters. The stored
                    // Check string must match exactly.
                    foreach (byte b in ba)
                        hex.Append(b.ToString("X2"));

                    if (hex.ToString() != checkvalue)
                        result = false;
                }                
            }
            catch (Exception)
            {
            }
            

            return result;
        }

        public static int GetInfo0()
        {
            if (!Check())
                return 0;

            int info0 = 0;
            try
            {
                String ProductInfoRegistryPath = WebConfigurationManager.AppSettings["ProductInfoRegistryPath"];
                if (Environment.Is64BitProcess && ProductInfoRegistryPath.ToUpper().StartsWith("SOFTWARE\\")
                    && !ProductInfoRegistryPath.ToUpper().StartsWith("SOFTWARE\\WOW6432NODE\\"))
                {
                    ProductInfoRegistryPath = "SOFTWARE\\Wow6432Node\\" + ProductInfoRegistryPath.Substring(9);
                }

                RegistryKey rk = Registry.LocalMachine.OpenSubKey(ProductInfoRegistryPath);

                // The cast needs a DWORD value. Any failure here gives 0, the same result as a
                // failed Check.
                info0 = (int)rk.GetValue("Info0");
            }
            catch
            {
                info0 = 0;
            }

            return info0;
        }
    }
}
