using UnityEngine;
namespace Resource{
	public class AssetBundleFileInfo
	{
		public string path;
		public AssetBundle bundle;

		public AssetBundleFileInfo(string path)
		{
			this.path = path;
		}

		/// <summary>
		/// Unloads the bundle, keeping the objects loaded from it.
		/// </summary>
		public void Unload()
		{
			bundle.Unload(false);
		}
	}
}
