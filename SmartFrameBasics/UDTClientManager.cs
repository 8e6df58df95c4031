/*
 * Keeps a map from numeric client keys to UDT receivers, guarded by locking the dictionary itself,
 * and forwards activation changes to all of them. Register and Unregister add and remove entries
 * and GetRegistered looks one up. The Notify methods call NotifyActivation on each stored
 * receiver, with true or false, while the lock is held. Dispose only empties the map and leaves
 * the receivers untouched.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace SmartFrame.Basic
{
    /// <summary>
    /// Interface class for a UDPServer Manager side
    /// </summary>
    /// <remarks>
    /// For the idea of such a concept see Version 2.0 of the UDT Specification.
    /// </remarks>
    public class UDTClientManager : IUDTManager, IDisposable
    {
        public const string DefaultMulticastIP = "239.144.0.0";
        public const UInt16 DefaultMulticastPort = 60000;
        public const UInt16 DefaultUDPInPort = 60001;

        private Dictionary<uint, IUDTReceiver> registeredClients = new Dictionary<uint, IUDTReceiver>();

        /// <summary>
        /// An unknown key yields null rather than an exception.
        /// </summary>
        public IUDTReceiver GetRegistered(uint clientKey)
        {
            lock (registeredClients)
            {
                return registeredClients.ContainsKey(clientKey) == true ? registeredClients[clientKey] : null;
            }
        }

        /// <summary>
        /// Returns false when the key is already taken or the same receiver is stored under another
        /// key, so each receiver appears at most once.
        /// </summary>
        public bool Register(IUDTReceiver receiver, uint clientKey)
        {
            lock(registeredClients)
            {
                if (registeredClients.ContainsKey(clientKey) == true)
                    return false;

                if (registeredClients.ContainsValue(receiver) == true)
                    return false;

                registeredClients[clientKey] = receiver;

                return true;
            }
        }

        public void Unregister(IUDTReceiver receiver)
        {
            lock(registeredClients)
            {
                // Returning right after Remove keeps the loop from advancing over the changed
                // collection, which would throw; only the first matching entry is removed.
                foreach (var key in registeredClients.Keys)
                {
                    if (registeredClients[key] == receiver)
                    {
                        registeredClients.Remove(key);
                        return;
        }
        }
            }
        }

        public void Dispose()
        {
            lock (registeredClients)
            {
                registeredClients.Clear();
            }
        }

        public void NotifyClientsActivState() { notifyActivState(true); }

        public void NotifyClientsNonActivState() { notifyActivState(false); }

        private void notifyActivState(bool on)
        {
            lock (registeredClients)
            {
                foreach (var client in registeredClients.Values)
                {
                    // Register can store a null receiver, so null entries are skipped here.
                    if (client != null)
                        client.NotifyActivation(on);
                }
            }
        }
     }
}
