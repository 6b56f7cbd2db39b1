/*
 * Reads hardware and Windows installation details through WMI queries. Each single-value getter
 * takes the first instance its query returns and yields "" when there is none, while processor IDs
 * are collected from every Win32_Processor instance. Only GetRegisteredUser catches WMI failures,
 * falling back to the current Windows user name; the other getters let exceptions reach the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Management;


namespace Backups
{
    internal static class HardwareIdentifiers
    {
        public static string[] GetProcessorIds()
        {
            List<String> list = new List<String>();
            ManagementClass managementClass = new ManagementClass("Win32_Processor");
            ManagementObjectCollection instances = managementClass.GetInstances();
            // A machine with several processor instances yields one entry each; instances whose
            // ProcessorId is null are skipped, so the array can be empty.
            foreach (ManagementObject obj in instances)
            {
                if (obj.Properties["ProcessorId"].Value != null)
                {
                    list.Add(Convert.ToString(obj.Properties["ProcessorId"].Value));
                }
            }
            return list.ToArray();
        }
        public static String GetBaseBoardProduct()
        {
            // The query selects every column of Win32_BaseBoard, but only the first row's Product
            // is used.
            ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("Select * from Win32_BaseBoard");
            using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = managementObjectSearcher.Get().GetEnumerator())
            {
                if (enumerator.MoveNext())
                {
                    ManagementObject managementObject = (ManagementObject)enumerator.Current;
                    // Convert.ToString turns a null property value into "", so a board that
                    // reports no product also gives "".
                    return Convert.ToString(managementObject["Product"]);
                }
            }
            return "";
        }
        public static String GetBaseBoardManufacturer()
        {
            ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("Select * from Win32_BaseBoard");
            using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = managementObjectSearcher.Get().GetEnumerator())
            {
                if (enumerator.MoveNext())
                {
                    ManagementObject managementObject = (ManagementObject)enumerator.Current;
                    return Convert.ToString(managementObject["Manufacturer"]);
                }
            }
            return "";
        }
        public static String GetOsSerialNumber()
        {
            ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("Select * from Win32_OperatingSystem");
            using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = managementObjectSearcher.Get().GetEnumerator())
            {
                if (enumerator.MoveNext())
                {
                    ManagementObject managementObject = (ManagementObject)enumerator.Current;
                    return Convert.ToString(managementObject["SerialNumber"]);
                }
            }
            return "";
        }
        public static String GetRegisteredUser()
        {
            try
            {
                ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("Select * from Win32_OperatingSystem");
                using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = managementObjectSearcher.Get().GetEnumerator())
                {
                    if (enumerator.MoveNext())
                    {
                        ManagementObject managementObject = (ManagementObject)enumerator.Current;
                        return Convert.ToString(managementObject["RegisteredUser"]);
                    }
                }
            }
            catch (NotImplementedException)
            {
                // When WMI is unavailable or the query fails, the logged-on user's name stands in
                // for the registered owner.
                return Environment.UserName;
            }
            catch (ManagementException)
            {
                return Environment.UserName;
            }
            // Reached only when the query returns no instances.
            return "";
        }
    }
}
