/*
 * Extends a public-key license with an expiration date that is serialized after the base license
 * data. The date can be set directly or as a day count from today, and the value MinValue marks a
 * license with no expiration set.
 */
using System;
using System.IO;
using System.ComponentModel;

namespace Qualerel.Licensing
{
	public class ExpirablePublicKeyLicense : PublicKeyLicense
	{
		/// <summary>
		/// MinValue is the unset marker that DaysToExpiration reports as -1.
		/// </summary>
		private DateTime expirationDate = DateTime.MinValue;

		public ExpirablePublicKeyLicense() : base()
		{
		}

		public ExpirablePublicKeyLicense(string licenseKey)
			: base(licenseKey)
		{
		}

		#region Public Properties
		[DisplayName("Expiration Date")]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Description("The expiration date determines the date at which the generated license key will expire.")]
		[Category("Expiration")]
		public DateTime ExpirationDate
		{
			get { return expirationDate; }
			set { expirationDate = value; }
		}

		[DisplayName("Days Until Expiration")]
		[DefaultValue(-1)]
		[Description("The number of days from today until the license will expire. Any value less than or equal to zero will never expire.")]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Category("Expiration")]
		public int DaysToExpiration
		{
			get
			{
				// Otherwise gives the whole days left, so a date 10 days after today yields 10.
				if(this.ExpirationDate == DateTime.MinValue)
					return -1;
				else
					return ExpirationDate.Subtract(DateTime.Today).Days;
			}
			set
			{
				// Counts from midnight today, so 30 sets the date 30 days ahead.
				ExpirationDate = DateTime.Today.AddDays(value);
			}
		}
		#endregion

		protected override void ToByteArrayCore(BinaryWriter writer)
		{
			base.ToByteArrayCore (writer);
			// Written as Int64 ticks after the base fields, matching the order FromByteArrayCore
			// reads them.
			writer.Write(ExpirationDate.Ticks);
		}

		protected override void FromByteArrayCore(BinaryReader reader)
		{
			base.FromByteArrayCore (reader);
			// Must follow the base read so the stream position lines up with the ticks written
			// last.
			expirationDate = new DateTime(reader.ReadInt64());
		}
	}
}
