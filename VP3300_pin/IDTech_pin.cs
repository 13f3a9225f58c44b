/*
 * Declares part of the partial IDTech_pin class: an empty constructor, a static lock object shared
 * by all instances, and a private nested SecureMessage data type.
 */
using System.IO.Ports;
using System.Timers;
using System.Net.Sockets;
using IDTechSDK;

namespace VP3300_pin
{
    partial class IDTech_pin
    {

        //contructor
        public IDTech_pin()
        {

        }

        private static object dictLock = new object();

        /// <summary>
        /// Fields have no initializers or checks, so unset numbers stay zero and strings and
        /// signature stay null.
        /// </summary>
        private class SecureMessage
        {

            public byte function;
            public int minLen;
            public int maxLen;
            public string line1;
            public string line2;

            public byte[] signature;
        }


    }

}
