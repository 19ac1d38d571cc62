/*
 * Event data that adds a settable signaling string to what SessionEventArgs carries.
 */
using Device.Sip.Client.EventArgs;

namespace Device.Sip.Client.EventArgs
{
    public class SignalingEventArgs : SessionEventArgs
    {
        /// <summary>
        /// Null until Signaling is first set; the setter stores any value as given.
        /// </summary>
        private string _signaling;
        public string Signaling {
            get { return this._signaling; }
            set { this._signaling = value; }
        }
    }
}
