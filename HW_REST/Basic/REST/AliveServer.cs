/*
 * Pings registered devices on a timer and reports each one that answers through NotifyAliveSignal.
 * Create builds the Ping and a timer that starts disarmed, and returns null if either cannot be
 * created. Register and the two Unregister overloads keep an ID-to-address map under a lock on
 * that map. Start arms the timer so that each tick pings a snapshot of the registered IDs and
 * sends an AliveDataItem for every success. Ticks do nothing while monitoring is off or no
 * notifier is set. Stop disarms the timer, and Dispose stops it and releases the Ping and timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartFrame.Modules.HW.REST;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using SFGEN = SmartFrame.Generic;
using System.Threading;
using System.Net;
using System.Runtime.InteropServices.ComTypes;
using SmartFrame.App.Manager;

namespace SmartFrame.Basic.REST
{
    public class AliveServer : IRESTConnectionManager, IDisposable
    {
        /// <summary>
        /// Timer period in milliseconds between device checks.
        /// </summary>
        private const int EmitterPeriod = 1000;
        /// <summary>
        /// Ping reply timeout in milliseconds for each device.
        /// </summary>
        private const int EmitterTimeOut = 300;
        private bool IsActiveMonitoring;
        private Ping Emitter;
        private Timer EmittingTimer;

        private Dictionary<uint, IPAddress> registeredDevices = new Dictionary<uint, IPAddress>();
        public INotifyAlive NotifyAliveSignal { get; set; }

        private bool IsSuspended { get; set; }

        /// <summary>
        /// Returns a ready instance or null, and disposes any partly built instance on failure.
        /// </summary>
        public static AliveServer Create()
        {
            AliveServer server = null;
            try
            {
                server = new AliveServer();
                
                if (!server.InitEmitter())
                {
                    server.Dispose();
                    return null;
                }
            }
            catch
            {
                server?.Dispose();
                server = null;
            }
            return server;
        }

        /// <summary>
        /// Returns false and changes nothing when either the ID or the address is already
        /// registered, so IDs and addresses stay unique in the map.
        /// </summary>
        public bool Register(uint ID, IPAddress device)
        {
            lock (registeredDevices)
            {
                if (registeredDevices.ContainsKey(ID) ||
                    registeredDevices.ContainsValue(device))
                {
                    return false;
                }
                registeredDevices[ID] = device;
                return true;
            }
        }

        /// <summary>
        /// First removes the entry keyed by the ID that RESTClient.GetKey derives from the address.
        /// Then it removes the first entry whose address compares equal with ==. It returns right
        /// after that removal, because enumerating Keys after changing the dictionary would throw.
        /// </summary>
        public void Unregister(IPAddress device)
        {
            lock (registeredDevices)
            {
                uint id = RESTClient.GetKey(device);
                if (registeredDevices.ContainsKey(id))
                {
                    registeredDevices.Remove(id);
                }
                foreach (uint deviceId in registeredDevices.Keys)
                {
                    if (registeredDevices[deviceId] == device)
                    {
                        registeredDevices.Remove(deviceId);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the entry with this key, then the first entry whose address maps to the same ID
        /// through RESTClient.GetKey. It returns right after that removal for the same enumeration
        /// reason.
        /// </summary>
        public void Unregister(uint ID)
        {
            lock (registeredDevices)
            {
                if (registeredDevices.ContainsKey(ID))
                {
                    registeredDevices.Remove(ID);
                }
                foreach (uint deviceId in registeredDevices.Keys)
                {
                    if (ID == RESTClient.GetKey(registeredDevices[deviceId]))
                    {
                        registeredDevices.Remove(deviceId);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The timer is created with an infinite due time, so no tick runs until Start. Failures
        /// are passed to ErrorManager and give false.
        /// </summary>
        private bool InitEmitter()
        {
            try
            {
                Emitter = new Ping();

                EmittingTimer = new Timer(ServerTick, this, Timeout.Infinite, EmitterPeriod);

                return true;

            }
            catch(Exception e)
            {
                ErrorManager.Exception(e);
            }
            return false;
        }

        private bool ping(IPAddress ip)
        {
            return Ping(Emitter, ip);
        }

        /// <summary>
        /// Returns false for a null address, for any exception from Send, and for a null reply,
        /// which counts as Unknown. Only IPStatus.Success gives true.
        /// </summary>
        public static bool Ping(Ping emitter, IPAddress ip)
        {
            if (ip != null)
            {
                try
                {
                    PingReply reply = emitter.Send(ip, EmitterTimeOut);
                    return (reply?.Status ?? IPStatus.Unknown) == IPStatus.Success;
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// Copies the IDs under the lock so the slow pings run without holding it. Each address is
        /// read again under the lock, and an entry removed in the meantime yields null, so its ping
        /// returns false and nothing is reported.
        /// </summary>
        private void checkDevices()
        {
            try
            {
                uint[] ids = null;
                lock (registeredDevices)
                {
                    ids = registeredDevices.Keys.ToArray();
                }
                foreach (var id in ids)
                {
                    IPAddress address = null;
                    lock (registeredDevices)
                    {
                        address = registeredDevices.ContainsKey(id) ? registeredDevices[id] : null;
                    }
                    if (ping(address))
                    {
                        AliveDataItem item = AliveDataItem.Create(null);
                        item.ClientID = id;
                        item.ServerIP = address;
                        NotifyAliveSignal?.Notify(item);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Static, so ticks from every AliveServer instance share this guard, and a tick is skipped
        /// while any check is still running.
        /// </summary>
        static object insideServerLock = new object();
        static bool insideServerTick = false;
        private static void ServerTick(object state)
        {
            lock (insideServerLock)
            {
                // Timer callbacks run on pool threads, so a check longer than the period would
                // overlap. The later tick returns at once instead.
                if (insideServerTick)
                {
                    return;
                }
                insideServerTick = true;
            }

            try
            {
                AliveServer server = state as AliveServer;

                // Nothing is checked without a notifier or while monitoring is off. Stop clears
                // the flag before disarming, so a tick already queued returns here.
                if ((server?.NotifyAliveSignal == null) ||(!server.IsActiveMonitoring))
                {
                    return;
                }
                server.checkDevices();

            }
            catch { }
            finally
            {
                // Reset in finally, so the guard is also cleared after the early return above.
                insideServerTick = false;
            }

        }

        /// <summary>
        /// Stops first, then arms with due time 0 so the first check starts immediately. After
        /// Dispose the timer is null, and the exception that follows makes this return false.
        /// </summary>
        public bool Start()
        {
            try
            {
                Stop();

                EmittingTimer.Change(0, EmitterPeriod);
                IsActiveMonitoring = true;
                return true;

            }
            catch { }
            return false;
        }

        public void Stop()
        {
            IsActiveMonitoring = false;
            EmittingTimer?.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void Suspend()
        {
            IsSuspended = true;
        }

        public void Resume()
        {
            IsSuspended = false;
        }

        #region IDisposable Support
        private bool disposedValue = false; // Dient zur Erkennung redundanter Aufrufe.

        /// <summary>
        /// Always stops monitoring first. The Ping and timer are disposed only when disposing is
        /// true, and both fields are nulled and disposedValue set in every case, so later calls do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                Stop();
                try
                {
                    if (disposing)
                    {
                        Emitter?.Dispose();
                        EmittingTimer?.Dispose();
                    }
                }
                catch { }
                EmittingTimer = null;
                Emitter = null;
                disposedValue = true;
            }
        }

        // Dieser Code wird hinzugefügt, um das IDisposable-Muster richtig zu implementieren.
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
