using System;
using System.IO;
using System.Linq;
using System.ComponentModel;
using System.Security.Cryptography;

namespace Qualerel.Licensing
{
	/// <summary>
	/// A license whose key is signed with the vendor's private RSA key and checked with its public key.
	/// </summary>
	public class PublicKeyLicense
	{
		/// <summary>
		/// The vendor's RSA key in the XML form of RSA.ToXmlString; the public part alone reads keys,
		/// the private part is needed to make them.
		/// </summary>
		public static string KeyXml;

		public PublicKeyLicense()
		{
		}

		public PublicKeyLicense(string licenseKey)
		{
			byte[] data = Convert.FromBase64String(licenseKey);
			using(RSA rsa = CreateRsa())
			{
				int fieldsLength = data.Length - rsa.KeySize / 8;
				byte[] fields = data.Take(fieldsLength).ToArray();
				if(!rsa.VerifyData(fields, data.Skip(fieldsLength).ToArray(), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
					throw new ArgumentException("The license key is not signed by this vendor.", "licenseKey");
				using(BinaryReader reader = new BinaryReader(new MemoryStream(fields)))
					FromByteArrayCore(reader);
			}
		}

		#region Public Properties
		[DisplayName("License Key")]
		[Description("The fields of the license and their signature, made with the vendor's private key.")]
		[Category("License")]
		public string LicenseKey
		{
			get
			{
				MemoryStream stream = new MemoryStream();
				using(BinaryWriter writer = new BinaryWriter(stream))
					ToByteArrayCore(writer);
				byte[] fields = stream.ToArray();
				using(RSA rsa = CreateRsa())
					return Convert.ToBase64String(fields.Concat(rsa.SignData(fields, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)).ToArray());
			}
		}
		#endregion

		private static RSA CreateRsa()
		{
			RSA rsa = new RSACryptoServiceProvider();
			rsa.FromXmlString(KeyXml);
			return rsa;
		}

		protected virtual void ToByteArrayCore(BinaryWriter writer)
		{
		}

		protected virtual void FromByteArrayCore(BinaryReader reader)
		{
		}
	}
}
