using System.IO;
using System.Security.Cryptography;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmData.Decrypt.Cipher;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons.DcmXmlData;

/// <summary>DCM test data: a self-signed certificate (CN=dcm-test) and a device's encrypted configuration export.</summary>
public static class DcmTestData
{
	public static readonly byte[] Der = System.Convert.FromBase64String("MIICAjCCAWugAwIBAgIUR+fAVfxNQvKhfdr4slBNrhCxu3cwDQYJKoZIhvcNAQELBQAwEzERMA8GA1UEAwwIZGNtLXRlc3QwHhcNMjYxMjEzMTUyMDI2WhcNMzYxMjEwMTUyMDI2WjATMREwDwYDVQQDDAhkY20tdGVzdDCBnzANBgkqhkiG9w0BAQEFAAOBjQAwgYkCgYEAngjVyyE56SHmyfh0tVJKj8+SXGIc8xL2V7udFvzgvz+TlS5qeUd3Yh9a1kw/jHfnJh6ED2N4AVrJ7K3DsFpar9ay17OmRH8p0gfS6Qvn/lJOqLyttbQ9pe+QrFf1Ec6sSUcE3FcP6hLRMKZsxEeAL0HeeSXLeUb4nOWmoSgaMEkCAwEAAaNTMFEwHQYDVR0OBBYEFHq/RHTUxRcNQKI7v4VC+m7kJX5zMB8GA1UdIwQYMBaAFHq/RHTUxRcNQKI7v4VC+m7kJX5zMA8GA1UdEwEB/wQFMAMBAf8wDQYJKoZIhvcNAQELBQADgYEAL1/3jy0QK7h+ZXcROAxoXch9xPuMw0nKh86f1lzEDpn0AsXb81z9E/HCPH3Eh8yMIQq2lKrtOTwC/PAyZDiSFzh0HYK+PwTsLMhGV7hHe3bY55lBwX/nJzabYSzbfFV1sCPITDvWh7iQW4Vvq4KjRgIB3LyQPwpWxrbES9SFfzE=");

	/// <summary>A device's encrypted .dcm: a zip of MANIFEST.MF (03.00) and the tgz of dcm.xml encrypted with AES-GCM.</summary>
	public static byte[] EncryptedDcm(string password, string targetGroups, string settings = "")
	{
		var pw = new DcmCryptableStringElement { XmlValue = password };
		pw.Encrypt(Crypt.GetKey(password), false);
		string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		Directory.CreateDirectory(Path.Combine(dir, "src", "dcm"));
		File.WriteAllText(Path.Combine(dir, "src", "dcm", "dcm.xml"), "<device_configuration><dcm_settings><password type=\"crypt_string\">" + pw.Text +
			"</password><target_groups>" + targetGroups + "</target_groups></dcm_settings>" + settings + "</device_configuration>");
		byte[] tgz = File.ReadAllBytes(TgzFile.Compress(Path.Combine(dir, "src"), "data.tgz"));
		byte[] salt = new byte[16];
		RandomNumberGenerator.Create().GetBytes(salt);
		byte[] enc = DcmEncryption.EncryptByte_AESGCM(PBKDF2.GetBytes(password, salt, 1000, 32), tgz, out var iv, out var tag);
		Directory.CreateDirectory(Path.Combine(dir, "zip"));
		File.WriteAllBytes(Path.Combine(dir, "zip", "data.enc"), enc);
		new DcmManifestInfo { Version = "03.00", FileType = "dcm", Digest = DcmElement.ToHexString(SHA256.Create().ComputeHash(tgz)),
			Salt = DcmElement.ToHexString(salt), Iv = DcmElement.ToHexString(iv), Tag = DcmElement.ToHexString(tag) }.CreateManifestFile(Path.Combine(dir, "zip", "MANIFEST.MF"));
		new ICSharpCode.SharpZipLib.Zip.FastZip().CreateZip(Path.Combine(dir, "data.dcm"), Path.Combine(dir, "zip"), false, null);
		return File.ReadAllBytes(Path.Combine(dir, "data.dcm"));
	}
}
