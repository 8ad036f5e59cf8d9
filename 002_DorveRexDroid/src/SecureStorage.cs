/*
 * Encrypts strings with a key held in the Android KeyStore and saves the Base64 result in settings
 * storage under an entry key. On Android 6.0 (M) and later, a 256-bit AES key encrypts directly
 * with GCM, and a per-entry IV is saved beside the data. Before M, a 2048-bit RSA key pair wraps a
 * fresh AES key, and the wrapped key and the data are stored together. GenerateKey must have
 * created the alias before EncryptAndStore or Decrypt can find a key. Both of those return false
 * or null when the key is missing.
 */
using DorveRex.Core;
using Java.Security;
using Javax.Crypto;
using Android.Util;
using Java.Security.Spec;
using Java.Security.Cert;
using Javax.Crypto.Spec;
using Android.Security.Keystore;
using Android.Content;
using Android.OS;
using Android.Security;
using Javax.Security.Auth.X500;
using Java.Util;
using Java.Math;
using Base64 = Android.Util.Base64;

namespace DorveRex.Droid
{
	internal class SecureStorage : ISecureStorage
	{
		private static readonly string AndroidKeyStoreName = "AndroidKeyStore";

		/// <summary>
		/// The IV for an entry is stored under the entry key with this suffix appended, so entry
		/// "token" keeps its IV under "tokenIVKey".
		/// </summary>
		private static readonly string InitVectorStorageKeyNameSuffix = "IVKey";

		private static readonly int KeySizeSDK_M = 256;
		/// <summary>
		/// RSA key size used before M, and AES key size used from M on.
		/// </summary>
		private static readonly int KeySize = 2048;

		private static readonly string AlgorithmType = "RSA";
		private static readonly string AlgorithmTypeSDK_M = "AES";

		private static readonly string BlockMode = "ECB";
		private static readonly string BlockModeSDK_M = "GCM";

		private static readonly string NoPaddingSDK_M = "NoPadding";

		private Context context;

		public void Initialize (Context context)
		{
			this.context = context;
		}

		/// <summary>
		/// Returns false for an empty alias or an unavailable keystore. Any Java error while
		/// generating is rethrown as a SecureStorageException with the GenerateKeyFailed reason.
		/// </summary>
		public bool GenerateKey(string keyAlias)
		{
			var success = false;

			var ks = GetKeyStore();

			if (!string.IsNullOrEmpty(keyAlias) && ks != null)
			{
				Java.Security.Spec.IAlgorithmParameterSpec spec = null;

				try
				{
					if ((int)Build.VERSION.SdkInt < (int)BuildVersionCodes.M)
					{
						var kpGenerator = KeyPairGenerator.GetInstance(AlgorithmType, AndroidKeyStoreName);
						var startDate = Calendar.Instance;
						var endDate = Calendar.Instance;
						// The self-signed certificate behind the RSA pair runs from now for 20
						// years.
						endDate.Add(CalendarField.Year, 20);

						var builder = new KeyPairGeneratorSpec.Builder(context)
							.SetAlias(keyAlias)
							.SetSerialNumber(BigInteger.One)
							.SetSubject(new X500Principal("CN=${alias} CA Certificate"))
							.SetStartDate(startDate.Time)
							.SetEndDate(endDate.Time);

						builder.SetKeySize(KeySize);

						spec = builder.Build();
						kpGenerator.Initialize(spec);
						var kp = kpGenerator.GenerateKeyPair();
						success = kp.Private != null && kp.Public != null;
					}
					else
					{
						var keyGenerator = KeyGenerator.GetInstance(AlgorithmTypeSDK_M, AndroidKeyStoreName);
						// From API 24 (N), the builder also gets
						// SetInvalidatedByBiometricEnrollment(false), so enrolling a new biometric
						// does not invalidate the key. Below N that call is left out.
						if ((int)Build.VERSION.SdkInt < (int)BuildVersionCodes.N)
						{
							spec = new KeyGenParameterSpec.Builder(keyAlias, KeyStorePurpose.Encrypt | KeyStorePurpose.Decrypt)
								.SetBlockModes(new string[] { BlockModeSDK_M })
								.SetEncryptionPaddings(new string[] { NoPaddingSDK_M })
								// need set the userAuthenticationRequired to false. bear in mind there are security consequences by doing this. 
								.SetUserAuthenticationRequired(false)
								.SetKeySize(KeySizeSDK_M)
								.SetRandomizedEncryptionRequired(false)
								.Build();
						}
						else
						{
							spec = new KeyGenParameterSpec.Builder(keyAlias, KeyStorePurpose.Encrypt | KeyStorePurpose.Decrypt)
								.SetBlockModes(new string[] { BlockModeSDK_M })
								.SetEncryptionPaddings(new string[] { NoPaddingSDK_M })
								// need set the userAuthenticationRequired to false. bear in mind there are security consequences by doing this. 
								.SetUserAuthenticationRequired(false)
								.SetKeySize(KeySizeSDK_M)
								.SetRandomizedEncryptionRequired(false)
								.SetInvalidatedByBiometricEnrollment(false)
								.Build();
						}

						keyGenerator.Init(spec);
						var secretKey = keyGenerator.GenerateKey();
						success = secretKey != null;
					}
				}
				catch(Java.Lang.Exception ex)
				{
					throw new SecureStorageException(ex.Message) { Reasaon = SecureStorageExceptionReason.GenerateKeyFailed};
				}
			}

			return success;
		}

		public bool KeyExists(string keyAlias)
		{
			var success = false;
			var ks = GetKeyStore();
			if (!string.IsNullOrEmpty(keyAlias) && ks != null)
			{
				try
				{
					// Any keystore error is treated as "not present".
					success = ks.ContainsAlias(keyAlias);
				}
				catch (Java.Lang.Exception)
				{
				}
			}
			return success;
		}

		public bool EncryptAndStore(string keyAlias, string entryKey, string data = null)
		{
			var success = false;
			// From 6.0 the symmetric key encrypts; before that the public RSA key wraps the AES key.
			var key = GetKey(keyAlias, (int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.M);

			if (key != null)
			{
				try
				{
					var storage = new SettingsStorage_Android(context);
					Javax.Crypto.Cipher cipher = GetCipherInstance();

					string encryptedBase64Encoded;

					// A null value stores null under the entry key; on M and later no IV is
					// written for it. EntryExists then reports false.
					if (data == null)
					{
						encryptedBase64Encoded = null;
					}
					else if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.M)
					{
						byte[] encryptedByteArray = null;

						// Each encryption lets the cipher create a fresh IV and saves it beside the
						// entry: GCM must never use an IV twice with the same key.
						cipher.Init(CipherMode.EncryptMode, key);
						encryptedByteArray = cipher.DoFinal(new Java.Lang.String(data).GetBytes());

						var initializationVectorBase64Encoded = Base64.EncodeToString(cipher.GetIV(), Base64Flags.None);

						// The IV key is derived from entryKey, or from keyAlias when entryKey is
						// null; Decrypt must use the same pair.
						storage.PutValue((entryKey ?? keyAlias) + InitVectorStorageKeyNameSuffix, initializationVectorBase64Encoded);

						encryptedBase64Encoded = Base64.EncodeToString(encryptedByteArray, Base64Flags.None);
					}
					else
					{
						// Old phones (OS < 6.0) don't support the KeyGenParameterSpec and it is not possible to
						// configure "setEncryptionPaddings" and "setBlockModes", however they use ECB and PKCS1 by default. In order to decrypt it correctly later
						// we need to use something with similar default settings. 
						// here we are going to use AES....we will encrypt and decrypt our data using this symetric key 

						KeyGenerator keyGen = KeyGenerator.GetInstance("AES");
						// A new 128-bit AES key is made for every stored value, so each entry
						// carries its own wrapped key.
						keyGen.Init(128);
						ISecretKey aesSecurityKey = keyGen.GenerateKey();

						// encrypt the original string with AES
						Cipher aesCipher = Cipher.GetInstance("AES");
						aesCipher.Init(CipherMode.EncryptMode, aesSecurityKey);
						var encryptedByteArray = aesCipher.DoFinal(new Java.Lang.String(data).GetBytes());

						// wraps aes key using RSA and then store that data together (AES and RSA data)...we will need that later for decrypt 

						cipher.Init(CipherMode.EncryptMode, key);
						// The public RSA key, obtained from the alias certificate, wraps the raw
						// AES key bytes.
						var encryptedKeyBase64Encoded = Base64.EncodeToString(cipher.DoFinal(aesSecurityKey.GetEncoded()), Base64Flags.None);
						var encryptedStringBase64Encoded = Base64.EncodeToString(encryptedByteArray, Base64Flags.None);
						// Stored layout is wrappedKey|ciphertext. Base64 output never contains
						// '|', so the first '|' reliably splits the two parts.
						encryptedBase64Encoded = encryptedKeyBase64Encoded + "|" + encryptedStringBase64Encoded;

						// Now after do the encryption : 
						// Old SDK < 6.0 --> RSA: Key Generation + AES: Encrypt Data, *** we need to store aes key in RSA encrypted format (hybrid encryption) ***
						// New SDK >= 6.0 --> AES: Key Generation + AES: Encrypt Data
					}

					// save the encryptedData to Android SharedPref
					storage.PutValue(entryKey ?? keyAlias, encryptedBase64Encoded);
					// Success means the value was written. Other Java exceptions are swallowed and
					// leave this false, while the two keystore exceptions are rethrown with their
					// reasons.
					success = true;
				}
				catch (Android.Security.Keystore.UserNotAuthenticatedException unauthenticatedEX)
				{
					throw new SecureStorageException(unauthenticatedEX.Message) { Reasaon = SecureStorageExceptionReason.UserNotAuthenticated };
				}
				catch (Android.Security.Keystore.KeyPermanentlyInvalidatedException invalidatedEx)
				{
					throw new SecureStorageException(invalidatedEx.Message) { Reasaon = SecureStorageExceptionReason.KeyIsNoMoreValid };
				}
				catch (Java.Lang.Exception)
				{
					// ignored
				}
			}

			return success;
		}

		public string Decrypt(string keyAlias, string entryKey, string encryptedData = null)
		{
			string data = null;
			// Always asks for the private entry: the AES key on M and later, or the RSA private
			// key that unwraps the AES key before M.
			var key = GetKey(keyAlias, true);
			if (key != null)
			{
				try
				{
					var storage = new SettingsStorage_Android(context);
					// Passed-in ciphertext takes precedence over the stored value. The IV on M and
					// later is still read from storage by entry key.
					var base64Encoded = encryptedData ?? storage.GetValue(entryKey ?? keyAlias);
					// A missing or empty value returns null without touching the cipher.
					if (!string.IsNullOrEmpty(base64Encoded))
					{
						var cipher = GetCipherInstance();
						byte[] decodedData;

						if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.M)
						{
							var initializationVector = storage.GetValue((entryKey ?? keyAlias) + InitVectorStorageKeyNameSuffix);
							if (initializationVector == null)
							{
								// GCM decryption needs the IV saved at encryption time; without it
								// the data cannot be read. A value that was never encrypted has none.
								throw new SecureStorageException("Decrypt: no initialization vector found for the key: " + entryKey)
								{
									Reasaon = SecureStorageExceptionReason.NoInitializationVectorFound
								};
							}

							var encyptedData = Base64.Decode(base64Encoded, Base64Flags.None);

							// The stored IV is decoded into a GCM spec, and decryption checks the
							// authentication tag, so altered data fails here.
							cipher.Init(CipherMode.DecryptMode, key, GetCipherAlgorithmSpec(initializationVector));
							decodedData = cipher.DoFinal(encyptedData);
						}
						else
						{
							// The first segment is the RSA-wrapped AES key, and everything after
							// the first '|' is the AES ciphertext, despite the local variable
							// names.
							var encodedData = base64Encoded.Split("|")[0];
							var encodedEncryptedAESKey = base64Encoded.Substring(encodedData.Length + 1);


							var encryptedAESKey = Base64.Decode(encodedData, Base64Flags.None);
							var encryptedStringBytes = Base64.Decode(encodedEncryptedAESKey, Base64Flags.None);

							// decrypt AES key using RSA
							cipher.Init(CipherMode.DecryptMode, key);
							var aesKeyBytes = cipher.DoFinal(encryptedAESKey);
							SecretKeySpec aesSecurityKey = new SecretKeySpec(aesKeyBytes, 0, aesKeyBytes.Length, "AES");

							// decrypt Data using AES key
							Cipher aesCipher = Cipher.GetInstance("AES");
							aesCipher.Init(CipherMode.DecryptMode, aesSecurityKey);

							decodedData = aesCipher.DoFinal(encryptedStringBytes);
						}

						// Bytes are turned back into a string by Java.Lang.String, the same way
						// GetBytes produced them during encryption.
						data = new Java.Lang.String(decodedData).ToString();
					}
				}
				catch (Android.Security.Keystore.UserNotAuthenticatedException unauthenticatedEX)
				{
					throw new SecureStorageException(unauthenticatedEX.Message) { Reasaon = SecureStorageExceptionReason.UserNotAuthenticated };
				}
				catch (Android.Security.Keystore.KeyPermanentlyInvalidatedException invalidatedEx)
				{
					throw new SecureStorageException(invalidatedEx.Message) { Reasaon = SecureStorageExceptionReason.KeyIsNoMoreValid };
				}
				catch (Java.Lang.Exception)
				{
				}
			}

			return data;
		}

		Javax.Crypto.Cipher GetCipherInstance()
		{
			// AES/GCM/NoPadding from M on, otherwise RSA/ECB/PKCS1Padding, matching the key type
			// GenerateKey made for that version.
			return Cipher.GetInstance((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.M
					? AlgorithmTypeSDK_M + "/" + BlockModeSDK_M + "/" + NoPaddingSDK_M
					: AlgorithmType + "/" + BlockMode + "/PKCS1Padding");
		}

		Java.Security.Spec.IAlgorithmParameterSpec GetCipherAlgorithmSpec(string initializationVector)
		{
			// 128 is the GCM authentication tag length in bits.
			return new GCMParameterSpec(128, Android.Util.Base64.Decode(initializationVector, Android.Util.Base64Flags.None));
		}

		public bool DeleteEntry(string entryKey)
		{
			if (!string.IsNullOrEmpty(entryKey))
			{
				var storage = new SettingsStorage_Android(context);
				// Both the value and its IV are cleared, so a later Decrypt for this entry has
				// nothing to read. The KeyStore key itself is kept.
				storage.PutValue(entryKey, null);
				storage.PutValue(entryKey + InitVectorStorageKeyNameSuffix, null);
				return true;
			}
			return false;
		}

		public bool DeleteKey(string keyAlias)
		{
			var success = false;
			var ks = GetKeyStore();
			if (!string.IsNullOrEmpty(keyAlias) && ks != null)
			{
				try
				{
					ks.DeleteEntry(keyAlias);
					// Success is confirmed by checking that the alias is gone after the delete.
					success = !ks.ContainsAlias(keyAlias);
				}
				catch (Java.Security.KeyStoreException ex)
				{
					throw new SecureStorageException(ex.Message)
					{
						Reasaon = SecureStorageExceptionReason.KeyStoreException
					};
				}
			}

			return success;
		}

		public bool EntryExists(string entryKey)
		{
			var storage = new SettingsStorage_Android(context);
			var data = storage.GetValue(entryKey);
			// Null and empty stored values both count as absent.
			return !string.IsNullOrEmpty(data);
		}

        private KeyStore GetKeyStore()
		{			
			KeyStore ks = null;
            string AlgorithmIdentifier = string.Empty; // default
			try
			{
			    // Load(null) opens the Android KeyStore provider without a stream or password. On
			    // any of the caught errors, null is returned.
			    ks = KeyStore.GetInstance(AndroidKeyStoreName);
			    ks.Load(null);
			}
			catch (KeyStoreException ex)
			{
                AlgorithmIdentifier = ex.Message;
            }
            catch (Java.Lang.NullPointerException ex)
            {
                AlgorithmIdentifier = ex.Message;
            }
            catch (Java.Lang.IndexOutOfBoundsException ex)
            {
                AlgorithmIdentifier = ex.Message;
            }
            catch (Java.Security.NoSuchAlgorithmException ex)
            {
                AlgorithmIdentifier = ex.Message;
            }
            catch (CertificateException ex)
            {
                AlgorithmIdentifier = ex.Message;
            }
            return ks;
		}

		public bool IsSecureStorageSupported()
		{
            return true;

		}

		private Java.Security.IKey GetKey(string keyAlias, bool privateKey = true)
		{
			Java.Security.IKey secretKey = null;
			var ks = GetKeyStore();
			if (!string.IsNullOrEmpty(keyAlias) && ks != null)
			{
				try
				{
					// When true, the key stored under the alias is returned, which is the AES
					// secret or the RSA private key. When false, the public key is taken from the
					// alias certificate. Missing entries and Java errors return null.
					if (privateKey)
					{
						secretKey = ks.GetKey(keyAlias, null);
					}
					else
					{
						var certificate = ks.GetCertificate(keyAlias);
						if (certificate != null)
						{
							secretKey = certificate.PublicKey;
						}
					}
				}
				catch (Java.Lang.Exception)
				{
				}
			}

			return secretKey;
		}

		bool CheckIfDeviceIsSecured()
		{
			if (Configuration.Current.DisplayOnly)
				return true;
			var keyMgr = context.GetSystemService(Context.KeyguardService) as Android.App.KeyguardManager;
			if (keyMgr != null)
			{
				if ((int)Build.VERSION.SdkInt < (int)BuildVersionCodes.M)
				{
					return keyMgr.IsDeviceLocked;
				}
				else
				{
					return keyMgr.IsDeviceSecure;
				}
			}
			return false;
		}

	}
}
