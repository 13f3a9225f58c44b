/*
 * Loads two byte tables from embedded manifest resources and serves reads from them at
 * caller-given byte offsets. Each table is filled once, in its class's static constructor, before
 * the first member access. ResourceConstants returns numbers in the machine's byte order and
 * copies length-prefixed blocks. ResourceStrings decodes length-prefixed UTF-16 strings. Both use
 * the same one-, two- or four-byte length prefix.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace A
{
	internal class AssemblyInfoAttribute : Attribute
	{
		/// <summary>
		/// The constructor discards its argument, so the attribute carries no data.
		/// </summary>
		public AssemblyInfoAttribute(string str)
		{
		}
	}
	internal class ResourceConstants
	{
		internal static readonly byte[] Data;

		/// <summary>
		/// The resource name is a Base64 literal decoded as UTF-8. The manifest stream is passed
		/// with 97 to CD.C, and the result becomes the table.
		/// </summary>
		static ResourceConstants()
		{
			if (ResourceConstants.Data == null)
			{
				byte[] nameBytes = Convert.FromBase64String("VlAzMzAwX2RldmljZSU=");
				string @string = Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
				Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(@string);
				ResourceConstants.Data = CD.C(97L, manifestResourceStream);
			}
		}

		internal static int GetInt32(int offset)
		{
			return BitConverter.ToInt32(ResourceConstants.Data, offset);
		}

		internal static long GetInt64(int offset)
		{
			return BitConverter.ToInt64(ResourceConstants.Data, offset);
		}

		internal static float GetSingle(int offset)
		{
			return BitConverter.ToSingle(ResourceConstants.Data, offset);
		}

		internal static double GetDouble(int offset)
		{
			return BitConverter.ToDouble(ResourceConstants.Data, offset);
		}

		/// <summary>
		/// The length prefix is read as follows. With the top bit clear, one byte holds a length of
		/// 0–127. With the top bits 10, two bytes hold a 14-bit length. With 11, four bytes hold a
		/// 30-bit length. For example, bytes 0x81 0x02 give (0x01&lt;&lt;8)|0x02 = 258, with data
		/// starting two bytes later. BlockCopy counts bytes and writes from the start of
		/// destination, so destination must be a primitive array with room for that many bytes.
		/// </summary>
		internal static void CopyBlock(Array destination, int offset)
		{
			int num = 0;
			if ((ResourceConstants.Data[offset] & 128) == 0)
			{
				num = (int)ResourceConstants.Data[offset];
				offset++;
			}
			else if ((ResourceConstants.Data[offset] & 64) == 0)
			{
				num = (int)(ResourceConstants.Data[offset] & 127) << 8;
				num |= (int)ResourceConstants.Data[offset + 1];
				offset += 2;
			}
			else
			{
				num = (int)(ResourceConstants.Data[offset] & 63) << 24;
				num |= (int)ResourceConstants.Data[offset + 1] << 16;
				num |= (int)ResourceConstants.Data[offset + 2] << 8;
				num |= (int)ResourceConstants.Data[offset + 3];
				offset += 4;
			}
			// A zero length returns at once and leaves destination untouched.
			if (num < 1)
			{
				return;
			}
			Buffer.BlockCopy(ResourceConstants.Data, offset, destination, 0, num);
		}
	}
	internal class ResourceStrings
	{
		internal static readonly byte[] Data;

		static ResourceStrings()
		{
			if (ResourceStrings.Data == null)
			{
				byte[] nameBytes = Convert.FromBase64String("VlAzMzAwX2RldmljZSQ=");
				string @string = Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
				Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(@string);
				ResourceStrings.Data = CD.C(97L, manifestResourceStream);
			}
		}

		/// <summary>
		/// Uses the same length prefix as CopyBlock. The length counts bytes, decoded as UTF-16LE,
		/// so 10 bytes yield 5 characters. Interning makes repeated reads of one offset share a
		/// single string instance.
		/// </summary>
		internal static string Get(int offset)
		{
			int num = 0;
			if ((ResourceStrings.Data[offset] & 128) == 0)
			{
				num = (int)ResourceStrings.Data[offset];
				offset++;
			}
			else if ((ResourceStrings.Data[offset] & 64) == 0)
			{
				num = (int)(ResourceStrings.Data[offset] & 127) << 8;
				num |= (int)ResourceStrings.Data[offset + 1];
				offset += 2;
			}
			else
			{
				num = (int)(ResourceStrings.Data[offset] & 63) << 24;
				num |= (int)ResourceStrings.Data[offset + 1] << 16;
				num |= (int)ResourceStrings.Data[offset + 2] << 8;
				num |= (int)ResourceStrings.Data[offset + 3];
				offset += 4;
			}
			if (num < 1)
			{
				return string.Empty;
			}
			return string.Intern(Encoding.Unicode.GetString(ResourceStrings.Data, offset, num));
		}
	}
}
