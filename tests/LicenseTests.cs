/*
 * Checks that license keys carry their expiry through a round trip, that altered or foreign keys
 * are refused, and that keys can't be made from the public part alone.
 */
using System;
using System.Security.Cryptography;
using Qualerel.Licensing;
using Xunit;

namespace Qualerel.Tests {
	public class LicenseTests {
		/// <summary>
		/// One 2048-bit pair with its private part, shared by both tests. Reading a key splits off
		/// its last 256 bytes as the signature.
		/// </summary>
		static readonly string keyPair = new RSACryptoServiceProvider(2048).ToXmlString(true);

		static string makeKey(int? days) {
			var license = new ExpirablePublicKeyLicense();
			if (days.HasValue) license.DaysToExpiration = days.Value;
			return license.LicenseKey;
		}

		[Fact]
		public void AKeyReadsBackItsExpirationDate() {
			PublicKeyLicense.KeyXml = keyPair;
			var license = new ExpirablePublicKeyLicense(makeKey(30));
			Assert.Equal(DateTime.Today.AddDays(30), license.ExpirationDate);
			Assert.Equal(30, license.DaysToExpiration);
			Assert.Equal(-1, new ExpirablePublicKeyLicense(makeKey(null)).DaysToExpiration);
		}

		[Fact]
		public void KeysNotSignedWithTheVendorsKeyAreRefused() {
			PublicKeyLicense.KeyXml = new RSACryptoServiceProvider(2048).ToXmlString(true);
			var foreign = makeKey(30);
			PublicKeyLicense.KeyXml = keyPair;
			var key = makeKey(30);
			// Swapping one Base64 character near the start alters a byte of the decoded key, so
			// verification fails.
			var changed = key.Substring(0, 5) + (key[5] == 'A' ? 'B' : 'A') + key.Substring(6);
			Assert.Throws<ArgumentException>(() => new ExpirablePublicKeyLicense(changed));
			Assert.Throws<ArgumentException>(() => new ExpirablePublicKeyLicense(foreign));

			var publicOnly = new RSACryptoServiceProvider();
			publicOnly.FromXmlString(keyPair);
			// With only the public part, keys still read, but making one throws because signing
			// needs the private part.
			PublicKeyLicense.KeyXml = publicOnly.ToXmlString(false);
			Assert.Equal(30, new ExpirablePublicKeyLicense(key).DaysToExpiration);
			Assert.ThrowsAny<CryptographicException>(() => makeKey(30));
		}
	}
}
