/*
 * Gives out one IDTech_pin per reader address under the dictLock lock, creating it on first
 * request and returning the same object afterwards.
 */
using System.Collections.Generic;
using IDTechSDK;

namespace VP3300_pin
{
    // The per-address instance table that pin_getFunctionKey calls; the same as the VP3300 device engine's (VP3300_device/IDTech_device.cs).
    partial class IDTech_pin
    {
        private static Dictionary<string, IDTech_pin> _classDict;

        /// <summary>
        /// The key is chosen first: singleClassInstance maps every address to one entry; otherwise
        /// a null or empty address becomes "USB", so classDict(null) and classDict("") share one
        /// instance.
        /// </summary>
        public static IDTech_pin classDict(string ip)
        {
            lock (dictLock)
            {
                if (IDT_Device.singleClassInstance)
                    ip = "singleClassInstance";

                if (ip == null || ip.Length == 0)
                    ip = "USB";

                if (_classDict == null)
                    _classDict = new Dictionary<string, IDTech_pin>();

                if (!_classDict.ContainsKey(ip))
                {
                    IDTech_pin newClass = new IDTech_pin();
                    _classDict.Add(ip, newClass);
                    return newClass;
                }
                else
                    return _classDict[ip];
            }
        }
    }
}
