/*
 * Checks pieces the desktop program relies on: the shipped Info.xml read with the helper used at
 * start-up, size formatting, the location string shown in the property view, and the JSON
 * wrapper's indexer on a missing key.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using GartaNo.Util;
using SyleTia.cutie;
using SyleTia.Model;
using Xunit;

namespace SyleTia.Tests
{
	public class SyleTiaTests
	{
		[Fact]
		public void ShippedInfoXmlSignsInToAnApplianceServer()
		{
			// The file and the reader Common.Init uses (the test host's base directory lacks the final separator).
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Resources\Info.xml");
			InfoXmlModel info = NMXmlHelper.DeserializeFromFile<InfoXmlModel>(path);
			Assert.NotNull(info);
			Assert.False(info.IsCloud);
			Assert.False(info.SSLCertificates.IsAllowdInvalidCertificates || info.SSLCertificates.IsShowMessage);
			Assert.Equal("127.0.0.1", info.ApplianceSvr.ServerIP);
			Assert.Equal(10080, info.ApplianceSvr.ServerPort);
			Assert.Equal("1.7.4", info.CInfo.Version);
		}

		[Fact]
		public void PropertyAndDeletedFileViewsShowSizeAndLocation()
		{
			// The invariant culture fixes the decimal point in the formatted sizes.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			Assert.Equal("512 bytes", Humanize.Size(512));
			// 1536 / 1024 gives 1.5, shown with two decimals; 512 is under 1024 and stays in
			// bytes.
			Assert.Equal("1.50 KB", Humanize.Size(1536));
			Assert.Equal("5.00 MB", Humanize.Size(5L * 1024 * 1024));
			Assert.Equal("2.00 GB", Humanize.Size(2L * 1024 * 1024 * 1024));

			// PropertyWindow: the location is the path before the last backslash.
			string path = @"Z:\docs\a.txt";
			// LastIndexOf finds the last backslash at index 7, so SubstringEx(0, 7) keeps Z:\docs.
			Assert.Equal(@"Z:\docs", path.SubstringEx(0, path.LastIndexOf("\\")));
		}

		[Fact]
		public void JsonIndexerReadsAMissingKeyAsNull()
		{
			NMJsonPaser json = new NMJsonPaser();
			json.NMJsonParser("{\"user_id\":\"kim\"}");
			Assert.Equal("kim", json["user_id"]);
			Assert.Null(json["user_name"]);
		}
	}
}
