/*
 * Keeps two key pairs in the Android key store, an RSA pair for encryption and an EC pair for
 * signing, and uses them to encrypt, decrypt, sign and verify byte arrays and to build a
 * fingerprint CryptoObject. Each key accessor takes _keyLock and, if either alias is missing,
 * regenerates both pairs before reading its entry, so the pairs are created together. Public async
 * methods run the key work through Task.Run. Several of them, and the private builders, catch
 * exceptions and return null or false rather than throw.
 */
using Android.Security.Keystore;
using Android.Support.V4.Hardware.Fingerprint;
using Java.Security;
using Javax.Crypto;
using System;
using System.Threading.Tasks;

namespace Welralin.CommonUi
{
	public class CryptObjectHelper
	{
		/// <summary>
		/// Provider name passed to both KeyStore and KeyPairGenerator, so generated keys are stored
		/// in the platform key store.
		/// </summary>
		static readonly string ANDROID_KEYSTORE = "AndroidKeyStore";
		/// <summary>
		/// Alias of the RSA encryption pair.
		/// </summary>
		static readonly string KEYCRYPT_NAME = "C32B0CC4-AE6B-444C-AD68-FBDCE6E8C0E5";
		/// <summary>
		/// Alias of the EC signing pair.
		/// </summary>
		static readonly string KEYSIGN_NAME = "25A05015-43E3-4E1A-84ED-2755749D2684";

		static readonly string KEY_ALGORITHM = "RSA";
		static readonly string BLOCK_MODE = "ECB";
		static readonly string ENCRYPTION_PADDING = "PKCS1Padding";
		/// <summary>
		/// Composes "RSA/ECB/PKCS1Padding" for both cipher builders; it reuses the constants that
		/// CreateCryptKey declares, so the cipher and the key agree.
		/// </summary>
		static readonly string TRANSFORMATION = KEY_ALGORITHM + "/" +
												BLOCK_MODE + "/" +
												ENCRYPTION_PADDING;
		/// <summary>
		/// ECDSA over SHA-256, matching the EC signing key and the SHA-256 digest it is generated
		/// with.
		/// </summary>
		static readonly string SIGN_TRANSFORMATION = "SHA256withECDSA";

		KeyStore _keyStore;

		/// <summary>
		/// Serializes the missing-alias check and regeneration, so two threads cannot both see a
		/// missing alias and rebuild the pairs one after the other.
		/// </summary>
		object _keyLock = new object();

		/// <summary>
		/// The public half is read from the certificate stored with the private-key entry.
		/// </summary>
		private IPublicKey GetPubKey
		{
			get
			{
				lock (_keyLock)
				{
					if (IsInvalidKeysPairs)
						CreateKeys();

					return ((KeyStore.PrivateKeyEntry)_keyStore.GetEntry(KEYCRYPT_NAME, null)).Certificate.PublicKey;
				}
			}
		}

		private IPrivateKey GetPrivKey
		{
			get
			{
				lock (_keyLock)
				{
					if (IsInvalidKeysPairs)
						CreateKeys();

					return ((KeyStore.PrivateKeyEntry)_keyStore.GetEntry(KEYCRYPT_NAME, null)).PrivateKey;
				}
			}
		}

		private IPrivateKey SignKey
		{
			get
			{
				lock (_keyLock)
				{
					if (IsInvalidKeysPairs)
						CreateKeys();

					return ((KeyStore.PrivateKeyEntry)_keyStore.GetEntry(KEYSIGN_NAME, null)).PrivateKey;
				}
			}
		}

		private IPublicKey VerifKey
		{
			get
			{
				lock (_keyLock)
				{
					if (IsInvalidKeysPairs)
						CreateKeys();

					return ((KeyStore.PrivateKeyEntry)_keyStore.GetEntry(KEYSIGN_NAME, null)).Certificate.PublicKey;
				}
			}
		}

		/// <summary>
		/// True when either alias is absent; a single missing pair causes CreateKeys to replace
		/// both.
		/// </summary>
		private bool IsInvalidKeysPairs => !_keyStore.IsKeyEntry(KEYCRYPT_NAME) || !_keyStore.IsKeyEntry(KEYSIGN_NAME);

		public CryptObjectHelper()
		{
			_keyStore = KeyStore.GetInstance(ANDROID_KEYSTORE);
			// The Android key store loads with a null parameter; this must happen before any
			// IsKeyEntry or GetEntry call.
			_keyStore.Load(null);
		}

		/// <summary>
		/// Replaces both pairs unconditionally, so data encrypted or signed under the old keys can
		/// no longer be decrypted or verified.
		/// </summary>
		public async Task<bool> CreateNewKeyAsync()
		{
			return await Task.Run(() =>
			{
				lock (_keyLock)
				{
					CreateKeys();
					return true;
				}
			}).ConfigureAwait(false);
		}

		/// <summary>
		/// Returns null when building the signing Signature throws.
		/// </summary>
		public async Task<FingerprintManagerCompat.CryptoObject> BuildCryptoObjectAsync()
		{
			return await Task.Run(() =>
			{
				try
				{
					return new FingerprintManagerCompat.CryptoObject(BuildSignSignature());
				}
				catch (Exception)
				{
				}
				return null;
			});
		}

		/// <summary>
		/// Returns null on any failure instead of throwing.
		/// </summary>
		public async Task<byte[]> SignAsync(byte[] Data)
		{
			return await Task.Run(() =>
			{
				try
				{
					Signature signer = BuildSignSignature();
					signer.Update(Data);
					return signer.Sign();
				}
				catch (Exception)
				{
				}
				return null;
			});
		}

		/// <summary>
		/// Returns false on any exception, including a malformed signature, as well as on a
		/// mismatch.
		/// </summary>
		public async Task<bool> VerifyAsync(byte[] Data, byte[] Signature)
		{
			return await Task.Run(() =>
			{
				try
				{
					Signature signer = BuildVerifySignature();
					signer.Update(Data);
					return signer.Verify(Signature);
				}
				catch (Exception)
				{
				}
				return false;
			});
		}

		/// <summary>
		/// Same steps as VerifyAsync, but without its catch, so exceptions reach the caller.
		/// </summary>
		public bool Verify(byte[] Data, byte[] Signature)
		{
			Signature signer = BuildVerifySignature();
			signer.Update(Data);
			return signer.Verify(Signature);
		}

		public async Task<byte[]> EncryptAsync(byte[] Data)
		{
			// Encrypts with the public key, so only the stored private key can decrypt the result.
			return (await BuildCipherAsync()).DoFinal(Data);
		}

		public async Task<byte[]> DecryptAsync(byte[] Data)
		{
			return (await BuildDecryptCipherAsync()).DoFinal(Data);
		}

		/// <summary>
		/// Returns null instead of throwing when the key lookup or InitSign fails.
		/// </summary>
		private Signature BuildSignSignature()
		{
			try
			{
				var key = SignKey;
				var sig = Signature.GetInstance(SIGN_TRANSFORMATION);
				sig.InitSign(key);
				return sig;
			}
			catch (Exception)
			{
			}

			return null;
		}

		private Signature BuildVerifySignature()
		{
			try
			{
				var key = VerifKey;
				var sig = Signature.GetInstance(SIGN_TRANSFORMATION);
				sig.InitVerify(key);
				return sig;
			}
			catch (Exception)
			{
			}

			return null;
		}

		private async Task<Cipher> BuildCipherAsync()
		{
			try
			{
				return await Task.Run(() =>
				{
					var key = GetPubKey;
					var cipher = Cipher.GetInstance(TRANSFORMATION);
					cipher.Init(CipherMode.EncryptMode, key);
					return cipher;
				}).ConfigureAwait(false);
			}
			catch (Exception)
			{
			}

			return null;
		}

		private async Task<Cipher> BuildDecryptCipherAsync()
		{
			try
			{
				return await Task.Run(() =>
				{
					var key = GetPrivKey;
					var cipher = Cipher.GetInstance(TRANSFORMATION);
					cipher.Init(CipherMode.DecryptMode, key);
					return cipher;
				}).ConfigureAwait(false);
			}
			catch (Exception)
			{
			}

			return null;
		}

		/// <summary>
		/// Existing entries are deleted first, then the crypt pair and the sign pair are generated
		/// in that order.
		/// </summary>
		private void CreateKeys()
		{
			if (_keyStore.IsKeyEntry(KEYCRYPT_NAME))
				_keyStore.DeleteEntry(KEYCRYPT_NAME);

			if (_keyStore.IsKeyEntry(KEYSIGN_NAME))
				_keyStore.DeleteEntry(KEYSIGN_NAME);

			CreateCryptKey();
			CreateSignKey();
		}

		private void CreateCryptKey()
		{
			KeyPairGenerator kpg = KeyPairGenerator.GetInstance(
				KEY_ALGORITHM, ANDROID_KEYSTORE);
			// Authentication is not required, so these keys work without a fingerprint prompt.
			KeyGenParameterSpec spec =
				new KeyGenParameterSpec.
				Builder(KEYCRYPT_NAME, KeyStorePurpose.Encrypt | KeyStorePurpose.Decrypt).
				SetBlockModes(BLOCK_MODE).
				SetDigests(KeyProperties.DigestSha512).
				SetEncryptionPaddings(ENCRYPTION_PADDING).
				SetUserAuthenticationRequired(false).
				Build();
			kpg.Initialize(spec);
			kpg.GenerateKeyPair();
		}

		private void CreateSignKey()
		{
			KeyPairGenerator kpg = KeyPairGenerator.GetInstance(
				KeyProperties.KeyAlgorithmEc, ANDROID_KEYSTORE);

			KeyGenParameterSpec spec =
				new KeyGenParameterSpec.
				Builder(KEYSIGN_NAME, KeyStorePurpose.Sign | KeyStorePurpose.Verify).
				SetDigests(KeyProperties.DigestSha256).
				SetAlgorithmParameterSpec(new Java.Security.Spec.ECGenParameterSpec("secp256r1")).
				SetSignaturePaddings(KeyProperties.SignaturePaddingRsaPkcs1).
				SetUserAuthenticationRequired(false).
				Build();
			kpg.Initialize(spec);
			kpg.GenerateKeyPair();
		}
	}
}
