namespace ElteVex.Enums
{
	/// <summary>
	/// None means no biometric sign-in is offered.
	/// </summary>
	public enum BiometricAuthenticationType
	{
		None,
		TouchID,
		FaceID,
		// Other names callers use.
		NotSet = None,
		FingerPrint = TouchID,
		Fingerprint = TouchID,
		FaceId = FaceID,
	}
}
