/*
 * Shared base for the login-style "A" messages (Logon, DemoLogon, DemoRegistration). It sends no
 * request id and asks for no confirmation, and it writes the session fields that every subclass
 * builds on. Subclasses call base.CreateFixMessageBody first and then append their own tags. They
 * also supply Validate, and may pass the target platform in through UpdateTargetPlatform, which
 * has to run before the body is built for the platform to reach tag 1408.
 */
using System;
using ElteVex;
using Sitana.Framework;

namespace EvroMex.MessagesSend
{
    /// <summary>
	/// AuthorizationBase
	/// Wiadomość A wymagana jako pierwsza sesyjna wiadomość przychodząca oraz ostatnia wiadomość wychodząca. Operacja logowania – 3.2.1
	/// </summary>
	public abstract class AuthorizationBase : Request
    {
        /// <summary>
        /// Kod urządzenia z którego wykonywane jest logowanie
        /// </summary>
        public readonly string DeviceName;

        /// <summary>
        /// Domyślna wersja aplikacji
        /// </summary>
        public string DefaultCstmApplVerId;

        /// <summary>
        /// Set only through UpdateTargetPlatform; until then it holds the enum's default value, and
        /// that is what tag 1408 gets.
        /// </summary>
        ElteVex.TargetPlatform _targetPlatform;

        protected override bool RequireRequestId
        {
            get
            {
                // These messages carry no request id, so the setter below discards any value it is
                // given.
                return false;
            }
        }

        public override RequestId RequestId
        {
            get
            {
                return null;
            }

            protected set { }
        }

        internal override bool NeedConfirmation
        {
            get { return false; }
        }

        internal abstract void Validate();

        public AuthorizationBase(string messageId)
            : base(messageId)
        {
            // Read once from Sitana's Platform at construction; the field is readonly, so later
            // changes to the platform's device name do not reach an existing message.
            DeviceName = Platform.DeviceName;
        }

        protected override void CreateFixMessageBody()
        {
	        // Fixed session parameters, written in this order before any subclass field.
	        AddFixValue(Fix.EncryptMethod, "0");
	        AddFixValue(Fix.HeartBtInt, "10");
	        AddFixValue(Fix.ResetSeqNumFlag, "Y");
	        AddFixValue(Fix.DefaultApplVerID, "7");

			// The device name is sent encoded, and only when it is not blank.
			if (!string.IsNullOrWhiteSpace(DeviceName))
                AddFixValueEncoded(10016, DeviceName);

            // Tag 1408 is the default version with PlatformToNorsavanString's output for
            // _targetPlatform appended to it; the tag is skipped entirely when the version is
            // blank.
            if (!String.IsNullOrWhiteSpace(DefaultCstmApplVerId))
                AddFixValue(1408, DefaultCstmApplVerId + ElteVex.TargetPlatformHelper.PlatformToNorsavanString(_targetPlatform));
        }

        internal virtual void UpdateTargetPlatform(ElteVex.TargetPlatform targetPlatform)
        {
            _targetPlatform = targetPlatform;
        }
    }
}
