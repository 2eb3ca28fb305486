/*
 * Logon variant for demo accounts. It wraps a DemoRegistration, marks the A message with tag 464
 * set to Y, validates through the wrapped registration and forwards the target platform to it.
 */
using System;

namespace EvroMex.MessagesSend
{
    public class DemoLogon : AuthorizationBase
    {
        /// <summary>
        /// Dane logowania jako : Demo
        /// </summary>
        public DemoRegistration DemoRegisration;

        /// <summary>
		/// Konstruktor
		/// </summary>
        public DemoLogon()
            : base("A")
        {
	        
		}

        protected override void CreateFixMessageBody()
        {
            base.CreateFixMessageBody();

	        AddFixValue(464, "Y");
        }

        internal override void Validate()
        {
            // A missing registration raises ArgumentException; otherwise the registration's own
            // field checks decide.
            if (DemoRegisration == null)
                throw new ArgumentException("DemoRegisration");

            DemoRegisration.Validate();
        }

        /// <summary>
        /// Empty override: a disconnect has no effect on this message.
        /// </summary>
        internal override void OnDisconnect()
        {
        }

        internal override void UpdateTargetPlatform(ElteVex.TargetPlatform targetPlatform)
        {
            base.UpdateTargetPlatform(targetPlatform);

            // Keeps the registration's platform in step with the logon's; a registration assigned
            // after this call does not receive the platform.
            if (DemoRegisration != null)
                DemoRegisration.UpdateTargetPlatform(targetPlatform);
        }
    }
}
