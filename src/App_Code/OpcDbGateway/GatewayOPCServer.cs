/*
 * Wraps an OPC DA server client with a locally kept connected flag and swallows connect and
 * disconnect errors. Disconnect cancels every subscription before the base disconnect.
 * ReconnectIfNeeded trusts a running status when connected; otherwise it disconnects and
 * reconnects, and returns whether a connection resulted.
 */
using System;
using System.Linq;
using System.Web;
using Opc;
using Opc.Da;

namespace OpcDbGateway
{
    public class GatewayOPCServer : Opc.Da.Server
    {
        /// <summary>
        /// Set true only after base.Connect succeeds, so a failed Connect leaves the flag
        /// unchanged.
        /// </summary>
        protected bool m_bConnected = false;
        
        public override void Connect()
        {
            // Attempt to connect to the server.           
            try
            {
                // Any exception is swallowed, so callers get no error from a failed connect.
                base.Connect();
                m_bConnected = true;
            }
            catch
            {              
            }
        }

        public override void Disconnect()
        {
            // Disconnect from the server.           
            try
            {
                int cnt = this.Subscriptions.Count;
                // Counts down so that, if cancelling removes an entry, the lower indices still to
                // visit stay in place.
                for (int i = cnt-1; i >= 0; i-- )
                {
                    this.Subscriptions[i].State.Active = false;
                    this.Subscriptions[i].SetEnabled(false);
                    this.CancelSubscription(this.Subscriptions[i]);
                }
                base.Disconnect();
                m_bConnected = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns true on a running status or a successful reconnect, else false, unless
        /// thowException rethrows the connect error.
        /// </summary>
        public bool ReconnectIfNeeded(bool thowException = false)
        {
            // Check the if the session is still alive.
            if (this.IsConnected)
            {
                // A state other than running, or a failing GetStatus, falls through to a full
                // disconnect and reconnect.
                try
                {
                    // Read status to validate the server is still alive.
                    Opc.Da.ServerStatus status = base.GetStatus();
                    // Check the server state.                   
                    if (status.ServerState == Opc.Da.serverState.running)
                        return true;
                }
                catch
                {

                }
                // Reset connection status.
                m_bConnected = false;
                // The serer is in a inconsistent state, try to cleanup now.
                try { base.Disconnect(); } catch { }
                // And try to reconns.
                try
                {
                    base.Connect();
                    m_bConnected = true;
                    return true;
                }
                catch (Exception ex)
                {
                    if (thowException)
                        throw ex;
                }
            }
            else
            {                
                // Reset connection status.
                m_bConnected = false;
                try
                {
                    base.Connect();
                    m_bConnected = true;
                    return true;
                }
                catch (Exception ex)
                {
                    if (thowException)
                        throw ex;
                }
            }
            return false;
        }

        public bool SupportSubscription()
        {
            // Only the http scheme reports no subscription support.
            if (this.Url.Scheme == "http")
                return false;
            return true;
        }
    }
}
