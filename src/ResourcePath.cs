using System;
using System.Security.Cryptography;
using System.Text;
namespace Resource{
	public static class ResourcePath
	{
		/// <summary>
		/// The name under which a resource file ships: the lowercase hex MD5 of its name.
		/// </summary>
		public static string GetHashFileName(string name)
		{
			return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(name))).ToLowerInvariant();
		}
	}
}
