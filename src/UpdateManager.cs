using UnityEngine;
using System;
using System.IO;
namespace Resource{
	public class UpdateManager
	{
		public static readonly UpdateManager Instance = new UpdateManager();

		/// <summary>
		/// True where the platform SDK exists: Android and iPhone.
		/// </summary>
		public static bool isUseSDK
		{
			get { return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer; }
		}

		/// <summary>
		/// True on a tablet-shaped screen: the long side over the short one is below 1.7.
		/// </summary>
		public bool isPad()
		{
			return (float)Math.Max(Screen.width, Screen.height) / Math.Min(Screen.width, Screen.height) < 1.7f;
		}

		/// <summary>
		/// Opens the bundle from persistentDataPath, where downloaded updates are kept, when it is
		/// there, else the one shipped in streamingAssetsPath, and calls back with it.
		/// </summary>
		public void LoadOrDownload(AssetBundleFileInfo info, Action<AssetBundleFileInfo> callback)
		{
			string path = Path.Combine(Application.persistentDataPath, info.path);
			if(!File.Exists(path))
				path = Path.Combine(Application.streamingAssetsPath, info.path);
			info.bundle = AssetBundle.CreateFromFile(path);
			callback(info);
		}

		public void LoadStreamAssetTexture(string fileName, Action<Texture> callback)
		{
			Texture2D texture = new Texture2D(2, 2);
			texture.name = fileName;
			texture.LoadImage(File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, fileName)));
			callback(texture);
		}
	}
}
