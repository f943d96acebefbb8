using UnityEngine;
namespace Resource{
	public static class NxUICommonTools
	{
		/// <summary>
		/// The component T on the child of go at a slash path such as "Container/Label".
		/// </summary>
		public static T GetChild<T>(GameObject go, string path) where T : Component
		{
			return go.transform.Find(path).GetComponent<T>();
		}
	}
}
