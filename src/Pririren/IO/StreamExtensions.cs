using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;

namespace Pririren.IO
{
	/// <summary>
	/// Decrypts streams. An encrypted stream is a CMS EnvelopedData whose content key
	/// is wrapped for a password recipient (RFC 3211), as DICOM secure media use.
	/// </summary>
	public static class StreamExtensions
	{
		/// <summary>
		/// Gets whether the password opens the encrypted stream.
		/// </summary>
		public static bool TryDecryptionPassword(this Stream input, string password)
		{
			if (password == null)
			{
				return false;
			}
			try
			{
				// This consumes the input, so decrypting afterwards needs a fresh or rewound
				// stream.
				using (Stream content = openContent(input, password))
				{
					// Read to the end, because a wrong key may only fail at the final padding
					// check.
					content.CopyTo(Stream.Null);
				}
				return true;
			}
			catch (InvalidCipherTextException)
			{
				return false;
			}
			catch (CmsException)
			{
				return false;
			}
		}

		/// <summary>
		/// Writes the decrypted content of the encrypted stream to the output.
		/// </summary>
		public static async Task DecryptToAsync(this Stream input, Stream output, int bufferSize, string password, CancellationToken token)
		{
			using (Stream content = openContent(input, password))
			{
				await content.CopyToAsync(output, bufferSize, token);
			}
		}

		private static Stream openContent(Stream input, string password)
		{
			// First throws InvalidOperationException when no password recipient exists, and that
			// escapes TryDecryptionPassword, which catches only cipher and CMS errors.
			var recipient = new CmsEnvelopedDataParser(input).GetRecipientInfos().GetRecipients().OfType<PasswordRecipientInformation>().First();
			return recipient.GetContentStream(new Pkcs5Scheme2Utf8PbeKey(password.ToCharArray(), recipient.KeyDerivationAlgorithm)).ContentStream;
		}
	}
}
