// Stand-in for the Android host (Mono.Android Java.Security, Javax.Crypto, Android.Security): the
// "AndroidKeyStore" keeps AES keys by alias in a file in the app's data folder (not hardware backed),
// and Cipher does AES/GCM/NoPadding with .NET's AesGcm. RSA key pairs (the pre-API-23 path) are not
// made here: asking for them fails as a missing algorithm does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using Java.Security;
using Java.Security.Spec;
using Javax.Crypto;

namespace Java.Security
{
	/// <summary>
	/// Defines the Java key and cipher types an app's key-handling code calls. KeyGenerator makes
	/// random AES keys and, for the AndroidKeyStore provider, writes them through KeyStore.Store
	/// into a JSON file. A KeyStore instance must have Load called before ContainsAlias or GetKey,
	/// which hands the stored bytes back as a SecretKeySpec. Cipher turns such a key into AES-GCM,
	/// and the builders keep only the alias and the key size.
	/// </summary>
	public interface IKey { }
	public interface IPrivateKey : IKey { }
	public interface IPublicKey : IKey { }

	public class GeneralSecurityException : Java.Lang.Exception { public GeneralSecurityException(string message) : base(message) { } }
	public class KeyStoreException : GeneralSecurityException { public KeyStoreException(string message) : base(message) { } }
	public class NoSuchAlgorithmException : GeneralSecurityException { public NoSuchAlgorithmException(string message) : base(message) { } }

	public class KeyPair : Java.Lang.Object
	{
		public IPrivateKey Private { get; }
		public IPublicKey Public { get; }
	}

	public class KeyPairGenerator : Java.Lang.Object
	{
		public static KeyPairGenerator GetInstance(string algorithm, string provider) => throw new NoSuchAlgorithmException(algorithm + " KeyPairGenerator not available");
		public void Initialize(IAlgorithmParameterSpec spec) { }
		public KeyPair GenerateKeyPair() => null;
	}

	/// <summary>The AndroidKeyStore: secret keys by alias, kept in the data folder.</summary>
	public class KeyStore : Java.Lang.Object
	{
		static readonly object gate = new object();
		/// <summary>
		/// Each instance keeps the copy it read at Load. Store and DeleteEntry rewrite the file
		/// without touching other instances, so one loaded earlier misses keys made later until it
		/// is loaded again. On Android, by contrast, every lookup asks the live keystore.
		/// </summary>
		Dictionary<string, string> keys;

		static string File => Path.Combine(Android.App.Application.DataFolder, "keystore.json");

		public static KeyStore GetInstance(string type) => type == "AndroidKeyStore" ? new KeyStore() : throw new KeyStoreException(type + " not found");

		public void Load(Java.Lang.Object param)
		{
			lock (gate)
				keys = System.IO.File.Exists(File) ? JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(File)) : new Dictionary<string, string>();
		}

		Dictionary<string, string> Keys => keys ?? throw new KeyStoreException("KeyStore not initialized");

		public bool ContainsAlias(string alias) { lock (gate) return Keys.ContainsKey(alias); }

		public IKey GetKey(string alias, char[] password)
		{
			lock (gate)
				return Keys.TryGetValue(alias, out var k) ? new Javax.Crypto.Spec.SecretKeySpec(Convert.FromBase64String(k), "AES") : null;
		}

		public Cert.Certificate GetCertificate(string alias) => null;

		public void DeleteEntry(string alias)
		{
			lock (gate)
			{
				Load(null);
				if (keys.Remove(alias))
					Save(keys);
			}
		}

		internal static void Store(string alias, byte[] key)
		{
			lock (gate)
			{
				var store = new KeyStore();
				store.Load(null);
				store.keys[alias] = Convert.ToBase64String(key);
				Save(store.keys);
			}
		}

		static void Save(Dictionary<string, string> keys)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(File));
			System.IO.File.WriteAllText(File, JsonSerializer.Serialize(keys));
		}
	}
}

namespace Java.Security.Spec
{
	public interface IAlgorithmParameterSpec { }
}

namespace Java.Security.Cert
{
	public class Certificate : Java.Lang.Object
	{
		public IPublicKey PublicKey { get; }
	}
	public class CertificateException : GeneralSecurityException { public CertificateException(string message) : base(message) { } }
}

namespace Java.Math
{
	public class BigInteger : Java.Lang.Object
	{
		readonly System.Numerics.BigInteger value;
		BigInteger(System.Numerics.BigInteger value) { this.value = value; }
		public static BigInteger One { get; } = new BigInteger(System.Numerics.BigInteger.One);
		public override string ToString() => value.ToString();
	}
}

namespace Javax.Crypto
{
	public interface ISecretKey : IKey
	{
		byte[] GetEncoded();
	}

	public enum CipherMode { EncryptMode = 1, DecryptMode = 2 }

	public class AEADBadTagException : GeneralSecurityException { public AEADBadTagException(string message) : base(message) { } }

	/// <summary>Makes AES keys: into the AndroidKeyStore under the spec's alias, or loose when no provider is named.</summary>
	public class KeyGenerator : Java.Lang.Object
	{
		readonly bool keyStore;
		int bits = 256;
		string alias;

		KeyGenerator(bool keyStore) { this.keyStore = keyStore; }

		public static KeyGenerator GetInstance(string algorithm) => GetInstance(algorithm, null);
		public static KeyGenerator GetInstance(string algorithm, string provider) =>
			algorithm == "AES" ? new KeyGenerator(provider == "AndroidKeyStore") : throw new NoSuchAlgorithmException(algorithm + " KeyGenerator not available");

		public void Init(int keysize) => bits = keysize;

		public void Init(IAlgorithmParameterSpec spec)
		{
			var s = (Android.Security.Keystore.KeyGenParameterSpec)spec;
			alias = s.KeystoreAlias;
			bits = s.KeySize;
		}

		public ISecretKey GenerateKey()
		{
			var key = RandomNumberGenerator.GetBytes(bits / 8);
			if (keyStore)
				KeyStore.Store(alias, key);
			// The returned key, like GetKey's result, exposes its raw bytes through GetEncoded,
			// whereas a real AndroidKeyStore key gives null there.
			return new Spec.SecretKeySpec(key, "AES");
		}
	}

	/// <summary>AES/GCM/NoPadding: DoFinal gives the cipher text with the 16-byte tag after it, as Java does.</summary>
	public class Cipher : Java.Lang.Object
	{
		const int TagBytes = 16;
		CipherMode mode;
		byte[] key, iv;

		public static Cipher GetInstance(string transformation) =>
			transformation == "AES/GCM/NoPadding" ? new Cipher() : throw new NoSuchAlgorithmException("Cannot find any provider supporting " + transformation);

		public void Init(CipherMode opmode, IKey key) => Init(opmode, key, null);

		public void Init(CipherMode opmode, IKey key, IAlgorithmParameterSpec spec)
		{
			mode = opmode;
			this.key = ((ISecretKey)key).GetEncoded();
			iv = (spec as Spec.GCMParameterSpec)?.GetIV();
			if (iv == null && opmode == CipherMode.DecryptMode)
				throw new Java.Security.GeneralSecurityException("GCM decryption needs an IV");
			iv ??= RandomNumberGenerator.GetBytes(12);
		}

		public byte[] GetIV() => iv;

		public byte[] DoFinal(byte[] input)
		{
			using (var gcm = new AesGcm(key, TagBytes))
			{
				if (mode == CipherMode.EncryptMode)
				{
					var output = new byte[input.Length + TagBytes];
					gcm.Encrypt(iv, input, output.AsSpan(0, input.Length), output.AsSpan(input.Length));
					return output;
				}
				if (input.Length < TagBytes)
					throw new AEADBadTagException("Input too short");
				var plain = new byte[input.Length - TagBytes];
				try
				{
					gcm.Decrypt(iv, input.AsSpan(0, plain.Length), input.AsSpan(plain.Length), plain);
				}
				catch (CryptographicException e)
				{
					throw new AEADBadTagException(e.Message);
				}
				return plain;
			}
		}
	}
}

namespace Javax.Crypto.Spec
{
	public class SecretKeySpec : Java.Lang.Object, ISecretKey
	{
		readonly byte[] key;
		public SecretKeySpec(byte[] key, string algorithm) { this.key = key; }
		public SecretKeySpec(byte[] key, int offset, int len, string algorithm) { this.key = key.AsSpan(offset, len).ToArray(); }
		public byte[] GetEncoded() => (byte[])key.Clone();
	}

	public class GCMParameterSpec : Java.Lang.Object, IAlgorithmParameterSpec
	{
		readonly byte[] iv;
		/// <summary>
		/// tLen is dropped and Cipher always uses a 16-byte tag, unlike Java, which uses the tag
		/// length given here.
		/// </summary>
		public GCMParameterSpec(int tLen, byte[] src) { iv = src; }
		public byte[] GetIV() => (byte[])iv.Clone();
	}
}

namespace Javax.Security.Auth.X500
{
	public class X500Principal : Java.Lang.Object
	{
		public X500Principal(string name) { Name = name; }
		public string Name { get; }
	}
}

namespace Android.Security
{
	public class KeyPairGeneratorSpec : Java.Lang.Object, IAlgorithmParameterSpec
	{
		public class Builder : Java.Lang.Object
		{
			public Builder(Android.Content.Context context) { }
			public Builder SetAlias(string alias) => this;
			public Builder SetSerialNumber(Java.Math.BigInteger serialNumber) => this;
			public Builder SetSubject(Javax.Security.Auth.X500.X500Principal subject) => this;
			public Builder SetStartDate(Java.Util.Date startDate) => this;
			public Builder SetEndDate(Java.Util.Date endDate) => this;
			public Builder SetKeySize(int keySize) => this;
			public KeyPairGeneratorSpec Build() => new KeyPairGeneratorSpec();
		}
	}
}

namespace Android.Security.Keystore
{
	[Flags]
	public enum KeyStorePurpose { Encrypt = 1, Decrypt = 2 }

	public class UserNotAuthenticatedException : Java.Security.GeneralSecurityException { public UserNotAuthenticatedException(string message) : base(message) { } }
	public class KeyPermanentlyInvalidatedException : Java.Security.GeneralSecurityException { public KeyPermanentlyInvalidatedException(string message) : base(message) { } }

	public class KeyGenParameterSpec : Java.Lang.Object, IAlgorithmParameterSpec
	{
		public string KeystoreAlias { get; private set; }
		public int KeySize { get; private set; } = 256;

		public class Builder : Java.Lang.Object
		{
			readonly KeyGenParameterSpec spec = new KeyGenParameterSpec();
			public Builder(string keystoreAlias, KeyStorePurpose purposes) { spec.KeystoreAlias = keystoreAlias; }
			public Builder SetBlockModes(params string[] blockModes) => this;
			public Builder SetEncryptionPaddings(params string[] paddings) => this;
			/// <summary>
			/// This setter is ignored, like the others that only return this, so no key here ever
			/// needs user authentication and this stub never throws UserNotAuthenticatedException.
			/// </summary>
			public Builder SetUserAuthenticationRequired(bool required) => this;
			public Builder SetKeySize(int keySize) { spec.KeySize = keySize; return this; }
			public Builder SetRandomizedEncryptionRequired(bool required) => this;
			public Builder SetInvalidatedByBiometricEnrollment(bool invalidateKey) => this;
			public KeyGenParameterSpec Build() => spec;
		}
	}
}
